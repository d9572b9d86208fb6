/*
 * Models the columns of tables and views. Each column takes its name, alternate name and
 * description from a repository field and pairs that field with a column type. A view's column
 * copies the field and type of the column it wraps and keeps a link to it. Whether a column is a
 * key, and its position in the key, are asked of the parent table on every read.
 * ColumnSearchConstraint and its subclasses say which columns to fetch, and
 * FieldNameToColumnDictionary indexes a set of columns by field name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
    /// <summary>
    /// A column of a table: a repository field with its column type. A view's column wraps the
    /// column of its base table.
    /// </summary>
    internal class Column : SchemaObject, ILogicalName, IDescription
    {
        private readonly Field field;
        private readonly ColumnType columnType;
        /// <summary>
        /// Null for a table's own column; only the view constructor sets it, and BaseColumn relies
        /// on that null to return the column itself.
        /// </summary>
        private readonly Column baseColumn;

        private static readonly PropertyDescriptor ColumnTypeProperty = new SchemaObjectPropertyDescriptor(typeof(Column), "ColumnType", Resources.DispTableColumnType);
        private static readonly PropertyDescriptor IsKeyProperty = new SchemaObjectPropertyDescriptor(typeof(Column), "IsKey", Resources.DispKeyColumn);
        /// <summary>
        /// One array shared by every Column; DisplayProperties hands out this same instance each
        /// time.
        /// </summary>
        private static readonly PropertyDescriptor[] displayProperties = { NameProperty, DescriptionProperty, ColumnTypeProperty, IsKeyProperty };

        public Column(TableBase table, Field field, ColumnType columnType)
            : base(table)
        {
            this.field = field;
            this.columnType = columnType;
        }

        /// <summary>
        /// BaseColumn returns the column passed here as it is, so for a view over a view it is that
        /// inner view's column.
        /// </summary>
        public Column(TableBase view, Column baseColumn)
            : base(view)
        {
            this.field = baseColumn.Field;
            this.columnType = baseColumn.ColumnType;
            this.baseColumn = baseColumn;
        }

        /// <summary>
        /// Both constructors pass a TableBase to the base class, so this cast matches the parent
        /// given at construction.
        /// </summary>
        public new TableBase Parent
        {
            get { return (TableBase)base.Parent; }
        }

        public override string DisplayClassName
        {
            get { return Resources.DispColumn; }
        }

        public override PropertyDescriptor[] DisplayProperties
        {
            get { return displayProperties; }
        }

        public override string UniqueKey
        {
            // Built from the parent's key and the trimmed field name, so two columns of one table
            // over the same field would get the same key.
            get { return CreateUniqueKey("COL", Parent.UniqueKey, Name); }
        }

        public Field Field
        {
            get { return field; }
        }

        public string Name
        {
            get { return field.Name; }
        }

        public string AlternateName
        {
            get { return field.AlternateName; }
        }

        public string Description
        {
            get { return field.Description; }
        }

        public ColumnType ColumnType
        {
            get { return columnType; }
        }

        /// <summary>
        /// The column of the physical table (this column itself for a table's column).
        /// </summary>
        public Column BaseColumn
        {
            get { return baseColumn ?? this; }
        }

        public bool IsKey
        {
            get
            {
                int order;
                // Only the boolean is used here; the key order written to the out parameter is
                // dropped.
                return Parent.IsKeyColumn(this, out order);
            }
        }

        public int KeyOrder
        {
            get
            {
                int order;
                // The boolean result is ignored, so for a column that is not a key this returns
                // whatever the parent writes to order.
                Parent.IsKeyColumn(this, out order);
                return order;
            }
        }
    }

    /// <summary>
    /// Which columns of a table to get.
    /// </summary>
    internal class ColumnSearchConstraint
    {
        /// <summary>
        /// A plain instance of the base class, meaning no narrowing; the nested subclasses carry
        /// the actual filters.
        /// </summary>
        public static readonly ColumnSearchConstraint None = new ColumnSearchConstraint();

        public class FieldIn : ColumnSearchConstraint
        {
            private readonly Field[] fields;

            public FieldIn(Field[] fields)
            {
                // The array is kept as given, not copied, so later changes by the caller show
                // through Fields.
                this.fields = fields;
            }

            public Field[] Fields
            {
                get { return fields; }
            }
        }

        public class FieldNameIn : ColumnSearchConstraint
        {
            private readonly ICollection<string> fields;

            public FieldNameIn(IEnumerable<string> fields)
            {
                // Copied into a new list, so a lazy sequence is enumerated once here and later
                // changes to the source are not seen; a null argument makes the List constructor
                // throw.
                this.fields = new List<string>(fields);
            }

            public ICollection<string> Fields
            {
                get { return fields; }
            }
        }
    }

    /// <summary>
    /// The columns of a table by the names of their fields.
    /// </summary>
    internal class FieldNameToColumnDictionary
    {
        private readonly Map<Column> columns = new Map<Column>();

        public FieldNameToColumnDictionary(ICollection<Column> columns)
        {
            // Keyed by Field.Name, which Field stores trimmed, so lookups must use trimmed names.
            foreach (Column column in columns)
                this.columns[column.Field.Name] = column;
        }

        public Column this[string fieldName]
        {
            get { return columns[fieldName]; }
        }
    }
}
