/*
 * Lists every function of a collection as a FunctionEntity under one group node with the function
 * icon. It offers only a drag hint instead of a command, so no action is executed here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class FunctionGroupEntity : GroupEntity
    {
        private static EntityHint[] actions = new[] { ((EntityHint)Resources.HintDragFunction) };

        private readonly PersistentObjectCollection<Function> objects;

        public FunctionGroupEntity(PersistentObjectCollection<Function> objects, String text, String key, int order)
            : base(text, key, order)
        {
            this.objects = objects;
        }

        public override Image Image
        {
            get { return Resources.Function; }
        }

        public override bool IsKeyUnique
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Creates a new FunctionEntity per function on each call, in collection order; an empty
        /// collection yields an empty list.
        /// </summary>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            var list = new List<Entity>();

            foreach (var obj in objects)
            {
                var childEntity = new FunctionEntity(obj);
                list.Add(childEntity);
            }

            return list;
        }

        /// <summary>
        /// Returns the same static hint array every time, where EntityAction values are expected.
        /// </summary>
        public override IEnumerable<EntityAction> GetActions()
        {
            return actions;
        }
    }
}
