using System;
using System.Collections.Generic;
using System.Data;

namespace LorvaVel
{
	/// <summary>
	/// Represents a database file on the host.
	/// </summary>
	/// <remarks>Each file is associated with a <see cref="LorvaVel.Session"/> and must have its fields registered before they are used in database operations.</remarks>
	public class File
	{
		// Return codes
		
		/// <summary>
		/// "<b>OK</b>", indicates that the database operation was completed successfully.
		/// </summary>
		public const string ReturnCodeOkay = "OK";
		
		/// <summary>
		/// "<b>ER</b>", indicates that there was an error when the database operation was
		/// executed.
		/// </summary>
		public const string ReturnCodeError = "ER";
		
		/// <summary>
		/// "<b>VE</b>", indicates that there was a validation error when the database operation
		/// was executed. Please check the <see cref="Messages"/>.
		/// </summary>
		public const string ReturnCodeValidationError = "VE";
		
		/// <summary>
		/// "<b>NR</b>", indicates that no record was found.
		/// </summary>
		public const string ReturnCodeNoRecord = "NR";
		
		/// <summary>
		/// "<b>EF</b>", indicates that a database read operation reached the end of file.
		/// </summary>
		public const string ReturnCodeEndOfFile = "EF";
		
		/// <summary>
		/// "<b>BF</b>", indicates that a database read operation reached the beginning of file.
		/// </summary>
		public const string ReturnCodeBeginFile = "BF";
		
		/// <summary>
		/// "<b>NE</b>", indicates that the record read did not match the key values specified.
		/// </summary>
		public const string ReturnCodeNotEqualKey = "NE";
		
		/// <summary>
		/// "<b>EQ</b>", indicates that a record was read that matched the key values specified.
		/// </summary>
		public const string ReturnCodeEqualKey = "EQ";
		
		// Members
		private List<StatusMessage> m_Messages;
		private string m_Name;
		private string m_PhysicalFileName;
		private bool m_NameResolved;
		private Dictionary<string,FieldDefinition> m_Fields;
		private bool m_MarkInvalidFields;
		private bool m_CheckFieldSynchronization;
		private XComFile m_XComFile;
		private Session m_OwnerSession;
		private List<FieldDefinition> m_TempFieldDefinitions;
		private MultilingualString m_Strings;
		private Logger m_Log;
		
		//constructor
		internal File(string name, string identifier, string physicalFileName, string physicalFileIdentifier, Session session, MultilingualString strings, Logger log)
		{
			m_Name = name;
			m_PhysicalFileName = physicalFileName;
			// The name counts as resolved only when both identifiers are non-empty. Otherwise the
			// first operation calls ResolveName.
			if (((identifier == null) || (identifier.Length == 0)) || ((physicalFileIdentifier == null) || (physicalFileIdentifier.Length == 0)))
				m_NameResolved = false;
			else
				m_NameResolved = true;
			m_Fields = new Dictionary<string,FieldDefinition>();
			m_CheckFieldSynchronization = false;
			m_MarkInvalidFields = false;
			m_OwnerSession = session;
			m_TempFieldDefinitions = new List<FieldDefinition>();
			m_Messages = new List<StatusMessage>();
			m_Strings = strings;
			m_Log = log;
			
			// Uses the session's language encoding. The session must not be null here.
			m_XComFile = new XComFile(identifier, physicalFileIdentifier, session.LogStampFunctionName, m_OwnerSession.LanguageEncoding, strings, log);
		}
		
		/// <summary>
		/// Gets or sets the block size used when requesting data from the host.
		/// </summary>
		public int BlockSize
		{
			get { return m_XComFile.BlockSize; }
			set { m_XComFile.BlockSize = value; }
		}
		
		/// <summary>
		/// Gets or sets the maximum number of records that will be retrieved by a select operation.
		/// </summary>
		public int SelectLimit
		{
			get { return m_XComFile.SelectLimit; }
			set { m_XComFile.SelectLimit = value; }
		}
		
		/// <summary>
		/// Gets or sets if, after a service returns a validation error (<b>ReturnCode</b> = VE), the fields
		/// reported as invalid by the host should be flagged with a validation error.
		/// </summary>
		public bool MarkInvalidFields
		{
			get { return m_MarkInvalidFields; }
			set
			{
				m_MarkInvalidFields = value;
				// The flag is also passed to the transfer layer so that it returns per-field
				// states for validation errors.
				m_XComFile.MarkInvalidFields = value;
			}
		}
		
		/// <summary>
		/// This is the return code of the last database operation executed in this file. The possible values are defined in the scope of <see cref="LorvaVel.File"/>.
		/// </summary>
		public string ReturnCode
		{
			get { return m_XComFile.ReturnCode; }
		}
		
		/// <summary>
		/// Gets the list of messages returned by the last service executed.
		/// </summary>
		public List<StatusMessage> Messages
		{
			get { return m_Messages; }
		}

		/// <summary>
		/// Drops the back reference to the session. Every operation and Close dereference
		/// m_OwnerSession, so the object is no longer usable afterwards.
		/// </summary>
		internal void RemoveCyclicDependency()
		{
			m_OwnerSession = null;
		}
		
		internal void Close()
		{
			m_OwnerSession.Comms.FileClose(m_XComFile);
		}
		
		/// <summary>
		/// Unregisters the given names. The names must already be upper-cased to match the stored
		/// keys.
		/// </summary>
		internal void RemoveFieldReference(List<string> names)
		{
			foreach (string name in names)
				m_Fields.Remove(name);
		}

		/// <summary>
		/// Associates a <see cref="LorvaVel.StringField"/> with the file.
		/// </summary>
		/// <param name="name">The name of the field. It is case insensitive.</param>
		public StringField StringField(string name)
		{
			FieldDefinition f = null;
			// Names are upper-cased before lookup, so registration is case-insensitive and
			// repeated calls return wrappers over the same definition.
			name = name.ToUpper();
			string fullName = name;
			bool fieldExists = m_Fields.TryGetValue(fullName, out f);
			if (!fieldExists)
			{
				f = m_OwnerSession.FieldDefinition(name);
				m_Fields.Add(fullName, f);
				// A definition that is not yet synchronized or resolved is only recorded here and
				// added to the transfer layer later. The flag makes the next operation call
				// SynchronizeFields first.
				if ((!f.Synchronized) || (!f.NameResolved))
					m_CheckFieldSynchronization = true;
				else
					m_XComFile.AddField(f.XComField);
			}
			return new StringField(f);
		}

		/// <summary>
		/// Associates an <see cref="LorvaVel.IntegerField"/> with the file.
		/// </summary>
		/// <param name="name">The name of the field. It is case insensitive.</param>
		public IntegerField IntegerField(string name)
		{
			FieldDefinition f = null;
			name = name.ToUpper();
			string fullName = name;
			bool fieldExists = m_Fields.TryGetValue(fullName, out f);
			if (!fieldExists)
			{
				f = m_OwnerSession.FieldDefinition(name);
				m_Fields.Add(fullName, f);
				if ((!f.Synchronized) || (!f.NameResolved))
					m_CheckFieldSynchronization = true;
				else
					m_XComFile.AddField(f.XComField);
			}
			return new IntegerField(f);
		}

		/// <summary>
		/// Associates a <see cref="LorvaVel.DoubleField"/> with the file.
		/// </summary>
		/// <param name="name">The name of the field. It is case insensitive.</param>
		public DoubleField DoubleField(string name)
		{
			FieldDefinition f = null;
			name = name.ToUpper();
			string fullName = name;
			bool fieldExists = m_Fields.TryGetValue(fullName, out f);
			if (!fieldExists)
			{
				f = m_OwnerSession.FieldDefinition(name);
				m_Fields.Add(fullName, f);
				if ((!f.Synchronized) || (!f.NameResolved))
					m_CheckFieldSynchronization = true;
				else
					m_XComFile.AddField(f.XComField);
			}
			return new DoubleField(f);
		}

		/// <summary>
		/// Associates a <see cref="LorvaVel.DecimalField"/> with the file.
		/// </summary>
		/// <param name="name">The name of the field. It is case insensitive.</param>
		public DecimalField DecimalField(string name)
		{
			FieldDefinition f = null;
			name = name.ToUpper();
			string fullName = name;
			bool fieldExists = m_Fields.TryGetValue(fullName, out f);
			if (!fieldExists)
			{
				f = m_OwnerSession.FieldDefinition(name);
				m_Fields.Add(fullName, f);
				if ((!f.Synchronized) || (!f.NameResolved))
					m_CheckFieldSynchronization = true;
				else
					m_XComFile.AddField(f.XComField);
			}
			return new DecimalField(f);
		}

		/// <summary>
		/// Associates a <see cref="LorvaVel.ByteField"/> with the file.
		/// </summary>
		/// <param name="name">The name of the field. It is case insensitive.</param>
		public ByteField ByteField(string name)
		{
			FieldDefinition f = null;
			name = name.ToUpper();
			string fullName = name;
			bool fieldExists = m_Fields.TryGetValue(fullName, out f);
			if (!fieldExists)
			{
				f = m_OwnerSession.FieldDefinition(name);
				m_Fields.Add(fullName, f);
				if ((!f.Synchronized) || (!f.NameResolved))
					m_CheckFieldSynchronization = true;
				else
					m_XComFile.AddField(f.XComField);
			}
			return new ByteField(f);
		}

		/// <summary>
		/// Associates a <see cref="LorvaVel.BooleanField"/> with the file.
		/// </summary>
		/// <param name="name">The name of the field. It is case insensitive.</param>
		public BooleanField BooleanField(string name)
		{
			FieldDefinition f = null;
			name = name.ToUpper();
			string fullName = name;
			bool fieldExists = m_Fields.TryGetValue(fullName, out f);
			if (!fieldExists)
			{
				f = m_OwnerSession.FieldDefinition(name);
				m_Fields.Add(fullName, f);
				if ((!f.Synchronized) || (!f.NameResolved))
					m_CheckFieldSynchronization = true;
				else
					m_XComFile.AddField(f.XComField);
			}
			return new BooleanField(f);
		}

		internal Field Field(string name)
		{
			FieldDefinition f = null;
			name = name.ToUpper();
			string fullName = name;
			bool fieldExists = m_Fields.TryGetValue(fullName, out f);
			if (!fieldExists)
			{
				f = m_OwnerSession.FieldDefinition(name);
				m_Fields.Add(fullName, f);
				if ((!f.Synchronized) || (!f.NameResolved))
					m_CheckFieldSynchronization = true;
				else
					m_XComFile.AddField(f.XComField);
			}
			return new Field(f);
		}
		
		/// <summary>
		/// Resolves every registered field's name but sends only the unsynchronized ones to the
		/// session in a single batch. The flag is cleared even when there were none.
		/// </summary>
		private void SynchronizeFields()
		{
			List<FieldDefinition> unsynchronizedFields = new List<FieldDefinition>();
			foreach (FieldDefinition f in m_Fields.Values)
			{
				if (!f.Synchronized)
					unsynchronizedFields.Add(f);
				// ResolveName runs for every field, synchronized or not.
				f.ResolveName();
			}
			if (unsynchronizedFields.Count > 0)
				m_OwnerSession.SynchronizeFields(unsynchronizedFields);
			m_CheckFieldSynchronization = false;
		}
		
		/// <summary>
		/// Each name is resolved only if the transfer object lacks it. Resolving the logical name
		/// overwrites m_Name and uses the physical result both as the name and as the override
		/// file.
		/// </summary>
		private void ResolveName()
		{
			string physicalName;
			if ((m_XComFile.Name == null) || (m_XComFile.Name.Length == 0))
			{
				m_OwnerSession.ResolveNames(m_Name, out m_Name, out physicalName);
				m_XComFile.Name = physicalName;
				m_XComFile.OverrideFile = physicalName;
			}
			if ((m_XComFile.PhysicalFileName == null) || (m_XComFile.PhysicalFileName.Length == 0))
			{
				string nameWithoutLibrary;
				// For the physical file only the name without the library is kept. The first out
				// value is discarded.
				m_OwnerSession.ResolveNames(m_PhysicalFileName, out physicalName, out nameWithoutLibrary);
				m_XComFile.PhysicalFileName = nameWithoutLibrary;
			}
			m_NameResolved = true;
		}
		
		/// <summary>
		/// Sends a Record Insert request to the host.
		/// </summary>
		/// <param name="fieldsToInsert">A list of fields that will be inserted with this operation.</param>
		/// <param name="returnRRNO">True indicates that the record number of the inserted record should be returned. Ignored when <i>validateOnly</i> is true.</param>
		/// <param name="validateOnly">True indicates that the request is only validated and no record is inserted.</param>
		/// <returns>The record number returned by the host.</returns>
		/// <remarks>Use the returned value <see cref="LorvaVel.File.ReturnCode"/> to check the result of the operation.</remarks>
		/// <seealso cref="LorvaVel.File.Messages"/>
		public long Insert(Field[] fieldsToInsert, bool returnRRNO, bool validateOnly)
		{
			Session syncSession = null;
			try
			{
				string[] names = new string[fieldsToInsert.Length];
				XComFieldValue[] values = new XComFieldValue[fieldsToInsert.Length];
				short valueCount = 0;
				if (!m_OwnerSession.Connected)
					throw new NoConnectionException(m_Strings);

				bool lockTaken = false;
				try
				{
					// The lock is on the session, so every File sharing that session's link sends
					// one request at a time. The session is captured in syncSession so that Exit
					// releases the same object that was locked, even if m_OwnerSession changes in
					// the meantime.
					System.Threading.Monitor.Enter(syncSession = m_OwnerSession, ref lockTaken);
					if (!m_NameResolved)
						ResolveName();
					if (m_CheckFieldSynchronization)
						SynchronizeFields();

					DataTable fetchResult = new DataTable();
					DataTable validFields = new DataTable();

					System.Type uintType = typeof(uint);

					foreach (Field f in fieldsToInsert)
					{
						// Prepare the field for transfer
						f.SetValidationError(false);
						names[valueCount] = f.Definition.Identifier;
						values[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
						m_XComFile.AddField(f.Definition.XComField);

						// Prepare for return
						DataColumn column = new DataColumn(f.Definition.Identifier, f.Type);
						column.DefaultValue = f.Value;
						fetchResult.Columns.Add(column);
						DataColumn status = new DataColumn(f.Definition.Identifier, uintType);
						status.DefaultValue = f.State;
						validFields.Columns.Add(status);
						valueCount++;
					}
					// No record number is requested when only validating.
					if (validateOnly)
						returnRRNO = false;

					// The extra column receives the record number and is added after the field
					// columns.
					if (returnRRNO)
						fetchResult.Columns.Add("LopnRrno", typeof(Int64));

					// Clear server messages
					m_Messages.Clear();

					// Command execution and return values
					long recordNumber = m_OwnerSession.Comms.FileInsert(m_XComFile, names, values, returnRRNO, validateOnly, fetchResult, validFields);

					if (m_XComFile.ReturnCode == File.ReturnCodeValidationError)
					{
						if (m_MarkInvalidFields)
						{
							if (validFields.Rows.Count > 0)
							{
								foreach (Field f in fieldsToInsert)
								{
									// A state of 1 in the last returned row marks a field the host
									// reported as invalid. A field with any other state keeps the
									// cleared flag.
									if ((uint)validFields.Rows[validFields.Rows.Count - 1][f.Definition.Name] == 1)
										f.SetValidationError(true);
								}
							}
						}
					}
					return recordNumber;
				}
				finally
				{
					if (lockTaken)
						System.Threading.Monitor.Exit(syncSession);
				}
			}
			finally
			{
				// Host messages are collected in the outer finally, so they are also gathered when
				// the call throws, as long as the link is still connected. They are appended after
				// the Clear that runs just before the host call.
				if (m_OwnerSession.Connected)
				{
					// Retrieve messages
					List<XComMessage> messages = m_OwnerSession.Comms.GetMessages();
					foreach (XComMessage m in messages)
					{
						StatusMessage message = new StatusMessage(m.MessageId, m.MessageFile, m.Text1stLevel, m.Text2ndLevelLength, m.Text2ndLevel);
						m_Messages.Add(message);
					}
				}
			}
		}
		
		/// <overloads>Sends a Record Delete request to the host.</overloads>
		/// <summary>
		/// Sends a Record Delete request to the host using the relative record number.
		/// </summary>
		/// <param name="relativeRecordNumber">The relative record number of the record to delete.</param>
		/// <param name="validateOnly">True indicates that the request is only validated and no record is deleted.</param>
		public void Delete(long relativeRecordNumber, bool validateOnly)
		{
			Session syncSession = null;
			try
			{
				if (!m_OwnerSession.Connected)
					throw new NoConnectionException(m_Strings);
				
				bool lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(syncSession = m_OwnerSession, ref lockTaken);
					if (!m_NameResolved)
						ResolveName();
					m_Messages.Clear();
					m_OwnerSession.Comms.FileDelete(m_XComFile,relativeRecordNumber,validateOnly);
				}
				finally
				{
					if (lockTaken)
						System.Threading.Monitor.Exit(syncSession);
				}
			}
			finally
			{
				if (m_OwnerSession.Connected)
				{
					// Retrieve messages
					List<XComMessage> messages = m_OwnerSession.Comms.GetMessages();
					foreach (XComMessage m in messages)
					{
						StatusMessage message = new StatusMessage(m.MessageId, m.MessageFile, m.Text1stLevel, m.Text2ndLevelLength, m.Text2ndLevel);
						m_Messages.Add(message);
					}
				}
			}
		}

		/// <summary>
		/// Sends a Record Delete request to the host using the key fields or a where clause.
		/// </summary>
		/// <param name="keyFieldValues">The key fields with their values.</param>
		/// <param name="whereClause">The text of a WHERE clause.</param>
		/// <param name="returnRRNO">True indicates that the record number of the deleted record should be returned.</param>
		/// <param name="validateOnly">True indicates that the request is only validated and no record is deleted.</param>
		/// <returns>The record number returned by the host.</returns>
		/// <seealso cref="LorvaVel.File.Messages"/>
		/// <seealso cref="LorvaVel.File.ReturnCode"/>
		public long Delete(Field[] keyFieldValues, string whereClause, bool returnRRNO, bool validateOnly)
		{
			Session syncSession = null;
			try
			{
				string[] keyNames = null;
				XComFieldValue[] keyValues = null;
				short valueCount = 0;
				if (!m_OwnerSession.Connected)
					throw new NoConnectionException(m_Strings);
				
				bool lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(syncSession = m_OwnerSession, ref lockTaken);
					
					// Where clause parsing
					List<char> tokens = null;
					List<string> fieldText = null;
					List<Field> fields = null;
					short tokenCount = 0;
					if ((whereClause != null) && (whereClause.Length > 0))
					{
						tokens = new List<char>();
						fieldText = new List<string>();
						fields = new List<Field>();
						tokenCount = ParseWhere(whereClause, tokens, fieldText, fields);
					}

					if (!m_NameResolved)
						ResolveName();
					if (m_CheckFieldSynchronization)
						SynchronizeFields();

					if ((keyFieldValues != null) && (keyFieldValues.Length > 0))
					{
						keyNames = new string[keyFieldValues.Length];
						keyValues = new XComFieldValue[keyFieldValues.Length];
						foreach (Field f in keyFieldValues)
						{
							f.SetValidationError(false);
							keyNames[valueCount] = f.Definition.Identifier;
							keyValues[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
							m_XComFile.AddField(f.Definition.XComField);
							valueCount++;
						}
					}
					string[] fieldNames = null;
					XComFieldValue[] fieldValues = null;
					if (fields != null)
					{
						fieldNames = new string[fields.Count];
						fieldValues = new XComFieldValue[fields.Count];
						valueCount = 0;
						foreach (Field f in fields)
						{
							// Fields referenced by the clause are sent with their current values,
							// and an uninitialized field is given its default value first.
							if (!f.Initialized)
								f.SetDefaultValue();
							fieldNames[valueCount] = f.Definition.Identifier;
							fieldValues[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
							m_XComFile.AddField(f.Definition.XComField);
							valueCount++;
						}
					}
					m_Messages.Clear();
					// Command execution and return values
					long recordNumber = m_OwnerSession.Comms.FileDelete(m_XComFile, keyNames, keyValues, tokens, fieldText, tokenCount, fieldNames, fieldValues, returnRRNO, validateOnly);
					return recordNumber;
				}
				finally
				{
					if (lockTaken)
						System.Threading.Monitor.Exit(syncSession);
				}
			}
			finally
			{
				if (m_OwnerSession.Connected)
				{
					// Retrieve messages
					List<XComMessage> messages = m_OwnerSession.Comms.GetMessages();
					foreach (XComMessage m in messages)
					{
						StatusMessage message = new StatusMessage(m.MessageId, m.MessageFile, m.Text1stLevel, m.Text2ndLevelLength, m.Text2ndLevel);
						m_Messages.Add(message);
					}
				}
			}
		}

		/// <overloads>Sends a Record Update request to the host.</overloads>
		/// <summary>
		/// Sends a Record Update request to the host using the relative record number.
		/// </summary>
		/// <param name="fieldsToUpdate">The fields that will be passed to the host for updating. Also receive the values returned by the update operation.</param>
		/// <param name="relativeRecordNumber">The relative record number of the record to update.</param>
		/// <param name="validateOnly">True indicates that the request is only validated and no record is updated.</param>
		/// <seealso cref="LorvaVel.Field.Value"/>
		public void Update(Field[] fieldsToUpdate, long relativeRecordNumber, bool validateOnly)
		{
			Session syncSession = null;
			try
			{
				if (!m_OwnerSession.Connected)
					throw new NoConnectionException(m_Strings);

				bool lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(syncSession = m_OwnerSession, ref lockTaken);
					
					if (!m_NameResolved)
						ResolveName();
					if (m_CheckFieldSynchronization)
						SynchronizeFields();
					// The null check runs after the lock is taken and names are resolved. A null
					// array still sends nothing to the host.
					if (fieldsToUpdate == null)
						throw new System.ArgumentNullException("fieldsToUpdate");
		
					string[] updName = new string[fieldsToUpdate.Length];
					XComFieldValue[] updValue = new XComFieldValue[fieldsToUpdate.Length];
					short valueCount = 0;

					DataTable fetchResult = new DataTable();
					DataTable validFields = new DataTable();

					System.Type uintType = typeof(uint);

					foreach (Field f in fieldsToUpdate)
					{
						f.SetValidationError(false);
						updName[valueCount] = f.Definition.Identifier;
						updValue[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
						m_XComFile.AddField(f.Definition.XComField);
						DataColumn column = new DataColumn(f.Definition.Identifier, f.Type);
						column.DefaultValue = f.Value;
						fetchResult.Columns.Add(column);
						DataColumn status = new DataColumn(f.Definition.Identifier, uintType);
						status.DefaultValue = f.State;
						validFields.Columns.Add(status);
						valueCount++;
					}
		
					m_Messages.Clear();
		
					// Command execution and return values
					m_OwnerSession.Comms.FileUpdate(m_XComFile, updName, updValue, relativeRecordNumber, validateOnly, fetchResult, validFields);

					if (this.ReturnCode == ReturnCodeOkay)
					{
						if (fetchResult.Rows.Count > 0)
						{
							foreach (Field f in fieldsToUpdate)
							{
								// On success the last returned row is copied back into the fields.
								// A field's state is set before its value, and a field flagged
								// SqlNull gets a null value instead of the column value.
								f.State = (uint)validFields.Rows[validFields.Rows.Count - 1][f.Definition.Name];
								if (f.SqlNull)
									f.Value = null;
								else
								f.Value = fetchResult.Rows[fetchResult.Rows.Count - 1][f.Definition.Name];
							}
						}
					}
					else if (m_XComFile.ReturnCode == File.ReturnCodeValidationError)
					{

						// Used to mark the fields that cause validation error, because a flag.
						if (m_MarkInvalidFields)
						{
                            foreach (Field f in fieldsToUpdate)
							{
                                if ((uint)validFields.Rows[validFields.Rows.Count - 1][f.Definition.Name] == 1)
									f.SetValidationError(true);
							}
						}
					}
				}
				finally
				{
					if (lockTaken)
						System.Threading.Monitor.Exit(syncSession);
				}
			}
			finally
			{
				if (m_OwnerSession.Connected)
				{
					// Retrieve messages
					List<XComMessage> messages = m_OwnerSession.Comms.GetMessages();
					foreach (XComMessage m in messages)
					{
						StatusMessage message = new StatusMessage(m.MessageId, m.MessageFile, m.Text1stLevel, m.Text2ndLevelLength, m.Text2ndLevel);
						m_Messages.Add(message);
					}
				}
			}
		}

		/// <summary>
		/// Sends a Record Update request to the host using the key fields.
		/// </summary>
		/// <param name="fieldsToUpdate">The fields that will be passed to the host for updating. Also receive the values returned by the update operation.</param>
		/// <param name="keyFieldValues">The key fields with their values.</param>
		/// <param name="returnRRNO">True indicates that the record number of the updated record should be returned.</param>
		/// <param name="validateOnly">True indicates that the request is only validated and no record is updated.</param>
		/// <returns>The record number returned by the host.</returns>
		/// <seealso cref="LorvaVel.Field.Value"/>
		public long Update(Field[] fieldsToUpdate, Field[] keyFieldValues, bool returnRRNO, bool validateOnly)
		{
			Session syncSession = null;
			try
			{
				string[] keyNames = null;
				XComFieldValue[] keyValues = null;
				if (!m_OwnerSession.Connected)
					throw new NoConnectionException(m_Strings);

				bool lockTaken = false;
				
				try
				{
					System.Threading.Monitor.Enter(syncSession = m_OwnerSession, ref lockTaken);
					if (!m_NameResolved)
						ResolveName();
					if (m_CheckFieldSynchronization)
						SynchronizeFields();
					if (fieldsToUpdate == null)
						throw new System.ArgumentNullException("fieldsToUpdate");

					string[] updName = new string[fieldsToUpdate.Length];
					XComFieldValue[] updValue = new XComFieldValue[fieldsToUpdate.Length];
					short valueCount = 0;

					DataTable fetchResult = new DataTable();
					DataTable validFields = new DataTable();

					System.Type uintType = typeof(uint);

					foreach (Field f in fieldsToUpdate)
					{
						f.SetValidationError(false);
						updName[valueCount] = f.Definition.Identifier;
						updValue[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
						m_XComFile.AddField(f.Definition.XComField);
						DataColumn column = new DataColumn(f.Definition.Identifier, f.Type);
						column.DefaultValue = f.Value;
						fetchResult.Columns.Add(column);
						DataColumn status = new DataColumn(f.Definition.Identifier, uintType);
						status.DefaultValue = f.State;
						validFields.Columns.Add(status);
						valueCount++;
					}
					if (returnRRNO)
						fetchResult.Columns.Add("LopnRrno", typeof(Int64));
					
					if ((keyFieldValues != null) && (keyFieldValues.Length > 0))
					{
						keyNames = new string[keyFieldValues.Length];
						keyValues = new XComFieldValue[keyFieldValues.Length];
						valueCount = 0;
						foreach (Field f in keyFieldValues)
						{
							f.SetValidationError(false);
							keyNames[valueCount] = f.Definition.Identifier;
							keyValues[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
							m_XComFile.AddField(f.Definition.XComField);
							valueCount++;
						}
					}
					
					m_Messages.Clear();

					// Command execution and return values
					long recordNumber = m_OwnerSession.Comms.FileUpdate(m_XComFile, updName, updValue, keyNames, keyValues, returnRRNO, validateOnly, fetchResult, validFields);

					if (this.ReturnCode == ReturnCodeOkay)
					{
						if (fetchResult.Rows.Count > 0)
						{
							foreach (Field f in fieldsToUpdate)
							{
								f.State = (uint)validFields.Rows[validFields.Rows.Count - 1][f.Definition.Name];
								if (f.SqlNull)
									f.Value = null;
								else
								f.Value = fetchResult.Rows[fetchResult.Rows.Count - 1][f.Definition.Name];
							}
						}
					}
					else if (m_XComFile.ReturnCode == File.ReturnCodeValidationError)
					{

						// Used to mark the fields that cause validation error, because a flag.
						if (m_MarkInvalidFields)
						{
							foreach (Field f in fieldsToUpdate)
							{
								if ((uint)validFields.Rows[validFields.Rows.Count - 1][f.Definition.Name] == 1)
									f.SetValidationError(true);
							}
						}
					}
					
					return recordNumber;
				}
				finally
				{
					if (lockTaken)
						System.Threading.Monitor.Exit(syncSession);
				}
			}
			finally
			{
				if (m_OwnerSession.Connected)
				{
					// Retrieve messages
					List<XComMessage> messages = m_OwnerSession.Comms.GetMessages();
					foreach (XComMessage m in messages)
					{
						StatusMessage message = new StatusMessage(m.MessageId, m.MessageFile, m.Text1stLevel, m.Text2ndLevelLength, m.Text2ndLevel);
						m_Messages.Add(message);
					}
				}
			}
		}

		/// <overloads>Sends a Fetch request to the host and returns the fetched row values to the fields.</overloads>
		/// <summary>
		/// Sends a Fetch request to the host using the relative record number and returns the fetched row values to the fields.
		/// </summary>
		/// <param name="fieldsToRetrieve">The fields that receive the values of the fetched record.</param>
		/// <param name="relativeRecordNumber">The relative record number used to position the fetch.</param>
		/// <param name="lockRecord">True causes the record to be locked.</param>
		/// <param name="keepLast">The keep last value passed to the host.</param>
		/// <seealso cref="ReturnCode"/>
		/// <seealso cref="LorvaVel.Field.State"/>
		/// <seealso cref="LorvaVel.Field.Value"/>
		public void Fetch(Field[] fieldsToRetrieve, long relativeRecordNumber, bool lockRecord, int keepLast)
		{
			Session syncSession = null;
			try
			{
				if (!m_OwnerSession.Connected)
					throw new NoConnectionException(m_Strings);

				bool lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(syncSession = m_OwnerSession, ref lockTaken);

					if (!m_NameResolved)
						ResolveName();
					if (m_CheckFieldSynchronization)
						SynchronizeFields();
					if (fieldsToRetrieve == null)
						throw new System.ArgumentNullException("fieldsToRetrieve");

					string[] names = new string[fieldsToRetrieve.Length];
					XComFieldValue[] values = new XComFieldValue[fieldsToRetrieve.Length];
					short valueCount = 0;

					DataTable fetchResult = new DataTable();
					DataTable validFields = new DataTable();

					System.Type uintType = typeof(uint);

					foreach (Field f in fieldsToRetrieve)
					{
						f.SetValidationError(false);
						names[valueCount] = f.Definition.Identifier;

						// Uninitialized fields get a default value, so that the value sent and the
						// column DefaultValue are never unset.
						if (!f.Initialized)
							f.SetDefaultValue();
						values[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
						m_XComFile.AddField(f.Definition.XComField);
						DataColumn column = new DataColumn(f.Definition.Identifier, f.Type);
						column.Caption = f.Definition.Label;
						column.DefaultValue = f.Value;
						fetchResult.Columns.Add(column);
						DataColumn status = new DataColumn(f.Definition.Identifier, uintType);
						status.DefaultValue = f.State;
						validFields.Columns.Add(status);
						valueCount++;
					}

					m_Messages.Clear();
					m_OwnerSession.Comms.FileFetch(m_XComFile,names, values, relativeRecordNumber, lockRecord, keepLast, fetchResult, validFields);
					
					if (this.ReturnCode == File.ReturnCodeOkay)
					{
						if (fetchResult.Rows.Count > 0)
						{
							foreach (Field f in fieldsToRetrieve)
							{
								// Fetch reads row 0, while insert and update read the last row.
								f.State = (uint)validFields.Rows[0][f.Definition.Name];
								if (f.SqlNull)
									f.Value = null;
								else
									f.Value = fetchResult.Rows[0][f.Definition.Name];
							}
						}
					}
				}
				finally
				{
					if (lockTaken)
						System.Threading.Monitor.Exit(syncSession);
				}
			}
			finally
			{
				if (m_OwnerSession.Connected)
				{
					// Retrieve messages
					List<XComMessage> messages = m_OwnerSession.Comms.GetMessages();
					foreach (XComMessage m in messages)
					{
						StatusMessage message = new StatusMessage(m.MessageId, m.MessageFile, m.Text1stLevel, m.Text2ndLevelLength, m.Text2ndLevel);
						m_Messages.Add(message);
					}
				}
			}
		}
		
		/// <summary>
		/// Sends a Fetch request to the host using the key fields or a where clause and returns the fetched row values to the fields.
		/// </summary>
		/// <param name="fieldsToRetrieve">The fields that receive the values of the fetched record.</param>
		/// <param name="keyFieldValues">The key fields with their values.</param>
		/// <param name="whereClause">The text of a WHERE clause.</param>
		/// <param name="returnRRNO">True indicates that the record number of the fetched record should be returned.</param>
		/// <param name="lockRecord">True causes the record to be locked.</param>
		/// <param name="keepLast">The keep last value passed to the host.</param>
		/// <returns>The record number returned by the host.</returns>
		public long Fetch(Field[] fieldsToRetrieve, Field[] keyFieldValues, string whereClause, bool returnRRNO, bool lockRecord, int keepLast)
		{
			Session syncSession = null;
			try
			{
				string[] keyNames = null;
				XComFieldValue[] keyValues = null;
				if (!m_OwnerSession.Connected)
					throw new NoConnectionException(m_Strings);

				bool lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(syncSession = m_OwnerSession, ref lockTaken);

					// Where clause parsing
					List<char> tokens = null;
					List<string> fieldText = null;
					List<Field> fields = null;
					short tokenCount = 0;
					if ((whereClause != null) && (whereClause.Length > 0))
					{
						tokens = new List<char>();
						fieldText = new List<string>();
						fields = new List<Field>();
						tokenCount = ParseWhere(whereClause, tokens, fieldText, fields);
					}

					if (!m_NameResolved)
						ResolveName();
					if (m_CheckFieldSynchronization)
						SynchronizeFields();
					if (fieldsToRetrieve == null)
						throw new System.ArgumentNullException("fieldsToRetrieve");
					string[] names = new string[fieldsToRetrieve.Length];
					XComFieldValue[] values = new XComFieldValue[fieldsToRetrieve.Length];
					short valueCount = 0;

					DataTable fetchResult = new DataTable();
					DataTable validFields = new DataTable();

					System.Type uintType = typeof(uint);

					foreach (Field f in fieldsToRetrieve)
					{
						f.SetValidationError(false);
						names[valueCount] = f.Definition.Identifier;
						if (!f.Initialized)
							f.SetDefaultValue();
						values[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
						m_XComFile.AddField(f.Definition.XComField);
						DataColumn column = new DataColumn(f.Definition.Identifier, f.Type);
						column.Caption = f.Definition.Label;
						column.DefaultValue = f.Value;
						fetchResult.Columns.Add(column);
						DataColumn status = new DataColumn(f.Definition.Identifier, uintType);
						status.DefaultValue = f.State;
						validFields.Columns.Add(status);
						valueCount++;
					}
					if (returnRRNO)
						fetchResult.Columns.Add("LopnRrno", typeof(Int64));

					if ((keyFieldValues != null) && (keyFieldValues.Length > 0))
					{
						keyNames = new string[keyFieldValues.Length];
						keyValues = new XComFieldValue[keyFieldValues.Length];
						valueCount = 0;
						foreach (Field f in keyFieldValues)
						{
							f.SetValidationError(false);
							keyNames[valueCount] = f.Definition.Identifier;
							keyValues[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
							m_XComFile.AddField(f.Definition.XComField);
							valueCount++;
						}
					}
					string[] fieldNames = null;
					XComFieldValue[] fieldValues = null;
					if (fields != null)
					{
						fieldNames = new string[fields.Count];
						fieldValues = new XComFieldValue[fields.Count];
						valueCount = 0;
						foreach (Field f in fields)
						{
							if (!f.Initialized)
								f.SetDefaultValue();
							fieldNames[valueCount] = f.Definition.Identifier;
							fieldValues[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
							m_XComFile.AddField(f.Definition.XComField);
							valueCount++;
						}
					}
					m_Messages.Clear();
					long recordNumber = m_OwnerSession.Comms.FileFetch(m_XComFile, names, values, keyNames, keyValues, tokens, fieldText, tokenCount, fieldNames, fieldValues, returnRRNO, lockRecord, keepLast, fetchResult, validFields);
					if (this.ReturnCode == File.ReturnCodeOkay)
					{
						if (fetchResult.Rows.Count > 0)
						{
							foreach (Field f in fieldsToRetrieve)
							{
								f.State = (uint)validFields.Rows[0][f.Definition.Name];
								if (f.SqlNull)
									f.Value = null;
                                else
									f.Value = fetchResult.Rows[0][f.Definition.Name];
							}
						}
					}
					return recordNumber;
				}
				finally
				{
					if (lockTaken)
						System.Threading.Monitor.Exit(syncSession);
				}
			}
			finally
			{
				if (m_OwnerSession.Connected)
				{
					// Retrieve messages
					List<XComMessage> messages = m_OwnerSession.Comms.GetMessages();
					foreach (XComMessage m in messages)
					{
						StatusMessage message = new StatusMessage(m.MessageId, m.MessageFile, m.Text1stLevel, m.Text2ndLevelLength, m.Text2ndLevel);
						m_Messages.Add(message);
					}
				}
			}
		}

		/// <summary>
		/// Sends a Record Select request to the host using the key fields or a where clause and returns the rows in a <see cref="System.Data.DataTable"/> object.
		/// </summary>
		/// <param name="fieldsToRetrieve">The fields that are returned as columns of the <see cref="System.Data.DataTable"/>.</param>
		/// <param name="keyFieldValues">The key fields with their values.</param>
		/// <param name="genericKeySearch">True indicates a generic key search.</param>
		/// <param name="whereClause">The text of a WHERE clause.</param>
		/// <param name="returnRRNO">True indicates that the record numbers should be returned in an additional column.</param>
		/// <param name="lockRecord">True causes the records to be locked.</param>
		/// <param name="backwards">True causes the records to be read backwards.</param>
		/// <param name="useKeyAsStartingPosition">True indicates that the key values are used as the starting position.</param>
		/// <returns>A <see cref="System.Data.DataTable"/> holding the selected rows.</returns>
		/// <seealso cref="LorvaVel.File.Messages"/>
		/// <seealso cref="LorvaVel.File.SelectLimit"/>
		public DataTable Select(Field[] fieldsToRetrieve, Field[] keyFieldValues, bool genericKeySearch, string whereClause, bool returnRRNO, bool lockRecord, bool backwards, bool useKeyAsStartingPosition)
		{
			Session syncSession = null;
			try
			{
				if (!m_OwnerSession.Connected)
					throw new NoConnectionException(m_Strings);

				bool lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(syncSession = m_OwnerSession, ref lockTaken);
					
					// Where clause parsing
					List<char> tokens = null;
					List<string> fieldText = null;
					List<Field> fields = null;
					short tokenCount = 0;
					if ((whereClause != null) && (whereClause.Length > 0))
					{
						tokens = new List<char>();
						fieldText = new List<string>();
						fields = new List<Field>();
						tokenCount = ParseWhere(whereClause, tokens, fieldText, fields);
					}

					if (!m_NameResolved)
						ResolveName();
					if (m_CheckFieldSynchronization)
						SynchronizeFields();
					if (fieldsToRetrieve == null)
						throw new System.ArgumentNullException("fieldsToRetrieve");
					string[] names = new string[fieldsToRetrieve.Length];
					XComFieldValue[] values = new XComFieldValue[fieldsToRetrieve.Length];
					short valueCount = 0;

					DataTable fetchResult = new DataTable();
					DataTable validFields = new DataTable();

					System.Type uintType = typeof(uint);

					foreach (Field f in fieldsToRetrieve)
					{
						f.SetValidationError(false);
						names[valueCount] = f.Definition.Identifier;
						if (!f.Initialized)
							f.SetDefaultValue();
						values[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
						m_XComFile.AddField(f.Definition.XComField);
						DataColumn column = new DataColumn(f.Definition.Identifier, f.Type);
						column.Caption = f.Definition.Label;
						column.DefaultValue = f.Value;
						fetchResult.Columns.Add(column);
						DataColumn status = new DataColumn(f.Definition.Identifier, uintType);
						status.DefaultValue = f.State;
						validFields.Columns.Add(status);
						valueCount++;
					}
					if (returnRRNO)
						fetchResult.Columns.Add("LopnRrno", typeof(Int64));

					string[] keyNames = null;
					XComFieldValue[] keyValues = null;
					if ((keyFieldValues != null) && (keyFieldValues.Length > 0))
					{
						keyNames = new string[keyFieldValues.Length];
						keyValues = new XComFieldValue[keyFieldValues.Length];
						valueCount = 0;
						foreach (Field f in keyFieldValues)
						{
							f.SetValidationError(false);
							keyNames[valueCount] = f.Definition.Identifier;
							keyValues[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
							m_XComFile.AddField(f.Definition.XComField);
							valueCount++;
						}
					}
					string[] fieldNames = null;
					XComFieldValue[] fieldValues = null;
					if (fields != null)
					{
						fieldNames = new string[fields.Count];
						fieldValues = new XComFieldValue[fields.Count];
						valueCount = 0;
						foreach (Field f in fields)
						{
							if (!f.Initialized)
								f.SetDefaultValue();
							fieldNames[valueCount] = f.Definition.Identifier;
							fieldValues[valueCount] = new XComFieldValue(f.Value, f.SqlNull, f.Definition.IsUnicode());
							m_XComFile.AddField(f.Definition.XComField);
							valueCount++;
						}
					}
					m_Messages.Clear();
					m_OwnerSession.Comms.FileSelect(m_XComFile, names, values,keyNames, keyValues, genericKeySearch, tokens, fieldText, tokenCount, fieldNames, fieldValues, returnRRNO, lockRecord, backwards, useKeyAsStartingPosition, false, fetchResult, validFields);

					// The result table has one column per requested field and, when returnRRNO is
					// true, an extra "LopnRrno" column. The number of rows is bounded by
					// SelectLimit.
					return fetchResult;
				}
				finally
				{
					if (lockTaken)
						System.Threading.Monitor.Exit(syncSession);
				}
			}
			finally
			{
				if (m_OwnerSession.Connected)
				{
					// Retrieve messages
					List<XComMessage> messages = m_OwnerSession.Comms.GetMessages();
					foreach (XComMessage m in messages)
					{
						StatusMessage message = new StatusMessage(m.MessageId, m.MessageFile, m.Text1stLevel, m.Text2ndLevelLength, m.Text2ndLevel);
						m_Messages.Add(message);
					}
				}
			}
		}

		// Parses a where clause and produces a series of tokens and associated data
		private short ParseWhere(string whereClause, List<char> tokens, List<string> fieldText, List<Field> fields)
		{
			// Parses a filter into parallel lists. tokens holds one letter per item, and fieldText
			// holds the operand text, or null for operators. fields gets the Field objects for
			// names referenced in the clause, in order of appearance.
			m_Log.Log(LogLevel.Debug, "ParseWhere", "Started", new object[]{"WHERE: ",whereClause});

            // Operators and the corresponding token that is sent to the server
            //   (                           A           Left parentheses
            //   )                           B           Right parentheses
            //   +                           C           Plus sign
            //   -                           D           Minus sign
            //   *                           E           Asterisk
            //   /                           F           Forward slash
            //   ==                          G           Equal sign
            //   <>                          H           Not equal sign
            //   <                           I           Less than sign
            //   <=                          J           Less than or equal sign
            //   >                           K           Greater than sign
            //   >=                          L           Greater than or equal sign
            //   &&                          M           AND sign
            //   ||                          N           OR sign
            //   blank space                             Extra blanks are ignored.
            char[] operators = "' ()+-*/=<>&|".ToCharArray();
            // Only the first character of the separator string is used, which assumes the
            // separator is a single character.
            char decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0];
            int length = whereClause.Length;
            int i = 0;
            short t = 0;
            bool lastParen = false;
            bool lastNumber = false;
            bool inLitteral = false;
            short fieldCount = 0;

            while (i < length)
            {
                if (lastParen && (whereClause[i] != ' ') && (whereClause[i] != ')'))
                {
                    tokens.Insert(t - 1, 'A');
                    fieldText.Insert(t - 1, null);
                    t++;
                    lastParen = false;
                }
                switch (whereClause[i])
                {
                    case ' ':
                        i++;
                        break;
                    case '(':
                        tokens.Add('A');
                        t++;
                        fieldText.Add(null);
                        i++;
                        lastNumber = false;
                        break;
                    case ')':
                        if (lastParen)
                            lastParen = false;
                        else
                        {
                            tokens.Add('B');
                            t++;
                            fieldText.Add(null);
                        }
                        i++;
                        lastNumber = true;
                        break;
                    case '+':
                        tokens.Add('C');
                        t++;
                        fieldText.Add(null);
                        i++;
                        lastNumber = false;
                        break;
                    case '-':
                        // After an operand (a field name or a number), '-' is a subtraction token.
                        // Before a digit it is held back and becomes part of the negative literal
                        // that follows. Anywhere else it is rejected, so "-X" throws.
                        if (lastNumber)
                        {
                            tokens.Add('D');
                            t++;
                            fieldText.Add(null);
                        }
                        else if (char.IsDigit(whereClause[i + 1]))
                        {
                            // force the - and the number to be next to each other
                            inLitteral = true;
                        }
                        else
                            // This is not allowed, one cannot start a WHERE clause statement like this
                            throw new WhereClauseException(m_Strings, whereClause[i], i);
                        i++;
                        lastNumber = false;
                        break;
                    case '*':
                        tokens.Add('E');
                        t++;
                        fieldText.Add(null);
                        i++;
                        lastNumber = false;
                        break;
                    case '/':
                        tokens.Add('F');
                        t++;
                        fieldText.Add(null);
                        i++;
                        lastNumber = false;
                        break;
                    case '=':
                        i++; // advance by one character so we look at the next one too
                        // Comparison uses "==". A single '=' throws, and so does '=' as the last
                        // character, because the index then moves past the end.
                        if (whereClause[i] != '=')
                            throw new WhereClauseException(m_Strings, whereClause[i], i);
                        tokens.Add('G');
                        t++;
                        fieldText.Add(null);
                        i++;
                        lastNumber = false;
                        break;
                    case '<':
                        i++;
                        if (whereClause[i] == '>')
                        {
                            tokens.Add('H');
                            t++;
                            fieldText.Add(null);
                            i++;
                        }
                        else if (whereClause[i] == '=')
                        {
                            tokens.Add('J');
                            t++;
                            fieldText.Add(null);
                            i++;
                        }
                        else
                        {
                            tokens.Add('I');
                            t++;
                            fieldText.Add(null);
                        }
                        lastNumber = false;
                        break;
                    case '>':
                        i++;
                        if (whereClause[i] == '=')
                        {
                            tokens.Add('L');
                            t++;
                            fieldText.Add(null);
                            i++;
                        }
                        else
                        {
                            tokens.Add('K');
                            t++;
                            fieldText.Add(null);
                        }
                        lastNumber = false;
                        break;
                    case '&':
                        i++;
                        if (whereClause[i] != '&')
                            throw new WhereClauseException(m_Strings, whereClause[i], i);
                        tokens.Add('M');
                        t++;
                        fieldText.Add(null);
                        i++;
                        lastNumber = false;
                        break;
                    case '|':
                        i++;
                        if (whereClause[i] != '|')
                            throw new WhereClauseException(m_Strings, whereClause[i], i);
                        tokens.Add('N');
                        t++;
                        fieldText.Add(null);
                        i++;
                        lastNumber = false;
                        break;
                    default:
                        // An operand that directly follows '(' takes over that token's slot: t is
                        // stepped back so the operand overwrites the 'A', and lastParen makes a
                        // ')' directly after the operand emit nothing. For "(X)" the output is O
                        // with no A or B; any other token after the operand puts the 'A' back.
                        // Spaces are skipped first, so "( X" collapses the same way.
                        if ((t > 0) && (tokens[t - 1] == 'A'))
                        {
                            t--;
                            lastParen = true;
                        }
                        else
                        {
                            // Otherwise a placeholder slot is appended for the operand, and the
                            // operand branch below overwrites it through tokens[t] and
                            // fieldText[t]. tokens and fieldText must therefore stay the same
                            // length and in step.
                            tokens.Add(' ');
                            fieldText.Add(" ");
                        }
                        // The tokens that follow are complex and work with blocks of text rather than just one char
                        // For this reason we start by allocating a block of the right length for them to work in
                        int tl = length - i + 1;
                        if (inLitteral) tl++;
                        char[] buffer = new char[tl];
                        int l = 0;

                        if ((whereClause[i] == '\'') || (whereClause[i] == '"'))
                        {
                            // Quotes can contain a string value, either within single or double quotes
                            char quote = whereClause[i];
                            tokens[t] = 'P';
                            i++;
                            // Everything up to the matching quote is copied verbatim, including
                            // the other quote character and operator characters. The closing quote
                            // is skipped and never stored. A clause with no closing quote reads
                            // past the end and throws IndexOutOfRangeException.
                            buffer[l++] = 'A';
                            while (whereClause[i] != quote)
                            {
                                buffer[l++] = whereClause[i];
                                i++;
                            }
                            i++;
                            fieldText[t] = new string(buffer, 0, l);
                            fieldCount++;
                            lastNumber = false;
                        }
                        else if (char.IsDigit(whereClause[i]))
                        {
                            // Numbers are considered ASCII
                            tokens[t] = 'P';
                            // Numeric literals carry the prefix '9' and string literals the prefix
                            // 'A', so fieldText tells the host which kind of literal it is. For
                            // "-12" the text is "9-12".
                            buffer[l++] = '9';
                            // If we were in a series (with a -) then put the minus back on
                            if (inLitteral)
                            {
                                buffer[l++] = '-';
                                inLitteral = false;
                            }
                            // Only digits and the current culture's decimal separator are taken.
                            // Under a culture that uses a comma, "1.5" ends the number at the '.'
                            // and the next character is then handled as a field name.
                            while ((i < length) && (char.IsDigit(whereClause[i]) || (whereClause[i] == decimalSeparator)))
                            {
                                buffer[l++] = whereClause[i];
                                i++;
                            }
                            fieldText[t] = new string(buffer, 0, l);
                            fieldCount++;
                            lastNumber = true;
                        }
                        else if (whereClause[i] == ':')
                        {
                            i++; // so we are now pointing to the character after :
                            // Special variables are parsed based on the text of the variable: SQLNULL, TRUE and FALSE
                            int available = whereClause.Length - i;
                            // Keywords after ':' are matched case-sensitively, and the length
                            // checks stop Substring from running past the end. :SQLNULL becomes a
                            // 'Q' token with null text and does not count toward the returned
                            // operand count.
                            if (available >= 7 && whereClause.Substring(i, 7) == "SQLNULL")
                            {
                                tokens[t] = 'Q';
                                i += 7;
                                fieldText[t] = null;
                            }
                            else if (available >= 4 && whereClause.Substring(i, 4) == "TRUE")
                            {
                                tokens[t] = 'P';
                                i += 4;
                                // TRUE and FALSE are sent as numeric literals with the '9' prefix,
                                // so :TRUE is "91" and :FALSE is "90".
                                fieldText[t] = "91";
                                fieldCount++;
                            }
                            else if (available >= 5 && whereClause.Substring(i, 5) == "FALSE")
                            {
                                tokens[t] = 'P';
                                i += 5;
                                fieldText[t] = "90";
                                fieldCount++;
                            }
							lastNumber = false;
                        }
                        else
                        {
                            // Regular ASCII text is isolated into the buffer and added appropriately
                            tokens[t] = 'O';
                            // A name runs until the next quote, space or operator character. The
                            // text sent to the host is upper-cased.
                            while ((i < length) && (Array.IndexOf(operators, whereClause[i]) == -1))
                            {
                                buffer[l++] = whereClause[i];
                                i++;
                            }
                            string fieldName = new string(buffer, 0, l);
                            fieldText[t] = fieldName.ToUpper();
                            fieldCount++;
                            // Field(fieldName) registers the name with this file if it is new.
                            // Registration can set m_CheckFieldSynchronization, which is why
                            // callers parse the clause before resolving names and synchronizing
                            // fields.
                            fields.Add(Field(fieldName));
                            // A field name counts as an operand, so a '-' after it is read as
                            // subtraction.
                            lastNumber = true;
                        }
                        t++;
                        break;
                }
            }
            m_Log.Log(LogLevel.Debug, "ParseWhere", "Ended", new object[]{});
			// The return value is the number of operands (fields and literals), not the number of
			// tokens. Callers pass it on to the host as tokenCount.
			return fieldCount;
		}
	}
	// Class File
}
