using System;

namespace LorvaVel
{
    /// <summary>
    /// This class sends exceptional XRun argument string to server.  
    /// </summary>	
    class XComRecordExceptionArguments : XComRecord
    {
        #region Fields

        /// <summary>
        /// XRun exceptional arguments
        /// </summary>		
        string m_XRunExceptionalArgs;

        /// <summary>
        /// Server exceptional arguments
        /// </summary>		
        string m_ServerExceptionalArgs;

        /// <summary>
        /// XRun default arguments
        /// </summary>		
        string m_XRunDefaultArgs;

        /// <summary>
        /// LU Name
        /// </summary>
        string m_LUName;

        #endregion

        /// <summary>
        /// The constructor creates the object and sets default values for
        /// XComRecord 
        /// </summary>		
        public XComRecordExceptionArguments( string xrunExceptionArguments, string xrunDefaultArguments, string luName, MultilingualString strings, Logger log )
            :
            base( (byte) 0x38, 5147, strings, log )
        {
            m_XRunExceptionalArgs = xrunExceptionArguments;
            m_ServerExceptionalArgs = "";
            m_XRunDefaultArgs = xrunDefaultArguments;
            m_LUName = luName;
        }

        #region Methods

        /// <summary>
        /// Convert to correct data types when sending / receiving to / from the server.
        /// </summary>
        /// <param name="connected">Is there a connection with the server?</param>
        /// <param name="connectionType">The connection type</param>
        /// <param name="dataConversion">Data conversion class</param>
        /// <returns>Record length</returns> 
        public override int BufferRecord( bool connected, ConnectionType connectionType, XComDataConversion dataConversion )
        {
            if ( connected )
            {
                // Each argument string is stored encrypted as hex in its own area: exceptional
                // arguments right after the header, defaults 1026 bytes later. Hex takes twice the
                // padded length, so strings up to 512 characters (1024 hex) stay within an area.
                // The returned sizes are not used.
                XComEncryption.EncryptXRunArguments( connectionType, dataConversion, m_XRunExceptionalArgs,
                    m_Buffer, XComRecord.XCOM_HEADER_LENGTH );
                XComEncryption.EncryptXRunArguments( connectionType, dataConversion, m_XRunDefaultArgs,
                    m_Buffer, 1026 + XComRecord.XCOM_HEADER_LENGTH );
                // The LU name takes 21 characters at 5126, ending exactly at 5147, the record
                // length.
                dataConversion.XConvertDataDefault( 21, m_LUName.ToCharArray(), 'S', connectionType, m_Buffer, 5126 );
                m_RecordLength = 5147;
                base.BufferRecord( connected, connectionType, dataConversion );
            }
            else
            {
                m_RecordLength = 0;
            }

            return m_RecordLength;
        }

        public bool CreateXRunDefaults( string language, string partition, string user,
            string password, string dateFormat )
        {
            // DATS is the first character of dateFormat, so a null or empty dateFormat throws. The
            // password is placed in the default arguments, which BufferRecord sends only in
            // encrypted form. Always returns true.
            m_XRunDefaultArgs = String.Format( " PROC=*SSERVER MODE=B LANG={0} PART={1} DEVE=N USER={2} PSPW={3} CMTH=C " +
                "CDLL=LCOMGR32.DLL DATF={4} DATS={5} ", language, partition, user, password, dateFormat, dateFormat[0] ); 
            return true;
        }

        #endregion
    }
}
