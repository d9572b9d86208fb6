/*
 * Models a view as a table-like object backed by a base table. Its columns are the base table's
 * columns rewrapped with the view as owner, and its key columns come from a fixed list of key
 * field names given at construction. Key fields are resolved through the repository once and
 * cached until ClearCache. Relationships are always empty, and the underlying file is opened
 * through the session from the view's and base table's physical names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using LorvaVel;
using Daltavo.Util;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
	class View : TableBase
	{
		KeyFieldRegister keyFieldRegister;
		readonly Table baseTable;
		readonly Map<bool> keyFieldNameMap = new Map<bool>();
		readonly SimpleList<string> keyFieldNameList = new SimpleList<string>();

		public View(Schema repository, string name, string physicalName,
			string description, Table realTable, string[] keyFieldNames) : base(repository, name, physicalName, description)
		{
			this.baseTable = realTable;
			// The list keeps the key names in their given order, which IsKeyColumn reports as the
			// column's key position.
			foreach (string keyName in keyFieldNames)
			{
				keyFieldNameList.Add(keyName);
				keyFieldNameMap[keyName] = true;
			}
		}

		public View(Schema repository,
			string name, string alternateName, string physicalName, string physicalAlternateName,
			string description, Table realTable, string[] keyFieldNames) :
			base(repository, name, alternateName, physicalName, physicalAlternateName, description)
		{
			this.baseTable = realTable;
			foreach (string keyName in keyFieldNames)
			{
				keyFieldNameList.Add(keyName);
				keyFieldNameMap[keyName] = true;
			}
		}


		/// <keyword term="Unique key" />
        /// <include file="..\Documents\ObjectIdentification.xml" path="docs/item[@name='View_UniqueKey']/*" />
		public override string UniqueKey
		{
			get
			{
				return CreateUniqueKey("LTB", Parent.UniqueKey, Name);
			}
		}

		public override string DisplayClassName
		{
			get
			{
				return Resources.DispView;
			}
		}

		public override TableBase BaseTable
		{
			get
			{
				return baseTable;
			}
		}

		// No need to speed up by cache
		public override bool IsKeyColumn(Column column, out int order)
		{
			// A negative index means the column's field is not among the key names; otherwise
			// order is its position in that list.
			order = keyFieldNameList.IndexOf(column.Field.Name);
			return order >= 0;
		}

		#region IDisplayObject Members

		public override PropertyDescriptor[] DisplayProperties
		{
			get
			{
				PropertyDescriptor[] props = new PropertyDescriptor[] {NameProperty, DescriptionProperty};
				return props;
			}
		}
		#endregion

		public override ICollection<KeyColumn> GetKeyColumns()
		{
			// The repository lookup of the key names, with extended details, happens only while
			// the register is empty.
			if (keyFieldRegister == null)
			{
				keyFieldRegister = new KeyFieldRegister();
				var constraint1 = new FieldSearchInfo();
				constraint1.Constraint = new FieldSearchConstraint.NameIn(keyFieldNameList.ToArray());
				constraint1.RetrieveExtended = true;
				foreach (Field f in Repository.GetFields(constraint1))
				{
					keyFieldRegister.Add(f);
				}
			}
			ColumnSearchConstraint constraint =
				new ColumnSearchConstraint.FieldIn(Daltavo.Util.Utility.ToArray<Field>(keyFieldRegister.Contents));

			// Each call builds new Column and KeyColumn wrappers, so results from different calls
			// are distinct objects.
			List<Column> columns = new List<Column>(this.GetColumns(constraint));
			return columns.ConvertAll<KeyColumn>(delegate(Column column) {
					return new KeyColumn(this, column); });
		}

		public override ICollection<Column> GetColumns(ColumnSearchConstraint constraint)
		{
			List<Column> columns = new List<Column>();
			foreach (Column realColumn in BaseTable.GetColumns(constraint))
			{
				columns.Add(new Column(this, realColumn));
			}
			return columns;
		}

		public override void ClearCache()
		{
			base.ClearCache();
			// Clearing the register forces the next GetKeyColumns call to query the repository
			// again.
			keyFieldRegister = null;
		}

		public override ICollection<Relationship> GetRelationships(RelationshipSearchConstraint constraint)
		{
			// OpenObject Implementation: View does not have relationships.
			// This function returns the empty set rather than raising an exception,
			// for RelationshipSearch where View in scope should return the empty set
			Relationship[] result = new Relationship[0];
			return result;
		}

		protected override File GetLorvaVelFile()
		{
			// Opens the file by the view's physical name together with the base table's physical
			// name.
			return Session.File(PhysicalName, BaseTable.PhysicalName);
		}

		protected class KeyFieldRegister : SimpleList<Field>
		{
		}
	}
}
