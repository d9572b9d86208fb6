/*
 * Models a named relationship from a parent table to an associated table, carrying a type, a
 * description and a growing list of RelationshipKey column pairings. Its display properties list
 * the name, description, associated table and relationship type. Its unique key is derived from
 * the parent's key plus the name.
 */
using System.ComponentModel;
using System.Collections.Generic;

using Daltavo.VisualStudio.SchemaModel.Raw;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
	class Relationship : SchemaObject, ILogicalName, IDescription
	{
		readonly TableBase associatedTable;
		readonly string name;
		readonly string alternateName;
		readonly RelationshipType relationshipType;
		readonly string description;
		readonly static PropertyDescriptor NameProperty = new SchemaObjectPropertyDescriptor(SchemaObject.NameProperty, Resources.DispRelationshipName);
		/// <summary>
		/// Pairs the name property with YieldAssocTable, which maps the relationship to its
		/// associated table, for the associated-table display row.
		/// </summary>
		readonly static PropertyDescriptor AssocTableProperty = new SchemaObjectPropertyDescriptor
			(SchemaObject.NameProperty, Resources.DispAssocTable, new SchemaObjectPropertyDescriptor.GetTargetObject(YieldAssocTable));
		readonly static PropertyDescriptor RelationshipTypeProperty = new SchemaObjectPropertyDescriptor
			(typeof(Relationship), "RelationshipType", Resources.DispRelationshipRelType);
		readonly static PropertyDescriptor[] displayProperties = new PropertyDescriptor[]
		{NameProperty, SchemaObject.DescriptionProperty, AssocTableProperty, RelationshipTypeProperty};
		List<RelationshipKey> keys = new List<RelationshipKey>();

		public override string DisplayClassName
		{
			get
			{
				return Resources.DispRelationship;
			}
		}
		static object YieldAssocTable(object thisObject)
		{
			// The as cast makes a non-Relationship argument fail with NullReferenceException
			// rather than InvalidCastException.
			return (thisObject as Relationship).AssociatedTable;
		}

		// IDisplayObject实现
		public override PropertyDescriptor[] DisplayProperties
		{
			get
			{
				return displayProperties;
			}
		}
		
		/// <keyword term="Unique key" />
        /// <include file="..\Documents\ObjectIdentification.xml" path="docs/item[@name='Relationship_UniqueKey']/*" />
		public override string UniqueKey
		{
			get
			{
				return CreateUniqueKey("REL", Parent.UniqueKey, Name);
			}
		}
		
		public TableBase AssociatedTable
		{
			get
			{
				return associatedTable;
			}
		}
		
		public Relationship(string name, TableBase parent, TableBase associatedTable,
			string description, RelationshipType relationshipType) : base(parent)
		{
			this.name = name;
			// The alternate name is always the same as the name.
			this.alternateName = name;
			this.associatedTable = associatedTable;
			this.description = description;
			this.relationshipType = relationshipType;
		}
		
		public string Name
		{
			get
			{
				return name;
			}
		}

		public string AlternateName
		{
			get
			{
				return alternateName;
			}
		}

		public RelationshipType RelationshipType
		{
			get
			{
				return relationshipType;
			}
		}
		
		public string Description
		{
			get
			{
				return description;
			}
		}

		public void AddKey(RelationshipKey key)
		{
			keys.Add(key);
		}

		/// <summary>
		/// Returns the live list, so keys added later with AddKey show up through results obtained
		/// earlier.
		/// </summary>
		public ICollection<RelationshipKey> GetKeys()
		{
			return keys;
		}
	}
}
