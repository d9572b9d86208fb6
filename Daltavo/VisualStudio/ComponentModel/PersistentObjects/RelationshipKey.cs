/*
 * Persists one key pair of a relationship: a child key column and the thing it is matched against.
 * That thing is a parent column, a constant value or a system variable, and Type records which
 * one. When schema data is requested, Read copies that link from the schema-model key and clears
 * the two unused targets. It then refreshes the referenced columns through the document.
 */
using System;
using System.Runtime.Serialization;

using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.SchemaModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{

    [DataContract(Name = "RelKey")]
    class RelationshipKey : PersistentObjectOfSchemaObject
    {
        #region Methods

        protected override void Read(SchemaObject obj, ReadSchemaOptions options)
        {
            base.Read(obj, options);
            if (obj is SchemaModel.RelationshipKey)
            {
                var relationshipKey = (SchemaModel.RelationshipKey)obj;
                if (options.Schema)
                {
                    // The child column resolves to a KeyColumn, not a plain Column.
                    this.Column = this.Document.Get<KeyColumn>(relationshipKey.ChildColumn);
                    // The link kinds are tested in turn. A link of none of these kinds leaves
                    // Type, ParentTableColumn, Value and Variable unchanged, while Column is still
                    // replaced and refreshed.
                    if (relationshipKey.Link is SchemaModel.RelationshipKey.ParentColumnLink)
                    {
                        if (options.Schema)
                        {
                            var link = (SchemaModel.RelationshipKey.ParentColumnLink)relationshipKey.Link;
                            this.ParentTableColumn = this.Document.Get<Column>(link.ParentColumn);
                            this.Value = null;
                            this.Variable = null;
                            this.Type = KeyExpressionType.Field;

                            // Only the field link refreshes a parent column; value and variable
                            // links have no column to refresh.
                            this.Document.Refresh(this.ParentTableColumn, link.ParentColumn, options);
                        }
                    }
                    else if (relationshipKey.Link is SchemaModel.RelationshipKey.ValueLink)
                    {
                        if (options.Schema)
                        {
                            var link = (SchemaModel.RelationshipKey.ValueLink)relationshipKey.Link;
                            // The constant is kept as an object and serialized through the "Value"
                            // member.
                            this.Value = link.Value;
                            this.ParentTableColumn = null;
                            this.Variable = null;
                            this.Type = KeyExpressionType.Value;
                        }
                    }
                    else if (relationshipKey.Link is SchemaModel.RelationshipKey.VariableLink)
                    {
                        if (options.Schema)
                        {
                            var link = (SchemaModel.RelationshipKey.VariableLink)relationshipKey.Link;
                            this.Value = null;
                            this.ParentTableColumn = null;
                            // The variable is resolved through the document as a SystemVariable,
                            // and the property setter creates the reference holder if it is
                            // missing.
                            this.Variable = this.Document.Get<SystemVariable>(link.Variable);
                            this.Type = KeyExpressionType.Variable;
                        }
                    }

                    // Runs last, after whichever link branch was taken, so the child column is
                    // refreshed in every case under Schema.
                    this.Document.Refresh(this.Column, relationshipKey.ChildColumn, options);
                }
            }
        }

        #endregion

        #region PersistentObject. Public Properties

        /// <summary>
        /// Together with whichever target is set, this tells which kind of link the key is; Read
        /// keeps the two consistent, and the individual setters do not.
        /// </summary>
        [DataMember(Name = "Type")]
        private KeyExpressionType type;

        public KeyExpressionType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }


        [DataMember(Name = "ParentColumn")]
        private PersistentObjectReference<Column> parentTableColumn = new PersistentObjectReference<Column>();

        public Column ParentTableColumn
        {
            get
            {
                return this.parentTableColumn.Value;
            }
            set
            {
                this.parentTableColumn.Value = value;
            }
        }

        /// <summary>
        /// Typed as object, so it can hold any constant that the schema link supplies.
        /// </summary>
        [DataMember(Name = "Value")]
        private object value;
        public object Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }


        /// <summary>
        /// This field is not readonly, and the Variable property copes with it being null. That can
        /// happen when deserialized data has no "Var" member, because DataContract deserialization
        /// does not run field initializers.
        /// </summary>
        [DataMember(Name = "Var")]
        private PersistentObjectReference<SystemVariable> variable = new PersistentObjectReference<SystemVariable>();

        public SystemVariable Variable
        {
            get
            {
                // A missing reference holder yields a null variable instead of an exception.
                return this.variable == null ? null : this.variable.Value;
            }
            set
            {
                // Creates the reference holder on the first assignment, so setting a variable
                // works even after such deserialization.
                if (this.variable == null)
                {
                    this.variable = new PersistentObjectReference<SystemVariable>();
                }
                this.variable.Value = value;
            }
        }


        /// <summary>
        /// Refers to a KeyColumn, which itself points on to the base Column.
        /// </summary>
        [DataMember(Name = "Column")]
        private readonly PersistentObjectReference<KeyColumn> column = new PersistentObjectReference<KeyColumn>();

        public KeyColumn Column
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
        #endregion
    }
}
