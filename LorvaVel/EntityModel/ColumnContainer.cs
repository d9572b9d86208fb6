/*
 * Creates each Column the first time it is requested, through the subclass's CreateColumn and the
 * context given at construction, then caches it by field name.
 */
using System.Collections.Generic;

namespace LorvaVel.EntityModel
{
    public abstract class ColumnContainer
    {
        private Dictionary<string, Column> columns;
        private readonly Context context;

        public ColumnContainer(Context context)
        {
            this.context = context;
        }

        protected internal Column GetColumn(Field field)
        {
            // The cache is created on the first lookup, not in the constructor.
            if (this.columns == null)
            {
                this.columns = new Dictionary<string, Column>();
            }
            Column column;
            // Fields with the same name share one Column, and only the first of them triggers
            // CreateColumn.
            if (!this.columns.TryGetValue(field.Name, out column))
            {
                column = CreateColumn(this.context, field);
                this.columns.Add(field.Name, column);
            }
            return column;
        }

        protected abstract Column CreateColumn(Context context, Field field);
        protected abstract ViewTemplate ViewTemplate { get; }
    }
}
