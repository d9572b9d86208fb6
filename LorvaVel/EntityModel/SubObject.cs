using System.Collections.Generic;
using System.IO;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// One-to-one relationship of a parent row: it holds at most one related row. Changing the
    /// row is tracked like adding and removing rows of a SubList.
    /// </summary>
    public abstract class SubObject : SubListBase, ISerializable
    {
        /// <summary>
        /// Tells whether the linking key columns sit in the related row (Child) or in the parent
        /// row (Parent).
        /// </summary>
        protected internal abstract RelationshipForeignKeysLocation ForeignKeysLocation { get; }

        internal DataObject row;
        internal bool retrieved;

        protected abstract void RetrieveAll();

        /// <summary>
        /// The first access loads the row if the context option allows, as SubList does.
        /// </summary>
        protected DataObject Row
        {
            get
            {
                if (!retrieved)
                {
                    retrieved = true;
                    if (this.Context.Options.ListAutoLoadEnabled)
                    {
                        RetrieveAll();
                    }
                }
                return row;
            }
            set
            {
                DataObject old = Row;
                if (old == value)
                    return;
                row = value;
                if (old != null)
                    OnObjectRemoved(old);
                if (value != null)
                    OnObjectAdded(value);
            }
        }

        internal override ICollection<DataObject> AllObjects
        {
            get
            {
                DataObject current = Row;
                return current == null ? new DataObject[0] : new DataObject[] { current };
            }
        }

        internal override bool IsRetrieved { get { return retrieved; } }

        #region Serialization

        void ISerializable.RegisterChildren(SerializationContext sc)
        {
            this.RegisterChildren(sc);
            if (row != null)
            {
                sc.Register(row);
            }
        }

        void ISerializable.Serialize(SerializationContext sc, BinaryWriter writer)
        {
            Serialize(sc, writer);
            writer.Write(retrieved);
            sc.WriteObject(row, writer);
        }

        void ISerializable.Deserialize(SerializationContext sc, BinaryReader reader)
        {
            this.Deserialize(sc, reader);
            retrieved = reader.ReadBoolean();
            row = sc.ReadObject<DataObject>(reader);
        }
        #endregion
    }

    /// <summary>
    /// The related row is found by key: the parent's link values are its leading key values.
    /// </summary>
    public abstract class SubObject<T, U> : SubObject
        where T : DataObject, new()
        where U : View, new()
    {
        internal override View View
        {
            get { return Context.GetEntity<U>(); }
        }

        /// <summary>
        /// The related row, or null when there is none.
        /// </summary>
        public T Value
        {
            get { return (T)Row; }
            set { Row = value; }
        }

        protected override void RetrieveAll()
        {
            RetrieveList(null);
        }

        internal override void RetrieveNoColumns()
        {
            RetrieveList(new Column<T>[0]);
        }

        /// <summary>
        /// Null columns mean the view's defaults.
        /// </summary>
        protected void RetrieveList(IEnumerable<Column<T>> columns)
        {
            retrieved = true;
            row = View.RetrieveItem<T>(columns, null, null, this);
            AfterLoadObjects();
        }
    }
}
