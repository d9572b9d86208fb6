/*
 * Links an IBM OS command persistent object to its generated code elements. Configure runs once
 * from Initialize. It creates a class in the secondary namespace, then a property of that class on
 * the context's OS-command container type.
 */
using System.CodeDom;
using LorvaVel.EntityModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using IbmOSCommand = Daltavo.VisualStudio.ComponentModel.PersistentObjects.IbmOSCommand;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    internal class IbmOSCommandInfo : PersistentObjectInfo
    {
        CodeTypeInfo classType;
        CodePropertyInfo member;

        public IbmOSCommand PersistentObject
        {
            // The as cast gives null when the wrapped object is not an IbmOSCommand.
            get { return base.PersistentObject as IbmOSCommand; }
        }

        /// <summary>
        /// The CLR type that will be generated to represent this OS command.
        /// </summary>
        public CodeTypeInfo ClassType
        {
            get { return classType; }
        }

        public CodePropertyInfo Member
        {
            get { return member; }
        }

        protected override void Configure()
        {
            Context context = this.Context;
            IbmOSCommand sp = this.PersistentObject;

            // For example, a command named SNDMSG gives a class named SNDMSGIbmOSCommand.
            classType = context.SecondaryNamespace.CreateType(sp.LocalName + "IbmOSCommand");
            // Depends on ClassType being set on the line above, since the property is typed with
            // that class.
            member = context.IbmOSCommandContainerType.CreateProperty(sp.LocalName, ClassType);
        }        
    }      
}
