/*
 * Abstract base for the classes that pair a persistent object with its generated code elements.
 * Initialize stores the object and the shared generation context, then calls Configure, which
 * subclasses override to create their types and members.
 */
using System.CodeDom;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{    
    /// <summary>
    /// Represents a CLR component generated from a PersistentObject.
    /// </summary>    
    internal abstract class PersistentObjectInfo
    {                
        private PersistentObject persistentObject;
        private Context context;

        public PersistentObject PersistentObject
        {
            get { return persistentObject; }
        }

        public Context Context
        {
            get { return context; }
        }

        public void Initialize(PersistentObject obj, Context context)
        {            
            // Both fields must be set before Configure runs, because the overrides read
            // PersistentObject and Context.
            this.persistentObject = obj;
            this.context = context;           
            Configure();
        }

        /// <summary>
        /// The default does nothing, so a subclass that only needs the stored object can skip
        /// overriding it.
        /// </summary>
        protected virtual void Configure()
        {
        }        
    }      
}
