using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using LorvaVel;
using Daltavo.Util;
namespace LorvaVel.EntityModel
{
	using Utility = Daltavo.Util.Utility;

	#region View
	/// <summary>
	/// Represents a view in the entity model.
	/// </summary>
	/// <remarks>
	/// <para>
	/// View holds a <see cref="ViewTemplate"/>, which contains a map of Fields that exist in the database.
	/// Typically it will be linked to its corresponding <see cref="LorvaVel.File"/> in DALTAVO via the <see cref="GetDaltavoFile(Session)"/> method. Once the File has been
	/// determined, operating on the database can be performed through it directly.
	/// </para>
	/// <para>
	/// The basic object model is thus:
	/// <list type="number">
	///		<item>An <see cref="EntityContext"/> contains one or more <see cref="Entity"/> objects.
	///		Entities are always attached to a context, and the context controls when the database is accessed.</item>
	///		<item>Each entity holds a one or more <b>tables*</b> and any number of <b>lists*</b>.</item>
	///		<item>Each table/list contains any number of <see cref="DataObject"/>s.</item>
	///		<item>Each DataObject contains any number of property values (mapped against the underlying <see cref="ViewTemplate"/>)</item>
	/// </list>
	/// *In the following discussion, words in bold refer to classes in the <see cref="LorvaVel.EntityModel"/> namespace.
	/// </para>
	/// </remarks>
	public abstract class View : Entity
	{
		private ViewRetrieveSettings advancedSettings;

		#region Properties

		//-------------------------------------------------------------------------
		/// <summary>
		/// Gets the logical name of the view.
		/// </summary>
		/// <value>The logical name of the view.</value>
		/// <seealso cref="EntityName.Name"/>
		protected internal abstract EntityName Name { get; }

		//-------------------------------------------------------------------------
		/// <summary>
		/// Gets the template of the View.
		/// </summary>
		/// <value>The template of the View.</value>
		/// <remarks>
		/// <note>
		/// This may not be a complete template if there are joins. Use GetAllColumns to get all the columns in the View.
		/// </note>
		/// </remarks>
		protected internal abstract ViewTemplate Template { get; }

		//-------------------------------------------------------------------------
		/// <summary>
		/// Gets the template of the base View (i.e. without joins).
		/// </summary>
		/// <value>The template of the base View.</value>
		protected internal abstract ViewTemplate BaseTemplate { get; }

		//-------------------------------------------------------------------------
		/// <summary>
		/// Gets the logical name of the base view.
		/// </summary>
		/// <value>The logical name of the base view.</value>
		/// <seealso cref="EntityName.Name"/>
		protected internal virtual EntityName BaseName
		{
			get { return EntityName.Empty; }
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// Gets the advanced settings used when retrieving data through this view.
		/// </summary>
		/// <value>The advanced retrieval settings.</value>
		public ViewRetrieveSettings AdvancedSettings
		{
			get
			{
				// The settings object is created once and kept. Changes made to it apply to every
				// later retrieval through this view until Reset is called.
				if (advancedSettings == null)
					advancedSettings = new ViewRetrieveSettings();
				return advancedSettings;
			}
		}
		#endregion

		#region GetDaltavoFile
		//-------------------------------------------------------------------------
		/// <summary>
		/// Gets the corresponding table/view in DALTAVO.
		/// </summary>
		/// <param name="session">The session to use.</param>
		/// <returns>The DALTAVO file object.</returns>
		/// <remarks>
		/// This returns the corresponding View from the database. The returned View will be equivalent to the
		/// underlying database View, however its fields might not be defined.
		/// </remarks>
		internal File GetDaltavoFile(Session session)
		{
			File daltavoFile;

			// BaseName is empty unless a derived view overrides it. Only then is the file opened
			// against a base view.
			if ((string)BaseName != (string)EntityName.Empty)
				daltavoFile = session.File(Name.PhysicalName, BaseName.PhysicalName);
			else
				daltavoFile = session.File(Name.PhysicalName);
			return daltavoFile;
		}
		#endregion

		#region GetDataObjectPrimaryKeyOriginalValuesAsDaltavoFields
		//-------------------------------------------------------------------------
		/// <summary>
		/// Creates DALTAVO fields from an EntityModel DataObject's primary key original values.
		/// </summary>
		/// <param name="obj">The DataObject to create the fields for.</param>
		/// <param name="session">The session to use.</param>
		/// <returns>The DALTAVO fields holding the original values of the DataObject's primary key.</returns>
		internal LorvaVel.Field[] GetDataObjectPrimaryKeyOriginalValuesAsDaltavoFields(DataObject obj, Session session)
		{
			// Create the LorvaVel.Fields corresponding to this EntityModel BaseTemplate KeyFields
			List<LorvaVel.Field> lfields = new List<LorvaVel.Field>();
			File lfile = GetDaltavoFile(session);
			foreach (Field field in BaseTemplate.KeyFields)
			{
				// Original values are used so that the row is still found by its stored key, even
				// after the key properties have been edited in memory.
				LorvaVel.Field lfield = field.ToDaltavoTableField(lfile, session, obj.GetOriginalValue(field));
				lfields.Add(lfield);
			}
			return lfields.ToArray();
		}
		#endregion

		#region GetColumnContainer
		/// <summary>
		/// Gets the column container for this view.
		/// </summary>
		/// <returns>The column container for this view.</returns>
		protected ColumnContainer GetColumnContainer()
		{
			return Context.GetColumnContainer(Template);
		}
		#endregion

		#region GetColumn
		/// <summary>
		/// Gets the column corresponding to the field from the current context.
		/// </summary>
		/// <param name="field">The field to find.</param>
		/// <returns>The column corresponding to the field.</returns>
		internal Column GetColumn(Field field)
		{
			ColumnContainer columns = GetColumnContainer();
			return columns.GetColumn(field);
		}

		//-------------------------------------------------------------------------
		/// <summary>
		/// Gets the column corresponding to a field name from the current context.
		/// </summary>
		/// <param name="fieldName">The name of the field to find.</param>
		/// <returns>The column corresponding to the field.</returns>
		internal Column GetColumn(string fieldName)
		{
			Field field = Template.GetField(fieldName);
			Column column = GetColumn(field);
			return column;
		}
		#endregion

		#region GetRetrieveInfo
		/// <summary>
		/// Gets the retrieval info.
		/// </summary>
		/// <typeparam name="T">The data object type.</typeparam>
		/// <param name="session">The session.</param>
		/// <param name="relationship">The relationship (or null).</param>
		/// <param name="columns">The columns that are referenced (or null).</param>
		/// <param name="condition">The search condition (or null).</param>
		/// <param name="keyValues">The key values (or null).</param>
		/// <param name="removeKeyFieldsFromList">If set to that key fields that are referenced will be omitted from the field list.</param>
		/// <param name="fields">The field list.</param>
		/// <param name="daltavoFields">The DALTAVO fields.</param>
		/// <param name="daltavoKeyFields">The DALTAVO key fields.</param>
		/// <param name="whereClause">The where clause.</param>
		private void GetRetrieveInfo<T>(Session session, SubListBase relationship, IEnumerable<Column<T>> columns, object condition, object[] keyValues, bool removeKeyFieldsFromList, out Field[] fields, out List<LorvaVel.Field> daltavoFields, out List<LorvaVel.Field> daltavoKeyFields, out string whereClause) where T : DataObject, new()
		{
			#region Handle Relationship
			// The relationship supplies the leading parent key values. keyValues then holds the
			// complete key from here on.
			if (relationship != null)
				keyValues = relationship.RetrieveCompleteKeyValues(keyValues);
			#endregion

			#region Get Where Clause
			whereClause = "";
			// Only a string or a BooleanExpression<T> becomes a where clause. Any other condition
			// type leaves the clause empty.
			if (condition is String)
				whereClause = (string)condition;
			else if (condition is BooleanExpression<T>)
				whereClause = ((BooleanExpression<T>)condition).GetString();
			#endregion

			#region Get Daltavo Fields
			daltavoFields = null;
			daltavoKeyFields = null;
			// With a null session, as in the dataset path, these stay null and only the field list
			// is built.
			File daltavoFile = null;
			Dictionary<String, LorvaVel.Field> matches = null;

			// Make sure types of keyValues are compatible
			Field[] keys = Template.KeyFields;
			if (keyValues != null)
				for (int n = 0; n < keyValues.Length; ++n)
				{
					// keyValues may be shorter than the key, but not longer, because keys[n] is
					// indexed by position. Each value is converted in place, so the caller's array
					// is changed. A DBNull key is rejected.
					object ret = keys[n].EnsureCorrectRuntimeValue(keyValues[n]);
					if (Convert.IsDBNull(ret))
						throw new DbNullNotAllowedException();
					keyValues[n] = ret;
				}

			// matches records the key fields that were given values. It is the lookup that
			// removeKeyFieldsFromList relies on.
			if (session != null)
			{
				daltavoFile = GetDaltavoFile(session);
				matches = new Dictionary<string, LorvaVel.Field>();
				daltavoKeyFields = new List<LorvaVel.Field>();
				if (keyValues != null)
					for (int n = 0; n < keyValues.Length; ++n)
					{
						Field field = keys[n];
						object val = keyValues[n];
						LorvaVel.Field daltavoField = field.ToDaltavoTableField(daltavoFile, session, val);
						daltavoKeyFields.Add(daltavoField);
						matches[daltavoField.Definition.Name] = daltavoField;
					}
			}
			#endregion

			#region Get Field List
			if (columns != null)
			{
				List<Field> col = new List<Field>();

				foreach (Column column in columns)
				{
					if (column.IsReadable)
						col.Add(column.Field);
				}

				// Without row identity, the key fields must always be read, because the DataObject
				// is looked up by its key values once the row arrives. They are added even if the
				// caller asked for no such columns.
				if (!BaseTemplate.UseRowIdentity(Context))
					col.AddRange(BaseTemplate.KeyFields);

				// Key fields may also appear among the requested columns, so duplicates are
				// removed by field name. Each field is then fetched once.
				col = Utility.EliminateDuplicates<Field>(col, delegate(Field f) { return f.Name; });
				fields = col.ToArray();
			}
			else
				fields = Template.AllFields;

			if (session != null)
			{
				daltavoFields = new List<LorvaVel.Field>();
				foreach (Field field in fields)
				{
					// RetrieveItem passes true here. Key fields that already have a value then
					// travel only in daltavoKeyFields, which Fetch fills as well. That is why the
					// DataObject is later filled from both lists together.
					if (removeKeyFieldsFromList && matches.ContainsKey(field.Name))
						continue;
					LorvaVel.Field daltavoField = field.ToDaltavoTableField(daltavoFile, session);
					daltavoFields.Add(daltavoField);
				}
			}
			#endregion
		}
		#endregion

		#region RetrieveItem
		/// <summary>
		/// Fetches a DataObject of type T.
		/// </summary>
		/// <typeparam name="T">The type of DataObject to fetch.</typeparam>
		/// <param name="columns">The columns that are referenced (or null).</param>
		/// <param name="condition">The search condition (or null).</param>
		/// <param name="keyValues">The key values (or null).</param>
		/// <param name="relationship">The relationship (or null).</param>
		/// <returns>
		/// The DataObject of type T.
		/// </returns>
		protected internal T RetrieveItem<T>(IEnumerable<Column<T>> columns, object condition, object[] keyValues, SubListBase relationship) where T : DataObject, new()
		{
			#region Get From Dataset
			if (!Context.IsDb)
				return RetrieveFromDataSet<T>(columns, condition, keyValues, relationship, null);
			#endregion

			#region Get From DB
			using (SessionHandle session = Context.GetSession(this, true))
			{
				#region Get Retrieval Parameters
				Field[] fields;
				List<LorvaVel.Field> daltavoFields, daltavoKeyFields;
				string whereClause;
				GetRetrieveInfo<T>((Session)session, relationship, columns, condition, keyValues, true, out fields, out daltavoFields, out daltavoKeyFields, out whereClause);
				#endregion

				#region Run Fetch
				File file = GetDaltavoFile((Session)session);
				// Apply copies only the block size, select limit and invalid-field marking to the
				// file. Locking and KeepLastCount are passed with the call itself.
				ViewRetrieveSettings settings = AdvancedSettings;
				settings.Apply(file);
				long rrn;
				try
				{
					rrn = file.Fetch(daltavoFields.ToArray(), daltavoKeyFields.ToArray(), whereClause, true, settings.LockRow, settings.KeepLastCount);
				}
				catch (WhereClauseException ex)
				{
					throw new WhereClauseSyntaxErrorException(ex.Message);
				}
				// A return code of "NR" means no record matched. It is checked before ThrowOnFail
				// so that a missing row gives null rather than an exception.
				if (file.ReturnCode == "NR")
					return null;
				ExceptionHelper.ThrowOnFail(file);
				#endregion

				#region Move Daltavo Values to DataObject
				Dictionary<string, Field> matches = new Dictionary<string, Field>();
				foreach (Field field in fields)
					matches[field.Name] = field;

				// Supplied key fields are added so their values are also written to the
				// DataObject, even though they were removed from the fetched list.
				Field[] entityKeys = Template.KeyFields;
				if (keyValues != null)
					for (int n = 0; n < keyValues.Length; ++n)
						matches[entityKeys[n].Name] = entityKeys[n];

				T item;

				// With row identity, the relative record number returned by Fetch identifies the
				// DataObject. Otherwise the key values read back from the row identify it.
				if (BaseTemplate.UseRowIdentity(Context))
					item = Context.GetRow<T>((object)rrn);
				else
				{
					// Both the fetched fields and the key fields are indexed by name, so every key
					// field can be found. The given keys were left out of daltavoFields.
					Dictionary<string, LorvaVel.Field> keyMatches = new Dictionary<string, LorvaVel.Field>();
					foreach (LorvaVel.Field daltavoField in new Enumerable<LorvaVel.Field>(daltavoFields, daltavoKeyFields))
						keyMatches[daltavoField.Definition.Name] = daltavoField;

					List<object> predefinedKeys = new List<object>();
					foreach (Field f in BaseTemplate.KeyFields)
					{
						// This lookup needs every base key field to be either fetched or supplied.
						// GetRetrieveInfo adds the key fields to listed columns when row identity is off.
						LorvaVel.Field keyField = keyMatches[f.Name];
						object key = f.GetRuntimeValue(keyField);
						predefinedKeys.Add(key);
					}

					item = Context.GetRow<T>(predefinedKeys.ToArray());
				}

				foreach (LorvaVel.Field daltavoField in new Enumerable<LorvaVel.Field>(daltavoFields, daltavoKeyFields))
				{
					Field field = matches[daltavoField.Definition.Name];
					object value = field.GetRuntimeValue(daltavoField);
					// The true flag marks these values as loaded from the database rather than as
					// user edits. This is how the shown callers use it for retrieved data.
					item.SetValue(field, value, true);
				}
				#endregion
				return item;
			}
			#endregion
		}
		#endregion

		#region RetrieveFromDataSet
		/// <summary>
		/// Retrieves the information from a dataset.
		/// </summary>
		/// <typeparam name="T">The data object type.</typeparam>
		/// <param name="columns">The columns that are referenced (or null).</param>
		/// <param name="condition">The search condition (or null).</param>
		/// <param name="keyValues">The key values (or null).</param>
		/// <param name="relationship">The relationship (or null).</param>
		/// <param name="asList">The list to add results to (or null to return the single item).</param>
		/// <returns>The added item.</returns>
		protected internal T RetrieveFromDataSet<T>(IEnumerable<Column<T>> columns, object condition, object[] keyValues, SubListBase relationship, IList<T> asList) where T : DataObject, new()
		{
			#region Get Retrieval Parameters
			Field[] fields;
			List<LorvaVel.Field> daltavoFields, daltavoKeyFields;
			string whereClause;
			// The session is null, so no database fields are built. The condition is not passed
			// on, because it is checked separately below.
			GetRetrieveInfo<T>(null, relationship, columns, null, keyValues, false, out fields, out daltavoFields, out daltavoKeyFields, out whereClause);

			bool singleItem = false;
			if (asList == null)
			{
				singleItem = true;
				asList = new List<T>();
			}
			#endregion

			#region Throw if condition present
			// A dataset cannot evaluate a condition. The check comes after GetRetrieveInfo, so key
			// conversion errors are reported first.
			if (condition != null)
				throw new DatasetUnsupportedOperationException();
			#endregion

			#region Perform search
			Context.DataSet.Find<T>(
				keyValues,
				Template.KeyFields,
				fields,
				singleItem ? 1 : 0,
				asList);
			#endregion

			#region Attach new items
			// Every New object in the list is attached, including any the caller had already
			// placed there.
			foreach (T obj in asList)
				if (obj.State == DataObjectState.New)
					Context.Attach(obj);
			#endregion

			// The last element is returned, which for a list request is the most recently added
			// match. An empty result gives null.
			if (asList.Count > 0)
				return asList[asList.Count - 1];
			return null;
		}
		#endregion

		#region Fetch
		/// <summary>
		/// Fetches a list of fields for a DataObject.
		/// </summary>
		/// <param name="row">The row to fetch properties for.</param>
		/// <param name="fields">The fields to fetch (or null to fetch all fields).</param>
		/// <returns>
		/// The values fetched for each field.
		/// </returns>
		protected internal IDictionary<Field, object> Fetch(DataObject row, IEnumerable<Field> fields)
		{
			Dictionary<Field, object> result = null;
			using (SessionHandle session = Context.GetSession(this, true))
			{

				ViewTemplate template = row.BaseViewTemplate;
				Session sess = (Session)session;

				File daltavoFile = GetDaltavoFile(sess);
				List<LorvaVel.Field> daltavoFields = new List<LorvaVel.Field>();

				if (fields == null)
					fields = Template.AllFields;

				// With row identity, the row is read by its relative record number, and key fields
				// stay in the requested list.
				if (template.UseRowIdentity(Context))
				{
					long rrn = row.ID;
					foreach (Field field in fields)
						daltavoFields.Add(field.ToDaltavoTableField(daltavoFile, sess));
					daltavoFile.Fetch(daltavoFields.ToArray(), rrn, false, 0);
				}
				else
				{
					LorvaVel.Field[] daltavoKeyFields = GetDataObjectPrimaryKeyOriginalValuesAsDaltavoFields(row, sess);
					// Key fields go out as search values, not as requested fields. Removing them
					// keeps fields and daltavoFields in the same order, which the positional read
					// below relies on.
					fields = Utility.RemoveElements<Field, LorvaVel.Field>(
						fields,
						daltavoKeyFields,
						new Converter<object, object>(GetFieldKeyDelegate));
					foreach (Field field in fields)
						daltavoFields.Add(field.ToDaltavoTableField(daltavoFile, sess));

					daltavoFile.Fetch(daltavoFields.ToArray(), daltavoKeyFields, "", true, false, 0);
				}

				// In this method, ThrowOnFail runs before the "NR" check. A missing row returns
				// null only if ThrowOnFail lets "NR" through.
				ExceptionHelper.ThrowOnFail(daltavoFile);

				if (daltavoFile.ReturnCode != "NR")
				{
					result = new Dictionary<Field, object>();
					int n = 0;
					foreach (Field field in fields)
					{
						// Values are matched to fields by position. This depends on both sequences
						// being built from the same fields in the same order.
						LorvaVel.Field daltavoField = daltavoFields[n++];
						result[field] = field.GetRuntimeValue(daltavoField);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the name used to match a DALTAVO field or an entity model field.
		/// </summary>
		/// <param name="field">The DALTAVO field or entity model field.</param>
		/// <returns>The name of the field.</returns>
		private static object GetFieldKeyDelegate(object field)
		{
			// The same delegate serves both element types, so both are compared by name. For
			// example, a key field named CUSTNO removes the entity field named CUSTNO.
			return field is LorvaVel.Field ? ((LorvaVel.Field)field).Definition.Name : ((Field)field).Name;
		}
		#endregion

		#region Retrieve
		/// <summary>
		/// Retrieves a list of DataObjects using the specified filter.
		/// </summary>
		/// <typeparam name="T">The type of DataObjects to retrieve.</typeparam>
		/// <param name="columns">The columns that are referenced (or null).</param>
		/// <param name="condition">The search condition (or null).</param>
		/// <param name="keyValues">The key values (or null).</param>
		/// <param name="exactKeyMatch">if set to to retrieve all records only containing exact key matches; otherwise retrieve all records greater than or equal to these key values.</param>
		/// <param name="relationship">The relationship (or null).</param>
		/// <param name="result">The list to add matches to.</param>
		protected internal void Retrieve<T>(IEnumerable<Column<T>> columns, object condition, object[] keyValues, bool exactKeyMatch, SubListBase relationship, IList<T> result) where T : DataObject, new()
		{
			#region Get From Dataset
			if (!Context.IsDb)
			{
				RetrieveFromDataSet<T>(columns, condition, keyValues, relationship, result);
				return;
			}
			#endregion

			#region Get From DB
			using (SessionHandle session = Context.GetSession(this, true))
			{
				#region Get Retrieval Parameters
				Field[] fields;
				List<LorvaVel.Field> daltavoFields, daltavoKeyFields;
				string whereClause;
				GetRetrieveInfo<T>((Session)session, relationship, columns, condition, keyValues, false, out fields, out daltavoFields, out daltavoKeyFields, out whereClause);
				#endregion

				#region Run Select
				File file = GetDaltavoFile((Session)session);
				ViewRetrieveSettings settings = AdvancedSettings;
				settings.Apply(file);

				// Select takes the inverse of exactKeyMatch. When a relationship is given, false
				// is always passed, whatever the caller asked for.
				bool genericKeySearch = !exactKeyMatch;
				if (relationship != null)
					genericKeySearch = false;
				System.Data.DataTable table;
				try
				{
					table = file.Select(daltavoFields.ToArray(), daltavoKeyFields.ToArray(), genericKeySearch, whereClause, true, settings.LockRow, settings.ReadBackwards, settings.UseKeyAsStartingPosition);
				}
				catch (WhereClauseException ex)
				{
					throw new WhereClauseSyntaxErrorException(ex.Message);
				}
				ExceptionHelper.ThrowOnFail(file);
				#endregion

				#region Move Daltavo Values to DataObjects
				Dictionary<string, Field> matches = new Dictionary<string, Field>();
				foreach (Field field in fields)
					matches[field.Name] = field;
				foreach (System.Data.DataRow row in table.Rows)
				{
					#region Look up existing DataObject
					T item;

					if (BaseTemplate.UseRowIdentity(Context))
					{
						// Generate pseudoID
						object rrnO = null;
						try
						{
							// An indexer failure means the table has no relative record number
							// column. The exception is swallowed and replaced by the specific
							// exception below.
							rrnO = row["LOpnRRNo"];
						}
						catch
						{
						}
						if (rrnO == null)
							throw new RelativeRecordNumberNotSupportedException();
						// The row identity value is converted to long so it matches the key type
						// used in GetRow.
						long rrn = Convert.ToInt64(rrnO);

						item = Context.GetRow<T>((object)rrn);
					}
					else
					{
						List<object> predefinedKeys = new List<object>();
						foreach (Field f in BaseTemplate.KeyFields)
						{
							// Key values are read from the row columns named after the base key
							// fields.
							object key = f.GetRuntimeValue(row, f.Name);
							predefinedKeys.Add(key);
						}

						item = Context.GetRow<T>(predefinedKeys.ToArray());
					}
					#endregion

					#region Set Item Data
					foreach (LorvaVel.Field daltavoField in daltavoFields)
					{
						string tag = daltavoField.Definition.Name;
						// The entity field is found by the definition's identifier, while the row
						// value is read by its name.
						Field field = matches[daltavoField.Definition.Identifier];
						object value = field.GetRuntimeValue(row, tag);
						item.SetValue(field, value, true);
					}
					#endregion

					// Rows are appended to the caller's list, so earlier contents are kept.
					result.Add(item);
				}
				#endregion
			}
			#endregion
		}
		#endregion
	}
	#endregion


	#region View<T>
	/// <summary>
	/// Represents a view that retrieves items of type T.
	/// </summary>
	/// <typeparam name="T">The type of data objects to return from this view.</typeparam>
	public abstract class View<T> : View, ITable where T : DataObject, new()
	{
		#region ITable members
		string ITable.Name
		{
			get { return Name.PhysicalName; }
		}

		Column[] ITable.GetAllColumns()
		{
			return Template.GetAllColumns(Context);
		}

		Column ITable.GetColumnByName(string name)
		{
			return base.GetColumn(name);
		}
		#endregion

		#region ITable derived members
		IRowObject ITable.NewDataObject()
		{
			return new T();
		}

		IRowObject[] ITable.RetrieveList()
		{
			List<T> list = new List<T>();
			// An empty key array with exactKeyMatch set to true reads all rows, subject to the
			// advanced settings.
			Retrieve<T>(null, null, new object[0], true, null, list);
			return list.ToArray();
		}

		IRowObject[] ITable.RetrieveList(Column[] columns)
		{
			IEnumerable<Column<T>> columns2 = ConvertColumns(columns);
			List<T> list = new List<T>();
			Retrieve<T>(columns2, null, new object[0], true, null, list);
			return list.ToArray();
		}

		IRowObject[] ITable.RetrieveList(bool exactKeyMatch, object[] keyValues)
		{
			List<T> list = new List<T>();
			Retrieve<T>(null, null, keyValues, exactKeyMatch, null, list);
			return list.ToArray();
		}

		IRowObject[] ITable.RetrieveList(Column[] columns, bool exactKeyMatch, object[] keyValues)
		{
			IEnumerable<Column<T>> columns2 = ConvertColumns(columns);
			List<T> list = new List<T>();
			Retrieve(columns2, null, keyValues, exactKeyMatch, null, list);
			return list.ToArray();
		}

		IRowObject[] ITable.RetrieveList(string condition)
		{
			List<T> list = new List<T>();
			Retrieve<T>(null, condition, new object[0], true, null, list);
			return list.ToArray();
		}

		IRowObject[] ITable.RetrieveList(Column[] columns, string condition)
		{
			IEnumerable<Column<T>> columns2 = ConvertColumns(columns);
			List<T> list = new List<T>();
			Retrieve(columns2, condition, new object[0], true, null, list);
			return list.ToArray();
		}

		IRowObject[] ITable.RetrieveList(Column[] columns, bool exactKeyMatch, object[] keyValues, string condition)
		{
			IEnumerable<Column<T>> columns2 = ConvertColumns(columns);
			List<T> list = new List<T>();
			Retrieve(columns2, condition, keyValues, exactKeyMatch, null, list);
			return list.ToArray();
		}

		IRowObject ITable.RetrieveItem()
		{
			return RetrieveItem<T>(null, null, new object[0], null);
		}

		IRowObject ITable.RetrieveItem(Column[] columns)
		{
			IEnumerable<Column<T>> columns2 = ConvertColumns(columns);
			return RetrieveItem(columns2, null, new object[0], null);
		}

		IRowObject ITable.RetrieveItem(object[] keyValues)
		{
			return RetrieveItem<T>(null, null, keyValues, null);
		}

		IRowObject ITable.RetrieveItem(Column[] columns, object[] keyValues)
		{
			IEnumerable<Column<T>> columns2 = ConvertColumns(columns);
			return RetrieveItem(columns2, null, keyValues, null);
		}

		IRowObject ITable.RetrieveItem(string condition)
		{
			return RetrieveItem<T>(null, condition, new object[0], null);
		}

		IRowObject ITable.RetrieveItem(Column[] columns, string condition)
		{
			IEnumerable<Column<T>> columns2 = ConvertColumns(columns);
			return RetrieveItem(columns2, condition, new object[0], null);
		}

		IRowObject ITable.RetrieveItem(Column[] columns, object[] keyValues, string condition)
		{
			IEnumerable<Column<T>> columns2 = ConvertColumns(columns);
			return RetrieveItem(columns2, condition, keyValues, null);
		}

		void ITable.DirectUpdate(IRowObject row, Column[] columns, object[] keyValues)
		{
			IEnumerable<Column<T>> columns2 = ConvertColumns(columns);
			DirectUpdateBase((T)row, columns2, keyValues);
		}

		void ITable.DirectDelete(object[] keyValues)
		{
			DirectDeleteBase(keyValues);
		}

		void ITable.DirectDelete(string condition)
		{
			// The cast sends the string to the condition overload, so it is used as a where clause
			// rather than as key values.
			DirectDeleteBase((object)condition);
		}

		private IEnumerable<Column<T>> ConvertColumns(IEnumerable<Column> columns)
		{
			List<Column> list = new List<Column>(columns);
			// Each column must be a Column<T> for this view's type, otherwise the cast throws. A
			// null columns argument also throws, from the List constructor.
			return list.ConvertAll(new Converter<Column, Column<T>>(delegate(Column column) { return (Column<T>)column; }));
		}
		#endregion

		#region RetrieveList
		/// <summary>
		/// Retrieves a list of DataObjects using the specified filter.
		/// </summary>
		/// <param name="columns">The columns that are referenced (or null).</param>
		/// <param name="condition">The expression to filter against (or null).</param>
		/// <param name="keyValues">The key values (or null).</param>
		/// <param name="exactKeyMatch">if set to to retrieve all records only containing exact key matches; otherwise retrieve all records greater than or equal to these key values.</param>
		/// <returns>The list of DataObjects that match the specified filter.</returns>
		/// <remarks>
		/// <list>
		/// <item>
		/// You can control locking of individual DataObjects returned from this call by
		/// setting <see cref="View.AdvancedSettings"/>.
		/// </item>
		/// </list>
		/// </remarks>
		protected T[] RetrieveList(IEnumerable<Column<T>> columns, BooleanExpression<T> condition, bool exactKeyMatch, object[] keyValues)
		{
			List<T> result = new List<T>();
			Retrieve<T>(columns, condition, keyValues, exactKeyMatch, null, result);
			return result.ToArray();
		}
		#endregion

		#region RetrieveItem
		/// <summary>
		/// Fetches a DataObject of type T.
		/// </summary>
		/// <param name="columns">The columns that are referenced (or null).</param>
		/// <param name="condition">The search condition (or null).</param>
		/// <param name="keyValues">The key values (or null).</param>
		/// <returns>
		/// The DataObject of type T.
		/// </returns>
		protected T RetrieveItem(IEnumerable<Column<T>> columns, BooleanExpression<T> condition, object[] keyValues)
		{
			#region Get From Database
			return RetrieveItem<T>(columns, condition, keyValues, null);
			#endregion
		}
		#endregion

		#region DirectUpdateBase
		/// <summary>
		/// Updates the specified row directly in the database without going through the Dataset.
		/// </summary>
		/// <param name="row">The row to update.</param>
		/// <param name="columns">The columns to set, or null for all columns.</param>
		/// <param name="keyValues">The key values corresponding to the items to update, or null to update using the specified search criteria.</param>
		protected void DirectUpdateBase(T row, IEnumerable<Column<T>> columns, object[] keyValues)
		{
			// There is no condition and the delete flag is false, so the row is updated by the
			// given key values.
			Context.UpdateMultiple<T>(this, columns, keyValues, null, row, false);
		}
		#endregion

		#region DirectDelete
		/// <summary>
		/// Deletes the specified row(s) directly from the database without going through the Dataset.
		/// </summary>
		/// <param name="keyValues">The key values corresponding to the items to update, or null to update using the specified search criteria.</param>
		protected void DirectDeleteBase(object[] keyValues)
		{
			// No columns and no row are supplied because the delete flag is true. Only key values
			// select the rows.
			Context.UpdateMultiple<T>(this, null, keyValues, null, null, true);
		}

		/// <summary>
		/// Deletes the specified row(s) directly from the database without going through the Dataset.
		/// </summary>
		/// <param name="condition">The expression or string to filter against.</param>
		protected void DirectDeleteBase(object condition)
		{
			// Rows are chosen by the condition alone, which may be an expression or a string.
			Context.UpdateMultiple<T>(this, null, null, condition, null, true);
		}
		#endregion
	}
	#endregion


	#region ViewRetrieveSettings
	/// <summary>
	/// Provides advanced settings for controlling View retrieval behaviour.
	/// </summary>
	/// <remarks>
	/// These properties are used to control how records are returned from the database. For more information about each setting, refer to the help for the corresponding DALTAVO RDMLX property.
	/// </remarks>
	public class ViewRetrieveSettings
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the ViewRetrieveSettings class.
		/// </summary>
		/// <remarks>Properties are initialized according to their default values (see <see cref="Reset"/>).</remarks>
		internal ViewRetrieveSettings()
		{
			Reset();
		}
		#endregion

		#region BlockSize - Int32
		/// <summary>
		/// Gets or sets the number of records returned from the DBMS/O/S per request in a block of Session.SelectLimit
		/// records.
		/// </summary>
		/// <value>The number of reecords returned per block.</value>
		/// <remarks>See also <see cref="File.BlockSize"/>.</remarks>
		public int BlockSize { get; set; }
		#endregion

		#region SelectLimit - Int32
		/// <summary>
		/// Gets or sets the maximum number of records that is to be returned.
		/// </summary>
		/// <value>The maximum number of records to return.</value>
		public int SelectLimit { get; set; }
		#endregion

		#region ReadBackwards - Boolean
		/// <summary>
		/// Gets or sets a value indicating whether the system is to back up the retrieving
		/// of records in reverse order.
		/// </summary>
		/// <value>
		/// <c>true</c> to back up the retrieving of records in reverse order; otherwise, <c>false</c>.
		/// </value>
		public bool ReadBackwards { get; set; }
		#endregion

		#region UseKeyAsStartingPosition - Boolean
		/// <summary>
		/// Gets or sets a value indicating whether to hit directly on to the key value passed.
		/// </summary>
		/// <value>
		/// 	<c>true</c> to hit directly on to the key value; otherwise, <c>false</c>.
		/// </value>
		public bool UseKeyAsStartingPosition { get; set; }
		#endregion

		#region MarkInvalidFields - Boolean
		/// <summary>
		/// Gets or sets a value indicating whether invalid key values that are found should be marked in the returned rows.
		/// </summary>
		/// <value>
		/// 	<c>true</c> to mark invalid fields; otherwise, <c>false</c>.
		/// </value>
		public bool MarkInvalidFields { get; set; }
		#endregion

		#region KeepLastCount - Int32
		/// <summary>
		/// Gets or sets the number of last records to keep.
		/// </summary>
		/// <value>The number of last records to keep.</value>
		public int KeepLastCount { get; set; }
		#endregion

		#region LockRow - Boolean
		/// <summary>
		/// Gets or sets a value indicating whether this row should be locked.
		/// </summary>
		/// <value>
		/// 	<c>true</c> to lock the row; otherwise, <c>false</c>.
		/// </value>
		public bool LockRow { get; set; }
		#endregion

		#region Apply
		/// <summary>
		/// Applies the settings to a file.
		/// </summary>
		/// <param name="file">The file to apply the settings to.</param>
		internal void Apply(File file)
		{
			// The file keeps these values after the call, so every retrieval re-applies them
			// before fetching.
			file.BlockSize = BlockSize;
			file.SelectLimit = SelectLimit;
			file.MarkInvalidFields = MarkInvalidFields;
		}
		#endregion

		#region Reset
		/// <summary>
		/// Resets the object to its default state.
		/// </summary>
		public void Reset()
		{
			// int.MaxValue is the default for both the limit and the block size.
			SelectLimit = int.MaxValue;
			BlockSize = int.MaxValue;
			ReadBackwards = false;
			UseKeyAsStartingPosition = false;
			// Marking invalid fields is the only setting that is on by default.
			MarkInvalidFields = true;
			KeepLastCount = 0;
			LockRow = false;
		}
		#endregion
	}
	#endregion
}
