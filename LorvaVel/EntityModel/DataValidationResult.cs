/*
 * Collects error details for data objects that failed validation; success simply means the list is
 * empty. Entries are added only through the internal Add, and the list round-trips through a
 * binary stream as a count followed by each entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace LorvaVel.EntityModel
{
    public class DataValidationResult
    {
        public bool IsSuccessful
        {
            // Computed on each read, so it becomes false as soon as Add has been called once.
            get { return invalidObjects.Count == 0; }
        }

        /// <summary>
        /// Gets a collection of details for each DataObject that have failed validation.
        /// </summary>
        public ICollection<DataObjectErrorInfo> InvalidObjects
        {
            get { return invalidObjects; }
        }

        readonly List<DataObjectErrorInfo> invalidObjects = new List<DataObjectErrorInfo>();

        internal DataValidationResult()
        {
        }

        internal void Add(DataObjectErrorInfo obj)
        {
            invalidObjects.Add(obj);
        }

        internal void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            writer.Write(invalidObjects.Count);

            foreach (DataObjectErrorInfo info in invalidObjects)
            {
                info.Serialize(sc, writer);
            }
        }
        internal static DataValidationResult Deserialize(SerializationContext sc, BinaryReader reader)
        {
            DataValidationResult dvr = new DataValidationResult();

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                DataObjectErrorInfo info = DataObjectErrorInfo.Deserialize(sc, reader);
                // Entries whose object is no longer tracked come back null and are skipped; if
                // every entry is skipped, IsSuccessful is true after deserialization.
                if (info != null)
                {
                    dvr.invalidObjects.Add(info);
                }
            }

            return dvr;
        }
    }
}
