/*
 * Forms the top node of the model tree over a Schema, exposes the schema's Document for the group
 * entities that run operations, and offers a refresh action. The nine group entities are built
 * once in the constructor from the schema's collections, and every GenerateChildren call returns
 * the same instances. Nodes reach the document through RootEntity.Document, as the IBM and local
 * field groups do in ExecuteAction.
 */
using System.Collections.Generic;
using System.Drawing;

using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class RootEntity : ItemEntity
    {
        public new Schema PersistentObject 
        {
            get 
            {
                return base.PersistentObject as Schema;
            }
        }

        /// <summary>
        /// Reads the document from the wrapped Schema, which the constructor requires.
        /// </summary>
        public Document Document
        {
            get
            {
                return this.PersistentObject.Document;
            }
        }

        /// <summary>
        /// Each group is typed as GroupEntity but holds a specific subclass chosen in the
        /// constructor.
        /// </summary>
        private readonly GroupEntity tableGroupEntity;
        private readonly GroupEntity viewGroupEntity;
        private readonly GroupEntity languageGroupEntity;
        private readonly GroupEntity functionGroupEntity;
        private readonly GroupEntity multilingualVariableGroupEntity;
        private readonly GroupEntity systemVariableGroupEntity;
        private readonly GroupEntity fieldGroupEntity;
        private readonly GroupEntity logicalLockGroupEntity;
        private readonly GroupEntity ibmSpecificGroupEntity;

        public override bool IsGroup
        {
            get
            {
                return true;
            }
        }

        public override Image Image
        {
            get
            {
                return Resources.ComponentModelRoot;
            }
        }

        private static EntityAction refreshObjectsAction = new EntityAction(Resources.ModelEditorRefreshObjects, Resources.Connect);

        /// <summary>
        /// Tables and views share TableGroupEntity and differ only in its last argument. The order
        /// values are 1, 2, 3 and 4 for tables, views, functions and multilingual texts; 6, 7, 8
        /// and 9 for logical locks, system variables, fields and languages; and 1001 for the IBM
        /// group.
        /// </summary>
        public RootEntity(Schema schema)
            : base(schema)
        {
            this.tableGroupEntity = new TableGroupEntity(schema.Tables, Resources.ComponentModelEditorTableGroup, "TABLES", 1, false);
            this.viewGroupEntity = new TableGroupEntity(schema.Views, Resources.DispViews, "VIEWS", 2, true);
            this.functionGroupEntity = new FunctionGroupEntity(schema.Functions, Resources.DispFunctions, "FUNCTIONS", 3);
            this.multilingualVariableGroupEntity = new MultilingualVariableGroupEntity(schema.MultilingualVariables, Resources.DispMultilingualTexts, "MVARS", 4);

            this.languageGroupEntity = new LanguageGroupEntity(schema.Languages, Resources.DispLanguages, "LANGS", 9);
            this.logicalLockGroupEntity = new LogicalLockGroupEntity(schema.LogicalLocks, Resources.DispLogicalLocks, "LLOCKS", 6);
            this.systemVariableGroupEntity = new SystemVariableGroupEntity(schema.SystemVariables, Resources.DispSysVars, "SVARS", 7);
            this.fieldGroupEntity = new FieldGroupEntity(schema.Fields, Resources.DispFields, "FIELDS", 8);
            // The IBM group receives no collection from the schema.
            this.ibmSpecificGroupEntity = new IBMSpecificGroupEntity(Resources.DispIbmObjects, "IBM", 1001);
        }

        /// <summary>
        /// Builds a one-element array on each call; it holds the static refreshObjectsAction, so
        /// the reference test in ExecuteAction still matches.
        /// </summary>
        public override IEnumerable<EntityAction> GetActions()
        {
            EntityAction[] actions = new[] 
            {
                refreshObjectsAction
            };

            return actions;
        }

        /// <summary>
        /// Runs a RefreshObjectsOperation through the schema's document for the refresh action and
        /// ignores every other action; the result is null in all cases.
        /// </summary>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            if (action == refreshObjectsAction)
            {
                Operation op = new RefreshObjectsOperation();
                this.PersistentObject.Document.DoOperation(op);
            }

            return null;
        }

        /// <summary>
        /// The array order here differs from the order arguments: languages come third although
        /// they were given 9. Filters are not used.
        /// </summary>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            Entity[] children = new[] 
            {
                tableGroupEntity, viewGroupEntity, languageGroupEntity,
                functionGroupEntity, multilingualVariableGroupEntity,
                logicalLockGroupEntity, systemVariableGroupEntity,
                fieldGroupEntity, ibmSpecificGroupEntity
            };

            return children;
        }

        public override EntityInitialState InitialState
        {
            get
            {
                return EntityInitialState.ShowChildren;
            }
        }

        /// <summary>
        /// The node text is a fixed resource string rather than anything read from the schema.
        /// </summary>
        public override string Text
        {
            get
            {
                return Resources.DispDaltavoModel;
            }
        }
    }
}
