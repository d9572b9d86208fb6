/*
 * Runs insert, delete, update, fetch, select and close requests for one database file by
 * exchanging typed records with a remote IO server through XCom. It keeps a list of field
 * definitions, each with a numeric vector number. For each request it sends the function and field
 * definitions again only after the field set has changed, reuses a statement (DBM) definition
 * cached under a key built from the request's shape, and sends vector-number lists, an optional
 * WHERE definition, activation records and the field values. It then calls the IO module and reads
 * the responses into caller-supplied DataTables, with the relative record number going to m_RRNO
 * and the return code and cursor id kept for later calls. WHERE literals become temporary literal
 * fields so they travel like ordinary field values, and m_Locked makes AddField wait while a
 * request that can carry WHERE data is running.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;
using System.IO;
using System.Globalization;

namespace LorvaVel
{
	internal partial class XComFile
	{
		/// <summary>
		/// Part of every net object key built here; for a file named EMP the function key is
		/// "EMP.35.0.1.0".
		/// </summary>
		private string m_Name;
		/// <summary>
		/// Passed into every DBM definition record, next to the logical name.
		/// </summary>
		private string m_PhysicalFileName;
		/// <summary>
		/// Numbers DBM statement objects: it goes into each new DBM key and record, and is
		/// incremented after each one is sent, including in Close.
		/// </summary>
		private int m_Sequence;
		/// <summary>
		/// Counts function definitions sent: SendFunctionDefinition pre-increments it each time the
		/// field set is resent, and Close does nothing while it is still 0.
		/// </summary>
		private int m_FunctionSequence;
		/// <summary>
		/// Every field known to this file, literal fields included; code throughout indexes this
		/// list by vector number, so an entry's position has to equal the number mapped to its
		/// name.
		/// </summary>
		private List<XComField> m_Fields;
		/// <summary>
		/// Literal fields created from WHERE literals; FindLiteralField searches only this list
		/// when looking for one to reuse.
		/// </summary>
		private List<XComField> m_LiteralFields;
		/// <summary>
		/// Counts literal fields added; it forms the suffix of each new literal name, and the
		/// request methods reset Misc through CleanTempFields only when it is above 0.
		/// </summary>
		private short m_LiteralFieldCount;
		/// <summary>
		/// Field name to vector number; AddField and AddLiteralField assign m_MaxVectorNumber and
		/// then increment it, so numbers follow the order in which fields were added.
		/// </summary>
		private Dictionary<string,short> m_VectorNumbers;
		/// <summary>
		/// Second lookup, tried after m_VectorNumbers when resolving WHERE, vector list and
		/// where-key names; each WHERE-bearing request replaces it with a new empty dictionary.
		/// </summary>
		private Dictionary<string,short> m_TempVectorNumbers;
		/// <summary>
		/// Next vector number to hand out.
		/// </summary>
		private short m_MaxVectorNumber;
		/// <summary>
		/// Set once any added field reports IsRdmlX and never cleared here; it is sent in the
		/// function definition and decides the field types ConvertWhereData builds for numeric
		/// literals.
		/// </summary>
		private bool m_Rdmlx;
		private System.Data.DataTable m_Table;
		/// <summary>
		/// Incremented once for each row that ReceiveVectorList or ReceiveVectorListForSelect
		/// parses.
		/// </summary>
		private int m_NumRows;
		/// <summary>
		/// Taken from the latest IO module response and sent back in each following call record, so
		/// a select's repeated calls and its close go to the same cursor.
		/// </summary>
		private short m_CursorId;
		/// <summary>
		/// Set from every type 71 response; Select keeps looping while it is "OK" and treats "ER"
		/// specially when closing.
		/// </summary>
		private string m_ReturnCode;
		/// <summary>
		/// Sent in every IO module call record.
		/// </summary>
		private int m_BlockSize;
		/// <summary>
		/// Sent in every IO module call record, next to the block size.
		/// </summary>
		private int m_SelectLimit;
		/// <summary>
		/// Reset to 0 at the start of each request and set when a LopnRrno value arrives in
		/// ReceiveVectorList; the request methods return it.
		/// </summary>
		private long m_RRNO;
		/// <summary>
		/// Passed into every DBM definition record.
		/// </summary>
		private string m_OverrideFile;
		/// <summary>
		/// Sent as the function name in each function definition record.
		/// </summary>
		private string m_LogStampFunctionName;
		private Encoding m_Encoding;
		/// <summary>
		/// Only when this is true are type 81 error lists turned into state rows, and then only for
		/// actions 120 and 70.
		/// </summary>
		private bool m_MarkInvalidFields;
		/// <summary>
		/// Character-count limit in ConvertWhereData: a whole-number literal shorter than this is
		/// sent as an int.
		/// </summary>
		private short m_MaxIntegerLength;
		/// <summary>
		/// Character-count limit in ConvertWhereData: a whole-number literal shorter than this, but
		/// not shorter than m_MaxIntegerLength, is sent as a long.
		/// </summary>
		private short m_MaxLongLength;
		/// <summary>
		/// DBM net objects cached by statement key, so a request with the same shape reuses its
		/// definition instead of sending a new DBM record.
		/// </summary>
		private Dictionary<string,XComNetObject> m_DBMDefinitions;
		/// <summary>
		/// False after any new field is added; SendFunctionDefinition then sends a new function and
		/// field definition and sets it back to true.
		/// </summary>
		private bool m_Synchronized;
		/// <summary>
		/// True while a WHERE-capable Delete, the keyed Fetch or Select runs; AddField polls it
		/// every 500 ms before changing the field lists.
		/// </summary>
		private bool m_Locked;
		/// <summary>
		/// Source of the message text for thrown exceptions; entry 28 is formatted with an unknown
		/// field name.
		/// </summary>
		private MultilingualString m_Strings;
		private Logger m_Log;
		
		/// <summary>
		/// Logical file name; changing it changes the keys of net objects built later.
		/// </summary>
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}
		
		public string PhysicalFileName
		{
			get
			{
				return m_PhysicalFileName;
			}
			set
			{
				m_PhysicalFileName = value;
			}
		}
		
		/// <summary>
		/// Block size passed through unchanged in every call record that CallIOModule sends.
		/// </summary>
		public int BlockSize
		{
			get
			{
				return m_BlockSize;
			}
			set
			{
				m_BlockSize = value;
			}
		}
		
		/// <summary>
		/// Row limit passed through unchanged in every call record that CallIOModule sends.
		/// </summary>
		public int SelectLimit
		{
			get
			{
				return m_SelectLimit;
			}
			set
			{
				m_SelectLimit = value;
			}
		}
		
		/// <summary>
		/// Override file name copied into each DBM definition record when that record is built.
		/// </summary>
		public string OverrideFile
		{
			get
			{
				return m_OverrideFile;
			}
			set
			{
				m_OverrideFile = value;
			}
		}
		
		/// <summary>
		/// Return code of the latest IO module response, or whatever a caller last set.
		/// </summary>
		public string ReturnCode
		{
			get
			{
				return m_ReturnCode;
			}
			set
			{
				m_ReturnCode = value;
			}
		}
		
		/// <summary>
		/// When true, field error lists from asynchronous insert and update blocks are recorded as
		/// rows of the states table.
		/// </summary>
		public bool MarkInvalidFields
		{
			// The MarshalAs U1 attributes make the bool cross an interop boundary as a single
			// byte.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_MarkInvalidFields;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_MarkInvalidFields = value;
			}
		}
		
		/// <summary>
		/// Registers a field with the next free vector number. A name already registered is
		/// ignored, so adding the same field twice leaves the numbering unchanged.
		/// </summary>
		public void AddField(XComField field)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::AddField", "Started", new object[0]);
			// Waits while a WHERE-bearing request is running, because ConvertWhereData adds
			// literal fields and the request then resolves names against these same lists.
			if (m_Locked)
			{
				do
				{
					Thread.Sleep(500);
				} while (m_Locked);
			}
			short vectorNumber;
			// Duplicate names fall through, so the first definition registered under a name is the
			// one kept.
			if (!m_VectorNumbers.TryGetValue(field.Name, out vectorNumber))
			{
				m_Fields.Add(field);
				// The vector number is assigned before the counter moves on: with the counter at
				// 4, this field gets 4 and the next one 5.
				m_VectorNumbers.Add(field.Name, m_MaxVectorNumber);
				m_MaxVectorNumber = (short) (m_MaxVectorNumber + 1);
				// One RDMLX field is enough to mark the whole file as RDMLX for later function
				// definitions and literal typing.
				if (field.IsRdmlX)
				{
					m_Rdmlx = true;
				}
				// Forces the next request to send a new function and field definition that
				// includes this field.
				m_Synchronized = false;
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::AddField", "Ended - Name={0}", new object[]{field.Name});
		}
		
		/// <summary>
		/// Sends a close request (action 20) for the file. It builds a fresh DBM close definition,
		/// activates the function and the DBM, and calls the IO module without result tables.
		/// </summary>
		internal void Close([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Close", "Started", new object[0]);
			string functionKey;
			bool created = false;
			// Nothing is sent unless a function definition has gone out at least once.
			if (m_FunctionSequence != 0)
			{
				// The function key here always uses sequence 1, not the current
				// m_FunctionSequence.
				functionKey = string.Format("{0}.{1}.0.{2}.0", m_Name, (short) 35, (short) 1);
				XComNetObject functionNetObject = netObjectManager.LocateNetObjectByName(35, functionKey, 1, 0, 0, ref created);
				// The DBM key joins the function object id, the name, type 37 and m_Sequence; for
				// function object id 5, file EMP and sequence 3 it is "5.EMP.37.3.0.0".
				string dbmKey = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) 37, (short) m_Sequence});
				XComNetObject dbmNetObject = netObjectManager.LocateNetObjectByName(37, dbmKey, (uint) m_Sequence, functionNetObject.ObjectId, functionNetObject.Sequence, ref created);
				// A close definition is built on every call and is not stored in m_DBMDefinitions.
				XComRecordNetObjectDbm dbmRecord = XComRecordNetObjectDbm.CreateInstanceForClose(dbmNetObject.ObjectId, dbmNetObject.LinkedObjectId, dbmKey, m_Name, m_PhysicalFileName, 20, (short) m_Sequence, m_OverrideFile, m_Strings, m_Log);
				dbmRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, dbmRecord);
				// Moves on so the next DBM definition gets a new sequence and key.
				m_Sequence++;
				// Type 67 activates the function object and type 68 the DBM object; both are sent
				// before the IO module is called.
				XComRecordActivate activateFunctionRecord = new XComRecordActivate(67, functionNetObject.ObjectId, (short) functionNetObject.Sequence, m_Strings, m_Log);
				activateFunctionRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, activateFunctionRecord);
				XComRecordActivate activateDbmRecord = new XComRecordActivate(68, dbmNetObject.ObjectId, (short) dbmNetObject.Sequence, m_Strings, m_Log);
				activateDbmRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, activateDbmRecord);
				// Null result tables are enough here only while the server returns no type 128
				// vector record for a close.
				CallIOModule(connected, connectionType, comms, dataConversion, 20, functionNetObject.ObjectId, dbmNetObject.ObjectId, null, null);
				m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Close", "Ended", new object[0]);
			}
		}
		
		/// <summary>
		/// Inserts one record from fieldNames and fieldValues. It reuses or sends the insert DBM
		/// definition, sends vector numbers and values, calls the IO module, and returns the
		/// relative record number reported back, or 0 if none was.
		/// </summary>
		internal long Insert([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, short action, string[] fieldNames, XComFieldValue[] fieldValues, [MarshalAs(UnmanagedType.U1)] bool returnRRNO, [MarshalAs(UnmanagedType.U1)] bool validateOnly, DataTable resultTable, DataTable resultTableStates)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Insert", "Started", new object[0]);
			//Reset the relative record number at the start
			m_RRNO = 0;
			// Has to run before the DBM lookup: it resends the definitions when fields were added,
			// and its object id becomes part of any new DBM key.
			XComNetObject functionNetObject = this.SendFunctionDefinition(connected, connectionType, comms, netObjectManager, dataConversion);
			// Throws if any field name has not been registered, before anything else is sent for
			// the statement.
			string dbmKey = this.GenerateStatementKeyForInsert(fieldNames, returnRRNO, validateOnly);
			XComNetObject dbmNetObject;
			string key;
			bool created = false;
			XComRecordNetObjectDbm dbmRecord;
			// A statement already seen reuses its DBM object and sends no definition record.
			if (!m_DBMDefinitions.TryGetValue(dbmKey, out dbmNetObject))
			{
				// The new DBM object is linked to the current function object and numbered by
				// m_Sequence.
				key = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) 37, (short) m_Sequence});
				dbmNetObject = netObjectManager.LocateNetObjectByName(37, key, (uint) m_Sequence, functionNetObject.ObjectId, functionNetObject.Sequence, ref created);
				dbmRecord = XComRecordNetObjectDbm.CreateInstanceForInsert(dbmNetObject.ObjectId, dbmNetObject.LinkedObjectId, key, m_Name, m_PhysicalFileName, action, (short) fieldNames.Length, returnRRNO, 0, validateOnly, (short) m_Sequence, m_OverrideFile, m_Strings, m_Log);
				dbmRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, dbmRecord);
				// Caching under the statement key lets later inserts with the same fields and
				// options skip the definition.
				m_DBMDefinitions.Add(dbmKey, dbmNetObject);
				// Moves on so the next new DBM gets a distinct key.
				m_Sequence++;
			}
			// With no fields, no vector number record is sent.
			if (fieldNames.Length > 0)
			{
				this.SendVectorNumbers(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, 38, fieldNames);
			}
			// The function activated is the one the DBM object is linked to, which can be older
			// than functionNetObject when the DBM came from the cache.
			XComRecordActivate activateFunctionRecord = new XComRecordActivate(67, dbmNetObject.LinkedObjectId, (short) dbmNetObject.LinkedObjectSequence, m_Strings, m_Log);
			activateFunctionRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateFunctionRecord);
			XComRecordActivate activateDbmRecord = new XComRecordActivate(68, dbmNetObject.ObjectId, (short) dbmNetObject.Sequence, m_Strings, m_Log);
			activateDbmRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateDbmRecord);
			// Values are sent after both activations and before the IO module call.
			this.SendVectorList(connected, connectionType, comms, dataConversion, fieldNames, fieldValues);
			// Any returned vector record lands in resultTable and resultTableStates, so both must
			// be usable tables for actions that return one.
			this.CallIOModule(connected, connectionType, comms, dataConversion, action, dbmNetObject.LinkedObjectId, dbmNetObject.ObjectId, resultTable, resultTableStates);
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Insert", "Ended", new object[0]);
			// m_RRNO holds a value only when the response carried a LopnRrno field.
			return m_RRNO;
		}
		
		/// <summary>
		/// Builds the insert cache key: "INS", the vector number of each field in order, then the
		/// returnRRNO and validateOnly flags as 1 or 0. Fields numbered 3 and 12, returnRRNO true
		/// and validateOnly false give "INS31210". An unregistered name throws.
		/// </summary>
		internal string GenerateStatementKeyForInsert(string[] fieldNames, [MarshalAs(UnmanagedType.U1)] bool returnRRNO, [MarshalAs(UnmanagedType.U1)] bool validateOnly)
		{
			//Generate statement key
			StringBuilder dbmKeyBuilder = new StringBuilder("INS", 100);
			for (short i = 0; i < fieldNames.Length; i++)
			{
				short vectorNumber;
				if (!m_VectorNumbers.TryGetValue(fieldNames[i], out vectorNumber))
				{
					throw new XComFatalException(string.Format(m_Strings.MString(28), fieldNames[i]));
				}
				dbmKeyBuilder.Append(vectorNumber);
			}
			string returnOptionAsString;
			if (returnRRNO)
			{
				returnOptionAsString = "1";
			}
			else
			{
				returnOptionAsString = "0";
			}
			dbmKeyBuilder.Append(returnOptionAsString);
			string validateOnlyAsString;
			if (validateOnly)
			{
				validateOnlyAsString = "1";
			}
			else
			{
				validateOnlyAsString = "0";
			}
			dbmKeyBuilder.Append(validateOnlyAsString);
			return dbmKeyBuilder.ToString();
		}
		
		/// <summary>
		/// Deletes the record at relativeRecordNumber. The DBM definition depends only on
		/// validateOnly, and the record number goes to the server as the value of the LopnRrno
		/// field.
		/// </summary>
		internal long Delete([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, short action, long relativeRecordNumber, [MarshalAs(UnmanagedType.U1)] bool validateOnly)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Delete", "Started", new object[0]);
			//Reset the relative record number at the start
			m_RRNO = 0;
			XComNetObject functionNetObject = this.SendFunctionDefinition(connected, connectionType, comms, netObjectManager, dataConversion);
			// Gives "DELR1" or "DELR0", so at most two RRNO delete definitions are ever cached.
			string dbmKey = this.GenerateStatementKeyForDelete(validateOnly);
			XComNetObject dbmNetObject;
			string key;
			bool created = false;
			XComRecordNetObjectDbm dbmRecord;
			if (!m_DBMDefinitions.TryGetValue(dbmKey, out dbmNetObject))
			{
				key = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) 37, (short) m_Sequence});
				dbmNetObject = netObjectManager.LocateNetObjectByName(37, key, (uint) m_Sequence, functionNetObject.ObjectId, functionNetObject.Sequence, ref created);
				// The DBM for a delete by RRNO carries no field counts.
				dbmRecord = XComRecordNetObjectDbm.CreateInstanceForDeleteUsingRRNO(dbmNetObject.ObjectId, dbmNetObject.LinkedObjectId, key, m_Name, m_PhysicalFileName, action, 0, validateOnly, (short) m_Sequence, m_OverrideFile, m_Strings, m_Log);
				dbmRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, dbmRecord);
				m_DBMDefinitions.Add(dbmKey, dbmNetObject);
				m_Sequence++;
			}
			XComRecordActivate activateFunctionRecord = new XComRecordActivate(67, dbmNetObject.LinkedObjectId, (short) dbmNetObject.LinkedObjectSequence, m_Strings, m_Log);
			activateFunctionRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateFunctionRecord);
			XComRecordActivate activateDbmRecord = new XComRecordActivate(68, dbmNetObject.ObjectId, (short) dbmNetObject.Sequence, m_Strings, m_Log);
			activateDbmRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateDbmRecord);
			//First determine the correct Rrno field
			string[] fieldNames = new string[] {"LopnRrno"};
			// LopnRrno must be a registered field, or SendVectorList throws the unknown-field
			// exception.
			XComFieldValue[] fieldValues = new XComFieldValue[] {new XComFieldValue(relativeRecordNumber, false, false)} ;
			this.SendVectorList(connected, connectionType, comms, dataConversion, fieldNames, fieldValues);
			// No result tables are passed, so a vector record returned for this action cannot be
			// stored.
			this.CallIOModule(connected, connectionType, comms, dataConversion, action, dbmNetObject.LinkedObjectId, dbmNetObject.ObjectId, null, null);
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Delete", "Ended", new object[0]);
			return m_RRNO;
		}
		
		/// <summary>
		/// Deletes by key values and/or a WHERE expression. It holds m_Locked for the whole
		/// exchange, turns WHERE literals into literal fields, sends the definitions, key count and
		/// values, and returns the relative record number when one is reported.
		/// </summary>
		internal long Delete([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, short action, string[] keyFieldNames, XComFieldValue[] keyFieldValues, List<char> whereTokens, List<string> whereValues, short whereTotalFieldCount, string[] whereRealFieldNames, XComFieldValue[] whereRealFieldValues, [MarshalAs(UnmanagedType.U1)] bool returnRRNO, [MarshalAs(UnmanagedType.U1)] bool validateOnly)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Delete", "Started", new object[0]);
			try
			{
				// Set inside the try so the finally block always clears it, even when a lookup or
				// send throws.
				m_Locked = true;
				m_RRNO = 0;
				// A null key list counts as 0 key fields.
				short keyFieldCount = (short) (keyFieldNames != null ? keyFieldNames.Length : 0);
				//Convert WHERE data to "normalised" field data
				short whereTokenCount = (short) (whereTokens != null ? whereTokens.Count : 0);
				string[] fieldNames = default(string[]);
				XComFieldValue[] fieldValues = null;
				// Without WHERE tokens, fieldNames and fieldValues stay null and nothing
				// WHERE-related is sent.
				if (whereTokens != null)
				{
					//New where field defs required for each statement - destroy after use.
					m_TempVectorNumbers = new Dictionary<string,short>();
					// Sized by the caller's whereTotalFieldCount; ConvertWhereData fills one slot
					// for each 'O' or 'P' token, so the count has to match those tokens.
					fieldNames = new string[whereTotalFieldCount];
					fieldValues = new XComFieldValue[whereTotalFieldCount];
					ConvertWhereData(whereTokens, whereValues, whereRealFieldNames, whereRealFieldValues, fieldNames, fieldValues);
				}
				// Runs after ConvertWhereData, so any literal fields it just created are included
				// in a resent field definition.
				XComNetObject functionNetObject = this.SendFunctionDefinition(connected, connectionType, comms, netObjectManager, dataConversion);
				// The key includes the WHERE tokens and the vector numbers of the literal fields,
				// so identical literal shapes can reuse the same DBM.
				string dbmKey = this.GenerateStatementKeyForDelete(keyFieldNames, whereTokens, fieldNames, returnRRNO, validateOnly);
				XComNetObject dbmNetObject;
				string key;
				bool created = false;
				XComRecordNetObjectDbm dbmRecord;
				if (!m_DBMDefinitions.TryGetValue(dbmKey, out dbmNetObject))
				{
					key = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) 37, (short) m_Sequence});
					dbmNetObject = netObjectManager.LocateNetObjectByName(37, key, (uint) m_Sequence, functionNetObject.ObjectId, functionNetObject.Sequence, ref created);
					// The DBM definition records the key field count and the number of WHERE
					// tokens.
					dbmRecord = XComRecordNetObjectDbm.CreateInstanceForDeleteUsingWithKey(dbmNetObject.ObjectId, dbmNetObject.LinkedObjectId, key, m_Name, m_PhysicalFileName, action, keyFieldCount, whereTokenCount, returnRRNO, 0, validateOnly, (short) m_Sequence, m_OverrideFile, m_Strings, m_Log);
					dbmRecord.BufferRecord(connected, connectionType, dataConversion);
					comms.SendRecord(connected, dbmRecord);
					m_DBMDefinitions.Add(dbmKey, dbmNetObject);
					m_Sequence++;
				}
				// Key fields go as vector number object type 39.
				if (keyFieldCount > 0)
				{
					this.SendVectorNumbers(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, 39, keyFieldNames);
				}
				// Called after ConvertWhereData has replaced each literal value with its literal
				// field name, so every entry resolves to a vector number.
				if (whereTokens != null)
				{
					this.SendWhereDefinition(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, whereTokens, whereValues);
				}
				XComRecordActivate activateFunctionRecord = new XComRecordActivate(67, dbmNetObject.LinkedObjectId, (short) dbmNetObject.LinkedObjectSequence, m_Strings, m_Log);
				activateFunctionRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, activateFunctionRecord);
				XComRecordActivate activateDbmRecord = new XComRecordActivate(68, dbmNetObject.ObjectId, (short) dbmNetObject.Sequence, m_Strings, m_Log);
				activateDbmRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, activateDbmRecord);
				// Sent even when the count is 0.
				XComRecordKeyFieldCount keyFieldCountRecord = new XComRecordKeyFieldCount(keyFieldCount, m_Strings, m_Log);
				keyFieldCountRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, keyFieldCountRecord);
				// Key values go first, then the WHERE values as a separate vector list.
				if (keyFieldCount > 0)
				{
					this.SendVectorList(connected, connectionType, comms, dataConversion, keyFieldNames, keyFieldValues);
				}
				if (whereTokens != null)
				{
					this.SendVectorList(connected, connectionType, comms, dataConversion, fieldNames, fieldValues);
				}
				DataTable resultTable = default(DataTable);
				DataTable resultTableStates = default(DataTable);
				// Tables are made only when an RRNO is requested, so that a returned vector record
				// has a row to fill; they are dropped afterwards and only m_RRNO is returned.
				if (returnRRNO)
				{
					resultTable = new DataTable();
					resultTableStates = new DataTable();
				}
				this.CallIOModule(connected, connectionType, comms, dataConversion, action, dbmNetObject.LinkedObjectId, dbmNetObject.ObjectId, resultTable, resultTableStates);
			}
			finally
			{
				// Resets the Misc mark of every literal field once the statement is over; the
				// literal fields themselves stay registered.
				if (m_LiteralFieldCount > 0)
				{
					CleanTempFields();
				}
				m_Locked = false;
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Delete", "Ended", new object[0]);
			return m_RRNO;
		}
		
		/// <summary>
		/// Builds the RRNO delete key: "DELR" followed by 1 or 0 for validateOnly.
		/// </summary>
		internal string GenerateStatementKeyForDelete([MarshalAs(UnmanagedType.U1)] bool validateOnly)
		{
			//Generate statement key
			StringBuilder dbmKeyBuilder = new StringBuilder("DELR", 100);
			string validateOnlyAsString;
			if (validateOnly)
			{
				validateOnlyAsString = "1";
			}
			else
			{
				validateOnlyAsString = "0";
			}
			dbmKeyBuilder.Append(validateOnlyAsString);
			return dbmKeyBuilder.ToString();
		}
		
		/// <summary>
		/// Builds the keyed delete cache key: "DEL", the vector numbers of the key fields, the
		/// WHERE token characters, the vector numbers of the WHERE fields, then the returnRRNO and
		/// validateOnly flags. Key fields 2 and 7, tokens O, P and where fields numbered 5 and 9,
		/// with both flags false, give "DEL27OP5900".
		/// </summary>
		internal string GenerateStatementKeyForDelete(string[] keyFieldNames, List<char> whereTokens, string[] whereFieldNames, [MarshalAs(UnmanagedType.U1)] bool returnRRNO, [MarshalAs(UnmanagedType.U1)] bool validateOnly)
		{
			//Generate statement key
			StringBuilder dbmKeyBuilder = new StringBuilder("DEL", 100);
			short vectorNumber;
			if (keyFieldNames != null)
			{
				for (short i = 0; i < keyFieldNames.Length; i++)
				{
					if (!m_VectorNumbers.TryGetValue(keyFieldNames[i], out vectorNumber))
					{
						throw new XComFatalException(string.Format(m_Strings.MString(28), keyFieldNames[i]));
					}
					dbmKeyBuilder.Append(vectorNumber);
				}
			}
			// whereFieldNames must be non-null whenever whereTokens is.
			if (whereTokens != null)
			{
				for (short i = 0; i < whereTokens.Count; i++)
				{
					dbmKeyBuilder.Append(whereTokens[i]);
				}
				for (short i = 0; i < whereFieldNames.Length; i++)
				{
					// WHERE names may also resolve through m_TempVectorNumbers; key field names
					// resolve only through m_VectorNumbers.
					if (!m_VectorNumbers.TryGetValue(whereFieldNames[i], out vectorNumber) && !m_TempVectorNumbers.TryGetValue(whereFieldNames[i], out vectorNumber))
					{
						throw new XComFatalException(string.Format(m_Strings.MString(28), whereFieldNames[i]));
					}
					dbmKeyBuilder.Append(vectorNumber);
				}
			}
			string returnOptionAsString;
			if (returnRRNO)
			{
				returnOptionAsString = "1";
			}
			else
			{
				returnOptionAsString = "0";
			}
			dbmKeyBuilder.Append(returnOptionAsString);
			string validateOnlyAsString;
			if (validateOnly)
			{
				validateOnlyAsString = "1";
			}
			else
			{
				validateOnlyAsString = "0";
			}
			dbmKeyBuilder.Append(validateOnlyAsString);
			return dbmKeyBuilder.ToString();
		}
		
		/// <summary>
		/// Updates the record at relativeRecordNumber with the given field values. The values go
		/// out first, then LopnRrno carrying the record number, as two vector lists before the IO
		/// module is called.
		/// </summary>
		internal long Update([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, short action, string[] fieldNames, XComFieldValue[] fieldValues, long relativeRecordNumber, [MarshalAs(UnmanagedType.U1)] bool validateOnly, DataTable resultTable, DataTable resultTableStates)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Update", "Started", new object[0]);
			//Reset the relative record number at the start
			m_RRNO = 0;
			XComNetObject functionNetObject = this.SendFunctionDefinition(connected, connectionType, comms, netObjectManager, dataConversion);
			// The key is "UPDR", the field vector numbers and the validateOnly flag, so a
			// different field set gets its own definition.
			string dbmKey = this.GenerateStatementKeyForUpdate(fieldNames, validateOnly);
			XComNetObject dbmNetObject;
			string key;
			bool created = false;
			XComRecordNetObjectDbm dbmRecord;
			if (!m_DBMDefinitions.TryGetValue(dbmKey, out dbmNetObject))
			{
				key = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) 37, (short) m_Sequence});
				dbmNetObject = netObjectManager.LocateNetObjectByName(37, key, (uint) m_Sequence, functionNetObject.ObjectId, functionNetObject.Sequence, ref created);
				dbmRecord = XComRecordNetObjectDbm.CreateInstanceForUpdateUsingRRNO(dbmNetObject.ObjectId, dbmNetObject.LinkedObjectId, key, m_Name, m_PhysicalFileName, action, (short) fieldNames.Length, 0, validateOnly, (short) m_Sequence, m_OverrideFile, m_Strings, m_Log);
				dbmRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, dbmRecord);
				m_DBMDefinitions.Add(dbmKey, dbmNetObject);
				m_Sequence++;
			}
			// Sent even when fieldNames is empty, unlike in Insert.
			this.SendVectorNumbers(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, 38, fieldNames);
			XComRecordActivate activateFunctionRecord = new XComRecordActivate(67, dbmNetObject.LinkedObjectId, (short) dbmNetObject.LinkedObjectSequence, m_Strings, m_Log);
			activateFunctionRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateFunctionRecord);
			XComRecordActivate activateDbmRecord = new XComRecordActivate(68, dbmNetObject.ObjectId, (short) dbmNetObject.Sequence, m_Strings, m_Log);
			activateDbmRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateDbmRecord);
			// The data values have to be sent before the record number list.
			this.SendVectorList(connected, connectionType, comms, dataConversion, fieldNames, fieldValues);
			//First determine the correct Rrno field
			fieldNames = new string[] {"LopnRrno"};
			fieldValues = new XComFieldValue[] {new XComFieldValue(relativeRecordNumber, false, false)} ;
			this.SendVectorList(connected, connectionType, comms, dataConversion, fieldNames, fieldValues);
			this.CallIOModule(connected, connectionType, comms, dataConversion, action, dbmNetObject.LinkedObjectId, dbmNetObject.ObjectId, resultTable, resultTableStates);
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Update", "Ended", new object[0]);
			return m_RRNO;
		}
		
		/// <summary>
		/// Updates by key values. It sends type 38 vector numbers for the data fields and type 39
		/// for the keys, the key field count, then the data values followed by the key values.
		/// </summary>
		internal long Update([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, short action, string[] fieldNames, XComFieldValue[] fieldValues, string[] keyFieldNames, XComFieldValue[] keyFieldValues, [MarshalAs(UnmanagedType.U1)] bool returnRRNO, [MarshalAs(UnmanagedType.U1)] bool validateOnly, DataTable resultTable, DataTable resultTableStates)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Update", "Started", new object[0]);
			//Reset the relative record number at the start
			m_RRNO = 0;
			// A null key list is treated as 0 key fields, and then no key vector numbers or values
			// are sent.
			short keyFieldCount = (short) (keyFieldNames != null ? keyFieldNames.Length : 0);
			XComNetObject functionNetObject = this.SendFunctionDefinition(connected, connectionType, comms, netObjectManager, dataConversion);
			// Data fields come before key fields in the key, so swapping a field between the two
			// lists gives a different statement.
			string dbmKey = this.GenerateStatementKeyForUpdate(fieldNames, keyFieldNames, returnRRNO, validateOnly);
			XComNetObject dbmNetObject;
			string key;
			bool created = false;
			XComRecordNetObjectDbm dbmRecord;
			if (!m_DBMDefinitions.TryGetValue(dbmKey, out dbmNetObject))
			{
				key = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) 37, (short) m_Sequence});
				dbmNetObject = netObjectManager.LocateNetObjectByName(37, key, (uint) m_Sequence, functionNetObject.ObjectId, functionNetObject.Sequence, ref created);
				// The DBM definition records both the data field count and the key field count.
				dbmRecord = XComRecordNetObjectDbm.CreateInstanceForUpdateUsingWithKey(dbmNetObject.ObjectId, dbmNetObject.LinkedObjectId, key, m_Name, m_PhysicalFileName, action, (short) fieldNames.Length, keyFieldCount, returnRRNO, 0, validateOnly, (short) m_Sequence, m_OverrideFile, m_Strings, m_Log);
				dbmRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, dbmRecord);
				m_DBMDefinitions.Add(dbmKey, dbmNetObject);
				m_Sequence++;
			}
			this.SendVectorNumbers(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, 38, fieldNames);
			if (keyFieldCount > 0)
			{
				this.SendVectorNumbers(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, 39, keyFieldNames);
			}
			XComRecordActivate activateFunctionRecord = new XComRecordActivate(67, dbmNetObject.LinkedObjectId, (short) dbmNetObject.LinkedObjectSequence, m_Strings, m_Log);
			activateFunctionRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateFunctionRecord);
			XComRecordActivate activateDbmRecord = new XComRecordActivate(68, dbmNetObject.ObjectId, (short) dbmNetObject.Sequence, m_Strings, m_Log);
			activateDbmRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateDbmRecord);
			XComRecordKeyFieldCount keyFieldCountRecord = new XComRecordKeyFieldCount(keyFieldCount, m_Strings, m_Log);
			keyFieldCountRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, keyFieldCountRecord);
			// Data values first, then key values, matching the order of the DBM definition's
			// counts.
			this.SendVectorList(connected, connectionType, comms, dataConversion, fieldNames, fieldValues);
			if (keyFieldCount > 0)
			{
				this.SendVectorList(connected, connectionType, comms, dataConversion, keyFieldNames, keyFieldValues);
			}
			this.CallIOModule(connected, connectionType, comms, dataConversion, action, dbmNetObject.LinkedObjectId, dbmNetObject.ObjectId, resultTable, resultTableStates);
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Update", "Ended", new object[0]);
			return m_RRNO;
		}
		
		/// <summary>
		/// Builds "UPDR", the vector number of each field, then 1 or 0 for validateOnly; fields
		/// numbered 1 and 4 with validateOnly true give "UPDR141".
		/// </summary>
		internal string GenerateStatementKeyForUpdate(string[] fieldNames, [MarshalAs(UnmanagedType.U1)] bool validateOnly)
		{
			//Generate statement key
			StringBuilder dbmKeyBuilder = new StringBuilder("UPDR", 100);
			short vectorNumber;
			for (short i = 0; i < fieldNames.Length; i++)
			{
				if (!m_VectorNumbers.TryGetValue(fieldNames[i], out vectorNumber))
				{
					throw new XComFatalException(string.Format(m_Strings.MString(28), fieldNames[i]));
				}
				dbmKeyBuilder.Append(vectorNumber);
			}
			string validateOnlyAsString;
			if (validateOnly)
			{
				validateOnlyAsString = "1";
			}
			else
			{
				validateOnlyAsString = "0";
			}
			dbmKeyBuilder.Append(validateOnlyAsString);
			return dbmKeyBuilder.ToString();
		}
		
		/// <summary>
		/// Builds "UPD", the data field vector numbers, the key field vector numbers if any, then
		/// the returnRRNO and validateOnly flags as 1 or 0.
		/// </summary>
		internal string GenerateStatementKeyForUpdate(string[] fieldNames, string[] keyFieldNames, [MarshalAs(UnmanagedType.U1)] bool returnRRNO, [MarshalAs(UnmanagedType.U1)] bool validateOnly)
		{
			//Generate statement key
			StringBuilder dbmKeyBuilder = new StringBuilder("UPD", 100);
			short vectorNumber;
			for (short i = 0; i < fieldNames.Length; i++)
			{
				if (!m_VectorNumbers.TryGetValue(fieldNames[i], out vectorNumber))
				{
					throw new XComFatalException(string.Format(m_Strings.MString(28), fieldNames[i]));
				}
				dbmKeyBuilder.Append(vectorNumber);
			}
			if (keyFieldNames != null)
			{
				for (short i = 0; i < keyFieldNames.Length; i++)
				{
					if (!m_VectorNumbers.TryGetValue(keyFieldNames[i], out vectorNumber))
					{
						throw new XComFatalException(string.Format(m_Strings.MString(28), keyFieldNames[i]));
					}
					dbmKeyBuilder.Append(vectorNumber);
				}
			}
			string returnOptionAsString;
			if (returnRRNO)
			{
				returnOptionAsString = "1";
			}
			else
			{
				returnOptionAsString = "0";
			}
			dbmKeyBuilder.Append(returnOptionAsString);
			string validateOnlyAsString;
			if (validateOnly)
			{
				validateOnlyAsString = "1";
			}
			else
			{
				validateOnlyAsString = "0";
			}
			dbmKeyBuilder.Append(validateOnlyAsString);
			return dbmKeyBuilder.ToString();
		}
		
		/// <summary>
		/// Fetches the record at relativeRecordNumber into the result tables. It sends the
		/// requested fields' vector numbers and values, then LopnRrno carrying the record number,
		/// and returns the number the server reports back.
		/// </summary>
		internal long Fetch([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, short action, string[] fieldNames, XComFieldValue[] fieldValues, long relativeRecordNumber, [MarshalAs(UnmanagedType.U1)] bool lockRecord, int keepLast, DataTable resultTable, DataTable resultTableStates)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Fetch", "Started", new object[0]);
			//Reset the relative record number at the start
			m_RRNO = 0;
			XComNetObject functionNetObject = this.SendFunctionDefinition(connected, connectionType, comms, netObjectManager, dataConversion);
			// keepLast only affects the statement key; it is not passed to the DBM definition.
			string dbmKey = this.GenerateStatementKeyForFetch(fieldNames, lockRecord, keepLast);
			XComNetObject dbmNetObject;
			string key;
			bool created = false;
			XComRecordNetObjectDbm dbmRecord;
			if (!m_DBMDefinitions.TryGetValue(dbmKey, out dbmNetObject))
			{
				key = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) 37, (short) m_Sequence});
				dbmNetObject = netObjectManager.LocateNetObjectByName(37, key, (uint) m_Sequence, functionNetObject.ObjectId, functionNetObject.Sequence, ref created);
				// lockRecord is part of both the DBM definition and the key, so locked and
				// unlocked fetches use separate definitions.
				dbmRecord = XComRecordNetObjectDbm.CreateInstanceForFetchUsingRRNO(dbmNetObject.ObjectId, dbmNetObject.LinkedObjectId, key, m_Name, m_PhysicalFileName, action, (short) fieldNames.Length, 0, lockRecord, (short) m_Sequence, m_OverrideFile, m_Strings, m_Log);
				dbmRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, dbmRecord);
				m_DBMDefinitions.Add(dbmKey, dbmNetObject);
				m_Sequence++;
			}
			this.SendVectorNumbers(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, 38, fieldNames);
			XComRecordActivate activateFunctionRecord = new XComRecordActivate(67, dbmNetObject.LinkedObjectId, (short) dbmNetObject.LinkedObjectSequence, m_Strings, m_Log);
			activateFunctionRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateFunctionRecord);
			XComRecordActivate activateDbmRecord = new XComRecordActivate(68, dbmNetObject.ObjectId, (short) dbmNetObject.Sequence, m_Strings, m_Log);
			activateDbmRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateDbmRecord);
			// Values of the requested fields go first, then the one-field LopnRrno list with the
			// record number.
			this.SendVectorList(connected, connectionType, comms, dataConversion, fieldNames, fieldValues);
			//First determine the correct Rrno field
			fieldNames = new string[] {"LopnRrno"};
			fieldValues = new XComFieldValue[] {new XComFieldValue(relativeRecordNumber, false, false)} ;
			this.SendVectorList(connected, connectionType, comms, dataConversion, fieldNames, fieldValues);
			this.CallIOModule(connected, connectionType, comms, dataConversion, action, dbmNetObject.LinkedObjectId, dbmNetObject.ObjectId, resultTable, resultTableStates);
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Fetch", "Ended", new object[0]);
			return m_RRNO;
		}
		
		/// <summary>
		/// Fetches by key values and/or a WHERE expression. It converts WHERE literals while
		/// m_Locked is held, sends definitions and activations, then sends the data, key and WHERE
		/// values as one merged vector list.
		/// </summary>
		internal long Fetch([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, short action, string[] fieldNames, XComFieldValue[] fieldValues, string[] keyFieldNames, XComFieldValue[] keyFieldValues, List<char> whereTokens, List<string> whereValues, short whereTotalFieldCount, string[] whereRealFieldNames, XComFieldValue[] whereRealFieldValues, [MarshalAs(UnmanagedType.U1)] bool returnRRNO, [MarshalAs(UnmanagedType.U1)] bool lockRecord, int keepLast, DataTable resultTable, DataTable resultTableStates)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Fetch", "Started", new object[0]);
			try
			{
				m_Locked = true;
				//Reset the relative record number at the start
				m_RRNO = 0;
				short keyFieldCount = (short) (keyFieldNames != null ? keyFieldNames.Length : 0);
				//Convert WHERE data to "normalised" field data
				short whereTokenCount = (short) (whereTokens != null ? whereTokens.Count : 0);
				string[] dbmFieldNames = default(string[]);
				XComFieldValue[] dbmFieldValues = null;
				if (whereTokens != null)
				{
					//New where field defs required for each statement - destroy after use.
					m_TempVectorNumbers = new Dictionary<string,short>();
					dbmFieldNames = new string[whereTotalFieldCount];
					dbmFieldValues = new XComFieldValue[whereTotalFieldCount];
					// Runs before SendFunctionDefinition, so literal fields created here are part
					// of the resent field definition.
					ConvertWhereData(whereTokens, whereValues, whereRealFieldNames, whereRealFieldValues, dbmFieldNames, dbmFieldValues);
				}
				XComNetObject functionNetObject = this.SendFunctionDefinition(connected, connectionType, comms, netObjectManager, dataConversion);
				// The key also carries the WHERE literal field numbers, so a literal of a new type
				// or size leads to a new DBM definition.
				string dbmKey = this.GenerateStatementKeyForFetch(fieldNames, keyFieldNames, whereTokens, dbmFieldNames, returnRRNO, lockRecord, keepLast);
				XComNetObject dbmNetObject;
				string key;
				bool created = false;
				XComRecordNetObjectDbm dbmRecord;
				if (!m_DBMDefinitions.TryGetValue(dbmKey, out dbmNetObject))
				{
					key = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) 37, (short) m_Sequence});
					dbmNetObject = netObjectManager.LocateNetObjectByName(37, key, (uint) m_Sequence, functionNetObject.ObjectId, functionNetObject.Sequence, ref created);
					dbmRecord = XComRecordNetObjectDbm.CreateInstanceForFetchWithKey(dbmNetObject.ObjectId, dbmNetObject.LinkedObjectId, key, m_Name, m_PhysicalFileName, action, (short) fieldNames.Length, keyFieldCount, whereTokenCount, returnRRNO, 0, lockRecord, (short) m_Sequence, m_OverrideFile, m_Strings, m_Log);
					dbmRecord.BufferRecord(connected, connectionType, dataConversion);
					comms.SendRecord(connected, dbmRecord);
					m_DBMDefinitions.Add(dbmKey, dbmNetObject);
					m_Sequence++;
				}
				this.SendVectorNumbers(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, 38, fieldNames);
				if (keyFieldCount > 0)
				{
					this.SendVectorNumbers(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, 39, keyFieldNames);
				}
				if (whereTokens != null)
				{
					this.SendWhereDefinition(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, whereTokens, whereValues);
				}
				XComRecordActivate activateFunctionRecord = new XComRecordActivate(67, dbmNetObject.LinkedObjectId, (short) dbmNetObject.LinkedObjectSequence, m_Strings, m_Log);
				activateFunctionRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, activateFunctionRecord);
				XComRecordActivate activateDbmRecord = new XComRecordActivate(68, dbmNetObject.ObjectId, (short) dbmNetObject.Sequence, m_Strings, m_Log);
				activateDbmRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, activateDbmRecord);
				XComRecordKeyFieldCount keyFieldCountRecord = new XComRecordKeyFieldCount(keyFieldCount, m_Strings, m_Log);
				keyFieldCountRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, keyFieldCountRecord);
				// With no key fields and no WHERE tokens, only the data field values are sent.
				if (keyFieldCount <= 0 && whereTokens == null)
				{
					this.SendVectorList(connected, connectionType, comms, dataConversion, fieldNames, fieldValues);
				}
				else
				{
					string[] mergedFieldNames = default(string[]);
					XComFieldValue[] mergedFieldValues = null;
					// The data, key and WHERE lists are passed to ConsolidateFieldList, and its
					// merged output is sent as a single vector list.
					this.ConsolidateFieldList(fieldNames, fieldValues, keyFieldNames, keyFieldValues, dbmFieldNames, dbmFieldValues, ref mergedFieldNames, ref mergedFieldValues);
					this.SendVectorList(connected, connectionType, comms, dataConversion, mergedFieldNames, mergedFieldValues);
				}
				// When an RRNO is wanted, LopnRrno with value 0 is sent as its own vector list
				// after the data.
				if (returnRRNO)
				{
					string[] tempFieldNames = new string[] {"LopnRrno"};
					XComFieldValue[] tempFieldValues = new XComFieldValue[] {new XComFieldValue(0, false, false)} ;
					this.SendVectorList(connected, connectionType, comms, dataConversion, tempFieldNames, tempFieldValues);
				}
				this.CallIOModule(connected, connectionType, comms, dataConversion, action, dbmNetObject.LinkedObjectId, dbmNetObject.ObjectId, resultTable, resultTableStates);
			}
			finally
			{
				if (m_LiteralFieldCount > 0)
				{
					CleanTempFields();
				}
				m_Locked = false;
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Fetch", "Ended", new object[0]);
			return m_RRNO;
		}
		
		/// <summary>
		/// Builds "FETR", the field vector numbers, the lock flag, then keepLast as decimal digits;
		/// fields numbered 1 and 4, lockRecord true and keepLast 0 give "FETR1410".
		/// </summary>
		internal string GenerateStatementKeyForFetch(string[] fieldNames, [MarshalAs(UnmanagedType.U1)] bool lockRecord, int keepLast)
		{
			//Generate statement key
			StringBuilder dbmKeyBuilder = new StringBuilder("FETR", 100);
			short vectorNumber;
			for (short i = 0; i < fieldNames.Length; i++)
			{
				if (!m_VectorNumbers.TryGetValue(fieldNames[i], out vectorNumber))
				{
					throw new XComFatalException(string.Format(m_Strings.MString(28), fieldNames[i]));
				}
				dbmKeyBuilder.Append(vectorNumber);
			}
			string lockOptionAsString;
			if (lockRecord)
			{
				lockOptionAsString = "1";
			}
			else
			{
				lockOptionAsString = "0";
			}
			dbmKeyBuilder.Append(lockOptionAsString);
			// keepLast is written as its decimal text, so -1 adds "-1" and 12 adds "12".
			dbmKeyBuilder.Append(keepLast);
			return dbmKeyBuilder.ToString();
		}
		
		/// <summary>
		/// Builds "FET", the data field and key field vector numbers, the WHERE tokens and WHERE
		/// field vector numbers, the returnRRNO and lock flags, then keepLast as decimal digits.
		/// </summary>
		internal string GenerateStatementKeyForFetch(string[] fieldNames, string[] keyFieldNames, List<char> whereTokens, string[] whereFieldNames, [MarshalAs(UnmanagedType.U1)] bool returnRRNO, [MarshalAs(UnmanagedType.U1)] bool lockRecord, int keepLast)
		{
			//Generate statement key
			StringBuilder dbmKeyBuilder = new StringBuilder("FET", 100);
			short vectorNumber;
			for (short i = 0; i < fieldNames.Length; i++)
			{
				if (!m_VectorNumbers.TryGetValue(fieldNames[i], out vectorNumber))
				{
					throw new XComFatalException(string.Format(m_Strings.MString(28), fieldNames[i]));
				}
				dbmKeyBuilder.Append(vectorNumber);
			}
			if (keyFieldNames != null)
			{
				for (short i = 0; i < keyFieldNames.Length; i++)
				{
					if (!m_VectorNumbers.TryGetValue(keyFieldNames[i], out vectorNumber))
					{
						throw new XComFatalException(string.Format(m_Strings.MString(28), keyFieldNames[i]));
					}
					dbmKeyBuilder.Append(vectorNumber);
				}
			}
			if (whereTokens != null)
			{
				for (short i = 0; i < whereTokens.Count; i++)
				{
					dbmKeyBuilder.Append(whereTokens[i]);
				}
				for (short i = 0; i < whereFieldNames.Length; i++)
				{
					if (!m_VectorNumbers.TryGetValue(whereFieldNames[i], out vectorNumber) && !m_TempVectorNumbers.TryGetValue(whereFieldNames[i], out vectorNumber))
					{
						throw new XComFatalException(string.Format(m_Strings.MString(28), whereFieldNames[i]));
					}
					dbmKeyBuilder.Append(vectorNumber);
				}
			}
			string returnOptionAsString;
			if (returnRRNO)
			{
				returnOptionAsString = "1";
			}
			else
			{
				returnOptionAsString = "0";
			}
			dbmKeyBuilder.Append(returnOptionAsString);
			string lockOptionAsString;
			if (lockRecord)
			{
				lockOptionAsString = "1";
			}
			else
			{
				lockOptionAsString = "0";
			}
			dbmKeyBuilder.Append(lockOptionAsString);
			dbmKeyBuilder.Append(keepLast);
			return dbmKeyBuilder.ToString();
		}
		
		/// <summary>
		/// Runs a select that can return many rows. The first IO module call uses the caller's
		/// action and every later one action 101, each time resending vector numbers, the WHERE
		/// definition, activations, the key count and values, until the return code stops being
		/// "OK". The cursor is then closed with action 130 unless the return code is "ER".
		/// </summary>
		internal void Select([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, short action, string[] fieldNames, XComFieldValue[] fieldValues, string[] keyFieldNames, XComFieldValue[] keyFieldValues, [MarshalAs(UnmanagedType.U1)] bool genericKeySearch, List<char> whereTokens, List<string> whereValues, short whereTotalFieldCount, string[] whereRealFieldNames, XComFieldValue[] whereRealFieldValues, [MarshalAs(UnmanagedType.U1)] bool returnRRNO, [MarshalAs(UnmanagedType.U1)] bool lockRecord, [MarshalAs(UnmanagedType.U1)] bool backwards, [MarshalAs(UnmanagedType.U1)] bool useKeyAsStartingPosition, [MarshalAs(UnmanagedType.U1)] bool stopWhenWhereFails, DataTable resultTable, DataTable resultTableStates)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Select", "Started", new object[0]);
			try
			{
				m_Locked = true;
				//Reset the relative record number at the start
				m_RRNO = 0;
				short keyFieldCount = (short) (keyFieldNames != null ? keyFieldNames.Length : 0);
				//Convert WHERE data to "normalised" field data
				short whereTokenCount = (short) (whereTokens != null ? whereTokens.Count : 0);
				string[] dbmFieldNames = default(string[]);
				XComFieldValue[] dbmFieldValues = null;
				if (whereTokens != null)
				{
					//New where field defs required for each statement - destroy after use.
					m_TempVectorNumbers = new Dictionary<string,short>();
					dbmFieldNames = new string[whereTotalFieldCount];
					dbmFieldValues = new XComFieldValue[whereTotalFieldCount];
					ConvertWhereData(whereTokens, whereValues, whereRealFieldNames, whereRealFieldValues, dbmFieldNames, dbmFieldValues);
				}
				XComNetObject functionNetObject = this.SendFunctionDefinition(connected, connectionType, comms, netObjectManager, dataConversion);
				// The stopWhenWhereFails flag is added after the generated key, so it also tells
				// cached definitions apart.
				string dbmKey = this.GenerateStatementKeyForSelect(fieldNames, keyFieldNames, genericKeySearch, whereTokens, dbmFieldNames, returnRRNO, lockRecord, backwards, useKeyAsStartingPosition) + (stopWhenWhereFails ? "1" : "0");
				XComNetObject dbmNetObject;
				string key;
				bool created = false;
				XComRecordNetObjectDbm dbmRecord;
				if (!m_DBMDefinitions.TryGetValue(dbmKey, out dbmNetObject))
				{
					key = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) 37, (short) m_Sequence});
					dbmNetObject = netObjectManager.LocateNetObjectByName(37, key, (uint) m_Sequence, functionNetObject.ObjectId, functionNetObject.Sequence, ref created);
					// The select DBM definition carries all option flags and the three counts:
					// fields, key fields and WHERE tokens.
					dbmRecord = XComRecordNetObjectDbm.CreateInstanceForSelect(dbmNetObject.ObjectId, dbmNetObject.LinkedObjectId, key, m_Name, m_PhysicalFileName, action, (short) fieldNames.Length, keyFieldCount, whereTokenCount, genericKeySearch, returnRRNO, 0, lockRecord, backwards, useKeyAsStartingPosition, stopWhenWhereFails, (short) m_Sequence, m_OverrideFile, m_Strings, m_Log);
					dbmRecord.BufferRecord(connected, connectionType, dataConversion);
					comms.SendRecord(connected, dbmRecord);
					m_DBMDefinitions.Add(dbmKey, dbmNetObject);
					m_Sequence++;
				}
				// The loop relies on a type 71 response in each round to change this value.
				m_ReturnCode = "OK";
				// The full sequence of records is sent again in every round, not just the call
				// record.
				do
				{
					this.SendVectorNumbers(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, 38, fieldNames);
					if (keyFieldCount > 0)
					{
						this.SendVectorNumbers(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, 39, keyFieldNames);
					}
					if (whereTokens != null)
					{
						this.SendWhereDefinition(connected, connectionType, comms, netObjectManager, dataConversion, functionNetObject, dbmNetObject, whereTokens, whereValues);
					}
					XComRecordActivate activateFunctionRecord = new XComRecordActivate(67, dbmNetObject.LinkedObjectId, (short) dbmNetObject.LinkedObjectSequence, m_Strings, m_Log);
					activateFunctionRecord.BufferRecord(connected, connectionType, dataConversion);
					comms.SendRecord(connected, activateFunctionRecord);
					XComRecordActivate activateDbmRecord = new XComRecordActivate(68, dbmNetObject.ObjectId, (short) dbmNetObject.Sequence, m_Strings, m_Log);
					activateDbmRecord.BufferRecord(connected, connectionType, dataConversion);
					comms.SendRecord(connected, activateDbmRecord);
					XComRecordKeyFieldCount keyFieldCountRecord = new XComRecordKeyFieldCount(keyFieldCount, m_Strings, m_Log);
					keyFieldCountRecord.BufferRecord(connected, connectionType, dataConversion);
					comms.SendRecord(connected, keyFieldCountRecord);
					if (keyFieldCount <= 0 && whereTokens == null)
					{
						this.SendVectorList(connected, connectionType, comms, dataConversion, fieldNames, fieldValues);
					}
					else
					{
						string[] mergedFieldNames = default(string[]);
						XComFieldValue[] mergedFieldValues = null;
						this.ConsolidateFieldList(fieldNames, fieldValues, keyFieldNames, keyFieldValues, dbmFieldNames, dbmFieldValues, ref mergedFieldNames, ref mergedFieldValues);
						this.SendVectorList(connected, connectionType, comms, dataConversion, mergedFieldNames, mergedFieldValues);
					}
					if (returnRRNO)
					{
						string[] tempFieldNames = new string[] {"LopnRrno"};
						XComFieldValue[] tempFieldValues = new XComFieldValue[] {new XComFieldValue(0, false, false)} ;
						this.SendVectorList(connected, connectionType, comms, dataConversion, tempFieldNames, tempFieldValues);
					}
					// Rows from action 100 or 101 are appended to resultTable by
					// ReceiveVectorListForSelect; resultTableStates gets no rows from them.
					this.CallIOModule(connected, connectionType, comms, dataConversion, action, dbmNetObject.LinkedObjectId, dbmNetObject.ObjectId, resultTable, resultTableStates);
					// Every call after the first asks for the next rows on the same cursor, whose
					// id CallIOModule keeps in m_CursorId.
					action = 101;
				} while (m_ReturnCode == "OK");
				//If there was a problem we want to close the cursor
				if (m_ReturnCode != "ER")
				{
					// The select's own return code is kept so the close call cannot replace it.
					string returnCodeBeforeSelectClose = m_ReturnCode;
					// Action 130 makes CallIOModule ignore any vector records, which is why null
					// tables are passed.
					this.CallIOModule(connected, connectionType, comms, dataConversion, 130, dbmNetObject.LinkedObjectId, dbmNetObject.ObjectId, null, null);
					//If there wasn't a problem on select close, then set returncode back to what it was before
					if (m_ReturnCode != "ER")
					{
						// An "ER" from the close call is kept; any other close result is replaced
						// by the select's own code.
						m_ReturnCode = returnCodeBeforeSelectClose;
					}
				}
			}
			finally
			{
				if (m_LiteralFieldCount > 0)
				{
					CleanTempFields();
				}
				m_Locked = false;
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::Select", "Ended", new object[0]);
		}
		
		/// <summary>
		/// Builds "SEL", the data field and key field vector numbers, the WHERE tokens and WHERE
		/// field vector numbers, then five 1/0 flags: generic key search, returnRRNO, lock,
		/// backwards, use key as start. Select adds one more flag for stopWhenWhereFails.
		/// </summary>
		internal string GenerateStatementKeyForSelect(string[] fieldNames, string[] keyFieldNames, [MarshalAs(UnmanagedType.U1)] bool genericKeySearch, List<char> whereTokens, string[] whereFieldNames, [MarshalAs(UnmanagedType.U1)] bool returnRRNO, [MarshalAs(UnmanagedType.U1)] bool lockRecord, [MarshalAs(UnmanagedType.U1)] bool backwards, [MarshalAs(UnmanagedType.U1)] bool useKeyAsStartingPosition)
		{
			//Generate statement key
			StringBuilder dbmKeyBuilder = new StringBuilder("SEL", 100);
			short vectorNumber;
			for (short i = 0; i < fieldNames.Length; i++)
			{
				if (!m_VectorNumbers.TryGetValue(fieldNames[i], out vectorNumber))
				{
					throw new XComFatalException(string.Format(m_Strings.MString(28), fieldNames[i]));
				}
				dbmKeyBuilder.Append(vectorNumber);
			}
			if (keyFieldNames != null)
			{
				for (short i = 0; i < keyFieldNames.Length; i++)
				{
					if (!m_VectorNumbers.TryGetValue(keyFieldNames[i], out vectorNumber))
					{
						throw new XComFatalException(string.Format(m_Strings.MString(28), keyFieldNames[i]));
					}
					dbmKeyBuilder.Append(vectorNumber);
				}
			}
			if (whereTokens != null)
			{
				for (short i = 0; i < whereTokens.Count; i++)
				{
					dbmKeyBuilder.Append(whereTokens[i]);
				}
				for (short i = 0; i < whereFieldNames.Length; i++)
				{
					if (!m_VectorNumbers.TryGetValue(whereFieldNames[i], out vectorNumber) && !m_TempVectorNumbers.TryGetValue(whereFieldNames[i], out vectorNumber))
					{
						throw new XComFatalException(string.Format(m_Strings.MString(28), whereFieldNames[i]));
					}
					dbmKeyBuilder.Append(vectorNumber);
				}
			}
			// The flags are always written in this fixed order, so each combination gives a
			// distinct suffix of five characters.
			string genericOptionAsString;
			if (genericKeySearch)
			{
				genericOptionAsString = "1";
			}
			else
			{
				genericOptionAsString = "0";
			}
			dbmKeyBuilder.Append(genericOptionAsString);
			string returnOptionAsString;
			if (returnRRNO)
			{
				returnOptionAsString = "1";
			}
			else
			{
				returnOptionAsString = "0";
			}
			dbmKeyBuilder.Append(returnOptionAsString);
			string lockOptionAsString;
			if (lockRecord)
			{
				lockOptionAsString = "1";
			}
			else
			{
				lockOptionAsString = "0";
			}
			dbmKeyBuilder.Append(lockOptionAsString);
			string backwardsOptionAsString;
			if (backwards)
			{
				backwardsOptionAsString = "1";
			}
			else
			{
				backwardsOptionAsString = "0";
			}
			dbmKeyBuilder.Append(backwardsOptionAsString);
			string usekeyOptionAsString;
			if (useKeyAsStartingPosition)
			{
				usekeyOptionAsString = "1";
			}
			else
			{
				usekeyOptionAsString = "0";
			}
			dbmKeyBuilder.Append(usekeyOptionAsString);
			return dbmKeyBuilder.ToString();
		}
		
		/// <summary>
		/// Returns the first literal field whose SameType check passes for a character type, DBCS
		/// setting and length, or null if none does. The fourth SameType argument is 0.
		/// </summary>
		private XComField FindLiteralField(XComFieldType type, [MarshalAs(UnmanagedType.U1)] bool dbcs, int length)
		{
			XComField field = null;
			foreach (XComField thisField in m_LiteralFields)
			{
				if (thisField.SameType(type, dbcs, length, 0))
				{
					// Marks the reused field with Misc 1; AddLiteralField sets it again
					// afterwards.
					thisField.Misc = 1;
					field = thisField;
					break;
				}
			}
			return field;
		}
		
		/// <summary>
		/// Numeric variant: matches type, length and decimal places, and leaves Misc alone;
		/// AddLiteralField sets it when the field is used.
		/// </summary>
		private XComField FindLiteralField(XComFieldType type, int length, int decimals)
		{
			XComField field = null;
			foreach (XComField thisField in m_LiteralFields)
			{
				if (thisField.SameType(type, length, decimals, 0))
				{
					field = thisField;
					break;
				}
			}
			return field;
		}
		
		/// <summary>
		/// Registers a WHERE literal field like AddField does, and also lists it in m_LiteralFields
		/// and counts it. It does not wait on m_Locked, because its callers run while the lock is
		/// held.
		/// </summary>
		private void AddLiteralField(XComField field)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::AddLiteralField", "Started", new object[0]);
			short vectorNumber;
			// A reused literal is already registered, so only its Misc mark is set.
			if (!m_VectorNumbers.TryGetValue(field.Name, out vectorNumber))
			{
				m_Fields.Add(field);
				m_VectorNumbers.Add(field.Name, m_MaxVectorNumber);
				m_MaxVectorNumber = (short) (m_MaxVectorNumber + 1);
				m_LiteralFields.Add(field);
				// The count grows only for new fields, so the next literal name never repeats one
				// already given.
				m_LiteralFieldCount++;
				if (field.IsRdmlX)
				{
					m_Rdmlx = true;
				}
				// A new literal field means the next SendFunctionDefinition resends the
				// definitions with the next function sequence.
				m_Synchronized = false;
			}
			// Set for new and reused literals alike; CleanTempFields clears it after the request.
			field.Misc = 1;
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::AddLiteralField", "Ended - Name={0}", new object[]{field.Name});
		}
		
		/// <summary>
		/// Resets Misc to 0 on every literal field. The fields stay in m_Fields and keep their
		/// vector numbers, so later statements can reuse them.
		/// </summary>
		private void CleanTempFields()
		{
			foreach (XComField field in m_LiteralFields)
			{
				field.Misc = 0;
			}
		}
		
		/// <summary>
		/// Returns the function net object for the current field set. When fields have changed, it
		/// first sends a function record and a field list record under a new function sequence;
		/// otherwise it only looks up the object for the current sequence.
		/// </summary>
		private XComNetObject SendFunctionDefinition([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::SendFunctionDefinition", "Started", new object[0]);
			XComNetObject functionNetObject;
			bool created = false;
			// m_Synchronized starts false and goes false again whenever a field is added, so the
			// first request always sends definitions.
			if (!m_Synchronized)
			{
				// Each resend gets a new sequence, so for file EMP the keys go "EMP.35.0.1.0",
				// then "EMP.35.0.2.0", and so on.
				int functionSequence = ++m_FunctionSequence;
				string functionKey = string.Format("{0}.{1}.0.{2}.0", m_Name, (short) 35, (short) functionSequence);
				functionNetObject = netObjectManager.LocateNetObjectByName(35, functionKey, (uint) m_FunctionSequence, 0, 0, ref created);
				// The function record carries the field count and the RDMLX flag.
				XComRecordNetObjectFunction functionRecord = new XComRecordNetObjectFunction(functionNetObject.ObjectId, functionNetObject.LinkedObjectId, functionKey, m_LogStampFunctionName, false, (short) m_Fields.Count, m_Rdmlx, m_Strings, m_Log);
				functionRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, functionRecord);
				// The field list object (type 36) is linked to the new function object and sends
				// all of m_Fields in vector number order.
				string fieldKey = string.Format("{0}.{1}.0.{2}.0", m_Name, (short) 36, (short) m_FunctionSequence);
				XComNetObject fieldNetObject = netObjectManager.LocateNetObjectByName(36, fieldKey, (uint) m_FunctionSequence, functionNetObject.ObjectId, functionNetObject.Sequence, ref created);
				XComRecordNetObjectField fieldRecord = new XComRecordNetObjectField(fieldNetObject.ObjectId, fieldNetObject.LinkedObjectId, fieldKey, m_Fields.ToArray(), m_Strings, m_Log);
				fieldRecord.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, fieldRecord);
				// Set only after both records have been sent, so a failure part way leaves the
				// next request to try again.
				m_Synchronized = true;
			}
			else
			{
				//In keeping with XFile, not all record types are sent across the wire
				//Thats because the IO Server maintains a cache of function definitions between jobs
				string functionKey = string.Format("{0}.{1}.0.{2}.0", m_Name, (short) 35, (short) m_FunctionSequence);
				// Only the local net object is looked up here; no record goes out.
				functionNetObject = netObjectManager.LocateNetObjectByName(35, functionKey, (uint) m_FunctionSequence, 0, 0, ref created);
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::SendFunctionDefinition", "Ended", new object[0]);
			return functionNetObject;
		}
		
		/// <summary>
		/// Sends the vector numbers of fieldNames, in order, as one net object of the given type
		/// linked to the DBM object; callers use 38 for data fields and 39 for key fields. An
		/// unregistered name throws before anything is sent.
		/// </summary>
		private void SendVectorNumbers([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, XComNetObject functionNetObject, XComNetObject dbmNetObject, byte objectType, string[] fieldNames)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::SendVectorNumbers", "Started", new object[0]);
			int numFields = fieldNames.Length;
			short[] vectorNumbers = new short[numFields];
			for (short i = 0; i < numFields; i++)
			{
				// Only m_VectorNumbers is consulted, so names found only in m_TempVectorNumbers
				// are rejected here.
				if (!m_VectorNumbers.TryGetValue(fieldNames[i], out vectorNumbers[i]))
				{
					throw new XComFatalException(string.Format(m_Strings.MString(28), fieldNames[i]));
				}
			}
			// The key uses the DBM's sequence, so each DBM has one object of each vector type,
			// reused on later sends.
			string vectorKey = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) objectType, (short) dbmNetObject.Sequence});
			bool created = false;
			XComNetObject vectorNetObject = netObjectManager.LocateNetObjectByName(objectType, vectorKey, dbmNetObject.Sequence, dbmNetObject.ObjectId, dbmNetObject.Sequence, ref created);
			XComRecordNetObjectVectorNumbers vectorRecord = new XComRecordNetObjectVectorNumbers(vectorNetObject.ObjectId, vectorNetObject.LinkedObjectId, vectorKey, objectType, vectorNumbers, m_Strings, m_Log);
			vectorRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, vectorRecord);
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::SendVectorNumbers", "Ended", new object[0]);
		}
		
		/// <summary>
		/// Sends the WHERE token list with one vector number per WHERE value as a type 40 object
		/// linked to the DBM. Literal entries already hold literal field names, rewritten by
		/// ConvertWhereData.
		/// </summary>
		private void SendWhereDefinition([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComNetObjectManager netObjectManager, XComDataConversion dataConversion, XComNetObject functionNetObject, XComNetObject dbmNetObject, List<char> whereTokens, List<string> whereValues)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::SendWhereDefinition", "Started", new object[0]);
			short[] whereVectorNumbers = new short[whereValues.Count];
			for (short i = 0; i < whereValues.Count; i++)
			{
				// A null value is sent as vector number 0, so whereValues must have one entry per
				// position, null included.
				if (whereValues[i] == null)
				{
					whereVectorNumbers[i] = 0;
				}
				else if (!m_VectorNumbers.TryGetValue(whereValues[i], out whereVectorNumbers[i]) && !m_TempVectorNumbers.TryGetValue(whereValues[i], out whereVectorNumbers[i]))
				{
					throw new XComFatalException(string.Format(m_Strings.MString(28), whereValues[i]));
				}
			}
			// Like the vector number objects, the WHERE object's key comes from the DBM sequence.
			string whereKey = string.Format("{0}.{1}.{2}.{3}.0.0", new object[] {functionNetObject.ObjectId, m_Name, (short) 40, (short) dbmNetObject.Sequence});
			bool created = false;
			XComNetObject whereNetObject = netObjectManager.LocateNetObjectByName(40, whereKey, dbmNetObject.Sequence, dbmNetObject.ObjectId, dbmNetObject.Sequence, ref created);
			XComRecordNetObjectWhere whereRecord = new XComRecordNetObjectWhere(whereNetObject.ObjectId, whereNetObject.LinkedObjectId, whereKey, whereTokens, whereVectorNumbers, m_Strings, m_Log);
			whereRecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, whereRecord);
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::SendWhereDefinition", "Ended", new object[0]);
		}
		
		/// <summary>
		/// Sends field values as vector records: each field's vector number and value are packed
		/// into a record that is flushed whenever it fills, is split once it goes past 65535, and
		/// for CLOB or BLOB fields is followed by the file's content as its own stream.
		/// </summary>
		private void SendVectorList([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComDataConversion dataConversion, string[] fieldNames, XComFieldValue[] fieldValues)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::SendVectorList", "Started", new object[0]);
			// Reset to true for each field processed, so whether the final flush happens depends
			// on the last field processed.
			bool allFieldsSent = true;
			XComRecordVectorList vectors = new XComRecordVectorList(m_Strings, m_Log);
			int vectorLength = 0;
			for (short i = 0; i < fieldNames.Length; i++)
			{
				short vectorNumber;
				// An unregistered name throws before this field is buffered, but records already
				// flushed for earlier fields stay sent.
				if (!m_VectorNumbers.TryGetValue(fieldNames[i], out vectorNumber) && !m_TempVectorNumbers.TryGetValue(fieldNames[i], out vectorNumber))
				{
					throw new XComFatalException(string.Format(m_Strings.MString(28), fieldNames[i]));
				}
				// Vector numbers above 16000 are skipped without error or value.
				if (vectorNumber <= 16000)
				{
					allFieldsSent = true;
					//Buffer the vector for this field
					int addedFieldLength = vectors.BufferRecordData(connected, connectionType, dataConversion, vectorNumber, m_Fields[vectorNumber], fieldValues[i]);
					if (addedFieldLength < 0)
					{
						//Data for field is too big to fit into the buffer
						//First of all just flush out everything that is currently in the buffer without trying to add this field
						//If the record is empty it will just get dumped anyway
						m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::SendVectorList", "No space <{0}> in buffer for field <{1}>. Flushing buffer & trying again.", new object[]{addedFieldLength, m_Fields[vectorNumber].Name});
						vectors.BufferRecord(connected, connectionType, dataConversion);
						comms.SendRecord(connected, vectors);
						// vectorLength restarts from what BufferReset reports for the emptied
						// record.
						vectorLength = vectors.BufferReset();
						//Now try buffering this field
						addedFieldLength = vectors.BufferRecordData(connected, connectionType, dataConversion, vectorNumber, m_Fields[vectorNumber], fieldValues[i]);
						// A field that does not fit even into an empty record throws
						// CommsBufferOverflowException naming it.
						if (addedFieldLength < 0)
						{
							//Still cant fit this field into buffer.
							//Most likely to be because this field is CHAR or VARCHAR type with large data item
							m_Log.Log(LogLevel.Error, "LorvaVel::XComFile::SendVectorList", "Just can't fit {0} into buffer. Name={1} Type={2} DBCS={3} Len={4}", new object[]{addedFieldLength, m_Fields[vectorNumber].Name, m_Fields[vectorNumber].Type, m_Fields[vectorNumber].DBCS, m_Fields[vectorNumber].Length});
							throw new CommsBufferOverflowException(string.Format(m_Strings.MString(26), m_Fields[vectorNumber].Name));
						}
					}
					// When something beyond the first 3 counted bytes is buffered and the new
					// field would push the total past 65535, the part up to vectorLength is sent
					// and the rest carried over. With 60000 buffered and an 8000-byte field, 68000
					// exceeds the limit, so the split runs.
					if (vectorLength > 3 && vectorLength + addedFieldLength > 65535)
					{
						vectors.PrepareBufferOverflow(vectorLength);
						vectors.BufferRecord(connected, connectionType, dataConversion);
						comms.SendRecord(connected, vectors);
						vectorLength = vectors.UseBufferOverflow();
					}
					else
					{
						// Otherwise the field's length is added to the running total.
						vectorLength = addedFieldLength + vectorLength;
					}
					// Still above 65535 only when one field took a nearly empty record past the
					// limit; its data is cut at 65535, both parts are sent, and the final flush is
					// suppressed.
					if (vectorLength > 65535)
					{
						//This implies that the data for one field is too long to fit into one record.
						//Clearly the data is char(s) type, so avoid splitting a char (DBCS) set across a record bounday
						//by splitting at 65534 character bounday (only 65535 is allowable)
						m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::SendVectorList", "Handling long char field. Name={0}, Len={1}", new object[]{m_Fields[vectorNumber].Name, m_Fields[vectorNumber].GetDataLength(fieldValues[i].Value)});
						vectors.PrepareBufferOverflow(65535);
						vectors.BufferRecord(connected, connectionType, dataConversion);
						comms.SendRecord(connected, vectors);
						vectors.UseBufferOverflow();
						vectors.BufferRecord(connected, connectionType, dataConversion);
						comms.SendRecord(connected, vectors);
						vectorLength = vectors.BufferReset();
						allFieldsSent = false;
					}
					// For CLOB and BLOB fields the buffered value is a file path, and the file's
					// content follows separately.
					if (m_Fields[vectorNumber].Type == XComFieldType.Clob || m_Fields[vectorNumber].Type == XComFieldType.Blob)
					{
						// Null or empty paths send no file, and the vector record stays in the
						// buffer.
						if (! fieldValues[i].SqlNull && ! string.IsNullOrEmpty((string) fieldValues[i].Value))
						{
							//The vector to this point has included the file name
							//Now send the file content as a separate stream of records
							//Flush the buffer first
							vectors.BufferRecord(connected, connectionType, dataConversion);
							comms.SendRecord(connected, vectors);
							vectorLength = vectors.BufferReset();
							allFieldsSent = false;
									
							//Now send the file
							char fileClassDescriptor;
							if (m_Fields[vectorNumber].Type == XComFieldType.Clob)
							{
								// The descriptor tells the receiver the file's class: 2 for CLOB,
								// 1 for BLOB.
								fileClassDescriptor = '\u0002';
							}
							else
							{
								fileClassDescriptor = '\u0001';
							}

							// The whole path is used to read the file, and only its last part is
							// sent as the name.
							XComFileSystem.SendFile(connected, connectionType, comms, dataConversion, (string) fieldValues[i].Value, Path.GetFileName((string) fieldValues[i].Value), fileClassDescriptor, m_Strings, m_Log);
							// Ends the transaction after the file so the content is flushed before
							// any further vectors.
							comms.SendTransaction(connected, connectionType, dataConversion);
						}
					}
				}
			}
			// Flushes whatever is still buffered unless the last field's data has already gone
			// out.
			if (allFieldsSent)
			{
				vectors.BufferRecord(connected, connectionType, dataConversion);
				comms.SendRecord(connected, vectors);
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::SendVectorList", "Ended", new object[0]);
		}
		
		/// <summary>
		/// Sends the call record for an action and reads the whole response. Return code and cursor
		/// id are stored, returned vectors are turned into DataTable rows, and error lists become
		/// state rows; it returns once a type 5 record ends the response.
		/// </summary>
		private void CallIOModule([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComDataConversion dataConversion, short action, uint functionNetObjectId, uint dbmNetObjectId, DataTable resultTable, DataTable resultTableStates)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::CallIOModule", "Started", new object[0]);
			//Call the IO Module and wait for the response
			XComRecordCallIOModule activateIORecord = new XComRecordCallIOModule(action, m_CursorId, functionNetObjectId, dbmNetObjectId, m_BlockSize, m_SelectLimit, "", m_Strings, m_Log);
			activateIORecord.BufferRecord(connected, connectionType, dataConversion);
			comms.SendRecord(connected, activateIORecord);
			// SendTransaction pushes the call and any records still queued to the server before
			// the replies are read.
			comms.SendTransaction(connected, connectionType, dataConversion);
			XComRecord nextRecord = new XComRecord(m_Strings, m_Log);
			//if didn't get a row to call update with on first select, don't want to
			//set resulttable/updtestr_tbl
			bool receivedRows = false;
			DataRow returnRow = null;
			DataRow returnRowStates = null;
			//First get the vector numbers where rows expected
			XComRecordVectorList actualVectorNumbersRecord = new XComRecordVectorList(m_Strings, m_Log);
			//Look for responses from the server
			byte nextRecordType;
			bool responseFinished = false;
			// Exits only on a type 5 record or an exception; record types with no case below are
			// passed over.
			while (!responseFinished)
			{
				// The call with true returns the next record's type; each case then reads the
				// record itself with false into an object of the matching class.
				nextRecordType = comms.ReceiveRecord(connected, true, nextRecord);
				switch (nextRecordType)
				{
					case 5:
						//A <Response Finished> must be found prior to returning
						responseFinished = true;
						break;
					case 7:
						//This is a problem - a record that does not respond as expected to the enquiry is returned
						throw new XComIOServerException(m_Strings.MString(27));
					// Only the response record updates m_ReturnCode and m_CursorId.
					case 71:
						//The response from the IO Module outlining the success or otherwise of the operation
						XComRecordIOModuleResponse ioResponse = new XComRecordIOModuleResponse(m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, ioResponse);
						ioResponse.SetFromBuffer(connectionType, dataConversion);
						//Set & return <ReturnCode> from the API
						m_ReturnCode = ioResponse.ReturnCode;
						//Store <CursorId> in the XFile object
						m_CursorId = ioResponse.CursorId;
						break;
					case 72:
						// Types 72, 73 and 80 are read off the stream and dropped so the next
						// record can be reached.
						XComRecord newlyAllocatedRecord = new XComRecord((byte) 72, 3, m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, newlyAllocatedRecord);
						break;
					case 73:
						//This is really a part 2 to vector record.
						XComRecord secondRecordOfStringField = new XComRecord((byte) 73, 3, m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, secondRecordOfStringField);
						break;
					case 80:
						//Processing higher-up in the system has completely failed.
						XComRecord fatalErrorRecord = new XComRecord((byte) 80, 3, m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, fatalErrorRecord);
						break;
					case 81:
						//Outline of the data expectations
						XComRecordErrorList errorListRecord = new XComRecordErrorList(m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, errorListRecord);
						// Error lists are read in every case, but are turned into state rows only
						// when MarkInvalidFields is set.
						if (m_MarkInvalidFields)
						{
							//Insert and update are the only ASYN-CAPABLE operations
							switch (action)
							{
								case 120:
									//Asyn Update Block
								case 70:
									//Asyn Insert Block
									GetFieldsInError(connected, connectionType, comms, dataConversion, errorListRecord, resultTableStates);
									break;
							}
						}
						break;
					case 128:
						//Vector record 
						actualVectorNumbersRecord.BufferReset();
						comms.ReceiveRecord(connected, false, actualVectorNumbersRecord);
						// How a vector record is handled depends on the action: select and next go
						// to the multi-row reader, close ignores the data, everything else builds
						// a single row.
						switch (action)
						{
							case 100:
							case 101:
								//Select/Prev list - multiple records come back here
								ReceiveVectorListForSelect(connected, connectionType, comms, dataConversion, actualVectorNumbersRecord, resultTable);
								break;
							case 130:
								//Select Close - Ignore any data.
								break;
							default:
								//All other request types (Insert, Update, Delete, Fetch etc) - only single records return
								//Let ReceiveVectorList confirm that
								returnRow = resultTable.NewRow();
								returnRowStates = resultTableStates.NewRow();
								ReceiveVectorList(connected, connectionType, comms, dataConversion, actualVectorNumbersRecord, returnRow, returnRowStates);
								receivedRows = true;
								break;
						}
						break;
					// DBMS error details are only logged; m_ReturnCode is not changed by them.
					case 135:
						XComRecordLastDbmsError lastDbmsErrorRecord = new XComRecordLastDbmsError(m_Strings, m_Log);
						comms.ReceiveRecord(connected, false, lastDbmsErrorRecord);
						lastDbmsErrorRecord.SetFromBuffer(connectionType, dataConversion);
						m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::CallIOModule", "DBMS error recevied Err=<{0}> DBMS=<{1}>", new object[]{lastDbmsErrorRecord.LastError, lastDbmsErrorRecord.DbmsType});
						break;
				}
			}
			// Reads the body of the type 5 record that ended the loop, so the stream is left at
			// the next response.
			comms.ReceiveRecord(connected, false, nextRecord);
			// The row is added only after the whole response has been read.
			if (receivedRows == true)
			{
				resultTable.Rows.Add(returnRow);
				resultTableStates.Rows.Add(returnRowStates);
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::CallIOModule", "Ended", new object[0]);
		}
		
		/// <summary>
		/// Parses a returned vector record, and any type 128 records right after it, into row and
		/// rowStates. A LopnRrno value goes to m_RRNO instead of the row, and CLOB or BLOB values
		/// are replaced by the received file.
		/// </summary>
		private void ReceiveVectorList([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComDataConversion dataConversion, XComRecordVectorList vectors, DataRow row, DataRow rowStates)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::ReceiveVectorList", "Started", new object[0]);
			// Parsing starts at offset 3, past the start of the record, and the same offset is
			// used for each continuation record.
			int position = 3;
			XComRecordVectorList nextVectorsRecord = vectors;
			while (true)
			{
				// position only measures how far the record has been read; the buffer itself
				// tracks where the next value begins.
				while (position < nextVectorsRecord.Length)
				{
					//Get vector number
					short vectorNumber = nextVectorsRecord.GetNextVectorNumberFromBuffer(connectionType, dataConversion);
					position += 2;
					// A character value split across records is completed by merging in the next
					// record before it is read.
					if (m_Fields[vectorNumber].Type == XComFieldType.Char && nextVectorsRecord.IsIncompleteString())
					{
						//This is a char data item spread across 2 vector records
						XComRecordVectorList appendixVectorsRecord = new XComRecordVectorList(m_Strings, m_Log);
						m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::ReceiveVectorList", "Attempting to retrieve 2nd part of long char field <{0}>", new object[]{m_Fields[vectorNumber].Name});
						comms.ReceiveRecord(connected, false, appendixVectorsRecord);
						nextVectorsRecord.Merge(appendixVectorsRecord);
					}
					XComFieldValue fieldValue = new XComFieldValue();
					position += nextVectorsRecord.GetNextFieldFromBuffer(connectionType, dataConversion, m_Fields[vectorNumber], fieldValue);
					// The LopnRrno column is never written, so the tables need no such column.
					if (m_Fields[vectorNumber].Name == "LopnRrno")
					{
						m_RRNO = Convert.ToInt64(fieldValue.Value);
						m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::ReceiveVectorList", "RRNO=<{0}>", new object[]{m_RRNO});
					}
					else
					{
						m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::ReceiveVectorList", "VecNo=<{0}> Value=<{1}>", new object[]{vectorNumber, fieldValue.Value});
						row[m_Fields[vectorNumber].Name] = fieldValue.Value;
						rowStates[m_Fields[vectorNumber].Name] = fieldValue.State;
					}
					// The server sends the file right after the value, and the column then holds
					// what ReceiveFile returns.
					if (m_Fields[vectorNumber].Type == XComFieldType.Clob || m_Fields[vectorNumber].Type == XComFieldType.Blob)
					{
						if (! fieldValue.SqlNull)
						{
							row[m_Fields[vectorNumber].Name] = XComFileSystem.ReceiveFile(connected, connectionType, comms, dataConversion, m_Strings, m_Log);
						}
					}
				}
				// A new record object is used so the one just parsed is not overwritten by the
				// type check.
				nextVectorsRecord = new XComRecordVectorList(m_Strings, m_Log);
				// Stops at the first record that is not type 128, leaving it for CallIOModule to
				// read.
				if (comms.ReceiveRecord(connected, true, nextVectorsRecord) != 128)
				{
					break;
				}
				comms.ReceiveRecord(connected, false, nextVectorsRecord);
				position = 3;
			}
			// Counts one row per call, however many continuation records it spanned.
			m_NumRows++;
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::ReceiveVectorList", "Ended", new object[0]);
		}
		
		/// <summary>
		/// Builds one select row from a vector record and any type 128 records right after it, and
		/// appends it to resultTable. Binary values are turned into strings when the column is a
		/// string, and there is no special case for LopnRrno here.
		/// </summary>
		private void ReceiveVectorListForSelect([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComDataConversion dataConversion, XComRecordVectorList vectors, DataTable resultTable)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::ReceiveVectorListForSelect", "Started", new object[0]);
			int position = 3;
			XComRecordVectorList nextVectorsRecord = vectors;
			DataRow row = default(DataRow);
			// A single row gets values from every consecutive type 128 record until another record
			// type is seen.
			row = resultTable.NewRow();
			do
			{
				while (position < nextVectorsRecord.Length)
				{
					//Get vector number
					short vectorNumber = nextVectorsRecord.GetNextVectorNumberFromBuffer(connectionType, dataConversion);
					position += 2;
					XComField field = m_Fields[vectorNumber];
					XComFieldType type = field.Type;
					if (type == XComFieldType.Char)
					{
						if (nextVectorsRecord.IsIncompleteString())
						{
							//This is a char data item spread across 2 vector records
							XComRecordVectorList appendixVectorsRecord = new XComRecordVectorList(m_Strings, m_Log);
							m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::ReceiveVectorListForSelect", "Attempting to retrieve 2nd part of long char field <{0}>", new object[]{field.Name});
							comms.ReceiveRecord(connected, false, appendixVectorsRecord);
							nextVectorsRecord.Merge(appendixVectorsRecord);
						}
					}
					XComFieldValue fieldValue = new XComFieldValue();
					position += nextVectorsRecord.GetNextFieldFromBuffer(connectionType, dataConversion, field, fieldValue);
					// Non-null binary data goes into a string column as text made by
					// ByteArrayToByteString, and into any other column as the byte array itself.
					if (type == XComFieldType.Binary || type == XComFieldType.Varbinary)
					{
						if (! fieldValue.SqlNull)
						{
							//Do a check on this field - if its being returned as a string convert from a byte array into a string
							if (resultTable.Columns[field.Name].DataType == typeof(string))
							{
								row[field.Name] = XComField.ByteArrayToByteString((byte[]) fieldValue.Value);
							}
							else
							{
								row[field.Name] = fieldValue.Value;
							}
						}
						else
						{
							//Null value, just store it
							row[field.Name] = fieldValue.Value;
						}
					}
					else
					{
						row[field.Name] = fieldValue.Value;
					}
					// As in ReceiveVectorList, a non-null CLOB or BLOB value is followed by the
					// file, whose result replaces the value in the row.
					if (type == XComFieldType.Clob || type == XComFieldType.Blob)
					{
						if (! fieldValue.SqlNull)
						{
							//Field contains the name of the file to be returned
							row[field.Name] = XComFileSystem.ReceiveFile(connected, connectionType, comms, dataConversion, m_Strings, m_Log);
						}
					}
				}
				// The type check reads into the record just parsed, and a new object receives the
				// continuation.
				if (comms.ReceiveRecord(connected, true, nextVectorsRecord) != 128)
				{
					//Perhaps the record is part of a further select, that will be caught later.
					break;
				}
				nextVectorsRecord = new XComRecordVectorList(m_Strings, m_Log);
				comms.ReceiveRecord(connected, false, nextVectorsRecord);
				position = 3;
			} while (true);
			// The row is appended here, one row for each call from CallIOModule.
			resultTable.Rows.Add(row);
			m_NumRows++;
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::ReceiveVectorListForSelect", "Ended", new object[0]);
		}
		
		/// <summary>
		/// Turns an error list into one row of the states table, with 1 in the column of each field
		/// in error; an empty list adds no row.
		/// </summary>
		private void GetFieldsInError([MarshalAs(UnmanagedType.U1)] bool connected, ConnectionType connectionType, XCom comms, XComDataConversion dataConversion, XComRecordErrorList record, DataTable resultTableStates)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::GetFieldsInError", "Started", new object[0]);
			record.SetFromBuffer(connectionType, dataConversion);
			short[] vectorNumbers = record.VectorNumbers;
			if (vectorNumbers.Length > 0)
			{
				DataRow resultRow = resultTableStates.NewRow();
				for (int i = 0; i < vectorNumbers.Length; i++)
				{
					short vectorNumber = vectorNumbers[i];
					// Each vector number indexes m_Fields to find its column name; columns of
					// fields not in error keep their defaults.
					resultRow[m_Fields[vectorNumber].Name] = 1;
					m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::GetFieldsInError", "Field <{0}> in error", new object[]{m_Fields[vectorNumber].Name});
				}
				resultTableStates.Rows.Add(resultRow);
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::GetFieldsInError", "Ended", new object[0]);
		}
		
		/// <summary>
		/// Turns WHERE tokens and values into parallel field name and value arrays. 'O' entries
		/// copy a real field's name and value, and 'P' entries become literal fields whose names
		/// also replace the entry in values, so SendWhereDefinition can resolve them.
		/// </summary>
		private void ConvertWhereData(List<char> tokens, List<string> values, string[] realFieldNames, XComFieldValue[] realFieldValues, string[] fieldNames, XComFieldValue[] fieldValues)
		{
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::ConvertWhereData", "Started", new object[0]);
			// realFieldIdx points at the real field of the current comparison, index counts 'O'
			// tokens since the last 'M' or 'N', and resultIdx is the next output slot.
			short realFieldIdx = 0;
			short index = 0;
			short resultIdx = 0;
			// Numeric literals are split on the current culture's decimal separator, so "1,5" is
			// treated as a decimal in a culture that uses commas.
			char decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
			for (int i = 0; i < tokens.Count; i++)
			{
				// Tokens other than 'O', 'P', 'M' and 'N' are skipped.
				switch (tokens[i])
				{
					case 'O':
						//Field name rather than a literal
						fieldNames[resultIdx] = values[i];
						// Takes the real value in order; for tokens O, P, N, O, the first 'O' gets
						// realFieldValues[0] and, after 'N' moves realFieldIdx on by 1, the second
						// gets realFieldValues[1].
						fieldValues[resultIdx] = realFieldValues[realFieldIdx];
						index++;
						resultIdx++;
						break;
					case 'P':
						//Requires conversion from literal to a field
						string literalName = "LORVAVEL_LITERAL_" + m_LiteralFieldCount;
						// The new name uses the current literal count, so a literal created when
						// the count is 2 is named LORVAVEL_LITERAL_2; the first character of the
						// value is dropped as a type marker.
						string literalValue = values[i].Substring(1);
						// A leading '9' marks a numeric literal; anything else becomes a character
						// literal.
						if (values[i][0] == '9')
						{
							//Numeric
							short dot = (short) literalValue.IndexOf(decimalSeparator);
							short len = (short) literalValue.Length;
							XComField field;
							decimal decimalValue = 0;
							if (dot == -1)
							{
								//Check size - integer, long or decimal.
								if (m_Rdmlx)
								{
									// len counts every character, a sign included, so "-12" has
									// length 3.
									if (len < m_MaxIntegerLength)
									{
										fieldValues[resultIdx] = new XComFieldValue(int.Parse(literalValue), false, false);
										field = FindLiteralField(XComFieldType.Integer, 4, 0);
										if (field == null)
										{
											field = new XComField(literalName, (char) XComFieldType.Integer, false, ' ', 4, 0, false, false, false, 0, false);
										}
									}
									else if (len < m_MaxLongLength)
									{
										// Whole numbers too long for an int but shorter than
										// m_MaxLongLength become an 8-byte integer field.
										fieldValues[resultIdx] = new XComFieldValue(long.Parse(literalValue), false, false);
										field = FindLiteralField(XComFieldType.Integer, 8, 0);
										if (field == null)
										{
											field = new XComField(literalName, (char) XComFieldType.Integer, false, ' ', 8, 0, false, false, false, 0, false);
										}
									}
									else if (decimal.TryParse(literalValue, out decimalValue))
									{
										fieldValues[resultIdx] = new XComFieldValue(decimal.Parse(literalValue), false, false);
										field = FindLiteralField(XComFieldType.Packed, len, 0);
										if (field == null)
										{
											field = new XComField(literalName, (char) XComFieldType.Packed, false, ' ', len, 0, false, false, false, 0, false);
										}
									}
									else
									{
										// Numbers that decimal cannot parse fall back to double,
										// sent as an 8-byte float field.
										fieldValues[resultIdx] = new XComFieldValue(double.Parse(literalValue), false, false);
										field = FindLiteralField(XComFieldType.Float, 8, 0);
										if (field == null)
										{
											field = new XComField(literalName, (char) XComFieldType.Float, false, ' ', 8, 0, false, false, false, 0, false);
										}
									}
								}
								else
								{
									//The field is packed decimal and any value can be represented
									if (len < m_MaxIntegerLength)
									{
										fieldValues[resultIdx] = new XComFieldValue(int.Parse(literalValue), false, false);
									}
									else if (len < m_MaxLongLength)
									{
										fieldValues[resultIdx] = new XComFieldValue(long.Parse(literalValue), false, false);
									}
									else if (decimal.TryParse(literalValue, out decimalValue))
									{
										fieldValues[resultIdx] = new XComFieldValue(decimal.Parse(literalValue), false, false);
									}
									else
									{
										fieldValues[resultIdx] = new XComFieldValue(double.Parse(literalValue), false, false);
									}
									// Without RDMLX, the value keeps the chosen .NET type but the
									// field is always packed with len digits and 0 decimals.
									field = FindLiteralField(XComFieldType.Packed, len, 0);
									if (field == null)
									{
										field = new XComField(literalName, (char) XComFieldType.Packed, false, ' ', len, 0, false, false, false, 0, false);
									}
								}
								// Reused or new, the field is registered and marked in use before
								// its name fills the slot.
								AddLiteralField(field);
								fieldNames[resultIdx] = field.Name;
								// Overwrites the caller's whereValues entry with the literal field
								// name, which the key builder and SendWhereDefinition then
								// resolve.
								values[i] = field.Name;
								resultIdx++;
							}
							else
							{
								//Decimal Number - may be packed decimal or double depending on size and protocol
								short decimalPlaces = (short) (len - dot - 1);
								// Literals of up to 63 characters that parse as decimal become
								// packed. For "12.345": len 6, dot 2, 3 decimal places and 5
								// digits.
								if (decimal.TryParse(literalValue, out decimalValue) && len <= 63)
								{
									fieldValues[resultIdx] = new XComFieldValue(decimal.Parse(literalValue), false, false);
									// Every character but the separator is counted as a digit, so
									// a sign adds one digit.
									int digits = len - 1;
									field = FindLiteralField(XComFieldType.Packed, digits, decimalPlaces);
									if (field == null)
									{
										field = new XComField(literalName, (char) XComFieldType.Packed, false, ' ', digits, decimalPlaces, false, false, false, 0, false);
									}
								}
								else
								{
									double doubleValue = double.Parse(literalValue);
									int size;
									// Values beyond the single-precision range need an 8-byte
									// float; the rest use 4 bytes.
									if (doubleValue < -3.4028234663852886E+38 || doubleValue > 3.4028234663852886E+38)
									{
										size = 8;
									}
									else
									{
										size = 4;
									}
									fieldValues[resultIdx] = new XComFieldValue(double.Parse(literalValue), false, false);
									field = FindLiteralField(XComFieldType.Float, size, 0);
									if (field == null)
									{
										field = new XComField(literalName, (char) XComFieldType.Float, false, ' ', size, 0, false, false, false, 0, false);
									}
								}
								AddLiteralField(field);
								fieldNames[resultIdx] = field.Name;
								values[i] = field.Name;
								resultIdx++;
							}
						}
						else
						{
							//Non numeric literal - must convert to a character type - may contain DBCS characters, so need to find correct entity from dictionary
							//Character data type can only be CHAR, VARCHAR, CLOB or UNICODE - numeric must be packed decimal
							short type;
							// The real field currently compared gives the literal its character
							// type and DBCS setting.
							if (!m_VectorNumbers.TryGetValue(realFieldNames[realFieldIdx], out type))
							{
								throw new XComFatalException(string.Format(m_Strings.MString(28), realFieldNames[realFieldIdx]));
							}
							// The literal's length is its character count after the marker, so
							// "abc" needs a field of length 3.
							XComField field = FindLiteralField(m_Fields[type].Type, m_Fields[type].DBCS, literalValue.Length);
							if (field == null)
							{
								field = new XComField(literalName, (char) ((sbyte) m_Fields[type].Type), m_Fields[type].DBCS, ' ', literalValue.Length, 0, false, false, false, 0, false);
							}
							AddLiteralField(field);
							fieldNames[resultIdx] = field.Name;
							// For a Unicode field the value is built with its last flag set to
							// true.
							if (field.IsUnicode())
							{
								fieldValues[resultIdx] = new XComFieldValue(literalValue, false, true);
							}
							else
							{
								fieldValues[resultIdx] = new XComFieldValue(literalValue, false, false);
							}
							values[i] = field.Name;
							resultIdx++;
						}
						break;
					// 'M' and 'N' both move realFieldIdx past the 'O' fields counted since the
					// last move and reset that count, so the next literal looks at the right real
					// field.
					case 'M':
						//Move on ready to next literal or field substitution
					case 'N':
						//skip AND/OR operator
						realFieldIdx = (short) (index + realFieldIdx);
						index = 0;
						break;
				}
			}
			m_Log.Log(LogLevel.Debug, "LorvaVel::XComFile::ConvertWhereData", "Ended", new object[0]);
		}
	}
}
