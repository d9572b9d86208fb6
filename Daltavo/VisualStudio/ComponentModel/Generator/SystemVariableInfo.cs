using System;
using System.CodeDom;
using LorvaVel.EntityModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using SystemVariable = Daltavo.VisualStudio.ComponentModel.PersistentObjects.SystemVariable;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    /// <summary>
    /// Contains additional details about a remote or local system variable that will
    /// be generated into code when a Schema is compiled.
    /// </summary>
    internal class SystemVariableInfo : PersistentObjectInfo
    {
        CodeTypeInfo classType;
        CodePropertyInfo member;
        CodeFieldInfo definitionField;

        public SystemVariable PersistentObject
        {
            get { return base.PersistentObject as SystemVariable; }
        }

        /// <summary>
        /// The CLR type that will be generated to represent this system variable.
        /// </summary>
        public CodeTypeInfo ClassType
        {
            get
            {
                // Created lazily, so the type is only added to the namespace when something asks
                // for it.
                if (classType == null)
                {
                    SystemVariable sysVar = this.PersistentObject;
                    classType = this.Context.SecondaryNamespace.CreateType( sysVar.LocalName + "SysVariable");
                }
                return classType;
            }
        }

        public CodePropertyInfo Member
        {
            get
            {
                if (member == null)
                {
                    SystemVariable sysVar = this.PersistentObject;
                    string name = sysVar.LocalName;
                    // A leading '*' is dropped from the property name, e.g. "*DATE" becomes
                    // "DATE". A bare "*" is kept as it stands.
                    if (name.StartsWith("*") && name.Length > 1)
                        name = name.Substring(1);

                    member = this.Context.SysVarContainerType.CreateProperty(name, ClassType);
                }

                return member;
            }
        }        

        /// <summary>
        /// A static field member that will be generated to store the Daltavo naming information for this system variable
        /// and its shape in the LorvaVel EntityModel. 
        /// </summary>
        public CodeFieldInfo DefinitionField
        {
            get { return definitionField; }
        }

        protected override void Configure()
        {
            Context context = this.Context;
            SystemVariable sysVar = this.PersistentObject;

            // Constructor arguments for the generated SysVarDefinition field. The second one is
            // true only for numeric data types.
            CodeExpression defParameter = Expr.CreateObj(typeof(SysVarDefinition),
                Expr.Prim(sysVar.DaltavoName),
                Expr.Prim(sysVar.DataType == Daltavo.VisualStudio.SchemaModel.SysVarDataType.Numeric),                
                Expr.Prim(sysVar.Length),
                Expr.Prim(sysVar.Decimals),
                Expr.Prim(sysVar.IsDynamic),
                Expr.Prim(sysVar.ProgramName),
                Expr.Prim(sysVar.IsDaltavoFunction));

            definitionField = this.Context.SysVarDefContainerType.CreateField(sysVar.DaltavoName, typeof(SysVarDefinition), defParameter);
            // Static and assembly-scoped, so the generated assembly can reach every definition
            // without an instance.
            definitionField.Attributes = MemberAttributes.Assembly | MemberAttributes.Static;
        }
    }      
}
