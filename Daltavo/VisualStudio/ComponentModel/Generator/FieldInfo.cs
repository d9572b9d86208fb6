/*
 * Gathers what the generator needs to emit one schema field. Configure runs once from Initialize.
 * It reserves a block of resource ids and builds a constructor expression for a LorvaVel Field. It
 * then declares an internal static definition field that holds that expression. The field's class
 * and the property exposing it are created lazily, the first time they are read.
 */
using System;
using System.CodeDom;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using LorvaVel.EntityModel;
using Daltavo.VisualStudio.SchemaModel;
using FieldType = LorvaVel.EntityModel.FieldType;
using Schema = Daltavo.VisualStudio.ComponentModel.PersistentObjects.Schema;
using SystemVariable = Daltavo.VisualStudio.ComponentModel.PersistentObjects.SystemVariable;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    /// <summary>
    /// Contains additional details about a field member of the Schema. These details
    /// are used when generating CLR code for the schema.
    /// </summary>
    internal class FieldInfo : PersistentObjectInfo, IResourceInfo
    {
        CodeFieldInfo definitionField;        
        CodePropertyInfo member;
        CodeTypeInfo classType;
        int resourceId;
       
        /// <summary>
        /// A static field member that will be generated to store the Daltavo naming information for this field
        /// and its shape in the LorvaVel EntityModel. 
        /// </summary>
        public CodeFieldInfo DefinitionField
        {
            get { return definitionField; }
        }

        /// <summary>
        /// A getter property that will be generated to allow retrieval of this field
        /// from a PrimaryObject at runtime.
        /// </summary>        
        public CodePropertyInfo Member
        {
            // Lazy: the property is created on the first read and the same instance is returned
            // afterwards.
            get
            {
                if (member == null)
                {
                    PersistentObjects.Field fld = this.PersistentObject;
                    string name = fld.LocalName;                    
                    // Reading ClassType here forces the field's class to exist before the property
                    // that uses it as its type.
                    member = this.Context.FieldContainerType.CreateProperty(name, ClassType);
                }

                return member;
            }
        }

        public CodeTypeInfo ClassType
        {
            get
            {
                if (classType == null)
                {
                    PersistentObjects.Field fld = this.PersistentObject;                    
                    // For example, a field named CUSTNO gets a generated class named
                    // CUSTNOGlobalField.
                    classType = this.Context.SecondaryNamespace.CreateType(fld.LocalName + "GlobalField");                   
                }

                return classType;
            }
        }

        public PersistentObjects.Field PersistentObject
        {
            get { return base.PersistentObject as PersistentObjects.Field; }
        }

        public int ResourceId
        {
            get { return resourceId; }
        }

        public int ResourceCount
        {
            // Each field claims six consecutive resource ids, starting at ResourceId.
            get { return 6; }
        }

        public bool EmbedResources
        {
            get
            {
                bool embed;

                // Embedded forces embedding. Default defers to the owning schema's default for
                // fields. Every other resource type means the resources are not embedded.
                switch (this.PersistentObject.ResourceType)
                {
                    case ResourceType.Embedded:
                        embed = true;
                        break;

                    case ResourceType.Default:
                        Schema schema = this.PersistentObject.GetAncestor<Schema>();
                        embed = (schema.DefaultFieldResourceType == Schema.ResourceType.Embedded);
                        break;

                    default: 
                        embed = false;
                        break;

                }
                return embed;
            }
        }

        public MTextRuntimeContainer TextContainer
        {
            get { return this.PersistentObject.TextContainer; }
        }

        protected override void Configure()
        {
            Context context = this.Context;
            // Reserves ResourceCount ids from the shared context counter; the id stored here is
            // the first of the block and is later passed into the field definition.
            this.resourceId = context.GetNextResourceId(this.ResourceCount);

            DataType effectiveDataType = this.PersistentObject.EffectiveDataType;
            FieldType fieldType = Daltavo.VisualStudio.SchemaModel.Field.ToRuntimeFieldType(this.PersistentObject.FieldType);            
            // Any default-value type not handled by the switch keeps a null literal as the
            // default.
            CodeExpression defaultValueExpr = Expr.Prim(null);

            switch (this.PersistentObject.DefaultValueType)
            {
                case ExpressionType.StringValue:
                    defaultValueExpr = Expr.Prim(this.PersistentObject.DefaultValue);                    
                    break;

                case ExpressionType.NumberValue:
                    // Double.Parse reads the stored text using the current culture and throws if
                    // the text is not a number.
                    defaultValueExpr = Expr.Prim(Double.Parse(this.PersistentObject.DefaultValue));                    
                    break;

                case ExpressionType.Variable:
                    SystemVariable sysVar = this.PersistentObject.DefaultValueVariable;
                    SystemVariableInfo sysVarInfo = context.GetInfo<SystemVariableInfo>(sysVar);
                    // A variable default becomes a reference to the system variable's static
                    // definition field rather than a literal value.
                    defaultValueExpr = sysVarInfo.DefinitionField.StaticReference;
                    break;
            }

            // The first argument is true when the field has no unique key. The argument order must
            // match the Field constructor's parameters.
            CodeExpression defParameter = Expr.CreateObj(typeof(LorvaVel.EntityModel.Field),
                Expr.Prim(this.PersistentObject.UniqueKey == null),
                Expr.Prim(this.PersistentObject.DaltavoName),
                Expr.EnumMember(fieldType),
                Expr.EnumMember(effectiveDataType),
                Expr.Prim(this.ResourceId),
                Expr.Prim(this.PersistentObject.Length),
                Expr.Prim(this.PersistentObject.Decimals),
                Expr.Prim(this.PersistentObject.EditMask), 
                defaultValueExpr,
                Expr.Prim(this.PersistentObject.KeyboardShift),
                Expr.Prim(this.PersistentObject.InputAttributes));
                
            // The definition field is named F followed by the runtime identity; for example,
            // identity 42 gives F42.
            definitionField = this.Context.FieldDefContainerType.CreateField("F" + this.PersistentObject.RuntimeIdentity, typeof(LorvaVel.EntityModel.Field), defParameter);
            // Assembly plus Static makes the generated definition field an internal static member.
            definitionField.Attributes = MemberAttributes.Assembly | MemberAttributes.Static;
        }
    }
}
