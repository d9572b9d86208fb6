/*
 * Holds a physical table's schema metadata and loads it lazily through three abstract loaders that
 * a subclass implements, caching the results in maps until ClearCache nulls them. The column
 * loader fills the column-to-field map, the key field list and the column types together.
 * InitializeColumns then derives a reverse field-to-column map and a by-name key lookup from them.
 * Column objects are built on demand in GetColumns and cached by column name, so repeated requests
 * reuse them. Relationships and logical tables are loaded on first request and kept afterwards.
 */
#region Namespace Imports
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel.DaltavoParser;
using LorvaVel;
#endregion

namespace Daltavo.VisualStudio.SchemaModel
{
	internal abstract class Table: TableBase
	{
		#region Properties

		internal static readonly SchemaObjectPropertyDescriptor LibraryNameProperty = new SchemaObjectPropertyDescriptor(typeof(Table), "LibraryPhysicalName", Resources.DispTableLibraryName);
		public override string UniqueKey
		{
			// The library is part of the key, so tables with the same name in different libraries
			// stay distinct.
			get{return CreateUniqueKey("PTB", Parent.UniqueKey, Name, LibraryPhysicalName);}
		}

		public override string DisplayClassName
		{
			get {return Resources.DispTable;}
		}

		public override PropertyDescriptor[] DisplayProperties
		{
			get
			{
				var result = new PropertyDescriptor[]{NameProperty, LibraryNameProperty, DescriptionProperty};
				return result;
			}
		}

		public override TableBase BaseTable
		{
			// A physical table is its own base, and SaveChanges writes through BaseTable when the
			// changed rows carry no record number.
			get {return this;}
		}

		public string LibraryPhysicalName
		{
			get {return libraryPhysicalName;}
		}
		#endregion

		#region Constructors

		public Table(Schema repository, string name, string physicalName, string description, string libraryPhysicalName): base(repository, name, physicalName, description)
		{
			this.libraryPhysicalName = libraryPhysicalName;
		}

		public Table(Schema repository, string name, string alternateName, string physicalName, string physicalAlternateName, string description, string libraryPhysicalName): base(repository, name, alternateName, physicalName, physicalAlternateName, description)
		{
			this.libraryPhysicalName = libraryPhysicalName;
		}
		#endregion

		#region Types

		protected class FieldNameToTypeRegister: Map<ColumnType>
		{
		}

		protected class ColumnNameToFieldNameRegister: Map<string, string>
		{
		}

		protected class FieldNameToColumnNameRegister: Map<string, string>
		{
		}

		protected class KeyFieldRegister: SimpleList<Field>
		{
		}

		protected class ColumnCache: Map<Column>
		{
		}

		protected class FieldNameToColumnCache: Map<Column>
		{
		}

		protected class KeyFieldCache: Map<Field>
		{
		}

		protected class RelationshipRegister: Map<Relationship>
		{
		}

		protected class LogicalTableRegister: Map<View>
		{
		}
		#endregion

		#region Fields

		FieldNameToTypeRegister fieldNameToTypeRegister;
		ColumnNameToFieldNameRegister columnNameToFieldNameRegister;
		FieldNameToColumnNameRegister fieldNameToColumnNameRegister;
		RelationshipRegister relationshipRegister;
		LogicalTableRegister logicalTableRegister;
		FieldNameToColumnCache fieldNameToColumnCache;
		ColumnCache columnCache;
		/// <summary>
		/// Holds the key fields by name for the membership test in IsKeyColumn, while
		/// keyFieldRegister keeps the same fields in key order.
		/// </summary>
		KeyFieldCache keyFieldCache;
		KeyFieldRegister keyFieldRegister;
		string libraryPhysicalName;
		#endregion

		#region Methods

		/// <summary>
		/// order is the column's position among the key fields, matched by UniqueKey, or -1 when it
		/// is not a key. For example, the second key field gives 1.
		/// </summary>
		public override bool IsKeyColumn(Column column, out int order)
		{
			order = -1;
			InitializeColumns();
			bool result = keyFieldCache.Contains(column.Field.Name);
			if (result)
			{
				order = keyFieldRegister.IndexOf(f => f.UniqueKey == column.Field.UniqueKey);
			}
			return result;
		}

		/// <summary>
		/// Nulling columnNameToFieldNameRegister is what makes the next column access rerun the
		/// loader. The other members are rebuilt by their own null checks.
		/// </summary>
		public override void ClearCache()
		{
			columnNameToFieldNameRegister = null;
			fieldNameToColumnCache = null;
			fieldNameToColumnCache = null;
			keyFieldCache = null;
			columnCache = null;
			relationshipRegister = null;
			logicalTableRegister = null;
			keyFieldRegister = null;
		}

		/// <summary>
		/// Initialises column and fieldname to column name maps.
		/// </summary>
		void InitializeColumns()
		{
			// This single null test guards every map below, so they are created and filled
			// together.
			if (columnNameToFieldNameRegister == null)
			{
				columnNameToFieldNameRegister = new ColumnNameToFieldNameRegister();
				fieldNameToColumnNameRegister = new FieldNameToColumnNameRegister();
				fieldNameToTypeRegister = new FieldNameToTypeRegister();
				keyFieldCache = new KeyFieldCache();
				keyFieldRegister = new KeyFieldRegister();
				GetColumns(columnNameToFieldNameRegister, keyFieldRegister, fieldNameToTypeRegister);
				string alias;
				foreach(string columnName in columnNameToFieldNameRegister.Keys)
				{
					alias = columnNameToFieldNameRegister[columnName];
					fieldNameToColumnNameRegister[alias] = columnName;// Reverse lookup
				}
				foreach (var field in keyFieldRegister.Contents)
				{
					keyFieldCache[field.Name] = field;
				}
			}
		}
		/// <summary>
		/// Gets the columns (fields) for this table.
		/// </summary>
		/// <param name="constraint">The search constraint</param>
		/// <returns>The fields</returns>
		public override ICollection<Column> GetColumns(ColumnSearchConstraint constraint)
		{
			InitializeColumns();

			if (columnCache == null)
			{
				columnCache = new ColumnCache();
				fieldNameToColumnCache = new FieldNameToColumnCache();
			}

			var columnNames = new List<string>();

			// Returns every column in the register's enumeration order, and fetches from the
			// repository only the fields whose columns are not cached yet.
			if (constraint == ColumnSearchConstraint.None)
			{
				// Get all column names
				var cacheMissFields = new List<string>();
				foreach (string columnName in columnNameToFieldNameRegister.Keys)
				{
					columnNames.Add(columnName);
					if (!columnCache.Contains(columnName))
					{
						cacheMissFields.Add( columnNameToFieldNameRegister[columnName] );
					}
				}
				// Retrieve only uncached columns
				var fields = new FieldSearchInfo();
				fields.Constraint= new FieldSearchConstraint.NameIn(cacheMissFields.ToArray());
				fields.RetrieveExtended = true;
				foreach (var field in Repository.GetFields(fields))
				{
					// The column type is the one the loader recorded for this field name.
					var column = new Column(this, field, fieldNameToTypeRegister[field.Name]);
					columnCache[column.Name] = column;
					fieldNameToColumnCache[field.Name] = column;
				}
			}
			else if (constraint is ColumnSearchConstraint.FieldIn || constraint is ColumnSearchConstraint.FieldNameIn)
			{
				// Only get the columns that correspond to the supplied fields
				IEnumerable<Field> fields = null;
				if (constraint is ColumnSearchConstraint.FieldIn)
				{
					fields = ((ColumnSearchConstraint.FieldIn)constraint).Fields;
				}
				else if (constraint is ColumnSearchConstraint.FieldNameIn)
				{
					var nameConstraint = (ColumnSearchConstraint.FieldNameIn)constraint;
					var search = new FieldSearchInfo();
					search.Constraint = new FieldSearchConstraint.NameIn(nameConstraint.Fields);
					search.RetrieveExtended = true;
					fields = Repository.GetFields(search);
				}
				if (fields != null)
				{
					foreach (var field in fields)
					{
						var columnName = fieldNameToColumnNameRegister[field.Name];
						columnNames.Add(columnName);
						if (!columnCache.Contains(columnName))
						{
							var column = new Column(this, field, fieldNameToTypeRegister[field.Name]);
							columnCache[columnName] = column;
							fieldNameToColumnCache[field.Name] = column;
						}
					}
				}
			}
			// Any other constraint kind leaves columnNames empty, so an empty list comes back.
			var result = new List<Column>();
			foreach (string columnName in columnNames)
			{
				result.Add(columnCache[columnName]);
			}
			return result;
		}

		/// <summary>
		/// FieldIn keeps the key register's order, so the key columns come back in key order.
		/// Relationship keys rely on this order when they pair expressions by position.
		/// </summary>
		public override ICollection<KeyColumn> GetKeyColumns()
		{
			InitializeColumns();
			var fieldConstraint = new ColumnSearchConstraint.FieldIn(Daltavo.Util.Utility.ToArray(keyFieldRegister.Contents));
			var columns = new List<Column>(GetColumns(fieldConstraint));
			return columns.ConvertAll(column => new KeyColumn(this, column));
		}

		/// <summary>
		/// Loaded once, after which every call returns the whole register whatever the constraint.
		/// </summary>
		public override ICollection<Relationship> GetRelationships(RelationshipSearchConstraint constraint)
		{
			if (relationshipRegister == null)
			{
				relationshipRegister = new RelationshipRegister();
				GetRelationships(relationshipRegister);
			}
			return relationshipRegister.Contents;
		}

		public ICollection<View> GetLogicalTables(LogicalTableSearchConstraint constraint)
		{
			var result = new List<View>();
			if (logicalTableRegister == null)
			{
				logicalTableRegister = new LogicalTableRegister();
				GetLogicalTables(logicalTableRegister);
			}
			// Names with no matching view are skipped, and any other constraint kind yields an
			// empty list.
			if (constraint == LogicalTableSearchConstraint.None)
			{
				result.AddRange(logicalTableRegister.Contents);
			}
			else if (constraint is LogicalTableSearchConstraint.NameIn)
			{
				var nameConstraint = (LogicalTableSearchConstraint.NameIn)constraint;
				foreach(string name in nameConstraint.Names)
				{
					var view = logicalTableRegister[name];
					if (view != null)
					{
						result.Add(view);
					}
				}
			}
			return result.AsReadOnly();
		}

		protected abstract void GetColumns(ColumnNameToFieldNameRegister result, KeyFieldRegister keyFieldResult, FieldNameToTypeRegister virtualFieldResult);
		protected abstract void GetRelationships(RelationshipRegister result);
		protected abstract void GetLogicalTables(LogicalTableRegister result);

		/// <summary>
		/// Opens the file by this table's physical name through the session.
		/// </summary>
		protected override LorvaVel.File GetLorvaVelFile()
		{
			return Session.File(PhysicalName);
		}
		#endregion
	}

}
