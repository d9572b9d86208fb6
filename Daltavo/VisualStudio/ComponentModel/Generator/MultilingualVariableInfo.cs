/*
 * Tracks the resource settings of one multilingual variable. Configure reserves a single resource
 * id from the shared context counter. EmbedResources decides whether the text resources are
 * embedded, using the variable's own setting or, when that is Default, the owning schema's default
 * for multilingual variables.
 */
using System.CodeDom;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    /// <summary>
    /// Contains additional details about a multilingual variable defined in the schema.
    /// These details are used when generating CLR code for multilingual variables.
    /// </summary>
    internal class MultilingualVariableInfo : PersistentObjectInfo, IResourceInfo
    {        
        int resourceId;

        public MultilingualVariable PersistentObject
        {
            get { return base.PersistentObject as MultilingualVariable; }
        }

        public int ResourceId
        {
            get { return resourceId; }
        }

        public int ResourceCount
        {
            // A multilingual variable needs exactly one resource id, compared with six for a
            // field.
            get { return 1; }
        }

        public MTextRuntimeContainer TextContainer 
        {
            get { return this.PersistentObject.TextContainer; }
        }

        public bool EmbedResources
        {
            get
            {
                bool embed;

                // Embedded forces embedding. Default defers to the schema's multilingual-variable
                // default. Any other value means no embedding.
                switch (this.PersistentObject.ResourceType)
                {
                    case ResourceType.Embedded:
                        embed = true;
                        break;

                    case ResourceType.Default:
                        Schema schema = this.PersistentObject.GetAncestor<Schema>();
                        embed = (schema.DefaultMVarResourceType == Schema.ResourceType.Embedded);
                        break;

                    default:
                        embed = false;
                        break;

                }
                return embed;
            }
        }

        protected override void Configure()
        {
            Context context = this.Context;
            // The id stays zero until Configure has run.
            resourceId = context.GetNextResourceId(this.ResourceCount);           
        }        
    }
}
