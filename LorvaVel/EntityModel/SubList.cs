/*
 * Tracks changes to a parent row's child collection and builds the key values that link children
 * to that parent. SubListBase keeps three lazily created lists, new, existing and deleted
 * relationships, which OnObjectAdded and OnObjectRemoved move objects between, while
 * AfterLoadObjects and ClearChangeList reset the existing list to the loaded rows.
 * RetrieveParentPrimaryKeyFieldValues turns the Links into concrete values, fetching missing
 * parent fields and system variables first, and the link expression classes supply those values
 * from a parent column, a constant or a system variable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Daltavo.Util;

namespace LorvaVel.EntityModel
{
    public abstract class SubListBase
    {
        #region Properties

        /// <summary>
        /// Must be set before Context is used, since Context is read from this row.
        /// </summary>
        DataObject parentRow;
        internal DataObject ParentRow
        {
            get { return parentRow; }
            set { parentRow = value; }
        }

        internal abstract bool IsRetrieved { get; }
        internal abstract View View { get; }
        protected internal abstract RelationshipAutoTransferForeignKeyValues ForeignKeysAutoTransfer { get; }
        protected internal abstract RelationshipAutoTransferForeignKeyValuesFor ForeignKeysAutoTransferFor { get; }
        protected internal abstract LinkExpression[] Links { get; }

        internal Context Context { get { return parentRow.Context; } }

        /// <summary>
        /// Objects added since the last load or ClearChangeList; null until first needed.
        /// </summary>
        List<DataObject> newRelationships;
        internal ICollection<DataObject> NewRelationships
        {
            get
            {
                ICollection<DataObject> ret = newRelationships;
                if (ret == null)
                {
                    ret = emptyObjectList;
                }
                return ret;
            }
        }

        /// <summary>
        /// Returned by all three getters while their list is null, so reading them allocates
        /// nothing; as an ICollection the array is read-only, so adding to it throws
        /// NotSupportedException.
        /// </summary>
        static readonly ICollection<DataObject> emptyObjectList = new DataObject[0];

        /// <summary>
        /// Removed objects that were not new; kept so a re-add can restore them to the existing
        /// list.
        /// </summary>
        List<DataObject> deletedRelationships;
        internal ICollection<DataObject> DeletedRelationships
        {
            get
            {
                ICollection<DataObject> ret = deletedRelationships;
                if (ret == null)
                {
                    ret = emptyObjectList;
                }
                return ret;
            }
        }

        /// <summary>
        /// Rows present at the last load, minus those removed since.
        /// </summary>
        List<DataObject> existingRelationships;
        internal ICollection<DataObject> ExistingRelationships
        {
            get
            {
                ICollection<DataObject> ret = existingRelationships;
                if (ret == null)
                {
                    ret = emptyObjectList;
                }
                return ret;
            }
        }

        #endregion

        /// <summary>
        /// An object from another context is attached to this one first. Re-adding an object this
        /// list had removed moves it from deleted back to existing, so it ends up neither new nor
        /// deleted; any other object is recorded once in the new list. For example, removing loaded
        /// row Y and adding it again leaves Y only in existing.
        /// </summary>
        protected virtual void OnObjectAdded(DataObject dataObject)
        {
            if (dataObject.Context != this.Context)
            {
                this.Context.Attach(dataObject);
            }

            // Adding a Deleted object resets its tracking state to Unmodified, undoing the
            // deletion.
            if (dataObject.State == DataObjectState.Deleted)
            {
                dataObject.TrackingContextState = DataObjectState.Unmodified;
            }

            if (deletedRelationships == null || !deletedRelationships.Remove(dataObject))
            {
                if (newRelationships == null)
                {
                    newRelationships = new List<DataObject>();
                }
                if (!newRelationships.Contains(dataObject))
                {
                    newRelationships.Add(dataObject);
                }
            }
            else
            {
                if (existingRelationships == null)
                {
                    existingRelationships = new List<DataObject>();
                }
                existingRelationships.Add(dataObject);
            }
        }

        internal abstract void RetrieveNoColumns();

        /// <summary>
        /// Removing an object still in the new list just drops it from there, so adding then
        /// removing X leaves every list as before; any other object is recorded once as deleted and
        /// taken out of existing.
        /// </summary>
        protected virtual void OnObjectRemoved(DataObject dataObject)
        {
            if (newRelationships == null || !newRelationships.Remove(dataObject))
            {
                if (deletedRelationships == null)
                {
                    deletedRelationships = new List<DataObject>();
                }
                if (!deletedRelationships.Contains(dataObject))
                {
                    deletedRelationships.Add(dataObject);
                    if (existingRelationships != null)
                    {
                        existingRelationships.Remove(dataObject);
                    }
                }
            }
        }

        internal abstract ICollection<DataObject> AllObjects { get; }

        /// <summary>
        /// Only when rows are loaded: existing is replaced by everything now in AllObjects, making
        /// the current rows the baseline for later adds and removes.
        /// </summary>
        protected void AfterLoadObjects()
        {
            if (IsRetrieved)
            {
                if (existingRelationships == null)
                {
                    existingRelationships = new List<DataObject>();
                }

                existingRelationships.Clear();
                existingRelationships.AddRange(AllObjects);
            }
        }

        /// <summary>
        /// Returns one value per link in Links order: a parent column's value, a constant, or a
        /// system variable's value; other link kinds add nothing. For a parent with ID 10 and links
        /// (Column from ID, Value "A") the result is (10, "A").
        /// </summary>
        internal object[] RetrieveParentPrimaryKeyFieldValues()
        {
            // Only parents that are not New are checked; parent fields named by column links that
            // the row lacks are fetched in one call when Context.IsDb is true, otherwise
            // ColumnsNotPresentInDatasetException is thrown.
            if (ParentRow.State != DataObjectState.New)
            {
                List<Field> toRefetch = new List<Field>();

                foreach (LinkExpression expression in Links)
                {
                    if (expression is ColumnLinkExpression)
                    {
                        ColumnLinkExpression columnExpression = (ColumnLinkExpression)expression;
                        if (!ParentRow.ContainField(columnExpression.ParentField))
                        {
                            toRefetch.Add(columnExpression.ParentField);
                        }
                    }
                }

                if (toRefetch.Count > 0)
                {
                    if (this.Context.IsDb)
                    {
                        IDictionary<Field, object> values = ParentRow.BaseView.Fetch(ParentRow, toRefetch);
                        foreach (
                            KeyValuePair<Field, object> pair in values)
                        {
                            ParentRow.SetValue(pair.Key, pair.Value, true);
                        }
                    }
                    else
                    {
                        throw new ColumnsNotPresentInDatasetException();
                    }
                }
            }

            // All variable links are resolved in one GetSystemVariableValues call; its results
            // come back in the same order, which is why currentVariableIndex advances only on
            // variable links below.
            List<SysVarDefinition> variables = new List<SysVarDefinition>();
            foreach (LinkExpression expression in Links)
            {
                if (expression is VariableLinkExpression)
                {
                    VariableLinkExpression variableExpression = (VariableLinkExpression)expression;

                    variables.Add(variableExpression.Variable);
                }
            }

            object[] variableValues = null;
            if (variables.Count > 0)
            {
                variableValues = Context.GetSystemVariableValues(variables.ToArray());
            }

            List<object> fieldValues = new List<object>();
            {
                int currentVariableIndex = 0;
                foreach (LinkExpression expression in Links)
                {
                    if (expression is ColumnLinkExpression)
                    {
                        ColumnLinkExpression columnExpression = (ColumnLinkExpression)expression;
                        fieldValues.Add(ParentRow.GetValue(columnExpression.ParentField));
                    }
                    else if (expression is ValueLinkExpression)
                    {
                        ValueLinkExpression valueExpression = (ValueLinkExpression)expression;
                        fieldValues.Add(valueExpression.Value);
                    }
                    else if (expression is VariableLinkExpression)
                    {
                        VariableLinkExpression variableExpression = (VariableLinkExpression)expression;
                        object variableValue = variableValues[currentVariableIndex++];
                        // A null value for any variable stops the build with OperationException
                        // naming that variable.
                        if (variableValue == null)
                        {
                            throw new OperationException("Unable to find system variable: " + variableExpression.Variable);
                        }
                        fieldValues.Add(variableValue);
                    }
                }
            }
            return fieldValues.ToArray();
        }

        /// <summary>
        /// Parent link values come first and the caller's key values after them, e.g. link values
        /// (10) and keyValues (3) give (10, 3); null keyValues yields just the link values.
        /// </summary>
        internal object[] RetrieveCompleteKeyValues(object[] keyValues)
        {
            List<object> keyFieldValues = new List<object>();
            keyFieldValues.AddRange(RetrieveParentPrimaryKeyFieldValues());
            if (keyValues != null)
            {
                keyFieldValues.AddRange(keyValues);
            }

            return keyFieldValues.ToArray();
        }

        /// <summary>
        /// Drops pending adds and removes and makes the current rows the new existing baseline.
        /// </summary>
        internal void ClearChangeList()
        {
            if (newRelationships != null)
            {
                newRelationships.Clear();
            }
            if (deletedRelationships != null)
            {
                deletedRelationships.Clear();
            }

            AfterLoadObjects();
        }

        /// <summary>
        /// Registers the parent and every object in the three tracking lists; lists still null are
        /// skipped.
        /// </summary>
        internal void RegisterChildren(SerializationContext sc)
        {
            sc.Register(ParentRow);
            if (newRelationships != null)
            {
                foreach (DataObject dobj in newRelationships)
                {
                    sc.Register(dobj);
                }
            }
            if (existingRelationships != null)
            {
                foreach (DataObject dobj in existingRelationships)
                {
                    sc.Register(dobj);
                }
            }
            if (deletedRelationships != null)
            {
                foreach (DataObject dobj in deletedRelationships)
                {
                    sc.Register(dobj);
                }
            }
        }

        /// <summary>
        /// Writes the parent, then the new, existing and deleted lists; Deserialize reads in this
        /// exact order, so the two must change together.
        /// </summary>
        internal void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            sc.WriteObject(ParentRow, writer);
            sc.WriteList(newRelationships, writer);
            sc.WriteList(existingRelationships, writer);
            sc.WriteList(deletedRelationships, writer);
        }

        internal void Deserialize(SerializationContext sc, BinaryReader reader)
        {
            ParentRow = sc.ReadObject<DataObject>(reader);

            // A null list read back leaves that field null, which the getters present as empty.
            ICollection<DataObject> temp = sc.ReadList<DataObject>(reader);
            if (temp != null)
            {
                newRelationships = new List<DataObject>(temp);
            }

            temp = sc.ReadList<DataObject>(reader);
            if (temp != null)
            {
                existingRelationships = new List<DataObject>(temp);
            }

            temp = sc.ReadList<DataObject>(reader);
            if (temp != null)
            {
                deletedRelationships = new List<DataObject>(temp);
            }
        }
    }

    /// <summary>
    /// Base for the ways a value for Field is supplied when building link key values in
    /// SubListBase.
    /// </summary>
    public abstract class LinkExpression
    {
        readonly Field field;
        public Field Field { get { return field; } }

        public LinkExpression(Field field)
        {
            this.field = field;
        }
    }

    /// <summary>
    /// Supplies a fixed value.
    /// </summary>
    public class ValueLinkExpression : LinkExpression
    {
        readonly object value;
        public object Value { get { return value; } }

        public ValueLinkExpression(Field field, object value)
            : base(field)
        {
            this.value = value;
        }
    }

    /// <summary>
    /// Supplies a system variable's value, looked up when the key values are built.
    /// </summary>
    public class VariableLinkExpression : LinkExpression
    {
        readonly SysVarDefinition variable;
        public SysVarDefinition Variable { get { return variable; } }

        public VariableLinkExpression(Field field, SysVarDefinition variable)
            : base(field)
        {
            this.variable = variable;
        }
    }

    /// <summary>
    /// Supplies the value of ParentField read from the parent row.
    /// </summary>
    public class ColumnLinkExpression : LinkExpression
    {
        readonly Field parentField;
        public Field ParentField { get { return parentField; } }

        public ColumnLinkExpression(Field field, Field parentField)
            : base(field)
        {
            this.parentField = parentField;
        }
    }
}
