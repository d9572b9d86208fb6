/*
 * Helpers for calling a named server function through a session: LNUtil creates the function,
 * typed fields and working lists, LNList walks or fills a working list one record at a time
 * through a fixed field set, and LNField<T> reads values converted to T. MultilingualVariable uses
 * them to fetch texts for many variables in one call: names go into an input list, the function
 * runs, and output records are matched back to variables by position.
 */
using System;
using System.Collections.Generic;


namespace LorvaVel.EntityModel
{
    internal class LNUtil
    {
        readonly Session session;

        public LNUtil(Session session)
        {
            this.session = session;
        }

        public LorvaVel.Function Function(string name)
        {
            return session.Function(name);
        }

        /// <summary>
        /// Defines a field by length and decimals; the other overload takes a DBCS flag and fills
        /// its remaining definition arguments with empty strings and false.
        /// </summary>
        public LNField<T> Field<T>(string name, LorvaVel.FieldType type, int length, int decimals)
        {
            FieldDefinition definition = new FieldDefinition(session, name, FieldDefinition.NameType.Identifier, type, length, decimals, session.ShortCharCutOff);
            LNField<T> ret = new LNField<T>(definition);
            return ret;
        }

        public LNField<T> Field<T>(string name, LorvaVel.FieldType type, int length, bool isDbcs)
        {
            FieldDefinition definition = new FieldDefinition(session, name, FieldDefinition.NameType.Identifier, type, isDbcs, length, "", "", "", "", "", "", false, false, session.ShortCharCutOff);
            LNField<T> ret = new LNField<T>(definition);
            return ret;
        }

        public LNList List(LorvaVel.Function function, string name, params LorvaVel.Field[] fields)
        {
            return new LNList(function, name, fields);
        }
    }

    internal class LNList
    {
        readonly LorvaVel.WorkingList workingList;
        readonly LorvaVel.Field[] fields;
        bool isFirst;

        public LNList(LorvaVel.Function function, string name, LorvaVel.Field[] fields)
        {
            workingList = function.WorkingList(name, 9999, fields);
            // Kept so every record read and write uses the same field set the list was created
            // with.
            this.fields = fields;
            isFirst = true;
        }

        public static implicit operator LorvaVel.WorkingList(LNList list)
        {
            return list.workingList;
        }

        /// <summary>
        /// The first call fetches the first record and every later call the next one; isFirst is
        /// never reset, so walking the list again needs a new LNList.
        /// </summary>
        public bool MoveNext()
        {
            bool ret;
            if (isFirst)
            {
                ret = workingList.GetFirstRecord(fields);
                isFirst = false;
            }
            else
            {
                ret = workingList.GetNextRecord(fields);
            }
            return ret;
        }

        public void Clear()
        {
            workingList.ClearList();
        }

        /// <summary>
        /// Passes the list's field set to AddRecord; callers set those fields first, as Retrieve
        /// does with the name field.
        /// </summary>
        public void AddEntry()
        {
            workingList.AddRecord(fields);
        }
    }

    internal class LNField<T> : LorvaVel.Field
    {
        public LNField(FieldDefinition definition)
            : base(definition)
        {

        }

        public new T Value
        {
            get
            {
                object temp = base.Value;
                // When the stored value is not already a T, Convert.ChangeType converts it, e.g. a
                // decimal read through LNField<int> comes back as an int; a value that cannot be
                // converted throws.
                if (!typeof(T).IsAssignableFrom(temp.GetType()))
                {
                    temp = Convert.ChangeType(temp, typeof(T));
                }
                return (T)temp;
            }
            set
            {
                base.Value = value;
            }
        }
    }

    public class MultilingualVariable : IDynamicResource, IHasResources
    {
        private readonly int resourceId;
        private readonly CultureSpecific owner;
        private readonly string name;

        public MultilingualVariable(CultureSpecific owner, int resourceId, string name)
        {
            this.resourceId = resourceId;
            this.owner = owner;
            this.name = name;
        }

        public string Text
        {
            // Resolved on every read by the owner's indexer, passing this variable along with its
            // id.
            get { return owner[resourceId, this]; }
        }

        public override string ToString()
        {
            return Text;
        }

        public static implicit operator string(MultilingualVariable mvar)
        {
            return mvar.Text;
        }

        #region IDynamicResource Members

        /// <summary>
        /// Fetches texts for a batch of variables in one function call and returns them keyed by
        /// resource id, each as a one-element array. Every item in objects must be a
        /// MultilingualVariable or the foreach cast throws, and two items with the same id make
        /// Dictionary.Add throw.
        /// </summary>
        IDictionary<int, string[]> IDynamicResource.Retrieve(Context context, params IDynamicResource[] objects)
        {
            Dictionary<int, string[]> results = new Dictionary<int, string[]>();
            using (SessionHandle sessionHandle = context.GetSession(this, true))
            {
                LNUtil sessionUtil = new LNUtil((Session)sessionHandle);
                var function = sessionUtil.Function("LOSY107");
                var nameField = sessionUtil.Field<string>("NAME_FLD", LorvaVel.FieldType.Char, 20, false);
                var valueField = sessionUtil.Field<string>("VALUE_FLD", LorvaVel.FieldType.Char, 78, true);
                var allField = sessionUtil.Field<string>("ALL_FLD", LorvaVel.FieldType.Char, 1, false);
                var fields = new LorvaVel.Field[] { nameField, valueField };

                var inList = sessionUtil.List(function, "LIST_IN", nameField);
                inList.Clear();
                foreach (MultilingualVariable msg in objects)
                {
                    nameField.Value = msg.name;
                    inList.AddEntry();
                    // Each id starts with an empty string, so a variable with no output record
                    // still gets an entry.
                    results.Add(msg.resourceId, new string[] { "" });
                }
                allField.Value = "N";

                var outList = sessionUtil.List(function, "LIST_OUT", fields);
                outList.Clear();
                function.PassFields(allField);
                function.Call();
                // Output records are paired with variables purely by position; when the output
                // list runs out, the remaining variables keep their empty text.
                foreach (MultilingualVariable msg in objects)
                {
                    if (!outList.MoveNext())
                    {
                        break;
                    }

                    results[msg.resourceId][0] = valueField.Value;
                }
            }
            return results;
        }

        int IDynamicResource.ResourceId
        {
            get { return resourceId; }
        }

        #endregion

        #region IHasResources Members

        IDynamicResource IHasResources.ResourceEngine
        {
            get { return this; }
        }

        #endregion
    }
}
