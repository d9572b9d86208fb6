/*
 * Represents one function as a tree node that can be deleted. It expands into three fixed groups:
 * its local fields, its primitive parameters and its working lists, each wrapping the matching
 * collection of the function.
 */
using System.Collections.Generic;
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class FunctionEntity : ItemEntity
    {
        public new Function PersistentObject
        {
            get
            {
                return base.PersistentObject as Function;
            }
        }

        public FunctionEntity(PersistentObject obj)
            : base(obj, ItemEntityOptions.AllowDelete)
        {
        }

        /// <summary>
        /// Builds fresh group objects on every call and ignores filters. The order arguments 0, 1,
        /// 2 and the keys tell the three groups apart. The local field group gets the function
        /// itself as its parent object.
        /// </summary>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            ICollection<Entity> children = new Entity[] 
            {
                new LocalFieldGroupEntity(this.PersistentObject, this.PersistentObject.LocalFields, Resources.DispFunctionLocalFields, "LFIELDS", 0),
                new FunctionParameterGroupEntity(this.PersistentObject.Parameters, Resources.DispFunctionPrimitiveParams, "PARAMETERS", 1),
                new WorkingListGroupEntity(this.PersistentObject.WorkingLists, Resources.DispFunctionWorkingListParams, "LISTS", 2)
            };
            return children;
        }
    }
}
