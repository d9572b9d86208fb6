/*
 * Models one field, owned by a Schema or a Function, as a persistent object that is serialized
 * through data contracts and edited in a property grid. Most attributes (type, length, decimals,
 * edit mask, default value, keyboard shift, input attributes) are nullable. A null value means the
 * attribute is inherited from ReferencedField, and the ReferencedField setter keeps that state
 * consistent. Read fills the object from a SchemaModel.Field: the definition when options.Schema
 * is set, and per-language label, headings and help text when options.Resources is set. Those
 * texts live in textContainer, which is parsed from the serialized texts string on initialization
 * and written back just before serialization.
 */
using System;
using System.Collections.Generic;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using IDescription = Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures.IDescription;
using Daltavo.VisualStudio.SchemaModel;
using Daltavo.VisualStudio.Localizable;
using System.Windows.Forms;
using System.ComponentModel;
using Daltavo.Util;
using System.Runtime.Serialization;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
    /// <summary>
    /// The DataMember names below are the serialized element names, so renaming one changes the
    /// stored form and stops existing documents from reading that value.
    /// </summary>
    [DataContract(Name = "Field")]
    [PersistentObjectParent(typeof(Schema), typeof(Function))]
    class Field : PersistentObjectOfSchemaObject, IDisplayName, IDisplayClass, IDescription, IProperties, IOnInitializeEvent, IMemberOfInspectableList, IBeforeSerializationEvent
    {
        #region XML constants

        /// <summary>
        /// A null here means "inherit from ReferencedField". A new standalone field starts as Alpha
        /// with length 1 and decimals 0.
        /// </summary>
        [DataMember(Name = "DataType")]
        Nullable<FieldType> fieldType = FieldType.Alpha;
        [DataMember(Name = "Length")]
        Nullable<int> length = 1;
        [DataMember(Name = "Decimals")]
        Nullable<int> decimals = 0;
        [DataMember(Name = "EditMask")]
        string editMask = "";
        [DataMember(Name = "DefVal")]
        string defaultValue = "";
        /// <summary>
        /// Reference holder for a system variable used as the default value. It is only meaningful
        /// when DefaultValueType is Variable.
        /// </summary>
        [DataMember(Name = "DefValVar")]
        PersistentObjectReference<SystemVariable> defaultValueVariable = new PersistentObjectReference<SystemVariable>();
        [DataMember(Name = "Desc")]
        string description = "";
        [DataMember(Name = "DefValType")]
        Nullable<ExpressionType> defaultValueType = ExpressionType.Empty;
        [DataMember(Name = "KeyShift")]
        Nullable<char> keyboardShift = ' ';
        [DataMember(Name = "InAttrs")]
        Nullable<int> inputAttributes = 0;
        [DataMember(Name = "Ref")]
        readonly PersistentObjectReference<Field> referencedField = new PersistentObjectReference<Field>();
        /// <summary>
        /// Serialized snapshot of textContainer. It is refreshed only by
        /// IBeforeSerializationEvent.Handle and is parsed back in IOnInitializeEvent.Handle.
        /// </summary>
        [DataMember(Name = "Texts")]
        string texts = null;

        #endregion

        #region Properties

        public FieldType FieldType 
        {
            // A stored value wins; otherwise the referenced field is asked, and it may itself
            // inherit, so chains of references resolve one step at a time. This relies on
            // ReferencedField being set whenever the stored value is null, which the
            // ReferencedField setter maintains.
            get { return (fieldType != null) ? fieldType.Value : ReferencedField.FieldType; }
            set { fieldType = value; }
        }
        public int Length 
        { 
            get { return (length != null) ? length.Value : ReferencedField.Length; }
            set { length = value; }
        }
        public int Decimals 
        { 
            get { return (decimals != null) ? decimals.Value : ReferencedField.Decimals; }
            set { decimals = value; }
        }

        /// <summary>
        /// Unlike the attributes above, this is never inherited from ReferencedField. It only
        /// affects EffectiveDataType when IsNumberDataType is true.
        /// </summary>
        [DataMember(Name="NumDT")]
        NumericDataType numDataType;

        public NumericDataType NumDataType {

            get { return this.numDataType;}
            set { this.numDataType = value; }
        }
        public string EditMask 
        {
            // Only null inherits. An empty string is a real local value that hides the referenced
            // mask.
            get { return (editMask != null) ? editMask : ReferencedField.EditMask; }
            set { editMask = value; }
        }
        public string DefaultValue
        {
            get { return (defaultValue != null) ? defaultValue : ReferencedField.DefaultValue; }
            set { defaultValue = value; }
        }
        public SystemVariable DefaultValueVariable
        {
            // Unlike the getters above, this checks ReferencedField for null, so a field with no
            // variable and no reference returns null instead of dereferencing.
            get {
                SystemVariable result = null;
                if (defaultValueVariable.Value != null)
                {
                    result = defaultValueVariable.Value;
                }
                else if (ReferencedField != null)
                {
                    result = ReferencedField.DefaultValueVariable;
                }
                return result;
            }
            set { defaultValueVariable.Value = value; }
        }
        public string Description 
        {
            // Description is never inherited. The null that the ReferencedField setter stores
            // reads back as an empty string.
            get { return (description != null) ? description : ""; }
            set { description = value; }
        }
        public ExpressionType DefaultValueType 
        { 
            // Falls back to Empty when there is neither a stored value nor a reference.
            get {
                ExpressionType result = ExpressionType.Empty;
                if (defaultValueType != null)
                {
                    result = defaultValueType.Value;
                }
                else if (ReferencedField != null)
                {
                    result = ReferencedField.DefaultValueType;
                }
                return result;
            }
            set { defaultValueType = value; }
        }
        public char KeyboardShift 
        { 
            // Falls back to a space when there is neither a stored value nor a reference.
            // KeyboardShift and InputAttributes follow the same stored, then referenced, then
            // default order.
            get {
                char result = ' ';
                if (keyboardShift != null)
                {
                    result = keyboardShift.Value;
                }
                else if (ReferencedField != null)
                {
                    result = ReferencedField.KeyboardShift;
                }
                return result;
            }
            set { keyboardShift = value; }
        }
        public int InputAttributes 
        { 
            get {
                int result = 0;
                if (inputAttributes != null)
                {
                    result = inputAttributes.Value;
                }
                else if (ReferencedField != null)
                {
                    result = ReferencedField.InputAttributes;
                }
                return result;
            }
            set { inputAttributes = value; }
        }

        public Field ReferencedField
        {
            get { return referencedField.Value; }
            // Assigning a reference makes the field inherit everything, and removing it turns the
            // field back into a standalone definition.
            set
            {
                // Acts only when the reference actually changes, so re-assigning the same field
                // keeps any local overrides.
                if (value != referencedField.Value)
                {
                    if (value != null)
                    {
                        // Clears every local attribute so each getter defers to the new referenced
                        // field. Overrides made before the assignment are discarded.
                        fieldType = null;
                        length = null;
                        decimals = null;
                        editMask = null;
                        defaultValue = null;
                        defaultValueType = null;
                        defaultValueVariable.Value = null;
                        keyboardShift = null;
                        inputAttributes = null;
                        description = null;
                    }
                    else
                    {
                        // Gives standalone defaults when the reference is removed: Alpha, length 0
                        // (not the initial 1), decimals 0, empty mask and default, and a space
                        // shift.
                        fieldType = FieldType.Alpha;
                        length = 0;
                        decimals = 0;
                        editMask = "";
                        defaultValue = "";
                        defaultValueType = ExpressionType.Empty;
                        defaultValueVariable.Value = null;
                        keyboardShift = ' ';
                        inputAttributes = 0;
                        description = "";
                    }
                    referencedField.Value = value;
                }
            }
        }

        public ResourceType ResourceType
        {
            get { return resourceType; }
            set { resourceType = value; }
        }
        public DefaultableYesNo IncludeHelpText
        {
            get { return includeHelpText; }
            set { includeHelpText = value; }
        }

        #endregion

        #region Property grid properties

        /// <summary>
        /// These shared descriptors are bound to the Field type, not to an instance, so they need
        /// no per-object state.
        /// </summary>
        static readonly PersistentObjectProperty ResourceTypeProperty = new PersistentObjectProperty(typeof(Field), "ResourceType", Resources.DispFieldResourceType, Resources.PropCategoryLocal, Resources.DescFieldResourceType, PersistentObjectProperty.Behaviour.Editable);
        static readonly PersistentObjectProperty IncludeHelpTextProperty = new PersistentObjectProperty(typeof(Field), "IncludeHelpText", Resources.DispFieldIncludeHelpText, Resources.PropCategoryLocal, Resources.DescFieldIncludeHelpText, PersistentObjectProperty.Behaviour.Editable);
        /// <summary>
        /// Bound to DefaultValueDisplay, the formatted read-only text, rather than to DefaultValue
        /// itself.
        /// </summary>
        static readonly PersistentObjectProperty DefaultValueProperty = new PersistentObjectProperty(typeof(Field), "DefaultValueDisplay", Resources.DispFieldDefaultValue, Resources.PropCategoryDaltavo, Resources.DescFieldDefaultValue, PersistentObjectProperty.Behaviour.Default);
        static readonly PersistentObjectProperty EditMaskProperty = new PersistentObjectProperty(typeof(Field), "EditMask", Resources.DispFieldEditMask, Resources.PropCategoryDaltavo, Resources.DescFieldEditMask, PersistentObjectProperty.Behaviour.Default);
        static readonly PersistentObjectProperty NumDataTypeProperty = new PersistentObjectProperty(typeof(Field), "NumDataType", Resources.DispFieldCLRDataType, Resources.PropCategoryLocal, Resources.DescFieldDataType, PersistentObjectProperty.Behaviour.Editable);

        /// <summary>
        /// These descriptors are per instance because OverridableProperty captures this field's own
        /// reset and check delegates. They are built lazily in IProperties.Properties.
        /// </summary>
        PersistentObjectProperty FieldTypeProperty;
        PersistentObjectProperty FieldLengthProperty;
        PersistentObjectProperty FieldDecimalProperty;
        PersistentObjectProperty ReferencedFieldProperty;

        delegate bool IsOverridenDelegate();

        /// <summary>
        /// A grid descriptor for an attribute that can locally override the referenced field's
        /// value. The check delegate reports whether the local nullable is set, and the reset
        /// delegate nulls it so inheritance resumes.
        /// </summary>
        class OverridableProperty : PersistentObjectProperty
        {
            private Field field
            {
                // The owning Field is the object passed to the base constructor.
                get { return (PersistentObject as Field); }
            }
            readonly MethodInvoker resetDelegate;
            readonly IsOverridenDelegate isOverridenDelegate;

            public OverridableProperty(Field field, string propertyName, MethodInvoker resetDelegate, IsOverridenDelegate isOverridenDelegate, string displayName, string category, string description, Behaviour behaviour)
                : base(field, propertyName, displayName, category, description, behaviour)
            {
                this.resetDelegate = resetDelegate;
                this.isOverridenDelegate = isOverridenDelegate;
            }

            public override string DisplayName
            {
                get
                {
                    string name = base.DisplayName;
                    // The overridden marker is appended only when the field references another
                    // field and holds its own value. A standalone field never shows it, even
                    // though its values are all local.
                    if (field.ReferencedField != null && isOverridenDelegate())
                    {
                        name = name + " (" + Resources.FieldAttrOverridden + ")";
                    }
                    return name;
                }
            }

            public override bool CanResetValue(object component)
            {
                // Reset is offered under the same condition as the marker. ResetValue ignores the
                // component argument and always acts on the captured field.
                return (field.ReferencedField != null && isOverridenDelegate());
            }

            public override void ResetValue(object component)
            {
                resetDelegate();
            }
        }

        #endregion

        #region Read/Write persistence

        protected override void Read(SchemaObject obj, ReadSchemaOptions options)
        {
            base.Read(obj, options);

            if (obj is SchemaModel.Field)
            {
                SchemaModel.Field fieldInfo = (SchemaModel.Field) obj;
                SchemaModel.Field schemaFieldBase = fieldInfo.GetReferencedField();

                if (options.Schema)
                {
                    // ReferencedField is cleared before the values are copied. Clearing it
                    // afterwards would reset them to defaults whenever a reference had existed.
                    if (schemaFieldBase == null)
                    {
                        this.ReferencedField = null;
                        this.FieldType = fieldInfo.FieldType;
                        this.Length = fieldInfo.Length;
                        this.Decimals = fieldInfo.Decimals;
                        this.EditMask = fieldInfo.ExtendedInfo.EditMask;
                        this.KeyboardShift = fieldInfo.ExtendedInfo.KeyboardShift;
                        this.InputAttributes = fieldInfo.ExtendedInfo.InputAttributes;

                        object value;
                        ExpressionType type;
                        string serverValue = fieldInfo.ExtendedInfo.DefaultValue;
                        SchemaModel.Schema schemaInfo = obj.GetAncestor<SchemaModel.Schema>();
                        // Splits the server default string into a value and its kind. Empty stores
                        // no default, a number or string stores its text, and a variable is mapped
                        // to this document's SystemVariable. For other kinds the previous default
                        // stays, but DefaultValueType still records the parsed kind.
                        schemaInfo.ParseExpression(serverValue, out value, out type);

                        switch (type)
                        {
                            case ExpressionType.Empty:
                                this.DefaultValue = "";
                                this.DefaultValueVariable = null;
                                break;
                            case ExpressionType.NumberValue:
                            case ExpressionType.StringValue:
                                this.DefaultValue = value.ToString();
                                this.DefaultValueVariable = null;
                                break;
                            case ExpressionType.Variable:
                                this.DefaultValue = "";
                                SchemaModel.SystemVariable systemVar = (SchemaModel.SystemVariable)value;
                                // Document.Get maps the schema-model variable to its persistent
                                // counterpart in this document.
                                this.DefaultValueVariable = this.Document.Get<SystemVariable>(systemVar);
                                break;
                        }
                        this.DefaultValueType = type;
                    }
                    else // Field definition is a reference - create this field as a reference too
                    {
                        // Going through the ReferencedField setter clears every local attribute,
                        // so the field mirrors its base.
                        this.ReferencedField = this.Document.Get<Field>(schemaFieldBase);
                    }
                    this.Description = fieldInfo.Description;

                    // Refreshes the referenced persistent field from its schema definition with
                    // the same options. In the standalone branch both arguments are null.
                    Document.Refresh(this.ReferencedField, schemaFieldBase, options);
                }

                // Resources
                Schema schemaInfo2 = GetAncestor<Schema>();

                if (options.Resources)
                {
                    // Texts are stored per language, keyed by the slot constants defined further
                    // down.
                    string lang = GetCurrentLanguage(obj);
                    textContainer[ResLabel, lang] = fieldInfo.ExtendedInfo.Label;
                    // ColumnHeadings entries 0 to 2 fill heading slots 1 to 3, so at least three
                    // entries are expected.
                    textContainer[ResHeading1, lang] = fieldInfo.ExtendedInfo.ColumnHeadings[0];
                    textContainer[ResHeading2, lang] = fieldInfo.ExtendedInfo.ColumnHeadings[1];
                    textContainer[ResHeading3, lang] = fieldInfo.ExtendedInfo.ColumnHeadings[2];
                    // Help text is blanked first, so it stays empty when help is excluded or there
                    // is no Schema ancestor.
                    textContainer[ResHelpText, lang] = "";
                    textContainer[ResDescription, lang] = fieldInfo.Description;

                    if (schemaInfo2 != null)
                    {
                        // IncludeHelpText
                        bool includeHelp = (IncludeHelpText == DefaultableYesNo.Yes);
                        // Yes includes help, No excludes it, and Default defers to the schema. For
                        // example, Default with DefaultFieldIncludeHelpText true includes it.
                        if (IncludeHelpText == DefaultableYesNo.Default)
                            includeHelp = schemaInfo2.DefaultFieldIncludeHelpText;

                        if (includeHelp)
                            textContainer[ResHelpText, lang] = fieldInfo.GetHelpText();
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the field has no UniqueKey (a function-local field), has no Schema
        /// ancestor, or its schema is not found on the server.
        /// </summary>
        protected override SchemaObject GetObject(Server server)
        {
            SchemaObject info = null;
            if (UniqueKey != null)
            {
                Schema schema_info = GetAncestor<Schema>();

                if (schema_info != null)
                {
                    SchemaModel.Schema schema = server.GetSchema(schema_info.LogicalName);

                    if (schema != null)
                    {
                        SchemaModel.FieldSearchInfo fsi = new SchemaModel.FieldSearchInfo();
                        // Extended information is requested because Read takes the edit mask,
                        // default value, label and headings from ExtendedInfo.
                        fsi.RetrieveExtended = true;
                        fsi.Constraint = new SchemaModel.FieldSearchConstraint.NameIn(new string[] { DaltavoName });
                        // The name filter can match at most the field with this identifier. The
                        // first match, or null, is returned.
                        info = Utility.First(schema.GetFields(fsi));
                    }
                }
            }
            return info;
        }

        #endregion

        #region Resource text persistence

        /// <summary>
        /// Slot indexes into textContainer for the per-language texts. They are stored inside the
        /// serialized texts string, so changing a number changes the meaning of stored data.
        /// </summary>
        const int ResLabel = 0;

        const int ResHeading1 = 1;
        const int ResHeading2 = 2;
        const int ResHeading3 = 3;

        const int ResHelpText = 4;
        const int ResDescription = 5;
        /// <summary>
        /// Not a data member itself; it is persisted through texts.
        /// </summary>
        MTextRuntimeContainer textContainer;
        [DataMember(Name="Res")]
        ResourceType resourceType;
        [DataMember(Name="Hlp")]
        DefaultableYesNo includeHelpText = DefaultableYesNo.Default;

        void IOnInitializeEvent.Handle(bool isDeserialized)
        {
            // Rebuilds the runtime text container from the serialized string, which is null for a
            // field that was never serialized.
            textContainer = MTextRuntimeContainer.Parse(texts, this);
            // Recreates the reference holder if it is null after initialization, because the
            // DefaultValueVariable accessors and the ReferencedField setter dereference it.
            if (defaultValueVariable == null)
            {
                defaultValueVariable = new PersistentObjectReference<SystemVariable>();
            }
        }

        void IBeforeSerializationEvent.Handle()
        {
            // Captures the current texts into the serialized member, so edits made through
            // TextContainer are only saved if this runs before writing.
            texts = textContainer.ToString();
        }

        #endregion

        #region IDisplayName Members

        string IDisplayName.Value
        {
            get { return this.LocalName; }
        }

        #endregion

        #region IDisplayClass Members

        string IDisplayClass.Value
        {
            // A field without a UniqueKey is shown as a function-local field.
            get { return (this.UniqueKey == null) ? Resources.DispFunctionLocalField : Resources.DispField; }
        }

        #endregion

        #region IProperties Members

        PropertyDescriptor[] IProperties.Properties
        {
            get
            {
                // All four descriptors are created together on first use, so checking one of them
                // is enough.
                if (FieldTypeProperty == null)
                {
                    // Each pair of delegates captures this instance: the first nulls the local
                    // value to resume inheritance, and the second reports whether it is set.
                    FieldTypeProperty = new OverridableProperty(this, "FieldType", delegate { fieldType = null; }, delegate { return fieldType != null; }, Resources.DispFieldDataType, Resources.PropCategoryDaltavo, Resources.DescFieldDataType, PersistentObjectProperty.Behaviour.EditableWhenNoPeer);
                    FieldLengthProperty = new OverridableProperty(this, "Length", delegate { length = null; }, delegate { return length != null; }, Resources.DispFieldLength, Resources.PropCategoryDaltavo, Resources.DescFieldLength, PersistentObjectProperty.Behaviour.EditableWhenNoPeer);
                    FieldDecimalProperty = new OverridableProperty(this, "Decimals", delegate { decimals = null; }, delegate { return decimals != null; }, Resources.DispFieldDecimals, Resources.PropCategoryDaltavo, Resources.DescFieldDecimal, PersistentObjectProperty.Behaviour.EditableWhenNoPeer);
                    ReferencedFieldProperty = new PersistentObjectProperty(this, "ReferencedField", Resources.DispFieldReferencedField, Resources.PropCategoryDaltavo, Resources.DescFieldReference, PersistentObjectProperty.Behaviour.Default);
                }
                PropertyDescriptor[] attrs = new PropertyDescriptor[] 
				{
					FieldTypeProperty,
					FieldLengthProperty, 
					FieldDecimalProperty, 
					LogicalNameProperty
				};

                List<PropertyDescriptor> props = new List<PropertyDescriptor>(attrs);
                
                // The reference descriptor is listed only while a reference exists.
                if (ReferencedField != null)
                {
                    props.Add(ReferencedFieldProperty);
                }
                // Schema-level options apply only to fields with a UniqueKey. LocalName is added
                // only when the field sits in a parent collection.
                if (this.UniqueKey != null)
                {
                    props.Add(PersistentObject.DescriptionProperty);
                    props.Add(ResourceTypeProperty);
                    props.Add(IncludeHelpTextProperty);
                    props.Add(DefaultValueProperty);
                    props.Add(EditMaskProperty);
                    if (ParentCollection != null)
                    {
                        props.Add(LocalNameProperty);
                    }
                }

                // NumDataType is shown only for numeric field types, which are the only ones where
                // EffectiveDataType uses it.
                if (IsNumberDataType)
                {
                    props.Add(NumDataTypeProperty);
                }
                
                return props.ToArray();
            }
        }

        #endregion

        /// <summary>
        /// Formats the default for display. A variable named TODAY gives "*TODAY", a string default
        /// abc gives "'abc'", a number 5 gives "5", and no default gives "".
        /// </summary>
        public string DefaultValueDisplay
        {
            get
            {
                string result = "";
                // The variable is shown only when the type is Variable. A leftover variable with
                // another type falls through to the literal value.
                if (DefaultValueVariable != null && (DefaultValueType == ExpressionType.Variable))
                {
                    result = "*" + DefaultValueVariable.LogicalName;
                }
                else if (DefaultValue != null)
                {
                    result = DefaultValue;
                    if (DefaultValueType == ExpressionType.StringValue)
                    {
                        result = "'" + result + "'";
                    }
                }
                return result;
            }
        }

        public MTextRuntimeContainer TextContainer
        {
            get { return textContainer; }
        }

        /// <summary>
        /// Starts from the runtime type that SchemaModel derives from type, length and decimals.
        /// For numeric fields, NumDataType then replaces it, and any NumDataType value not listed
        /// in the switch keeps the derived type.
        /// </summary>
        public LorvaVel.EntityModel.DataType EffectiveDataType
        {
            get
            {
                LorvaVel.EntityModel.DataType runtimeType = SchemaModel.Field.ToRuntimeDataType(this.FieldType, this.Length, this.Decimals);

                if (IsNumberDataType)
                {
                    switch (this.NumDataType)
                    {
                        case NumericDataType.Int64:
                            runtimeType = LorvaVel.EntityModel.DataType.Int64;
                            break;
                        case NumericDataType.Int32:
                            runtimeType = LorvaVel.EntityModel.DataType.Int32;
                            break;
                        case NumericDataType.Int16:
                            runtimeType = LorvaVel.EntityModel.DataType.Int16;
                            break;
                        case NumericDataType.Double:
                            runtimeType = LorvaVel.EntityModel.DataType.Double;
                            break;
                        case NumericDataType.Decimal:
                            runtimeType = LorvaVel.EntityModel.DataType.Decimal;
                            break;
                        case NumericDataType.Single:
                            runtimeType = LorvaVel.EntityModel.DataType.Single;
                            break;
                        case NumericDataType.Byte:
                            runtimeType = LorvaVel.EntityModel.DataType.Byte;
                            break;
                        case NumericDataType.SByte:
                            runtimeType = LorvaVel.EntityModel.DataType.SByte;
                            break;
                        case NumericDataType.UInt16:
                            runtimeType = LorvaVel.EntityModel.DataType.UInt16;
                            break;
                        case NumericDataType.UInt32:
                            runtimeType = LorvaVel.EntityModel.DataType.UInt32;
                            break;
                    }
                }

                return runtimeType;
            }
        }

        /// <summary>
        /// Float, Integer, Packed and Signed count as numeric. These are read through FieldType, so
        /// inherited types count too.
        /// </summary>
        internal bool IsNumberDataType
        {
            get
            {
                return
                FieldType == FieldType.Float ||
                FieldType == FieldType.Integer ||
                FieldType == FieldType.Packed||
                FieldType == FieldType.Signed;
            }
        }

        /// <summary>
        /// Maps the effective runtime type to a CLR type through the entity model's lookup table.
        /// </summary>
        public Type CLRDataType
        {
            get
            {
                return LorvaVel.EntityModel.Field.DataTypeMap[EffectiveDataType];
            }
        }
    }
}
