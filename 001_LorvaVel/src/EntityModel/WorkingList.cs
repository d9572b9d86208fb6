/*
 * Moves the rows of a list of generated items to and from an engine working list, and writes them
 * to and reads them from a binary stream. Both transfer directions fetch the engine list from a
 * Function using Name, a capacity derived from MaxItemCount and the fields converted from
 * GetFields. They then pair entity fields and engine fields by array index. Serialize writes a
 * count followed by each item, and Deserialize reads that count back and rebuilds Items through
 * CreateNew, so the two must stay in step.
 */
#region Using
using System;
using System.Collections;
using System.Collections.Generic;

using LorvaVel;
using Daltavo.EntityModel.EntityExtension;
using Daltavo.Util;
using System.Data;

#endregion

namespace LorvaVel.EntityModel
{
    public abstract class WorkingList
    {
        /// <summary>
        /// Backing list that both transfer directions and deserialization clear and refill; every
        /// entry is handled as a WorkingListItem.
        /// </summary>
        internal abstract System.Collections.IList Items { get; }
        /// <summary>
        /// Changed from protected to protected internal to workaround no friend declaration in C#.
        /// </summary>
        protected internal abstract string Name { get; }
        /// <summary>
        /// Changed from protected to protected internal to workaround no friend declaration in C#.
        /// </summary>
        protected internal abstract Field[] GetFields();
        protected abstract WorkingListItem CreateNew();
        protected abstract int MaxItemCount { get; }

        #region Daltavo code gen helper functions

        /// <summary>
        /// Converts each entity field in GetFields order, so index i of the result matches index i
        /// of GetFields; both transfer methods rely on that pairing.
        /// </summary>
        private LorvaVel.Field[] GetDaltavoFields(Session session)
        {
            List<LorvaVel.Field> lnsFields = new List<LorvaVel.Field>();
            foreach (EntityModel.Field field in GetFields())
            {
                LorvaVel.Field lnsField = field.ToDaltavoField(session);
                lnsFields.Add(lnsField);
            }
            return lnsFields.ToArray();
        }

        private LorvaVel.WorkingList GetDaltavoWorkingList(LorvaVel.Function lnsFunction, Session session)
        {
            // A non-positive MaxItemCount is treated as no limit: 0 becomes int.MaxValue, while 50
            // is passed through as 50.
            int itemCount = MaxItemCount;
            if (itemCount <= 0)
                itemCount = int.MaxValue;
            return lnsFunction.WorkingList(
                Name,
                itemCount,
                GetDaltavoFields(session));
        }

        internal void ToDaltavoWorkingList(Function lnsFunction, Session session)
        {
            LorvaVel.WorkingList lnsWorkingList = GetDaltavoWorkingList(lnsFunction, session);
            // This array is one reusable record buffer: its Value properties are overwritten for
            // every item before AddRecord is called.
            LorvaVel.Field[] lnsFields = GetDaltavoFields(session);
            EntityModel.Field[] emFields = GetFields();
            // Clearing first makes the engine list hold exactly the current Items, with no rows
            // left from an earlier transfer.
            lnsWorkingList.ClearList();

            foreach (WorkingListItem item in Items)
            {
                for (int i = 0; i < emFields.Length; i++)
                {
                    object value = item.GetValue(emFields[i]);
                    LorvaVel.Field lnsField = lnsFields[i];

                    // this fixes two cases of having the value of a primitive VB field in a working list
                    // being set to nullable.  In CLR, nullable fields come through as either null or their native
                    // underlying type, whereas in VB they will be set to DBNull.Value when they are applicable.
                    value = EntityModel.Field.ConvertType(lnsField.Type, value);

                    lnsField.Value = value;
                }
                lnsWorkingList.AddRecord(lnsFields);
            }
        }
        internal void FromDaltavoWorkingList(Function lnsFunction, Session session)
        {
            LorvaVel.WorkingList lnsWorkingList = GetDaltavoWorkingList(lnsFunction, session);

            // Items is emptied so that the rebuilt list mirrors the NumberOfRows rows of the
            // engine list.
            Items.Clear();

            LorvaVel.Field[] lnsFields = GetDaltavoFields(session);
            EntityModel.Field[] emFields = GetFields();
            for (int i = 0; i < lnsWorkingList.NumberOfRows; i++)
            {
                WorkingListItem item = CreateNew();
                Items.Add(item);
                // GetRecord fills the reusable lnsFields buffer with row i, whose values are then
                // copied into the new item by index.
                lnsWorkingList.GetRecord(i, lnsFields);
                for (int j = 0; j < emFields.Length; j++)
                {
                    item.SetValue(emFields[j], lnsFields[j].Value);
                }
            }
        }

        #endregion
        #region Serialization
        internal void Serialize(SerializationContext sc, System.IO.BinaryWriter writer)
        {
            IList items = Items;
            // The count is written first so Deserialize knows how many items to read back.
            writer.Write(items.Count);
            foreach (WorkingListItem item in items)
            {
                item.Serialize(sc, writer);
            }
        }

        internal void Deserialize(SerializationContext sc, System.IO.BinaryReader reader)
        {
            IList items = Items;
            // Existing items are discarded; a stream holding a count of zero leaves Items empty.
            items.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                WorkingListItem item = CreateNew();
                item.Deserialize(sc, reader);
                items.Add(item);
            }
        }
        #endregion
    }
}
