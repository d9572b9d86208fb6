/*
 * Groups the spool file collections of the schema as deletable leaf nodes and offers two creation
 * actions, one for user spool files and one for queue spool files. Both actions are static
 * instances. ExecuteAction tells them apart by reference and turns each into a
 * DefineObjectOperation of the matching concrete type on the document root.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class IbmSpoolFileCollectionGroupEntity : GroupEntity
    {
        private static readonly EntityAction newUserSpoolFilesAction = new EntityAction(Resources.ModelEditorNewUserSpoolFiles, Resources.UserSpoolFiles);
        private static readonly EntityAction newQueueSpoolFilesAction = new EntityAction(Resources.ModelEditorNewQueueSpoolFiles, Resources.QueueSpoolFiles);
        private PersistentObjectCollection<SpoolFileCollectionBase> objects;

        public override System.Drawing.Image Image
        {
            get { return Resources.SpoolFileCollection; }
        }

        public IbmSpoolFileCollectionGroupEntity(PersistentObjectCollection<SpoolFileCollectionBase> objects, String text, String key, int order)
            : base(text, key, order)
        {
            this.objects = objects;
        }

        /// <summary>
        /// Every entry, whatever its concrete collection type, becomes a plain TerminalItemEntity
        /// with AllowDelete, so both kinds look alike in this group and appear in collection order.
        /// </summary>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            var list = new List<Entity>();

            foreach (var obj in objects)
            {
                var childEntity = new TerminalItemEntity(obj, ItemEntityOptions.AllowDelete);
                list.Add(childEntity);
            }

            return list;
        }

        public override IEnumerable<EntityAction> GetActions()
        {
            return new[] { newUserSpoolFilesAction, newQueueSpoolFilesAction };
        }

        /// <summary>
        /// Picks the generic type from the action: UserSpoolFileCollection for
        /// newUserSpoolFilesAction, QueueSpoolFileCollection for newQueueSpoolFilesAction. Anything
        /// else runs no operation, and null is returned in every case.
        /// </summary>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            Document document = RootEntity.Document;

            if (action == newUserSpoolFilesAction)
            {
                var op = new DefineObjectOperation<UserSpoolFileCollection>(document.Root, this);
                document.DoOperation(op);
            }
            else if (action == newQueueSpoolFilesAction)
            {
                var op = new DefineObjectOperation<QueueSpoolFileCollection>(document.Root, this);
                document.DoOperation(op);
            }

            return null;
        }
    }
}
