/*
 * Holds per-language tables of localized strings and fills them lazily from dynamic resource
 * engines. A subclass supplies the tables through GetTexts, and the language comes from the
 * Context. The int indexer loads one missing entry on demand. Ready batch-loads the entries of
 * several items with one Retrieve call per engine type. Both write into the same inner array under
 * a lock on that array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorvaVel.XCom;

namespace LorvaVel.EntityModel
{
    /// <summary>
    /// Class used to get localized texts
    /// </summary>
    public abstract class CultureSpecific : EntityGroup
    {
        /// <summary>
        /// Outer index is Lang.Index and inner index is resource id; a null slot means the text is
        /// not loaded yet.
        /// </summary>
        private readonly string[][] texts;

        /// <summary>
        /// GetTexts runs during base construction, so an override cannot rely on field values set
        /// in the subclass's own constructor; a null result throws InvalidOrNoLanguageException.
        /// </summary>
        public CultureSpecific()
        {
            texts = GetTexts();
            if (texts == null)
            {
                throw new InvalidOrNoLanguageException();
            }
        }

        protected abstract string[][] GetTexts();

        private Lang Language
        {
            get { return Context.Properties.Language; }
        }

        /// <summary>
        /// Column and GlobalField lookups both resolve to a Field and end in the internal indexer,
        /// which wraps this object and the field in a new ContextField on each access.
        /// </summary>
        public ContextField this[Column column]
        {
            get
            {
                return this[column.Field];
            }
        }

        public ContextField this[GlobalField field]
        {
            get
            {
                return this[field.Definition];
            }
        }

        internal ContextField this[Field field]
        {
            get
            {
                return new ContextField(this, field);
            }
        }

        /// <summary>
        /// Returns an empty string when no language is set. A missing entry is loaded under a lock
        /// with a second null check, so concurrent callers load it once. With dynRes, its Retrieve
        /// results fill consecutive slots from dynRes.ResourceId: an id of 40 with three strings
        /// fills 40, 41 and 42. Without dynRes the slot is set to an empty string, so later calls
        /// skip the lock.
        /// </summary>
        protected internal string this[int resourceId, IDynamicResource dynRes]
        {
            get
            {
                var retVal = "";
                var container = ContainerForCurrentLanguage;
                
                if (container != null)
                {
                    if (container[resourceId] == null)
                    {
                        lock (container)
                        {
                            if (container[resourceId] == null)
                            {
                                if (dynRes != null)
                                {
                                    var results = dynRes.Retrieve(Context, new IDynamicResource[] { dynRes });
                                    var localResults = results[dynRes.ResourceId];

                                    for (int i = 0; i < localResults.Length; i++)
                                    {
                                        container[dynRes.ResourceId + i] = localResults[i];
                                    }
                                }
                                else
                                {
                                    container[resourceId] = "";
                                }
                            }
                        }
                    }

                    retVal = container[resourceId];
                }

                return retVal;
            }
        }

        /// <summary>
        /// Null when the Context has no language, which makes both the indexer and Ready do
        /// nothing.
        /// </summary>
        private string[] ContainerForCurrentLanguage
        {
            get
            {
                string[] container = null;

                if (Language != null)
                {
                    var languageIndex = Language.Index;
                    container = texts[languageIndex];
                }

                return container;
            }
        }

        /// <summary>
        /// Make sure we have cached the given items's resources
        /// </summary>
        /// <param name="items"></param>
        public void Ready(params IHasResources[] items)
        {
            string[] container = ContainerForCurrentLanguage;

            if (container != null)
            {
                // Groups each item's engine by runtime type so that each type's Retrieve runs once
                // for all its engines; an engine whose first slot is already filled is left out.
                var resourceEngineSets = new Dictionary<Type, List<IDynamicResource>>();

                var dynamicResources = new List<IDynamicResource>();

                foreach (IHasResources item in items)
                {
                    dynamicResources.Add(item.ResourceEngine);
                }

                foreach (IDynamicResource resource in dynamicResources)
                {
                    if (container[resource.ResourceId] == null)
                    {
                        var t = resource.GetType();
                        List<IDynamicResource> resources;

                        if (!resourceEngineSets.TryGetValue(t, out resources))
                        {
                            resources = new List<IDynamicResource>();
                            resourceEngineSets.Add(t, resources);
                        }

                        resources.Add(resource);
                    }
                }

                // The null checks above run outside the lock. Inside it, each group's first engine
                // retrieves for the whole group, and each engine's results fill consecutive slots
                // from its ResourceId, as in the indexer.
                if (resourceEngineSets.Count > 0)
                {
                    lock (container)
                    {
                        foreach (var resources in resourceEngineSets.Values)
                        {
                    		var first = resources[0];
                            var results = first.Retrieve(Context, resources.ToArray());

                            foreach (var resource in resources)
                            {
                                var localResults = results[resource.ResourceId];

                                for (int i = 0; i < localResults.Length; i++)
                                {
                                    container[resource.ResourceId + i] = localResults[i];
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
