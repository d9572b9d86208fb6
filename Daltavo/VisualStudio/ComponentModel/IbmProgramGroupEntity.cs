/*
 * Groups the Program objects of the schema as ProgramEntity nodes, reusing the function icon. It
 * offers one action that defines a new program on the document root.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class IbmProgramGroupEntity : GroupEntity
    {
        private static readonly EntityAction newAction = new EntityAction(Resources.ModelEditorNewProgram, Resources.NewItem);
        private PersistentObjectCollection<Program> objects;

        public override System.Drawing.Image Image
        {
            get { return Resources.Function; }
        }

        public IbmProgramGroupEntity(PersistentObjectCollection<Program> objects, String text, String key, int order)
            : base(text, key, order)
        {
            this.objects = objects;
        }

        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            var list = new List<Entity>();

            // The loop variable is typed Program explicitly; each program gets a fresh
            // ProgramEntity on every call.
            foreach (Program obj in objects)
            {
                list.Add(new ProgramEntity(obj));
            }

            return list;
        }

        public override IEnumerable<EntityAction> GetActions()
        {
            return new[] { newAction };
        }

        /// <summary>
        /// Acts only on the static newAction: a DefineObjectOperation&lt;Program&gt;, with the
        /// document root as owner and this group, is run through DoOperation. Any other action is
        /// ignored, and the result is always null.
        /// </summary>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            Document document = RootEntity.Document;

            if (action == newAction)
            {
                var op = new DefineObjectOperation<Program>(document.Root, this);
                document.DoOperation(op);
            }

            return null;
        }
    }
}
