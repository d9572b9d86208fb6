/*
 * Caches one text table per language and fills its missing slots from dynamic resources. The
 * constructor stores the jagged array from GetTexts, whose rows are picked by the Index of the
 * context's current language. The int indexer returns a cached slot and, on a miss, copies the
 * resource's retrieved block into consecutive slots. Ready prefetches many blocks at once, grouped
 * by resource runtime type so each group needs one Retrieve call. Both paths lock the language row
 * while writing.
 */
using System;
using System.Collections.Generic;

namespace LorvaVel.EntityModel 
{
	public abstract class CultureSpecific : EntityGroup
		{
			private readonly string[][] texts;

			protected abstract string[][] GetTexts();

			private Lang Language { get { return this.Context.Properties.Language; } }

			public ContextField this[Column column] { get { return this[column.Field]; } }
			public ContextField this[GlobalField field] { get { return this[field.Definition]; } }
			internal ContextField this[Field field] { get { return new ContextField(this,field); } }

			/// <summary>
			/// Checks the slot once without the lock and again inside it, so only one thread fills
			/// a slot. Returns "" when there is no current language; if the retrieved block does
			/// not reach resourceId, the slot stays null and null is returned.
			/// </summary>
			protected internal string this[int resourceId, IDynamicResource dynRes] 
			{ 
				get 
				{
					string text = "";
					string[] nls = this.ContainerForCurrentLanguage;
					
					if (nls != null) 
					{
						if (nls[resourceId] == null)
						{
							lock(nls)
							{
								if (nls[resourceId] == null)
								{
									if (dynRes != null)
									{
										string[] rs = dynRes.Retrieve(this.Context, new IDynamicResource[] { dynRes })[dynRes.ResourceId];
										for (int i=0; i<rs.Length; i++) 
										{
											// A block of three strings for ResourceId 10 fills
											// slots 10, 11 and 12.
											nls[dynRes.ResourceId + i] = rs[i];
										}
									}
									else
									{
										// Without a resource the slot is marked "", so later reads
										// skip the lock.
										nls[resourceId] = "";
									}
								}
							}
						}
						
						text = nls[resourceId];
					}
					
					return text;
				} 
			}

			private string[] ContainerForCurrentLanguage 
			{ 
				get 
				{
					string[] nls = null;
					
					if (Language != null) 
					{
						int index = Language.Index;
						nls = texts[index];
					}

					return nls;
				} 
			}

			/// <summary>
			/// GetTexts runs before any derived constructor body, so it cannot rely on state that
			/// body sets.
			/// </summary>
			public CultureSpecific() {
				this.texts = GetTexts();
				
				if (texts == null) {
					throw new InvalidOrNoLanguageException();
				}
			}

			public void Ready(params IHasResources[] items) {
				
				string[] nls = this.ContainerForCurrentLanguage;
				
				if (nls != null) 
				{
					Dictionary<Type, List<IDynamicResource>> groups = new Dictionary<Type, List<IDynamicResource>>();

					List<IDynamicResource> itemsResources = new List<IDynamicResource>();

					foreach (IHasResources item in items)
					{
						itemsResources.Add(item.ResourceEngine);
					}

					foreach (IDynamicResource res in itemsResources) 
					{
						// Only resources whose first slot is still empty are fetched; resources
						// already filled are skipped.
						if (nls[res.ResourceId] == null)
						{
							Type t = res.GetType();
							List<IDynamicResource> resources;
							
							if (!groups.TryGetValue(t, out resources)) 
							{
								resources = new List<IDynamicResource>();
								groups.Add(t, resources);
							}
							
							resources.Add(res);
						}
					}
					
					if (groups.Count > 0) 
					{
						lock(nls)
						{
							foreach (List<IDynamicResource> resources in groups.Values) 
							{
								IDynamicResource sampleResource = resources[0];

								// The group's first resource retrieves texts for the whole group,
								// and the result is keyed by each resource's ResourceId.
								IDictionary<int, string[]> groupTexts = sampleResource.Retrieve(this.Context, resources.ToArray());

								foreach (IDynamicResource res in resources) 
								{
									string[] rs = groupTexts[res.ResourceId];
									
									for (int i=0; i<rs.Length; i++) 
									{
										nls[res.ResourceId + i] = rs[i];
									}
								}
							}
						}
					}
				}
			}

		}

}
