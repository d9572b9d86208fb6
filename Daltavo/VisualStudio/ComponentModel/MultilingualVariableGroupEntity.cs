/*
 * Lists the multilingual variables of the schema as deletable leaf nodes under a group whose key
 * is reported unique. It offers only a drag hint, so it has no command to execute.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class MultilingualVariableGroupEntity : GroupEntity
    {
        private static EntityHint[] actions = new[] 
        {
            ((EntityHint)Resources.HintDragMVar)
        };

        private readonly PersistentObjectCollection<MultilingualVariable> objects;

        public override Image Image
        {
            get
            {
                return Resources.MVar;
            }
        }

        public override bool IsKeyUnique
        {
            get
            {
                return true;
            }
        }

        public MultilingualVariableGroupEntity(PersistentObjectCollection<MultilingualVariable> objects, String text, String key, int order)
            : base(text, key, order)
        {
            this.objects = objects;
        }

        /// <summary>
        /// Each variable becomes a new TerminalItemEntity with AllowDelete on every call, in
        /// collection order. Filters are ignored, and an empty collection gives an empty list.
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
            // The same static one-element hint array is returned on each call.
            return actions;
        }
    }
}
