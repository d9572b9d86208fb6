using System;

namespace LorvaVel
{	
	/// <summary>
	/// This class which represents a conversion table.
	/// representing a conversion table.
    /// </summary>
    class XComRecordConversionTable : XComRecord
	{
		#region Fields

		/// <summary>
		/// Client to server translation table
		/// </summary>		
		private byte[] m_TranslationTable;

		#endregion 

		/// <summary>
		/// The constructor creates the object and sets default values for
		/// XComRecord 
		/// </summary>		
		public XComRecordConversionTable( byte recordId, MultilingualString strings, Logger log )
			:
            base( recordId, 259, strings, log )
		{
			// One entry for each of the 256 byte values.
			m_TranslationTable = new byte[256];
		}

		#region Properties
		
		/// <summary>
		/// Return translation table
		/// </summary>		
		public byte[] TranslationTable
		{
			get
			{
				// Returns the live array, so a later SetFromBuffer changes what callers already
				// hold.
				return m_TranslationTable;
			}
		}

		#endregion

		#region Methods
		
		/// <summary>
		/// Convert data from record buffer to properties.
		/// </summary>
		/// <returns>True if successful.</returns>
		public bool SetFromBuffer()
		{
			// The 256 table bytes follow the header directly. Always returns true.
			Array.ConstrainedCopy( m_Buffer, XCOM_HEADER_LENGTH, m_TranslationTable, 0, 256 );
			return true;
		}

		#endregion        
    }
}
