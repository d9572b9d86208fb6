/*
 * Shows the parameters of a function as deletable leaf nodes and lets the user jump from a
 * parameter to the properties of the field it is based on. Each child is given the static
 * go-to-base-field action, and ExecuteAction recognises that exact instance by reference when the
 * user picks it on a child. The group node itself offers only three drag hints.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class FunctionParameterGroupEntity : GroupEntity
    {
        /// <summary>
        /// Static, so every child shares one instance; ExecuteAction compares the incoming action
        /// with == against it.
        /// </summary>
        private static readonly EntityAction gotoBaseFieldAction = new EntityAction(Resources.ModelEditorViewBaseFieldProperties, Resources.Field);

        private static readonly EntityAction[] childrenActions = { gotoBaseFieldAction };

        /// <summary>
        /// Held as the non-generic collection type; GenerateChildren casts it to
        /// IEnumerable&lt;PersistentObject&gt; to iterate.
        /// </summary>
        private readonly PersistentObjectCollection ownerCollection;

        private static EntityHint[] actions = new[] 
        {
            ((EntityHint)Resources.HintDragFunctionField),
            ((EntityHint)Resources.HintDragFunctionField2),
            ((EntityHint)Resources.HintDragFunctionField3)
        };

        public override Image Image
        {
            get
            {
                return Resources.Parameter;
            }
        }

        public FunctionParameterGroupEntity(PersistentObjectCollection<FunctionParameter> ownerCollection, String text, String key, int order)
            : base(text, key, order)
        {
            this.ownerCollection = ownerCollection;
        }

        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            var list = new List<Entity>();

            foreach (var obj in (IEnumerable<PersistentObject>)ownerCollection)
            {
                var childEntity = new TerminalItemEntity(obj, ItemEntityOptions.AllowDelete, childrenActions);
                list.Add(childEntity);
            }

            return list;
        }

        public override IEnumerable<EntityAction> GetActions()
        {
            return actions;
        }

        /// <summary>
        /// Handles the go-to-base-field action on an ItemEntity wrapping a FunctionParameter: it
        /// reads the parameter's Field and asks the editor behind the child's container to show
        /// that field's properties. Items wrapping any other object go to the base implementation;
        /// anything that is not an ItemEntity ends with the null result.
        /// </summary>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            EntityActionExecuteResult result = null;
            ItemEntity entity = item as ItemEntity;

            if (entity != null)
            {
                if (entity.PersistentObject is FunctionParameter)
                {
                    if (action == gotoBaseFieldAction)
                    {
                        FunctionParameter objectEnt = entity.PersistentObject as FunctionParameter;
                        IEntityPresentation presentation = entity.Container;
                        PersistentObject targetObj = objectEnt.Field;

                        //  Ensure this is a ComponentModelEditor
                        ComponentModelEditor editor = presentation.GetData() as ComponentModelEditor;
                        // If the container's data is some other type, no properties are shown and
                        // null is still returned.
                        if (editor != null)
                        {
                            editor.ShowObjectProperties(targetObj);
                        }
                        return null;
                    }
                }
                else
                {
                    return base.ExecuteAction(action, item);
                }
            }

            return result;
        }

    }
}
