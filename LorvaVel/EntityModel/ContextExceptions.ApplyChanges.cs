/*
 * Exception that bundles per-object validation or commit errors with update conflicts found while
 * applying changes. The message is built before the base constructor runs: a conflict line when
 * any conflicts exist, then a header and one line per error message. With neither, the message is
 * empty. Both inputs are copied into read-only collections, and Serialize and Deserialize move
 * them through a binary stream as a count followed by each item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.IO;

namespace LorvaVel.EntityModel
{
    public class ApplyChangesException : Exception
    {
        readonly ReadOnlyCollection<DataObjectErrorInfo> errors;
        readonly ReadOnlyCollection<ObjectChangeConflict> changeConflicts;

        public ReadOnlyCollection<DataObjectErrorInfo> Errors
        {
            get { return errors; }
        }
        public ReadOnlyCollection<ObjectChangeConflict> ChangeConflicts
        {
            get { return changeConflicts; }
        }

        public ApplyChangesException(ICollection<DataObjectErrorInfo> errors, ICollection<ObjectChangeConflict> changeConflicts)
            : base(GenerateMessage(errors, changeConflicts))
        {
            this.errors = new List<DataObjectErrorInfo>(errors).AsReadOnly();
            // A null conflict collection becomes empty, so ChangeConflicts is never null and
            // Serialize can read its Count.
            if (changeConflicts == null) changeConflicts = new ObjectChangeConflict[0];
            this.changeConflicts = new List<ObjectChangeConflict>(changeConflicts).AsReadOnly();
        }

        static string GenerateMessage(ICollection<DataObjectErrorInfo> errors, ICollection<ObjectChangeConflict> changeConflicts)
        {
            StringBuilder c = new StringBuilder();

            if (changeConflicts != null && changeConflicts.Count > 0)
            {
                c.AppendLine("Update conflict: some objects have been changed.");
            }

            if (errors != null && errors.Count > 0)
            {
                c.AppendLine("Validation/commit errors:");
                foreach (DataObjectErrorInfo error in errors)
                {
                    c.AppendLine(error.Message);
                }
            }

            return c.ToString();
        }

        /// <summary>
        /// Writes the error count and errors, then the conflict count and conflicts; Deserialize
        /// must read them in this same order.
        /// </summary>
        internal void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            //write errors
            writer.Write(errors.Count);
            foreach (DataObjectErrorInfo dinfo in errors)
            {
                dinfo.Serialize(sc, writer);
            }
            //write changeConflict
            writer.Write(changeConflicts.Count);
            foreach (ObjectChangeConflict conflict in changeConflicts)
            {
                conflict.Serialize(sc, writer);
            }
        }
        internal static ApplyChangesException Deserialize(SerializationContext sc, BinaryReader reader)
        {
            List<DataObjectErrorInfo> errors = new List<DataObjectErrorInfo>();
            List<ObjectChangeConflict> changeConflicts = new List<ObjectChangeConflict>();

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                DataObjectErrorInfo info = DataObjectErrorInfo.Deserialize(sc, reader);
                // Entries that deserialize to null are dropped, so the rebuilt lists can be
                // shorter than the counts read. For example, two written errors, one of whose
                // objects is no longer tracked, yield one error.
                if (info != null) errors.Add(info);
            }

            int ccCount = reader.ReadInt32();
            for (int i = 0; i < ccCount; i++)
            {
                ObjectChangeConflict cc = ObjectChangeConflict.Deserialize(sc, reader);
                if (cc != null) changeConflicts.Add(cc);
            }

            // The rebuilt exception goes through the public constructor, so its message is
            // regenerated from the surviving entries rather than read from the stream.
            ApplyChangesException ex = new ApplyChangesException(errors, changeConflicts);
            return ex;
        }
    }
}
