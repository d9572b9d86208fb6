/*
 * Lists the languages of the schema as LanguageEntity nodes under a group whose key is reported
 * unique, offering only a drag hint to the user.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class LanguageGroupEntity : GroupEntity
    {
        private static readonly EntityHint[] actions = new[] 
        {
            ((EntityHint)Resources.HintDragLanguage)
        };

        /// <summary>
        /// Non-generic collection, so GenerateChildren types the loop variable as PersistentObject
        /// to cast each element.
        /// </summary>
        private readonly PersistentObjectCollection objects;

        public override Image Image
        {
            get
            {
                return Resources.Language;
            }
        }

        public override bool IsKeyUnique
        {
            get
            {
                return true;
            }
        }

        public LanguageGroupEntity(PersistentObjectCollection objects, String text, String key, int order)
            : base(text, key, order)
        {
            this.objects = objects;
        }

        /// <summary>
        /// Creates new LanguageEntity objects in collection order on every call; filters are not
        /// consulted.
        /// </summary>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            var list = new List<Entity>();

            foreach (PersistentObject obj in objects)
            {
                var childEntity = new LanguageEntity(obj);
                list.Add(childEntity);
            }

            return list;
        }

        /// <summary>
        /// Returns only the static drag-hint array; since no command action is offered,
        /// ExecuteAction is not overridden here.
        /// </summary>
        public override IEnumerable<EntityAction> GetActions()
        {
            return actions;
        }
    }
}
