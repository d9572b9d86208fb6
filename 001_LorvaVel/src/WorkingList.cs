/*
 * Wraps an XComWorkingList built from field definitions and copies row values between caller Field
 * arrays and that list by position. Rows go in through AddRecord and come out either by index or
 * in order, with GetFirstRecord followed by repeated GetNextRecord calls that share the wrapped
 * list's CurrentEntry cursor. Reads check each caller field name against the stored definition at
 * the same position.
 */
namespace LorvaVel
{
	internal class WorkingList
	{
		public const int defaultSize = 50;
		public const int maxSize = 2147483647;

		private string m_Name;
		private FieldDefinition[] m_Fields;
		private int m_NumFields;
		private int m_MaxEntries;
		private XComWorkingList m_XComWorkingList = null;
		private MultilingualString m_Strings;

		internal WorkingList(string name, int maxEntries, int maxEntryIncrement, FieldDefinition[] fields, MultilingualString strings)
		{
			m_Name = name;
			m_NumFields = fields.GetLength(0);

			m_Fields = fields;

			// Zero or negative capacity is rejected with message 23 from the supplied strings; the
			// parameter is used here because m_Strings is not assigned yet.
			if (maxEntries <= 0)
			{
				throw new WorkingListLengthException(strings.MString(23));
			}

			m_MaxEntries = maxEntries;
			m_Strings = strings;

			// The XCom field array keeps the same order as the definitions, which is what the
			// positional reads and writes rely on.
			XComField[] xcomFields = new XComField[m_NumFields];
			int index = 0;
			foreach (FieldDefinition field in fields)
			{
				xcomFields[index] = field.XComField;
				index++;
			}

			m_XComWorkingList = new XComWorkingList(name, maxEntries, maxEntryIncrement, xcomFields);
		}

		internal XComWorkingList XComWorkingList
		{
			get
			{
				return m_XComWorkingList;
			}
		}
		public int NumberOfRows
		{
			get
			{
				return m_XComWorkingList.CountEntries;
			}
		}

		//sets field values in the record and adds the record to the worklist

		public bool AddRecord(Field[] fields)
		{
			if (fields == null)
			{
				throw new NullPointerPassedException(m_Strings,
					System.Reflection.MethodBase.GetCurrentMethod().Name);
			}

			XComFieldValue[] xcomFieldValues = new XComFieldValue[m_NumFields];
			// Only the first m_NumFields entries of the caller's array are read, so it must hold
			// at least that many, in definition order.
			for (int i = 0; i < m_NumFields; i++)
			{
				xcomFieldValues[i] = new XComFieldValue(fields[i].Value,
														fields[i].SqlNull,
														fields[i].Definition.IsUnicode());
			}
			return m_XComWorkingList.Add(xcomFieldValues);
		}

		//gets the record at a particular index in the worklist

		public bool GetRecord(int index, Field[] fields)
		{
			if (fields == null)
			{
				throw new NullPointerPassedException(m_Strings,
					System.Reflection.MethodBase.GetCurrentMethod().Name);
			}

			XComFieldValue[] xcomFieldValues = null;
			xcomFieldValues = m_XComWorkingList.Get(index);

			// A null result from the wrapped list is reported as false rather than thrown, and the
			// caller's fields are left unchanged.
			if (xcomFieldValues == null)
			{
				return false;
			}

			int i = 0;
			foreach (XComFieldValue xcomFieldValue in xcomFieldValues)
			{
				// Names are compared with exact, case-sensitive string equality; a mismatch
				// throws, leaving earlier positions already overwritten.
				if (fields[i].Definition.Name != m_Fields[i].Name)
				{
					throw new WorkingListUnexpectedFieldException(m_Strings,
						fields[i].Definition.Name);
				}
				fields[i].Value = xcomFieldValue.Value;
				fields[i].SqlNull = xcomFieldValue.SqlNull;
				i++;
			}
			return true;
		}

		//gets the first record from the worklist

		public bool GetFirstRecord(Field[] fields)
		{
			if (fields == null)
			{
				throw new NullPointerPassedException(m_Strings,
					System.Reflection.MethodBase.GetCurrentMethod().Name);
			}

			XComFieldValue[] xcomFieldValues = null;
			// Resets the shared cursor, so any earlier GetNextRecord progress is discarded.
			m_XComWorkingList.CurrentEntry = 0;

			xcomFieldValues = m_XComWorkingList.Get();

			if (xcomFieldValues == null)
			{
				return false;
			}

			int i = 0;
			foreach (XComFieldValue xcomFieldValue in xcomFieldValues)
			{
				if (fields[i].Definition.Name != m_Fields[i].Name)
				{
					throw new WorkingListUnexpectedFieldException(m_Strings,
						fields[i].Definition.Name);
				}
				fields[i].Value = xcomFieldValue.Value;
				fields[i].SqlNull = xcomFieldValue.SqlNull;
				i++;
			}
			return true;
		}

		//gets the record at the index after the last call to GetFirstRecord()
		//or GetNextRecord()

		public bool GetNextRecord(Field[] fields)
		{
			if (fields == null)
			{
				throw new NullPointerPassedException(m_Strings,
					System.Reflection.MethodBase.GetCurrentMethod().Name);
			}

			XComFieldValue[] xcomFieldValues = null;
			// The cursor moves before reading, so after GetFirstRecord reads entry 0 the first
			// call here reads entry 1; the cursor still advances when the read returns null.
			m_XComWorkingList.CurrentEntry = m_XComWorkingList.CurrentEntry + 1;

			xcomFieldValues = m_XComWorkingList.Get();

			if (xcomFieldValues == null)
			{
				return false;
			}

			int i = 0;
			foreach (XComFieldValue xcomFieldValue in xcomFieldValues)
			{
				if (fields[i].Definition.Name != m_Fields[i].Name)
				{
					throw new WorkingListUnexpectedFieldException(m_Strings,
						fields[i].Definition.Name);
				}
				fields[i].Value = xcomFieldValue.Value;
				fields[i].SqlNull = xcomFieldValue.SqlNull;
				i++;
			}
			return true;
		}

		//clears the worklist

		public void ClearList()
		{
			m_XComWorkingList.Clear();
		}
	}
}
