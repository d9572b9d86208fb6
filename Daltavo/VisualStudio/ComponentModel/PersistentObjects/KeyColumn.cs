/*
 * Mirrors a schema-model key column as a serializable persistent object that holds its position in
 * the key, a key flag and a reference to its base Column. Read copies the order and the base
 * column from the schema object only when schema data is requested. It then asks the document to
 * refresh the referenced column whether or not schema data was requested.
 */
using System.Runtime.Serialization;

using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    [DataContract(Name = "KeyColumn")]
    class KeyColumn : PersistentObjectOfSchemaObject
    {
        #region Methods

        protected override void Read(SchemaObject obj, ReadSchemaOptions options)
        {
            base.Read(obj, options);
            // Any other schema object type is handled only by the base class Read.
            if (obj is SchemaModel.KeyColumn)
            {
                var keyColumn = (SchemaModel.KeyColumn)obj;
                if (options.Schema)
                {
                    KeyOrder = keyColumn.Order;
                    BaseColumn = this.Document.Get<Column>(keyColumn.BaseColumn);
                }
                // This runs outside the Schema check, so when Schema is off it refreshes whatever
                // BaseColumn an earlier read or deserialization left.
                this.Document.Refresh(BaseColumn, keyColumn.BaseColumn, options);
            }
        }

        #endregion
        /// <summary>
        /// Read never sets this flag; only the setter or deserialization changes it.
        /// </summary>
        [DataMember(Name = "IsKey")]
        private bool isKey = false;

        public bool IsKey
        {
            get { return this.isKey; }
            set { this.isKey = value; }
        }

        /// <summary>
        /// Stays -1 until a Read with Schema on copies keyColumn.Order into it.
        /// </summary>
        [DataMember(Name = "KeyOrder")]
        private int keyOrder = -1;

        public int KeyOrder
        {
            get { return this.keyOrder; }
            set { this.keyOrder = value; }
        }

        [DataMember(Name = "Column")]
        private readonly PersistentObjectReference<Column> column = new PersistentObjectReference<Column>();

        public Column BaseColumn
        {
            get
            {
                return this.column.Value;
            }
            set
            {
                this.column.Value = value;
            }
        }
    }
}
