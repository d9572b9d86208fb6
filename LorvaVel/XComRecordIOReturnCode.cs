/*
 * Holds the two-character IO return code from an incoming 0x10 record. ReturnCode stays empty
 * until SetFromBuffer is called. SetFromBuffer converts the 2 bytes at offset 3 for the connection
 * type and turns them into a string.
 */
using System;

namespace LorvaVel
{	
	/// <summary>
	/// Record containing IO return code.
	/// </summary>
    class XComRecordIOReturnCode : XComRecord
    {
        #region Fields

        private String m_ReturnCode;

        #endregion

        #region Properties

        public String ReturnCode
        {
            get
            {
                return m_ReturnCode;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public XComRecordIOReturnCode( MultilingualString strings, Logger log )
            :
            base( (byte) 0x10, 5, strings, log )
        {
            m_ReturnCode = "";
        }

        #endregion

        #region Methods

		public void SetFromBuffer( ConnectionType connectionType, XComDataConversion dataConversion )
		{
			byte[] returnCode = new byte[2];
			// Reads the 2 bytes at offset 3, converted for the connection type.
			dataConversion.XConvertDataToClient( 2, m_Buffer, 3, connectionType, false, returnCode, 0 ); 
			m_ReturnCode = XComField.ByteArrayToString( returnCode );
		}

		#endregion
    }
}
