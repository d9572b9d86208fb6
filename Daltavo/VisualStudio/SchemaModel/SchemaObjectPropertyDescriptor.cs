/*
 * Defines a read-only property descriptor, shown under the localized details category, that can
 * redirect each get or set to an object other than the one passed in. An optional GetTargetObject
 * delegate maps the incoming container to the real target before the call is handed to
 * ObjectPropertyDescriptor. Without the delegate, the component is used as is. The constructors
 * build a descriptor either from a type and property name, or from a template whose display name,
 * delegate or both are swapped.
 */
using System.ComponentModel;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
    /// <summary>
    /// Property descriptor for properties which provide target object every access.
    /// </summary>
    internal class SchemaObjectPropertyDescriptor : ObjectPropertyDescriptor
    {
        /// <summary>
        /// Delegate for retrieving the target object.
        /// </summary>
        public delegate object GetTargetObject(object container);

        private readonly SchemaObjectPropertyDescriptor.GetTargetObject getTargetObject;

        public SchemaObjectPropertyDescriptor(System.Type type, string propertyName, string displayName) 
            : this(type, propertyName, displayName, null)
        {
        }
        
        public SchemaObjectPropertyDescriptor(
            System.Type      type, 
            string           propertyName, 
            string           displayName,
            GetTargetObject  getTargetObject) 
            : base(type, propertyName, displayName, "")
        {
            this.getTargetObject = getTargetObject;
        }

        public SchemaObjectPropertyDescriptor(
            SchemaObjectPropertyDescriptor template,
            GetTargetObject  getTargetObject) 
            : base(template)
        {
            this.getTargetObject = getTargetObject;
        }

        /// <summary>
        /// No delegate is taken here, so getTargetObject stays null and values are read from the
        /// component directly. This holds even when the template had a delegate, because the
        /// private field is not copied from it.
        /// </summary>
        public SchemaObjectPropertyDescriptor(SchemaObjectPropertyDescriptor template, string displayName)
            : base(template, displayName, "")  
        {
        }

        public SchemaObjectPropertyDescriptor(
            SchemaObjectPropertyDescriptor template,
            string                         displayName,
            GetTargetObject                getTargetObject) 
            : base(template, displayName, "")  
        {
            this.getTargetObject = getTargetObject;
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }
        
        public override string Category
        {
            get { return Daltavo.VisualStudio.Localizable.Resources.DispCategoryDetails; }
        }

        /// <summary>
        /// The delegate runs on every call, so the target is looked up afresh each time the value
        /// is read.
        /// </summary>
        public override object GetValue(object component)
        {
            if (getTargetObject != null)
            {
                component = getTargetObject.Invoke(component);
            }

            return base.GetValue(component);
        }

        /// <summary>
        /// Redirects through the delegate the same way GetValue does before handing over to the
        /// base.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            if (getTargetObject != null)
            {
                component = getTargetObject.Invoke(component);
            }

            base.SetValue(component, value);
        }
    }
}
