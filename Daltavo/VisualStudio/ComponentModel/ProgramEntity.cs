/*
 * Shows one program as a deletable node whose single child is a parameter group. That group
 * receives no collection; instead it finds this ProgramEntity as its ancestor and reads the
 * parameters from it.
 */
using System.Collections.Generic;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class ProgramEntity : ItemEntity
    {
        public new Program PersistentObject
        {
            get
            {
                return base.PersistentObject as Program;
            }
        }

        public ProgramEntity(Program obj)
            : base(obj as PersistentObject, ItemEntityOptions.AllowDelete)
        {
        }

        /// <summary>
        /// A new group is built on each call with order 1; filters are ignored.
        /// </summary>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            ICollection<Entity> children = new Entity[] 
            {
                new ProgramParameterGroupEntity(Resources.DispProgramParams, "PARAMS", 1)
            };
            return children;
        }
    }
}
