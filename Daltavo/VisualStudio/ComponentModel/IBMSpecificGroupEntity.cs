/*
 * Defines a tree group that shows the Ibm image and builds five fixed child groups from the root
 * document's IBM collections: spool file collections, OS commands, data queues, data areas and
 * programs, each with a localized display name, a key and an order.
 */
using Daltavo.VisualStudio.ComponentModel;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using System.Collections.Generic;
using System.Drawing;

namespace Daltavo.VisualStudio.ComponentModel
{
    class IBMSpecificGroupEntity : GroupEntity
    {
        public override Image Image
        {
            get
            {
                return Resources.Ibm;
            }
        }

        public IBMSpecificGroupEntity(string text, string key, int order)
            : base(text, key, order)
        {
        }

        /// <summary>
        /// Each call creates new child entities from the current document collections; nothing is
        /// cached here.
        /// </summary>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            // RootEntity and its Document must already be set when children are generated.
            Schema document = this.RootEntity.Document.Root;
            // The last constructor argument sets the order, running 1 to 5 in the listed sequence.
            Entity[] childEntities = new Entity[]
            {
                new IbmSpoolFileCollectionGroupEntity(document.IbmSpoolFileCollections, Daltavo.VisualStudio.Localizable.Resources.DispSpoolFileCollections, "SPOOLFILE", 1),
                new IbmOSCommandGroupEntity(document.IbmOSCommands, Daltavo.VisualStudio.Localizable.Resources.DispOSCommands, "OSCOMMAND", 2),
                new DataQueueGroupEntity(document.IbmDataQueues, Daltavo.VisualStudio.Localizable.Resources.DispDataQueues, "OSDTQ", 3),
                new IbmDataAreaGroupEntity(document.IbmDataAreas, Daltavo.VisualStudio.Localizable.Resources.DispDataAreas, "DTA", 4),
                new IbmProgramGroupEntity(document.IbmPrograms, Daltavo.VisualStudio.Localizable.Resources.DispPrograms, "PROGRAM", 5),
            };

            return childEntities;
        }
    }
}
