using System.CodeDom;
using LorvaVel.EntityModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using LogicalLock = Daltavo.VisualStudio.ComponentModel.PersistentObjects.LogicalLock;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    /// <summary>
    /// Contains additional details about a logical lock that will
    /// be generated into code when a Schema is compiled.
    /// </summary>
    internal class LogicalLockInfo : PersistentObjectInfo
    {
        CodeTypeInfo classType;
        CodePropertyInfo member;

        public LogicalLock PersistentObject
        {
            get { return base.PersistentObject as LogicalLock; }
        }

        /// <summary>
        /// The CLR type that will be generated to represent this logical lock.
        /// </summary>
        public CodeTypeInfo ClassType
        {
            get { return classType; }
        }

        public CodePropertyInfo Member
        {
            get { return member; }
        }        

        /// <summary>
        /// Both members are created eagerly here, so ClassType and Member are null until Initialize
        /// has run.
        /// </summary>
        protected override void Configure()
        {
            Context context = this.Context;
            LogicalLock logicalLock = this.PersistentObject;

            // The type is named LocalName plus "LogicalLock", so two locks with the same LocalName
            // would produce the same type name.
            classType = context.SecondaryNamespace.CreateType( logicalLock.LocalName + "LogicalLock");
            member = context.LogicalLockContainerType.CreateProperty(logicalLock.LocalName, ClassType);
        }        
    }      
}
