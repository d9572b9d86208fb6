/*
 * Groups the OS command objects of the schema, showing each as an OSCommandEntity. It offers a
 * single action that defines a new OS command through the document's operation mechanism.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class IbmOSCommandGroupEntity : GroupEntity
    {
        private static readonly EntityAction newAction = new EntityAction(Resources.ModelEditorNewOSCommand, Resources.NewItem);
        private PersistentObjectCollection<IbmOSCommand> objects;

        public override System.Drawing.Image Image
        {
            get { return Resources.OSCommand; }
        }

        public IbmOSCommandGroupEntity(PersistentObjectCollection<IbmOSCommand> objects, String text, String key, int order)
            : base(text, key, order)
        {
            this.objects = objects;
        }

        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            var list = new List<Entity>();

            foreach (var obj in objects)
            {
                list.Add(new OSCommandEntity(obj));
            }

            return list;
        }

        public override IEnumerable<EntityAction> GetActions()
        {
            // A new array is made per call, but it holds the static newAction, so the reference
            // test in ExecuteAction still matches.
            return new[] { newAction };
        }

        /// <summary>
        /// Builds a DefineObjectOperation owned by the document root, passes this group along, and
        /// runs it via Document.DoOperation. Other actions do nothing, and null is returned in
        /// every case.
        /// </summary>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            Document document = RootEntity.Document;
            
            if (action == newAction)
            {
                var op = new DefineObjectOperation<IbmOSCommand>(document.Root, this);
                document.DoOperation(op);
            }

            return null;
        }
    }
}
