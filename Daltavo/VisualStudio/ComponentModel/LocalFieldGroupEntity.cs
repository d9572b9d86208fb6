/*
 * Lists the local fields of an owner object, such as a function, as deletable and draggable leaf
 * nodes, and lets the user define a new local field. The owner is kept alongside the collection,
 * so a new Field is defined on that owner rather than on the document root as the IBM groups do.
 * Two drag hints are listed after the action.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class LocalFieldGroupEntity : GroupEntity
    {
        private static readonly EntityAction newAction = new EntityAction(Resources.ModelEditorNewLocalField, Resources.NewItem);

        private static readonly EntityHint dragHint1 = new EntityHint(Resources.HintDragToCreateLocalField1);
        private static readonly EntityHint dragHint2 = new EntityHint(Resources.HintDragToCreateLocalField2);

        private readonly PersistentObjectCollection objects;
        /// <summary>
        /// The object that new fields are defined on; FunctionEntity passes the function itself.
        /// </summary>
        private readonly PersistentObject parent;

        public override System.Drawing.Image Image
        {
            get
            {
                return Resources.Field;
            }
        }

        public LocalFieldGroupEntity(PersistentObject parent, PersistentObjectCollection objects, String text, String key, int order)
            : base(text, key, order)
        {
            this.parent = parent;
            this.objects = objects;
        }

        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            var list = new List<Entity>();

            foreach (PersistentObject obj in objects)
            {
                // Children may be dragged as well as deleted.
                var childEntity = new TerminalItemEntity(obj, ItemEntityOptions.AllowDelete | ItemEntityOptions.Draggable);
                list.Add(childEntity);
            }

            return list;
        }

        public override IEnumerable<EntityAction> GetActions()
        {
            return new[] { newAction, dragHint1, dragHint2 };
        }

        /// <summary>
        /// Only newAction starts a DefineObjectOperation&lt;Field&gt; on parent. The hints and any
        /// other action leave the model unchanged, and null is returned.
        /// </summary>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            Document document = RootEntity.Document;

            if (action == newAction)
            {
                var op = new DefineObjectOperation<Field>(parent, this);
                document.DoOperation(op);
            }

            return null;
        }
    }
}
