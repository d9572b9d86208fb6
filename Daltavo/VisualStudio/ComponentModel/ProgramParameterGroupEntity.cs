/*
 * Lists the parameters of the enclosing program as leaf nodes that can be deleted or shifted, and
 * defines new string or numeric parameters on that program. It holds no collection of its own:
 * both GenerateChildren and ExecuteAction walk up to the nearest ProgramEntity ancestor, so the
 * group must sit beneath one in the tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class ProgramParameterGroupEntity : GroupEntity
    {
        /// <summary>
        /// Sorting is turned off, so children keep the order of the program's Parameters
        /// collection.
        /// </summary>
        public override bool SortChildren
        {
            get
            {
                return false;
            }
        }

        private ProgramEntity ProgramEntity
        {
            get
            {
                var parent = this.GetAncestor<ProgramEntity>();
                return parent;
            }
        }

        public override Image Image
        {
            get
            {
                return Resources.Parameter;
            }
        }

        /// <summary>
        /// These actions are instance fields, so each group has its own pair. The == tests in
        /// ExecuteAction work because GetActions hands out these same instances.
        /// </summary>
        private readonly EntityAction newStringParamAction = new EntityAction(Resources.ModelEditorNewPgmStrParam, Resources.String);
        private readonly EntityAction newNumericParamAction = new EntityAction(Resources.ModelEditorNewPgmNumParam, Resources.Number);

        public ProgramParameterGroupEntity(String text, String key, int order)
            : base(text, key, order)
        {
        }

        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            var list = new List<Entity>();

            ItemEntityOptions myOpts = ItemEntityOptions.AllowDelete | ItemEntityOptions.AllowShift;

            foreach (ProgramParameterBase obj in this.ProgramEntity.PersistentObject.Parameters)
            {
                var childEntity = new TerminalItemEntity(obj, myOpts);
                list.Add(childEntity);
            }

            return list;
        }

        public override IEnumerable<EntityAction> GetActions()
        {
            return new[] { newStringParamAction, newNumericParamAction };
        }

        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            Document document = RootEntity.Document;
            Operation op = null;

            // If no ProgramEntity ancestor is found, op stays null and nothing is run. Otherwise
            // the new parameter is defined on the program itself, not on the document root.
            ProgramEntity parent = this.GetAncestor<ProgramEntity>();
            if (parent != null)
            {
                Program operateOnObj = parent.PersistentObject;
                if (action == newStringParamAction)
                {
                    op = new DefineObjectOperation<ProgramStringParameter>(operateOnObj, this);
                }
                else if (action == newNumericParamAction)
                {
                    op = new DefineObjectOperation<ProgramNumericParameter>(operateOnObj, this);
                }
            }

            if (op != null)
            {
                document.DoOperation(op);
            }
            return null;
        }
    }
}
