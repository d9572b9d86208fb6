/*
 * Links a data-queue persistent object to its generated code elements. Configure runs once from
 * the base class's Initialize. It creates a class in the secondary namespace, then a property of
 * that class on the context's data-queue container type; both stay null until Initialize has run.
 */
using System.CodeDom;
using LorvaVel.EntityModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using IbmDataQueue = Daltavo.VisualStudio.ComponentModel.PersistentObjects.IbmDataQueue;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    internal class DataQueueInfo : PersistentObjectInfo
    {
        CodeTypeInfo classType;
        CodePropertyInfo member;

        public IbmDataQueue PersistentObject
        {
            // Returns null instead of throwing when the wrapped object is some other persistent
            // type.
            get { return base.PersistentObject as IbmDataQueue; }
        }

        /// <summary>
        /// The CLR type that will be generated to represent this data queue.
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
            IbmDataQueue dataQueue = this.PersistentObject;

            // The type name is the local name plus a fixed suffix; for example a queue named INQ
            // gives INQDataQueue.
            classType = context.SecondaryNamespace.CreateType(dataQueue.LocalName + "DataQueue");
            member = context.IbmDataQueueContainerType.CreateProperty(dataQueue.LocalName, ClassType);
        }
    }      
}
