using System;
using System.Collections.Generic;
using System.Text;

namespace LorvaVel
{
	/// <summary>
	/// The rest of XComFile: its constructor and the merge of a statement's field lists.
	/// </summary>
	internal partial class XComFile
	{
		public XComFile(string identifier, string physicalFileIdentifier, string logStampFunctionName, Encoding encoding, MultilingualString strings, Logger log)
		{
			m_Name = identifier;
			m_PhysicalFileName = physicalFileIdentifier;
			m_LogStampFunctionName = logStampFunctionName;
			m_Encoding = encoding;
			m_Strings = strings;
			m_Log = log;
			m_Fields = new List<XComField>();
			m_LiteralFields = new List<XComField>();
			m_VectorNumbers = new Dictionary<string, short>();
			m_TempVectorNumbers = new Dictionary<string, short>();
			m_DBMDefinitions = new Dictionary<string, XComNetObject>();
			// Statement keys count from 1; function sequence 0 means no definition was sent yet.
			m_Sequence = 1;
			m_FunctionSequence = 0;
			m_ReturnCode = "";
			m_OverrideFile = "";
			// Whole-number literals with fewer digits than these fit an Integer 4 or an Integer 8.
			m_MaxIntegerLength = 10;
			m_MaxLongLength = 19;
			// Vector 0 is the relative record number: the statements give 0 as its vector and
			// send and read it under this name.
			AddField(new XComField("LopnRrno", (char) XComFieldType.Packed, false, ' ', 15, 0, false, false, false, 0, false));
		}

		/// <summary>
		/// Merges the requested, key and where fields into one vector list in that order. A name
		/// given twice keeps its first place and takes the later value, so key and where values win.
		/// </summary>
		private void ConsolidateFieldList(string[] fieldNames, XComFieldValue[] fieldValues, string[] keyFieldNames, XComFieldValue[] keyFieldValues, string[] whereFieldNames, XComFieldValue[] whereFieldValues, ref string[] mergedFieldNames, ref XComFieldValue[] mergedFieldValues)
		{
			List<string> names = new List<string>();
			List<XComFieldValue> values = new List<XComFieldValue>();
			Merge(names, values, fieldNames, fieldValues);
			Merge(names, values, keyFieldNames, keyFieldValues);
			Merge(names, values, whereFieldNames, whereFieldValues);
			mergedFieldNames = names.ToArray();
			mergedFieldValues = values.ToArray();
		}

		private static void Merge(List<string> names, List<XComFieldValue> values, string[] addNames, XComFieldValue[] addValues)
		{
			if (addNames == null)
				return;
			for (int i = 0; i < addNames.Length; i++)
			{
				int index = names.IndexOf(addNames[i]);
				if (index < 0)
				{
					names.Add(addNames[i]);
					values.Add(addValues[i]);
				}
				else
					values[index] = addValues[i];
			}
		}
	}
}
