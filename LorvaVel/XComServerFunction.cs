/*
 * Runs one remote function call over an XCom connection. It sends the caller's outgoing exchange
 * fields and working lists, then the call record, and then reads reply records until the exchange
 * ends. Call drives the whole sequence. The Send helpers serialise fields and list rows into
 * records, splitting them across several records when a buffer limit is reached, and send large
 * character or binary values as separate files. The Get helpers match incoming records back to the
 * caller's exchange fields by name and to working lists by arrival order. The values received are
 * written into the arrays given to the constructor, so a new instance is needed for each call.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace LorvaVel
{
	/// <summary>
	/// Holds the fields, values and working lists for one call. Call writes results back into the
	/// caller's own arrays and list objects rather than into copies.
	/// </summary>
	internal class XComServerFunction
	{
		/// <summary>
		/// Record type codes. Call compares them with the value returned by ReceiveRecord, and the
		/// Send methods use them to build records.
		/// </summary>
		private const int RECORD_END_EXCHANGE = 5;
		private const int RECORD_RETURN_CODE = 16;
		private const int RECORD_BEGIN_EXCHANGE = 20;
		private const int RECORD_ADD_TO_EXCHANGE_LIST = 21;
		private const int RECORD_BEGIN_WORKING_LISTS = 22;
		private const int RECORD_WORKING_LIST = 23;
		private const int RECORD_REPLACE_IN_EXCHANGE_LIST = 57;
		private const int RECORD_WORKING_LIST_X = 129;
		private const int RECORD_SEND_EXCHANGE_LIST = 130;
		private const int RECORD_ADD_TO_EXCHANGE_LIST_X = 131;
		private const int RECORD_LEVEL = 3;

		/// <summary>
		/// Object type numbers used both to build the unique net object names and to look those
		/// objects up in SendWorkingLists.
		/// </summary>
		private const int NET_OBJECT_LIST_DEFINITION = 33;
		private const int NET_OBJECT_LIST_COLUMN = 34;

		/// <summary>
		/// Lists whose ListVersion is at or below this value are vector lists. They are sent and
		/// read with the X list record format, and a ClientToVL400 connection rejects them.
		/// </summary>
		private const int LIST_VERSION_VECTOR = -2;
		/// <summary>
		/// Only checked for ClientToVL400. A list whose EntryLength times CountEntries is over this
		/// throws. For example, 100-byte entries times 321 rows is 32100, which is over 32000.
		/// </summary>
		private const int MAX_STANDARD_LIST_SIZE = 32000;
		/// <summary>
		/// Flush limit for standard list records. A record is sent once EntryLength plus the
		/// buffered length is greater than this value.
		/// </summary>
		private const int MAX_LIST_MESSAGE_DATA_SIZE = 32025;
		/// <summary>
		/// Upper bound on the data length of one X list record. Larger data goes through the buffer
		/// overflow path.
		/// </summary>
		private const int MAX_LIST_X_MESSAGE_DATA_SIZE = 65535;

		/// <summary>
		/// Flag placed on an outgoing X exchange field when the field is Unicode and its type is
		/// sent as NChar.
		/// </summary>
		private const uint UNICODE_MARKER = 32;
		/// <summary>
		/// Passed to XComFileSystem.SendFile so the receiver can tell character (Clob) content from
		/// binary (Blob) content.
		/// </summary>
		private const char SERVER_FILE_CHAR = (char)2;
		private const char SERVER_FILE_BINARY = (char)1;

		private string m_Name;
		private XComField[] m_ExchangeOut;
		private object[] m_ExchangeOutValues;
		private XComField[] m_ExchangeIn;
		private object[] m_ExchangeInValues;
		/// <summary>
		/// True whenever an incoming field array was supplied. On connections other than
		/// ClientToVL400 it is sent as a 1 or 0 character in the call record.
		/// </summary>
		private bool m_ReceiveExchangeList;
		/// <summary>
		/// Indexed by list number. Outgoing lists are sent in array order, and incoming list
		/// records are matched to these entries in the order they arrive.
		/// </summary>
		private XComWorkingList[] m_WorkingLists;
		private MultilingualString m_Strings;
		private Logger m_Log;

		/// <summary>
		/// Stores references only. The incoming values array and working lists passed here are the
		/// same objects that Call later fills with results.
		/// </summary>
		public XComServerFunction(
			string name, 
			XComField[] exchangeOut, 
			object[] exchangeValuesOut, 
			XComField[] exchangeIn, 
			object[] exchangeValuesIn, 
			XComWorkingList[] workingLists, 
			MultilingualString strings,
			Logger log)
		{
			m_Name = name;
			m_ExchangeOut = exchangeOut;
			m_ExchangeOutValues = exchangeValuesOut;
			m_ExchangeIn = exchangeIn;
			m_ExchangeInValues = exchangeValuesIn;
			if (exchangeIn == null) m_ReceiveExchangeList = false;
			else m_ReceiveExchangeList = true;
			m_WorkingLists = workingLists;
			m_Strings = strings;
			m_Log = log;
		}

		/// <summary>
		/// Returns the same array that was passed to the constructor. It holds the values the
		/// server sent back once Call has returned.
		/// </summary>
		public Object[] ExchangeInValues
		{
			get { return m_ExchangeInValues; }
 		}

		/// <summary>
		/// The order is: exchange fields, working lists, the call record, then one transaction.
		/// After that the method loops on incoming records until the exchange is ended.
		/// serverReturnCode keeps its input value unless a return code record arrives.
		/// </summary>
		public void Call(bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, ref string serverReturnCode)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::Call", "Started");
			// Set when an X exchange field is received, so that the END_EXCHANGE record that
			// closes that inner exchange does not end the receive loop.
			bool addToUpdateStarted = false;
			bool exchange256LengthOrGreateDetected = false;
			// The null-conditional compares null with 0, which is false, so a null outgoing array
			// skips the whole exchange-out block.
			if (m_ExchangeOut?.GetLength(0) > 0)
			{
				
				short countNormal = 0;
				short countRdmlX = 0;
				for (int i = 0; i < m_ExchangeOut.GetLength(0); i++)
				{
					if (m_ExchangeOut[i].IsRdmlX) countRdmlX++;
					else
					{
						countNormal++;
						// if this field does not begin with the word "*default" and is longer
						// than 10 bytes then this must be an OK4 or higher OS400 whose non-XCom
						// field names are upto 256 characters long.
						// *DEFAULT cases are caught in the XCom Server.
						if (!exchange256LengthOrGreateDetected && m_ExchangeOut[i].Name.Length > 10) exchange256LengthOrGreateDetected = true ;
					}
				}

				XComRecord begin = new XComRecord((byte)RECORD_BEGIN_EXCHANGE, RECORD_LEVEL, m_Strings, m_Log);
				begin.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, begin);

				// Example: three normal fields where one name has 12 characters gives the X path
				// with a count of 3. Three normal fields with short names use the old per-field
				// record path.
				if (countRdmlX > 0 || exchange256LengthOrGreateDetected)
				{
					SendExchangeFields(connected, connectionType, comms, dataConversion, (short) (countRdmlX + countNormal));
				}
				else
				{
					if (countNormal > 0) SendExchangeFieldsOld(connected, connectionType, comms, dataConversion);
				}
			}

			XComRecord callFunction;
			// VL400 partners get the older call record, which carries no flag for whether exchange
			// values are expected back.
			if (connectionType == ConnectionType.ClientToVL400) callFunction = new XComRecordCallFunctionOld(m_Name, m_Strings, m_Log);
			else callFunction = new XComRecordCallFunction(m_Name, (char)(m_ReceiveExchangeList ? 1 : 0), m_Strings, m_Log);

			// Working lists must reach the server before the call record, because the call record
			// and the transaction that follows trigger the function on the partner.
			SendWorkingLists(connected, connectionType, comms, netObjectManager, dataConversion);

			callFunction.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, callFunction);
			comms.SendTransaction(connected, connectionType, dataConversion);

			// At this point we immediately process records that have been sent back to us
			// Our partner has finished doing all the work and will presumably send back a return code.
			XComRecord incomingRecord = new XComRecord(m_Strings, m_Log);
			short listNumber = 0;
			int recType ;
			bool exchangeEnded = false;
			while (!exchangeEnded)
			{
				// This first call supplies the record type. Each case below then reads the record
				// again with false into an object of the matching record class.
				recType = comms.ReceiveRecord(connected, true, incomingRecord);
				switch (recType)
				{
                    case RECORD_BEGIN_EXCHANGE:
                        comms.ReceiveRecord(connected, false, incomingRecord);
						break;

                    case RECORD_ADD_TO_EXCHANGE_LIST:
                        // The flag passed as false here, and as true in the replace case below, is
                        // the only difference between add and replace. Both update the value by
                        // name through GetExchangeFieldsOld.
                        XComRecordAddToExchangeList added = new XComRecordAddToExchangeList(false, m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, added);
						added.SetFieldAttributesFromBuffer(connectionType, dataConversion);
						GetExchangeFieldsOld(connectionType, dataConversion, added);
						break;

                    case RECORD_REPLACE_IN_EXCHANGE_LIST:
                        XComRecordAddToExchangeList replaced = new XComRecordAddToExchangeList(true, m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, replaced);
						replaced.SetFieldAttributesFromBuffer(connectionType, dataConversion);
						GetExchangeFieldsOld(connectionType, dataConversion, replaced);
						break;

                    case RECORD_SEND_EXCHANGE_LIST:
                        XComRecordSendExchangeList start = new XComRecordSendExchangeList(m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, start);
						break;

                    case RECORD_ADD_TO_EXCHANGE_LIST_X: 
                        XComRecordAddToExchangeListX exchangeField = new XComRecordAddToExchangeListX(m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, exchangeField);
						exchangeField.SetFieldAttributesFromBuffer(connectionType, dataConversion);
						GetExchangeFields(connected, connectionType, comms, dataConversion, exchangeField);
						// Marks an open inner exchange. The next END_EXCHANGE record only clears
						// this flag instead of stopping the loop.
						addToUpdateStarted = true;
						break;

                    case RECORD_BEGIN_WORKING_LISTS: 
                        comms.ReceiveRecord(connected, false, incomingRecord);
						// Clear all the existing rows for all working lists that 
						// are being updated. This is new behaviour. Previously the 
						// server adds to the existing rows if there were rows in the 
						// existing list - even if that list was being added again from the server
						XComWorkingList[] allLists = m_WorkingLists;
						// Every list is cleared, not only those that receive data, and listNumber
						// restarts at 0 so the list records that follow line up with
						// m_WorkingLists from the first entry.
						for (int z=0;z<allLists.Length;z++) allLists[z].Clear();
						listNumber = 0;
						break;

                    case RECORD_WORKING_LIST:
                        XComRecordWorkingList listData = new XComRecordWorkingList(m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, listData);
						GetWorkingListData(connected, connectionType, comms, dataConversion, listData, listNumber);
						// Both standard and X list records advance the same counter. The Nth list
						// record of either kind fills the Nth working list.
						listNumber += 1;
						break;

                    case RECORD_WORKING_LIST_X:
                        XComRecordWorkingListX listDataX = new XComRecordWorkingListX(m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, listDataX);
						GetWorkingListXData(connected, connectionType, comms, dataConversion, listDataX, listNumber);
						listNumber += 1;
						break;

                    case RECORD_RETURN_CODE:
                        XComRecordIOReturnCode rc = new XComRecordIOReturnCode(m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, rc);
						rc.SetFromBuffer(connectionType, dataConversion);
						// If several return code records arrive, the last one wins.
						serverReturnCode = rc.ReturnCode;
						break;

                    case RECORD_END_EXCHANGE:
                        comms.ReceiveRecord(connected, false, incomingRecord);
						// Example sequence: ADD_TO_EXCHANGE_LIST_X sets the flag, then
						// END_EXCHANGE clears it, then a second END_EXCHANGE ends the loop.
						if (addToUpdateStarted) addToUpdateStarted = false;
						else exchangeEnded = true;
						break;
				}
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::Call", "Ended - RC={0}", serverReturnCode);
		}

		/// <summary>
		/// Sends a begin record carrying the field count, then one X record per field with its
		/// overflow continuations. Each Clob or Blob field is followed by a file transfer and its
		/// own transaction, and a final transaction closes the list.
		/// </summary>
		private void SendExchangeFields(
			bool connected,
			ConnectionType connectionType,
			XCom comms,
			XComDataConversion dataConversion,
			short fieldCount)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendExchangeFields", "Started");
			XComRecordSendExchangeList begin = new XComRecordSendExchangeList(-1, 0, fieldCount, m_Strings, m_Log);
			begin.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, begin);

			for (int i = 0; i < m_ExchangeOut.GetLength(0); i++)
			{
				XComField field = m_ExchangeOut[i];
				XComFieldType xcType = field.Type;

				byte[] value;
				// Packed and Signed values are sent in their string form. All other types use the
				// typed conversion based on the field definition.
				if (xcType == XComFieldType.Packed || xcType == XComFieldType.Signed)
					value = dataConversion.GetFieldValueAsString(m_ExchangeOutValues[i]);
				else
					value = dataConversion.GetFieldValue(field, m_ExchangeOutValues[i]);

				int length;
				// The DBCS length is used only for Char or ShortChar DBCS fields when the language
				// is DBCS, on OS400, VL400 or Linux connections, and only when field.Length is
				// positive. Every other case sends the raw byte count.
				if ((xcType == XComFieldType.Char || xcType == XComFieldType.ShortChar) &&
					field.DBCS && dataConversion.LanguageIsDBCS)
				{
					switch(connectionType)
					{
						case ConnectionType.ClientToOS400:
						case ConnectionType.ClientToVL400:
						case ConnectionType.ClientToLinux:
							if (field.Length > 0)
								length = dataConversion.GetEbcdicDbcsLength(value);
							else
								length = value.GetLength(0);
							break;
						default:
							length = value.GetLength(0);
							break;
					}
				}
				else
					length = value.GetLength(0);

				m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendExchangeFields", "Name={0} Info={1,2:X} Type={2,2:X} Len={3} DBCS={4}", field.Name, (int)field.FieldInfo, xcType, length, field.DBCS);			

				// Special case:
				// The XComRecordAddToExchangeListX record cannot deal with longer than 256 character field
				// names.   This was not found earlier because the only way at that time of selecting just 1 field from a file
				// was move the field into a work field (That used to restrict the result to 10 characters).   In Version 11 we introduced
				// the selection of a single field directly from the file and we then discovered that there was a problem with long
				// field names.    The fix for this restriction will take a long time to implement
				// so the immediate workaround is to transmit to the server any Unicode field 
				// as an 64K work Unicode field   and to let the 
				// RDMLXServerFunction deal with positioning the data in yet another work 64K Unicode field.  
				uint addedFlags = 0;
				// Only the local xcType and the flags are changed here. The field definition keeps
				// its own type.
				if (field.IsUnicode())
				{
						addedFlags = UNICODE_MARKER ;
						xcType = XComFieldType.NChar;
				}

				XComRecordAddToExchangeListX addRecord = new XComRecordAddToExchangeListX(field.Name, field.FieldInfo, xcType, addedFlags, length, value, field.DBCS, m_Strings, m_Log);
				addRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, addRecord);
				// The record is sent again for as long as the record reports overflow data left
				// after buffering. The loop does not stop until Overflow reaches zero.
				while (addRecord.Overflow > 0)
				{
					addRecord.BufferOverflow(connected);
					comms.SendRecord(connected, addRecord);
				}

				// Big char fields LBLOBS
				char file ;
				// For these types the exchange value is treated as a local file path. The record
				// above carries the field, and the file content follows as a separate transfer.
				if (xcType == XComFieldType.Clob)
				{
					file = SERVER_FILE_CHAR;
				}
				else if (xcType == XComFieldType.Blob)
				{ 
					file = SERVER_FILE_BINARY;
				}
				else
				{
					// Fields of any other type need no file transfer, so the loop moves on to the
					// next field.
					continue;
				}

				XComFileSystem.SendFile(connected, connectionType, comms, dataConversion, (string)m_ExchangeOutValues[i], Path.GetFileName((string)m_ExchangeOutValues[i]), file, m_Strings, m_Log);
				comms.SendTransaction(connected, connectionType, dataConversion);
			}
			// This closing transaction is sent even when the last field already ended with its own
			// file transaction.
			comms.SendTransaction(connected, connectionType, dataConversion);
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendExchangeFields", "Ended");
		}

		/// <summary>
		/// Buffers every non-RdmlX field in the older add-to-exchange-list record format and sends
		/// the records in a single transaction. Call only uses this when there are no RdmlX fields
		/// and no long names.
		/// </summary>
		private void SendExchangeFieldsOld(
			bool connected,
			ConnectionType connectionType,
			XCom comms,
			XComDataConversion dataConversion)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendExchangeFieldsOld", "Started");
			for (int i = 0; i < m_ExchangeOut.GetLength(0); i++)
			{
				if (!m_ExchangeOut[i].IsRdmlX)
				{
					XComField field = m_ExchangeOut[i];
					m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendExchangeFieldsOld", "Name={0} Info={1,2:X} Type={2,2:X} Len={3} DBCS={4}", field.Name, (int)field.FieldInfo, field.Type, field.Length, field.DBCS);			
					XComRecordAddToExchangeList addRecord = new XComRecordAddToExchangeList(false, m_Strings, m_Log);
					// Both flags are false, which is the same value state for every field sent
					// through this path.
					XComFieldValue value = new XComFieldValue(m_ExchangeOutValues[i], false, false);
					addRecord.BufferRecordData(connected, connectionType, dataConversion, field, value);
					comms.SendRecord(connected, addRecord);
				}
			}
			comms.SendTransaction(connected, connectionType, dataConversion);
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendExchangeFieldsOld", "Ended");
		}

		/// <summary>
		/// Matching ignores case, and only the first field with that name is updated. If no name
		/// matches, no value changes and the log shows Ix equal to Total.
		/// </summary>
		private void GetExchangeFieldsOld(
			ConnectionType connectionType, 
			XComDataConversion dataConversion, 
			XComRecordAddToExchangeList record)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetExchangeFieldsOld", "Started");
			// Throws if m_ExchangeIn is null, so the server should only send these records when an
			// incoming array was supplied.
			int count = m_ExchangeIn.GetLength(0);
			int i = 0;
			for (; i < count; i++)
			{
				m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetExchangeFieldsOld", "Ended - Name1=<{0}> Name2=<{1}>", m_ExchangeIn[i].Name, record.Name);
				if (String.Compare(m_ExchangeIn[i].Name, record.Name, true) == 0)
				{
					record.SetDataFromBuffer(connectionType, dataConversion, m_ExchangeIn[i]);
					m_ExchangeInValues[i] = record.Value;
					break;
				}
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetExchangeFieldsOld", "Ended - Name={0} Ix={1} Total={2}", record.Name, i, count);
		}

		/// <summary>
		/// Uses the same name matching as GetExchangeFieldsOld. A matched Clob or Blob field then
		/// reads the file transfer that follows it from the connection.
		/// </summary>
		private void GetExchangeFields(
			bool connected,
			ConnectionType connectionType,
			XCom comms,
			XComDataConversion dataConversion, 
			XComRecordAddToExchangeListX record)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetExchangeFields", "Started");
			int count = m_ExchangeIn.GetLength(0);
			int i = 0;
			for (; i < count; i++)
			{
				if (String.Compare(m_ExchangeIn[i].Name, record.Name, true) == 0)
				{
					record.SetDataFromBuffer(connectionType, dataConversion, m_ExchangeIn[i]);
					m_ExchangeInValues[i] = record.Value;

					if (m_ExchangeIn[i].Type == XComFieldType.Clob || m_ExchangeIn[i].Type == XComFieldType.Blob)
					{
						// Here we are waiting to see the big character value arriving at the client.  Once in we store
						// that in the client and then provide the file name to the called function.
						m_ExchangeInValues[i] = XComFileSystem.ReceiveFile(connected, connectionType, comms, dataConversion, m_Strings, m_Log);
					}

					break;
				}
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetExchangeFields", "Ended - Name={0} Ix={1} Total={2}", record.Name, i, count);
		}

		/// <summary>
		/// Sends a begin record, then validates each list in array order. It sends the net object
		/// definition, column and activation records where the connection type calls for them, and
		/// then the rows. listNumber is both the list's position here and part of its unique net
		/// object name.
		/// </summary>
		private void SendWorkingLists(
			bool connected,
			ConnectionType connectionType,
			XCom comms,
			XComNetObjectManager netObjectManager,
			XComDataConversion dataConversion)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendWorkingLists", "Started");

			short listNumber = 0;
			XComRecord workingLists = new XComRecord((byte)RECORD_BEGIN_WORKING_LISTS, RECORD_LEVEL, m_Strings, m_Log);
			workingLists.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, workingLists);

			XComWorkingList[] lists = m_WorkingLists;
			for (int i = 0; i < lists.Length; i++)
			{
				XComWorkingList list = lists[i];
				// A vector list cannot be sent to VL400, so the whole call stops with an exception
				// before any of the list's rows are written.
				if (connectionType == ConnectionType.ClientToVL400 && list.ListVersion <= LIST_VERSION_VECTOR)
				{
					m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendWorkingLists", "Name={0}", list.Name);
					throw new XComIncompatibleVectorException(m_Strings);
				}
				if (list.ListVersion > LIST_VERSION_VECTOR && connectionType == ConnectionType.ClientToVL400)
				{
					if (list.EntryLength * list.CountEntries > MAX_STANDARD_LIST_SIZE)
						throw new XComListOversizedListException(m_Strings, list.Name);
				}
				else
				{
					// ClientToOS400, and any type not listed here, sends no definition or
					// activation records and goes straight to the row data.
					switch(connectionType)
					{
						case ConnectionType.ClientToOther:
						case ConnectionType.ClientToVL400:
						case ConnectionType.ClientToUnknown:
						case ConnectionType.ClientToWindows:
						case ConnectionType.ClientToLinux:
							bool found = false;
							// Example: function "FN1" with list number 0 gives "FN1.33.0.0.0". The
							// column lookup below uses 34 in place of 33.
							string uniqueName = string.Format("{0}.{1}.0.{2}.0", m_Name, NET_OBJECT_LIST_DEFINITION, listNumber);
							// The definition record is only sent when the lookup reports found.
							// The activation record is sent either way.
							XComNetObject netObjectWorkingList = netObjectManager.LocateNetObjectByName(NET_OBJECT_LIST_DEFINITION, uniqueName, 0, 0, 0, ref found);
							if (found)
							{
								XComRecordNetObjectWorkingList workingListDef = new XComRecordNetObjectWorkingList(netObjectWorkingList.ObjectId, netObjectWorkingList.LinkedObjectId, uniqueName, list.ListVersion, list.Name, 'W', list.EntryLength, list.MaxEntries, list.CountEntries, list.CurrentEntry, list.FieldCount, (short)list.PageSize, m_Strings, m_Log);
								workingListDef.BufferRecord(connected, connectionType, dataConversion);
								comms.SendRecord(connected, workingListDef);
							}
							uniqueName = string.Format("{0}.{1}.0.{2}.0", m_Name, NET_OBJECT_LIST_COLUMN, listNumber);
							// found is reused. This lookup is keyed to the working list object's
							// ObjectId and Sequence, so the columns belong to that definition.
							XComNetObject netObjectColumns = netObjectManager.LocateNetObjectByName(NET_OBJECT_LIST_COLUMN, uniqueName, 0, netObjectWorkingList.ObjectId, netObjectWorkingList.Sequence, ref found);
							if (found)
							{
								XComRecordNetObjectWorkingListColumns workingListColumns = new XComRecordNetObjectWorkingListColumns(netObjectColumns.ObjectId, netObjectColumns.LinkedObjectId, uniqueName, list.Fields, m_Strings, m_Log);
								workingListColumns.BufferRecord(connected, connectionType, dataConversion);
								comms.SendRecord(connected, workingListColumns);
							}
							XComRecordActivateWorkingList listActivation = new XComRecordActivateWorkingList(listNumber, netObjectWorkingList.ObjectId, m_Strings, m_Log);
							listActivation.BufferRecord(connected, connectionType, dataConversion);
							comms.SendRecord(connected, listActivation);
							break;
					}
				}

				// The vector version selects the X row format, which can split single fields
				// across records. Other lists use the standard record.
				if (list.ListVersion <= LIST_VERSION_VECTOR)
				  SendWorkingListXData(connected, connectionType, comms, dataConversion, list);
				else
				  SendWorkingListData(connected, connectionType, comms, dataConversion, list);
				listNumber += 1;
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendWorkingLists", "Ended");
		}

		/// <summary>
		/// Buffers the fields of each row in turn and adds up the buffered length. After a whole
		/// row, if the entry length plus that total would pass 32025, the record is sent and the
		/// buffer is reset. Any remaining rows are sent at the end.
		/// </summary>
		private void SendWorkingListData(
			bool connected,
			ConnectionType connectionType,
			XCom comms,
			XComDataConversion dataConversion,
			XComWorkingList list)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendWorkingListData", "Started");
			bool someoneAdded = true;
			XComRecordWorkingList lists = new XComRecordWorkingList((short) list.EntryLength, (short) list.CountEntries, m_Strings, m_Log);
			int length = lists.BufferRecordHeader(connected, connectionType, dataConversion);

			XComField[] fields = list.Fields;
			for (int j = 0; j < list.CountEntries; j++)
			{
				XComFieldValue[] fieldValues = list.Get(j);
				for (int k = 0; k < fields.Length; k++)
				{
					someoneAdded = true;	// signal that we have something to send
					// BufferRecordData returns the number of bytes added. Adding it to length
					// gives the running size of the staged record.
					length = lists.BufferRecordData(connected, connectionType, dataConversion, fields[k], fieldValues[k]) + length;
				}
				// The check is made only between rows, so a row is never split. Example:
				// EntryLength 1000 with 31100 buffered gives 32100, which is over 32025, so the
				// record is flushed.
				if (list.EntryLength + length > MAX_LIST_MESSAGE_DATA_SIZE)
				{
					lists.BufferRecord(connected, connectionType, dataConversion);
					comms.SendRecord(connected, lists);
					someoneAdded = false;	// we don't really need to send it
					length = lists.BufferReset(); // clear the staging buffer
				}
			}

			// If the list has no rows, this still sends one record carrying just the header.
			if (someoneAdded)
			{
				lists.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, lists);
			}

			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendWorkingListData", "Ended");
		}

		/// <summary>
		/// Works field by field, not row by row. Each field is buffered, retried once after a flush
		/// if it does not fit, and moved into overflow records when the running length would pass
		/// 65535. Non-empty Clob or Blob values close the current record and then send their file.
		/// </summary>
		private void SendWorkingListXData(
			bool connected,
			ConnectionType connectionType,
			XCom comms,
			XComDataConversion dataConversion,
			XComWorkingList list)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendWorkingListXData", "Started");
			bool someoneAdded = true;
			XComRecordWorkingListX lists = new XComRecordWorkingListX(list.CountEntries, m_Strings, m_Log);
			int length = lists.BufferRecordHeader(connected, connectionType, dataConversion);

			XComField[] fields = list.Fields;
			for (int j = 0; j < list.CountEntries; j++)
			{
				XComFieldValue[] fieldValues = list.Get(j);
				for (int k = 0; k < fields.Length; k++)
				{
					someoneAdded = true;	// signal that we have something to send
					int nextLength = lists.BufferRecordData(connected, connectionType, dataConversion, fields[k], fieldValues[k]);
					// A negative result means the field did not fit. The method flushes the buffer
					// and tries once more, and it throws if the field still does not fit into an
					// empty buffer.
					if (nextLength < 0)
					{
						m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendWorkingListXData", "No space <{0}> in buffer for field <{1}>. Flushing buffer & trying again.", nextLength, fields[k].Name);
						lists.BufferRecord(connected, connectionType, dataConversion);
						comms.SendRecord(connected, lists);
						length = lists.BufferReset(); // clear the staging buffer
						nextLength = lists.BufferRecordData(connected, connectionType, dataConversion, fields[k], fieldValues[k]);
						if (nextLength < 0)
						{
							m_Log.Log(LogLevel.Error, "LorvaVel::XComServerFunction::SendWorkingListXData", "Just can't fit {0} into buffer. Name={1} Type={2} DBCS={3} Len={4} State={5:X} Value={6}", nextLength, fields[k].Name, fields[k].Type, fields[k].DBCS, fields[k].Length, fieldValues[k].State, fieldValues[k].Value);
							throw new CommsBufferOverflowException(string.Format(m_Strings.MString(26), fields[k].Name)); // there are elements too large to fit into the buffer
						}
					}
					// The running length is only moved into overflow when it is above 7. This
					// keeps a record that holds only its start from being sent empty.
					if (length > 7 && nextLength + length > MAX_LIST_X_MESSAGE_DATA_SIZE)
					{
						lists.PrepareBufferOverflow(length);	// start the record buffer and go overflow
						lists.BufferRecord(connected, connectionType, dataConversion);
						comms.SendRecord(connected, lists);
						length = lists.UseBufferOverflow();
					}
					else
					    length = nextLength + length;
					// This is reached when the else branch added a large field to a nearly empty
					// buffer. The data is sent as a full 65535 record plus its overflow record,
					// and then buffering starts again.
					if (length > MAX_LIST_X_MESSAGE_DATA_SIZE)
					{
						m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendWorkingListXData", "Handling long char field. Name={0}, Len={1}", fields[k].Name, fields[k].GetDataLength(fieldValues[k].Value));
						lists.PrepareBufferOverflow(MAX_LIST_X_MESSAGE_DATA_SIZE); // max possible length within a record
						lists.BufferRecord(connected, connectionType, dataConversion);
						comms.SendRecord(connected, lists);
						lists.UseBufferOverflow();
						lists.BufferRecord(connected, connectionType, dataConversion);
						comms.SendRecord(connected, lists);
						length = lists.BufferReset(); // clear the staging buffer
						someoneAdded = false;
					}
					if (fields[k].Type == XComFieldType.Blob || fields[k].Type == XComFieldType.Clob)
					{
						// The value is cast to string, so list values of these types are expected
						// to be file paths. Null or empty values send no file.
						if (!fieldValues[k].SqlNull && !String.IsNullOrEmpty((string) fieldValues[k].Value))
						{
							// We must complete the current working list, if this type of data is found
							lists.BufferRecord(connected, connectionType, dataConversion);
							comms.SendRecord(connected, lists);
							length = lists.BufferReset(); // clear the staging buffer
							someoneAdded = false;

							// DBLOB/BBLOBs DBLOBS BBLOBS
						char file ;
						if (fields[k].Type == XComFieldType.Clob)
						{
							file = SERVER_FILE_CHAR;
						}
							else
							{ 
								file = SERVER_FILE_BINARY;
							}

							// The file name sent is only the last part of the path. The full path
							// is used to read the content.
							XComFileSystem.SendFile(connected, connectionType, comms, dataConversion, (string) fieldValues[k].Value, Path.GetFileName((string) fieldValues[k].Value), file, m_Strings, m_Log);
							comms.SendTransaction(connected, connectionType, dataConversion);
						}
					}
				}
			}

			if (someoneAdded)
			{
				lists.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, lists);
			}

			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::SendWorkingListXData", "Ended");
		}

		/// <summary>
		/// Reads the standard list record for the list at listNumber, appends one row per entry,
		/// and when a row fills the record, receives the next record into the same object. It uses
		/// the same 32025 limit as SendWorkingListData, so the record boundaries line up with the
		/// sender's.
		/// </summary>
		private void GetWorkingListData(
			bool connected,
			ConnectionType connectionType,
			XCom comms,
			XComDataConversion dataConversion,
			XComRecordWorkingList record,
			short listNumber)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetWorkingListData", "Started");
			XComWorkingList dest = m_WorkingLists[listNumber];
			// The running length starts from 25 and goes back to 25 after each new record,
			// matching how the send side counts its header.
			int length = 25;
			record.SetHeaderFromBuffer(connectionType, dataConversion);
			XComField[] fields = dest.Fields;
			for (int i = 0; i < record.CountEntries; i++)
			{
				XComFieldValue[] fieldValues = new XComFieldValue[dest.FieldCount];
				for (int j = 0; j < fields.Length; j++)
				{
					fieldValues[j] = new XComFieldValue();
					length = record.GetNextFieldFromBuffer(connectionType, dataConversion, fields[j], fieldValues[j]) + length;
				}
				dest.Add(fieldValues);
				// No further record is read after the last entry, since none is expected. Example:
				// 10 entries whose limit is reached on entry 10 read nothing more.
				if (dest.EntryLength + length > MAX_LIST_MESSAGE_DATA_SIZE
					&& i != (record.CountEntries - 1))
				{
					m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetWorkingListData", "Working List <{0}> split over more than 1 record", dest.Name);
					record.BufferReset();
					comms.ReceiveRecord(connected, false, record);
					length = 25;
				}
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetWorkingListData", "Ended");
		}

		/// <summary>
		/// Reads X list rows field by field. It fetches a new record when the running length
		/// reaches the record's length, merges split long character values, and replaces non-null
		/// Clob or Blob values with the file received from the connection.
		/// </summary>
		private void GetWorkingListXData(
			bool connected,
			ConnectionType connectionType,
			XCom comms,
			XComDataConversion dataConversion,
			XComRecordWorkingListX record,
			short listNumber)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetWorkingListXData", "Started");
			XComWorkingList dest = m_WorkingLists[listNumber];
			// The running length starts from 7 and goes back to 7 after each new record. When it
			// reaches record.Length, the next record is read before the field is decoded.
			int length = 7;
			record.SetHeaderFromBuffer();
			XComField[] fields = dest.Fields;
			for (int i = 0; i < record.CountEntries; i++)
			{
				XComFieldValue[] fieldValues = new XComFieldValue[dest.FieldCount];
				for (int j = 0; j < fields.Length; j++)
				{
					if (length >= record.Length)
					{
						m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetWorkingListXData", "Working List <{0}> split over more than 1 record", dest.Name);
						record.BufferReset();
						comms.ReceiveRecord(connected, false, record);
						length = 7;
					}
					// If this record is a char field describing a longer than 255 character string it will be split into two.   If this
					// happens then merge the value into the current record - the first half - before reading the field
					// from the buffer.
					XComField field = fields[j];
					XComFieldType fieldType = field.Type;
					if (fieldType == XComFieldType.Char)
					{
						// Is this the start of a "split" record   (or a short one ?)
						if (record.IsIncompleteString())
						{
							XComRecordWorkingListX charRecordLast = new XComRecordWorkingListX(m_Strings, m_Log);
							m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetWorkingListXData", "Attempting to retrieve 2nd part of long char field <{0}>", field.Name);
							comms.ReceiveRecord(connected, false, charRecordLast);
							// The second part is read into a new record and merged into the
							// current one, so GetNextFieldFromBuffer then sees the whole value.
							record.Merge(charRecordLast);
						}
					}
					fieldValues[j] = new XComFieldValue();
					length = record.GetNextFieldFromBuffer(connectionType, dataConversion, field, fieldValues[j]) + length;

					if (fieldType == XComFieldType.Clob || fieldType == XComFieldType.Blob)
					{
						// A SqlNull large value has no file following it on the connection, so
						// nothing is read for it.
						if (!fieldValues[j].SqlNull)
						{
							// If the working list had a big character/binary in it then the client omits the file name in the record on
							// the wire.   Rather we return back the file name we generated. 
							fieldValues[j].Value = XComFileSystem.ReceiveFile(connected, connectionType, comms, dataConversion, m_Strings,
								m_Log);
						}
					}
				}
				// Rows are appended after the list was cleared on BEGIN_WORKING_LISTS, so the list
				// ends up holding only the rows from this reply.
				dest.Add(fieldValues);
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComServerFunction::GetWorkingListXData", "Ended");
		}
	}
}
