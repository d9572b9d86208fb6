/*
 * Links a data-area persistent object to the code elements generated for it. The base class's
 * Initialize calls Configure once. Configure creates a class named after the object in the
 * secondary namespace, then a property of that class on the context's data-area container type.
 */
using System.CodeDom;
using LorvaVel.EntityModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    internal class DataAreaInfo : PersistentObjectInfo
    {
        CodeTypeInfo classType;
        CodePropertyInfo member;

        public IbmDataAreaBase PersistentObject
        {
            // The as cast yields null when the wrapped object is not an IbmDataAreaBase, instead
            // of throwing.
            get { return base.PersistentObject as IbmDataAreaBase; }
        }

        /// <summary>
        /// The CLR type that will be generated to represent this data area.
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
            IbmDataAreaBase dataArea = this.PersistentObject;

            classType = context.SecondaryNamespace.CreateType(dataArea.LocalName + "DataArea");
            // Passes ClassType, which reads the classType field, so the type must be created on
            // the line above first; reversing the two lines would hand a null type to
            // CreateProperty.
            member = context.IbmDataAreaContainerType.CreateProperty(dataArea.LocalName, ClassType);
        }        
    }      
}
