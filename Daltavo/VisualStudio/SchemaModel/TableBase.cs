/*
 * Base for table-like schema objects. It holds the logical and physical names and the description,
 * reads all rows of the backing LorvaVel file into a DataTable, and writes a DataTable's changes
 * back. GetData exposes the RRN column as a read-only "@RRN" column. SaveChanges reads each row's
 * original value of that column to decide between addressing records by RRN on this table or by
 * primary key on BaseTable. Each changed row goes through DoNewRow, DoDeleteRow or DoUpdateRow,
 * which turn the file's status messages into Message objects, and an empty result for every row is
 * what lets the batch commit.
 */
#region Namespace Imports
using System.Collections.Generic;
using System.Data;
using LorvaVel;
using System;
using Daltavo.VisualStudio.Localizable;
#endregion

namespace Daltavo.VisualStudio.SchemaModel
{
	internal abstract class TableBase: SchemaObject, ILogicalName, IDaltavoName, IDescription
	{
		#region Types

		/// <summary>
		/// A status message for callers. The constructor joins all texts with single spaces, so
		/// ("X", "a", "b") gives Text "a b".
		/// </summary>
		public class Message
		{
			#region Fields

			private readonly string id;
			private readonly string text;
			#endregion

			#region Properties

			public string Id
			{
				get {return id;}
			}

			public string Text
			{
				get {return text;}
			}
			#endregion

			#region Methods

			public Message(string id, params string[] texts)
			{
				text = string.Join(" ", texts);
				this.id = id;
			}
			#endregion
		}

		#endregion

		#region Properties

		public Schema Repository
		{
			// Null when the parent is not a Schema.
			get {return Parent as Schema;}
		}

		public string PhysicalName
		{
			get {return physicalName;}
		}

		public string PhysicalAlternateName
		{
			get {return physicalAlternateName;}
		}
		#region Fields

		const string rrnColumnName = "@RRN";
		private readonly string physicalName;
		private readonly string physicalAlternateName;
		private readonly string name;
		private readonly string alternateName;
		private readonly string description;

		#endregion
		public string Name
		{
			get {return name;}
		}

		public string AlternateName
		{
			get {return alternateName;}
		}

		public string Description
		{
			get {return description;}
		}

		public abstract TableBase BaseTable
		{
			get;
		}
		#endregion

		#region Methods

		/// <summary>
		/// With this constructor, the alternate names equal the primary ones.
		/// </summary>
		public TableBase(Schema repository, string name, string physicalName, string description): base(repository)
		{
			this.name = name;
			this.alternateName = name;
			this.physicalName = physicalName;
			this.physicalAlternateName = physicalName;
			this.description = description;
		}

		public TableBase(Schema repository, string name, string alternateName, string physicalName, string physicalAlternateName, string description): base(repository)
		{
			this.name = name;
			this.alternateName = alternateName;
			this.physicalName = physicalName;
			this.physicalAlternateName = physicalAlternateName;
			this.description = description;
		}

		public abstract ICollection<KeyColumn> GetKeyColumns();

		public abstract ICollection<Column> GetColumns(ColumnSearchConstraint constraint);

		public abstract ICollection<Relationship> GetRelationships(RelationshipSearchConstraint constraint);

		public abstract bool IsKeyColumn(Column column, out int order);

		public DataTable GetData()
		{
			var file = GetLorvaVelFile();
			var fields = new List<LorvaVel.Field>();

			foreach (Column column in GetColumns(ColumnSearchConstraint.None))
			{
				var field = column.Field.ToDaltavoField(file);
				fields.Add(field);
			}
			var result = file.Select(fields.ToArray(), new LorvaVel.Field[]{}, true, "", true, false, false, false);

			// Having to rename RRN column as its name has special meaning
			foreach (DataColumn column in result.Columns)
			{
				// The rename to @RRN is what lets GetRRN find the value later, and ReadOnly stops
				// the value from being edited in the table.
				if (string.Compare(column.ColumnName, "LopnRrno", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					column.ColumnName = rrnColumnName;
					column.ReadOnly = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Writes every changed row through the LorvaVel file and commits only if no row produced
		/// messages; on the first row with messages it stops and rolls back, and on an exception it
		/// rolls back and rethrows. With simulate set, the LorvaVel calls get the flag, but Commit or
		/// Rollback still runs.
		/// </summary>
		public void SaveChanges(bool simulate, DataTable data, out Message[] result)
		{
            if( ! Repository.Server.IsConnected )
            {
                throw new Exception( Resources.NotConnectedAnymore );
            }

			var table = data as DataTable;
			// GetChanges returns null when nothing changed; then result stays null and nothing is
			// written or committed.
			var changes = table.GetChanges();
			result = null;

			if (changes != null && changes.Rows.Count > 0)
			{
				var row = changes.Rows[0];
				var virtualFile = false;
				// A single changed row with an original RRN above zero switches the whole batch to
				// RRN mode on this table. Added rows have no original version, so GetRRN gives
				// long.MinValue for them, and a batch of only new rows uses keys on BaseTable.
				foreach(DataRow r in changes.Rows)
				{
					virtualFile = (GetRRN(r) > 0);
					if (virtualFile)
					{
						break;
					}
				}

				var activeTable = this;
				LorvaVel.Field[] keyFields = null;
				string[] originalKeyColumnNames = null;
				if (!virtualFile)
				{
					activeTable = BaseTable;
				}

				var file = activeTable.GetLorvaVelFile();

				// Key mode needs at least one key column. The key fields are created once here and
				// refilled for each row below.
				if (!virtualFile)
				{
					var keyColumns = activeTable.GetKeyColumns();
					if (keyColumns.Count == 0)
					{
						throw new InvalidOperationException(string.Format(Resources.PhysicalTableNoPrimaryKeys, activeTable.Name));
					}
					keyFields = new LorvaVel.Field[keyColumns.Count];
					originalKeyColumnNames = new string[keyColumns.Count];
					var count = 0;
					foreach(KeyColumn column in keyColumns)
					{
						var baseColumn = column.BaseColumn;
						var baseField = baseColumn.Field;
						keyFields[count] = baseField.ToDaltavoField(file);
						originalKeyColumnNames[count] = baseColumn.Name;
						++count;
					}
				}
				var columnRegister = new Dictionary<string, Column>();
				var columnNames = new List<string>();
				foreach (DataColumn column in table.Columns)
				{
					columnNames.Add(column.ColumnName);
				}
				// Only DataTable columns whose names match this table's field names through
				// FieldNameIn are written; other columns are ignored.
				var constraint = new ColumnSearchConstraint.FieldNameIn(columnNames);
				foreach (Column column in activeTable.GetColumns(constraint))
				{
					columnRegister[column.Name] = column;
				}
				try
				{
					bool success = true;
					foreach(DataRow row1 in changes.Rows)
					{
						var keysRequired = row1.RowState == DataRowState.Added;
						if (!keysRequired && !virtualFile)
						{
							// For updates and deletes, the key values come from the Original
							// version, so a row whose key column was edited is still found under
							// its stored key.
							for (int i = 0; i < keyFields.Length; i++)
							{
								var value = row1[originalKeyColumnNames[i], DataRowVersion.Original];
								keyFields[i].Value = value;
							}
						}
						switch(row1.RowState)
						{
							case DataRowState.Added:
								result = DoNewRow(simulate, row1, file, columnRegister, keyFields);
								break;
							case DataRowState.Deleted:
								result = DoDeleteRow(simulate, row1, file, columnRegister, keyFields);
								break;
							case DataRowState.Modified:
								result = DoUpdateRow(simulate, row1, file, columnRegister, keyFields);
								break;
							default:
								result = null;
								break;
						}
						// A null or empty message array counts as success. The first row with
						// messages stops the loop, leaving that row's messages in result.
						success = (result == null || result.Length == 0);
						if (!success)
						{
							break;
						}
					}
					if (success)
					{
						Session.Commit();
					}
					else
					{
						Session.Rollback();
					}
				}
				catch
				{
					Session.Rollback();
					throw;
				}

			}
		}

		protected abstract LorvaVel.File GetLorvaVelFile();

		/// <summary>
		/// Returns an empty array when the return code is "OK", and otherwise one Message per
		/// status message.
		/// </summary>
		static Message[] FromLorvaVelMessages(LorvaVel.File table)
		{
			List<Message> result = new List<Message>();
			if (table.ReturnCode != "OK")
			{
				var messages = table.Messages;
				foreach (StatusMessage message in messages)
				{
					Message newMessage =  new Message(message.MessageId, message.Text1stLevel, message.Text2ndLevel);
					result.Add(newMessage);
				}
			}
			return result.ToArray();
		}

		Message[] DoNewRow(bool simulate, DataRow row, LorvaVel.File table, Dictionary<string, Column> columnRegister, LorvaVel.Field[] keyFields)
		{
			List<LorvaVel.Field> fields = new List<LorvaVel.Field>();
			foreach(Column column in columnRegister.Values)
			{
				var obj = row[column.Name];
				var field = column.Field.ToDaltavoField(table, obj);
				fields.Add(field);
			}
			table.Insert(fields.ToArray(), false, simulate);
			return FromLorvaVelMessages(table);
		}

		Message[] DoDeleteRow(bool simulate, DataRow row, LorvaVel.File table, Dictionary<string, Column> columnRegister, LorvaVel.Field[] keyFields)
		{
			// Null keyFields means RRN mode. GetRRN reads the Original version, which is the only
			// version a deleted row still has.
			if (keyFields == null)
			{
				table.Delete((long)GetRRN(row), simulate);
			}
			else
			{
				table.Delete(keyFields, "", false, simulate);
			}
			return FromLorvaVelMessages(table);
		}

		Message[] DoUpdateRow(bool simulate, DataRow row, LorvaVel.File table, Dictionary<string, Column> columnRegister, LorvaVel.Field[] keyFields)
		{
			List<LorvaVel.Field> fields = new List<LorvaVel.Field>();
			foreach(Column column in columnRegister.Values)
			{
				var newObject = row[column.Name, DataRowVersion.Current];
				var oldObject = row[column.Name, DataRowVersion.Original];
				// Only changed values are sent; if one of five columns was edited, the update
				// carries one field.
				if (newObject != null && oldObject != null && !newObject.Equals(oldObject))
				{
					var field = column.Field.ToDaltavoField(table, newObject);
					fields.Add(field);
				}
			}
			if (keyFields == null)
			{
				table.Update(fields.ToArray(), (long)GetRRN(row), simulate);
			}
			else
			{
				table.Update(fields.ToArray(), keyFields, false, simulate);
			}
			return FromLorvaVelMessages(table);
		}

		static long GetRRN(DataRow row)
		{
			// long.MinValue marks a row with no original version, such as an added row, and is
			// never above zero. The cast requires the stored @RRN value to be a boxed long.
			var result = long.MinValue;
			if (row.HasVersion(DataRowVersion.Original))
			{
				result = (long)row[rrnColumnName, DataRowVersion.Original];
			}
			return result;
		}
		#endregion
	}
}
