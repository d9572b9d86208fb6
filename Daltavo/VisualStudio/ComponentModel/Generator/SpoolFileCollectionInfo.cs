/*
 * Links a spool file collection to its generated code elements. Configure runs once from
 * Initialize. It creates a class in the secondary namespace, then a property of that class on the
 * context's spool-file-collection container type.
 */
using System.CodeDom;
using LorvaVel.EntityModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    internal class SpoolFileCollectionInfo : PersistentObjectInfo
    {
        CodeTypeInfo classType;
        CodePropertyInfo member;

        public SpoolFileCollectionBase PersistentObject
        {
            // Yields null when the wrapped object does not derive from SpoolFileCollectionBase.
            get { return base.PersistentObject as SpoolFileCollectionBase; }
        }

        /// <summary>
        /// The CLR type that will be generated to represent this spool file collection.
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
            SpoolFileCollectionBase spoolFileColl = this.PersistentObject;

            // For example, a collection named PRTOUT gives a class named PRTOUTSpoolFileColl.
            classType = context.SecondaryNamespace.CreateType(spoolFileColl.LocalName + "SpoolFileColl");
            // Must follow the type creation, because ClassType supplies the property's type.
            member = context.SpoolFileCollContainerType.CreateProperty(spoolFileColl.LocalName, ClassType);
        }        
    }      
}
