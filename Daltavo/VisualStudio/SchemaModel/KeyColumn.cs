/*
 * Represents one column's place in a table key as its own schema object. It wraps a Column, reads
 * the key position and base column from it, and builds its unique key from the owning table's key
 * plus the base column's key.
 */
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
    internal class KeyColumn : SchemaObject
    {
        private readonly Column column;

        public override string DisplayClassName
        {
            get { return Resources.DispKeyColumn; }
        }

        public override string UniqueKey
        {
            get
            {
                return CreateUniqueKey("KCOL", Parent.UniqueKey, BaseColumn.UniqueKey);
            }
        }

        public TableBase Parent
        {
            // Cast to TableBase, matching the table that the constructor hands to the base class.
            get { return (TableBase)base.Parent; }
        }

        public int Order
        {
            get { return column.KeyOrder; }
        }

        public Column BaseColumn
        {
            get { return column.BaseColumn; }
        }

        public KeyColumn(TableBase table, Column column)
            : base(table)
        {
            this.column = column;
        }
    }
}
