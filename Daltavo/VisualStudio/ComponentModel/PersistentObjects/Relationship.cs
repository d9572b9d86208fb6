/*
 * Persists a relationship from a parent table to an associated table or view. It holds the key
 * pairs, the cardinality, where the foreign keys sit, and the settings for transferring
 * foreign-key values automatically. When schema data is requested, Read copies the associated
 * object, the keys, the cardinality and the description from the schema-model relationship, and
 * refreshes the associated object and the key collection through the document. The list of
 * inspectable properties depends on the cardinality: only a One relationship exposes where its
 * foreign keys are located. By default, RelationshipKey children are placed in Keys.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using IDescription = Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures.IDescription;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    [DataContract(Name = "Relationship")]
    class Relationship : PersistentObjectOfSchemaObject,
        IDisplayName,
        IDisplayClass,
        IDescription,
        // Parent features
        IProperties
    {
        #region PersistentObject. Public Properties

        /// <summary>
        /// The collection is readonly, so Read brings it up to date in place through
        /// RefreshCollection instead of replacing it.
        /// </summary>
        [DataMember(Name = "Keys")]
        private readonly RelationshipKeyCollection keys = new RelationshipKeyCollection();

        /// <summary>
        /// Typed as TableBase so it can hold either a local Table or a local View, which is the
        /// choice Read makes.
        /// </summary>
        [DataMember(Name = "Table")]
        private readonly PersistentObjectReference<TableBase> associatedTable = new PersistentObjectReference<TableBase>();

        /// <summary>
        /// Holds the enum's zero value until Read sets it from the schema or deserialization fills
        /// it.
        /// </summary>
        [DataMember(Name = "RelType")]
        private RelationshipType relationshipType;


        /// <summary>
        /// Starts at Parent, and Read never changes it; only edits or deserialization do.
        /// </summary>
        [DataMember(Name = "FKLoc")]
        private RelationshipForeignKeysLocation foreignKeysLocation = RelationshipForeignKeysLocation.Parent;

        [DataMember(Name = "FKAutoCopy")]
        private RelationshipAutoTransferForeignKeyValues foreignKeysAutoTransfer;


        /// <summary>
        /// These are flags combined with |, so by default both new and removed relations trigger
        /// the transfer. Clearing one flag leaves the other in effect.
        /// </summary>
        [DataMember(Name = "FKAutoCopyFor")]
        private RelationshipAutoTransferForeignKeyValuesFor foreignKeysAutoTransferFor = RelationshipAutoTransferForeignKeyValuesFor.NewRelation | RelationshipAutoTransferForeignKeyValuesFor.RemovedRelation;

        /// <summary>
        /// Hides base.Parent with a Table-typed view of it.
        /// </summary>
        public Table Parent
        {
            get
            {
                // Parent is either of type Table or View ... 
                // Do not Resolve<Table>() because it will throw an not found exception while Personalizing from a dummy parent
                return base.Parent as Table;
            }
        }

        public RelationshipKeyCollection Keys
        {
            get { return this.keys; }
        }
        public TableBase AssociatedTable
        {
            get
            {
                return this.associatedTable.Value;
            }
            set
            {
                this.associatedTable.Value = value;
            }
        }
        public RelationshipType RelationshipType
        {
            get { return this.relationshipType; }
            set { this.relationshipType = value; }
        }

        public RelationshipForeignKeysLocation ForeignKeysLocation
        {
            get { return this.foreignKeysLocation; }
            set { this.foreignKeysLocation = value; }
        }

        public RelationshipAutoTransferForeignKeyValues ForeignKeysAutoTransfer
        {
            get { return this.foreignKeysAutoTransfer; }
            set { this.foreignKeysAutoTransfer = value; }
        }

        public RelationshipAutoTransferForeignKeyValuesFor ForeignKeysAutoTransferFor
        {
            get { return this.foreignKeysAutoTransferFor; }
            set { this.foreignKeysAutoTransferFor = value; }
        }

        [DataMember(Name = "Desc")]
        private string description = "";

        public string Description
        {
            get { return description ?? ""; }
            set { this.description = value; }
        }

        #endregion

        #region Methods

        protected override void Read(SchemaObject dao, ReadSchemaOptions options)
        {
            base.Read(dao, options);
            if (dao is SchemaModel.Relationship)
            {
                var relationship = dao as SchemaModel.Relationship;
                // Inside this block the associated object, keys, cardinality and description are
                // all replaced from the schema. A schema RelationshipType of One becomes One, and
                // any other value becomes Many.
                if (options.Schema)
                {
                    // Any associated object that is not a SchemaModel.Table, such as a view, is
                    // resolved as a local View.
                    if (relationship.AssociatedTable is SchemaModel.Table)
                    {
                        this.AssociatedTable = this.Document.Get<Table>(relationship.AssociatedTable);
                    }
                    else
                    {
                        this.AssociatedTable = this.Document.Get<Daltavo.VisualStudio.ComponentModel.PersistentObjects.View>(relationship.AssociatedTable);
                    }
                    // Refreshes the resolved object from the same schema object it was resolved
                    // from.
                    this.Document.Refresh(AssociatedTable, relationship.AssociatedTable, options);

                    // Brings the existing Keys collection into line with relationship.GetKeys().
                    this.Document.RefreshCollection<RelationshipKey>(this.Keys, relationship.GetKeys(), true, options);

                    // TableRelation has either 1..1 or 1Child..1Parent relationtype, set the local property Relationshiptype accordingly
                    this.RelationshipType = relationship.RelationshipType == SchemaModel.RelationshipType.One ? RelationshipType.One : RelationshipType.Many;

                    // Writes the field directly, so a null description is stored as is, and the
                    // Description getter turns it into "".
                    this.description = relationship.Description;
                }
            }
        }
        /// <summary>
        /// Only RelationshipKey children get a default collection; for any other child the method
        /// returns null.
        /// </summary>
        public override PersistentObjectCollection GetDefaultCollectionFor(PersistentObject child)
        {
            PersistentObjectCollection collection = null;
            if (child is RelationshipKey)
            {
                collection = this.Keys;
            }
            return collection;
        }

        #endregion

        string IDisplayName.Value
        {
            // Joins the parent table's local name and this relationship's local name with a dot.
            // For example, a table named Orders and a relationship named Customer give
            // "Orders.Customer".
            get { return this.Parent.LocalName + "." + this.LocalName; }
        }

        string IDisplayClass.Value
        {
            get { return Resources.DispRelationship; }
        }

        #region Private Static PersistentObjectProperty

        /// <summary>
        /// Uses the Default behaviour, as AssociatedTableProperty does; both values are set by
        /// Read. The three foreign-key descriptors are Editable.
        /// </summary>
        static private PropertyDescriptor RelationshipTypeProperty = new PersistentObjectProperty(
            // The class in which the property exists.
            typeof(Relationship),
            // Property name.
            "RelationshipType",
            // Display name.
            Resources.DispRelationshipRelType,
            // Category.
            Resources.PropCategoryDaltavo,
            // Description.
            Resources.DescRelationshipType,
            PersistentObjectProperty.Behaviour.Default
            );

        /// <summary>
        /// Listed only for One relationships, which is decided in IProperties below.
        /// </summary>
        static private PropertyDescriptor FKLocationProperty = new PersistentObjectProperty(
            // The class in which the property exists.
            typeof(Relationship),
            // Property name.
            "ForeignKeysLocation",
            // Display name.
            Resources.DispRelationshipForeignKeysLocation,
            // Category.
            Resources.PropCategoryLocal,
            // Description.
            Resources.DescRelationshipFKLoc,
            PersistentObjectProperty.Behaviour.Editable
            );

        /// <summary>
        /// Editable like the other foreign-key settings; it appears in the lists for both
        /// cardinalities.
        /// </summary>
        static private PropertyDescriptor FKAutoTransferProperty = new PersistentObjectProperty(
            // The class in which the property exists.
            typeof(Relationship),
            // Property name.
            "ForeignKeysAutoTransfer",
            // Display name.
            Resources.DispRelationshipForeignKeysAutoTransfer,
            // Category.
            Resources.PropCategoryLocal,
            PersistentObjectProperty.Behaviour.Editable
            );

        static private PropertyDescriptor FKAutoTransferForProperty = new PersistentObjectProperty(
            // The class in which the property exists.
            typeof(Relationship),
            // Property name.
            "ForeignKeysAutoTransferFor",
            // Display name.
            Resources.DispRelationshipForeignKeysAutoTransferFor,
            // Category.
            Resources.PropCategoryLocal,
            // Description.
            Resources.DescRelationshipFKUpdateFor,
            PersistentObjectProperty.Behaviour.Editable
            );

        static private PropertyDescriptor AssociatedTableProperty = new PersistentObjectProperty(
            // The class in which the property exists.
            typeof(Relationship),
            // Property name.
            "AssociatedTable",
            // Display name.
            Resources.DispRelationshipAssocTable,
            // Category.
            Resources.PropCategoryDaltavo,
            // Description.
            Resources.DescRelationshipAssocTable,
            PersistentObjectProperty.Behaviour.Default
            );

        #endregion
        #region IProperties Members

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                // A One relationship gets seven descriptors, including FKLocationProperty, and any
                // other gets six without it. The stored foreign-key location is kept even while it
                // is hidden.
                return this.RelationshipType == Daltavo.VisualStudio.ComponentModel.PersistentObjects.RelationshipType.One
                    ? new PropertyDescriptor[] { LocalNameProperty, LogicalNameProperty, RelationshipTypeProperty, FKLocationProperty, FKAutoTransferProperty, FKAutoTransferForProperty, AssociatedTableProperty }
                    : new PropertyDescriptor[] { LocalNameProperty, LogicalNameProperty, RelationshipTypeProperty, FKAutoTransferProperty, FKAutoTransferForProperty, AssociatedTableProperty };
            }
        }

        #endregion

    }
}
