using System.CodeDom;
using LorvaVel.EntityModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Program = Daltavo.VisualStudio.ComponentModel.PersistentObjects.Program;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    /// <summary>
    /// Contains additional details about a Program defined in the Schema. 
    /// These details are used when generating CLR code for routines.
    /// </summary>
    internal class ProgramInfo : PersistentObjectInfo
    {
        CodeTypeInfo programType;
        CodePropertyInfo contextMember;                          

        public Program PersistentObject
        {
            get { return base.PersistentObject as Program; }
        }

        /// <summary>
        /// The main CLR class that will be generated to represent this program.
        /// </summary>
        public CodeTypeInfo ProgramType
        {
            get { return programType; }
        }

        public CodePropertyInfo ContextMember
        {
            get { return contextMember; }
        }

        /// <summary>
        /// The property is named LocalName plus "Program", which matches the type name, so it
        /// cannot clash with a Function property named LocalName plus "Function".
        /// </summary>
        protected override void Configure()
        {
            Context context = this.Context;
            Program program = this.PersistentObject;

            programType = context.SecondaryNamespace.CreateType(program.LocalName + "Program");
            contextMember = context.ContextType.CreateProperty(program.LocalName + "Program", programType);
        }
    }
}
