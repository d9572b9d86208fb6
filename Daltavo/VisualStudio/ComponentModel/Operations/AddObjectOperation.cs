using System;
using System.Collections.Generic;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.RepositoryExplorer;
using Daltavo.Util;

namespace Daltavo.VisualStudio.ComponentModel.Operations
{
	/// <summary>
	/// Undoable and redoable operation that will add the specified object to a document.
    /// The object will be added to the appropriate persistent object container in the
    /// document or it will be ignored.
	/// </summary>
	internal class AddObjectOperation : Operation
	{
		private readonly object obj;

		/// <summary>
		/// Constructs an instance of the operation.
		/// </summary>
		/// <param name="obj">The object to add to the document.</param>
		public AddObjectOperation(object obj)
		{
			this.obj = obj;
		}

		/// <summary>
		/// Executes the operation.
		/// </summary>
		/// <param name="info">The operation information.</param>
		public override void Do(OperationInfo info)
		{
            try
            {
                List<PersistentObject> changedPersistentObjects = new List<PersistentObject>();

                PersistentObject newLanguage;
                // This runs first so that a language added for the dropped object's schema is
                // counted among the changed objects, and its group gets refreshed along with the
                // new object.
                UpdateConnectionAndLanguages(info, out newLanguage);
                if (newLanguage != null)
                {
                    changedPersistentObjects.Add(newLanguage);
                }

                Document document = info.Document;
                // The drop can be either a document persistent object or a schema object from the
                // repository explorer. The branches below test both forms.
                SchemaModel.SchemaObject schemaObject = obj as SchemaModel.SchemaObject;  // If not convertable then schemaObject will be null.


                // The entity that is current at the time of the drop decides where a dropped field
                // goes: a function's local fields, a function's parameters, a working list's
                // fields, or the document's own collections.
                Entity dropTargetEntity = document.EntityContainer.CurrentEntity;

                PersistentObject newPersistentObject = null;
                bool isExistingObject = false;

                // Columns are handled as their underlying field. Only one of srcField and
                // srcPersField is set, depending on where the drag came from.
                if (obj is PersistentObjects.Field || obj is PersistentObjects.Column || schemaObject is SchemaModel.Field || schemaObject is SchemaModel.Column)
                {
                    #region Fields and Columns
                    // A field or column has been dropped - place a copy of the field in the schema.

                    SchemaModel.Field srcField = null;
                    Field srcPersField = null;

                    if (obj is PersistentObjects.Field)
                    {
                        srcPersField = (Field)obj;
                    }
                    else if (obj is PersistentObjects.Column)
                    {
                        srcPersField = (((Column)obj).Field);
                    }

                    if (schemaObject is SchemaModel.Field)
                    {
                        srcField = (SchemaModel.Field)schemaObject;
                    }
                    else if (schemaObject is SchemaModel.Column)
                    {
                        srcField = (((SchemaModel.Column)schemaObject).Field);
                    }

                    // The three group targets below all wrap a reference to a document field. A
                    // schema field is first brought into the document through Get and then
                    // refreshed from the server, so the reference never points at a schema object.
                    if (dropTargetEntity is LocalFieldGroupEntity)
                    {
                        // Drag and drop field from schema into a function local field group.
                        FunctionEntity functionEntity = dropTargetEntity.GetAncestor<FunctionEntity>();
                        Function function = functionEntity.PersistentObject;

                        // The new field is created with the function as its parent, but it only
                        // becomes visible once it is added to LocalFields below.
                        Field destField = document.New<Field>(function);

                        if (srcField != null)
                        {
                            destField.ReferencedField = document.Get<Field>(srcField);
                            document.Refresh(destField.ReferencedField, srcField);
                        }
                        else if (srcPersField != null)
                        {
                            destField.ReferencedField = srcPersField;
                        }

                        function.LocalFields.Add(destField);

                        // The local name is copied from the referenced field. This needs
                        // ReferencedField to be set, so the assignment above must come first.
                        destField.LogicalName = destField.ReferencedField.LogicalName;

                        newPersistentObject = destField;
                    }
                    else if (dropTargetEntity is FunctionParameterGroupEntity)
                    {
                        // Drag and drop field from schema into a function parameters group.
                        FunctionEntity functionEntity = dropTargetEntity.GetAncestor<FunctionEntity>();
                        Function function = functionEntity.PersistentObject;

                        FunctionParameter destFunctionParameter = document.New<FunctionParameter>(function);


                        if (srcField != null)
                        {
                            destFunctionParameter.Field = document.Get<Field>(srcField);
                            document.Refresh(destFunctionParameter.Field, srcField);
                        }
                        else
                        {
                            // Without a schema field, the persistent field dropped from within the
                            // document is used directly.
                            destFunctionParameter.Field = srcPersField;
                        }

                        // The parameter takes the referenced field's logical name as its starting
                        // local name. A clash is resolved by the unique-name step further down.
                        destFunctionParameter.LocalName = destFunctionParameter.Field.LogicalName;

                        function.Parameters.Add(destFunctionParameter);

                        newPersistentObject = destFunctionParameter;
                    }
                    else if (dropTargetEntity is WorkingListFieldGroupEntity)
                    {
                        // Drag and drop field from schema into a working list fields group.
                        var destWorkingListFieldGroup = (WorkingListFieldGroupEntity)dropTargetEntity;
                        // The working list is reached through the group's ancestor entity, because
                        // the group entity itself does not hold the list.
                        var workingListEntity = destWorkingListFieldGroup.GetAncestor<WorkingListEntity>();

                        WorkingListField destWorkingListField = document.New<WorkingListField>(workingListEntity.WorkingList);

                        if (srcField != null)
                        {
                            destWorkingListField.Field = document.Get<Field>(srcField);
                            document.Refresh(destWorkingListField.Field, srcField);
                        }
                        else
                        {
                            destWorkingListField.Field = srcPersField;
                        }

                        destWorkingListField.LocalName = destWorkingListField.Field.LogicalName;

                        workingListEntity.WorkingList.Fields.Add(destWorkingListField);

                        newPersistentObject = destWorkingListField;
                    }
                    #endregion
                }
                else if (schemaObject is SchemaModel.Relationship)
                {
                    // A relationship belongs to a table, so its parent table is added to the
                    // document first. Otherwise the relationship would have no containing table in
                    // the document.
                    var srcRelationship = (SchemaModel.Relationship)schemaObject;

                    // Add the related table too.
                    document.AddSchemaObject(srcRelationship.Parent);

                    newPersistentObject = document.AddSchemaObject(schemaObject, out isExistingObject);
                }
                else if (schemaObject is SchemaModel.Language) 
                {
                    // Languages take their own path so that the first language added can become
                    // the default.
                    newPersistentObject = AddLanguage(document, schemaObject as SchemaModel.Language, out isExistingObject);
                }

                // This point is also reached when a group branch did not match, for example a
                // field dropped onto a target that is not a field group. The object then falls
                // back to a plain schema add.
                if (newPersistentObject == null)
                {
                    #region Add any other dragged Schema object.
                    // If the object was not explicitly handled above, attempt to treat it as a simple schema object.

                    if (schemaObject is SchemaModel.Column)
                    {
                        // A column is added as its field, the same way the branches above handle
                        // it.
                        schemaObject = ((SchemaModel.Column)schemaObject).Field;
                    }

                    if (schemaObject != null)
                        newPersistentObject = document.AddSchemaObject(schemaObject, out isExistingObject);
                    else
                        newPersistentObject = null;
                    #endregion
                }

                if (newPersistentObject != null)
                {
                    // Objects that already existed are still refreshed and activated, so the user
                    // is taken to the existing item.
                    changedPersistentObjects.Add(newPersistentObject);

					// Generate unique name if it is applicable.
					if (!isExistingObject && newPersistentObject.HasLocalNameProperty)
					{
						// Ensure there aren't any clashes.
						bool isValid = true;
						// Suffixes are appended to the original local name, not to the previous
						// attempt. For example, "Customer" is tried first, then "Customer1",
						// "Customer2" and so on, for at most 500 tries.
						int counter = 0;
						string baseName = newPersistentObject.LocalName;

						do
						{
							try
							{
								// ValidateValue signals a name clash by throwing
								// InvalidPropertyValueException.
								newPersistentObject.LocalNameProperty.ValidateValue(newPersistentObject, newPersistentObject.LocalName);
								isValid = false;
							}
							catch (InvalidPropertyValueException)
							{
								counter++;
								newPersistentObject.LocalName = baseName + counter;
							}
						} while (isValid && counter < 500);
					}

                    if (isExistingObject)
                    {
                        Utility.ShowMessage(Resources.ObjectDroppedAlreadyExists);
                    }

                    IEntityPresentation container = info.Document.EntityContainer;
                    if (changedPersistentObjects.Count > 0)
                    {
                        // The dictionary removes duplicate entities, so a container shared by
                        // several changed objects is refreshed only once.
                        Dictionary<Entity, bool> collectionToRefresh = new Dictionary<Entity, bool>();
                        foreach (PersistentObject persistentObj in changedPersistentObjects)
                        {
                            Entity entity = GetEntityToRefresh(persistentObj, document, dropTargetEntity);

                            if (entity != null)
                            {
                                collectionToRefresh[entity] = true;
                            }
                        }

                        foreach (Entity entity in collectionToRefresh.Keys)
                            entity.Refresh(EntityRefreshBehaviour.ImmediateSubEntities);

                        // The document is marked modified only when something was actually added
                        // or changed.
                        info.Result.DocumentModified = true;
                    }

                    if (newPersistentObject != null)
                    {
                        // Refreshing the new entity's whole subtree before activating it makes
                        // sure its child nodes exist when it gets selected.
                        Entity newEntity = container.FindEntity((string)newPersistentObject.RuntimeIdentity);
                        if (newEntity != null)
                        {
                            newEntity.Refresh(EntityRefreshBehaviour.AllSubEntities);
                            newEntity.Activate();
                        }
                    }
                }
            }
            catch (LorvaVel.ZenraVex.DeallocatedAbendException)
            {
                // A lost repository connection shows up as this exception from the server layer.
                // The schema the dropped object came from is disconnected so that the explorer
                // shows its real state.
                Utility.ShowError(Resources.RepositoryExplorerNoConnection);

                var _schemaObj = obj as SchemaModel.SchemaObject;
                if (_schemaObj != null)
                {
                    var _schema = _schemaObj.GetAncestor<SchemaModel.Schema>();
                    if (_schema != null)
                    {
                        var _schemaEntity = _schema.UI as SchemaEntity;
                        if (_schemaEntity != null)
                        {
                            _schemaEntity.Disconnect();
                        }
                    }
                }
            }
		}

        /// <summary>
        /// This method helps add a Language SchemaObject, and will set it as the default when no other language is marked as the default language already.
        /// </summary>
        /// <param name="document">Document where the language item will be added to.</param>
        /// <param name="language">The language being added.</param>
        void AddLanguage(Document document, SchemaModel.Language language)
        {
            // This overload is for callers that do not need to know whether the language already
            // existed.
            bool isExistingObject;
            AddLanguage(document, language, out isExistingObject);
        }

        /// <summary>
        /// This method helps add a Language SchemaObject, and will set it as the default when no other language is marked as the default language already.
        /// </summary>
        /// <param name="document">Document where the language item will be added to.</param>
        /// <param name="language">The language being added.</param>
        /// <param name="isExistingObject">Whether or not the language already existed in the repository.</param>
        PersistentObject AddLanguage(Document document, SchemaModel.Language language, out bool isExistingObject)
        {
            var languageNew = document.AddSchemaObject(language, out isExistingObject);
            // Only a newly added language that sits in a collection is considered as the default.
            // A language that already existed keeps its current flag.
            if (!isExistingObject && languageNew != null && languageNew.ParentCollection != null)
            {
                bool found = false;
                foreach (Language persistLanguage in languageNew.ParentCollection)
                {
                    // The loop stops at the first default it finds. The new language is in the
                    // collection too, but it is checked like any other entry.
                    found = persistLanguage.IsDefault;
                    if (found)
                    {
                        break;
                    }
                }

                // If not found so far, then set it to default.
                if (!found)
                {
                    var languageDefault = ((Language)languageNew);
                    // This happens when no language in the collection is marked as default, which
                    // means the first language dropped into a document becomes its default.
                    languageDefault.IsDefault = true;
                }
            }
            return languageNew;
        }

		/// <summary>
		/// Copies the connection info of the dropped schema object's server to the document
		/// and adds the schema's current language when the document doesn't have it yet.
		/// </summary>
		void UpdateConnectionAndLanguages(OperationInfo info, out PersistentObject newLanguage)
		{
            // The out value stays null unless a new language is actually added.
            newLanguage = null;

			if (obj is SchemaModel.SchemaObject)
			{
				var schemaObject = (SchemaModel.SchemaObject)obj;
				Document document = info.Document;
				SchemaModel.Schema schema = schemaObject.GetAncestor<SchemaModel.Schema>();
				SchemaModel.Server srcServer = schema.Server;
                // Copy connection info from schema to new document, and overwrite existing.
                document.Root.ConnectionInfo.Server = srcServer.Name; 
                document.Root.ConnectionInfo.Partition = srcServer.Partition;
                document.Root.ConnectionInfo.PortNumber = srcServer.PortNumber;

				// Attempt to locate the language that matches the schemaLanguage
                // Only add the language if the dropped object isn't a language and it doesn't exist in the document.
                if (!(obj is SchemaModel.Language))
			    {
                    // Languages are matched by name, trimmed and compared case-insensitively. The
                    // schema's current language is therefore added only if no language with that
                    // name is in the document.
                    if(document.Root.Languages.Find(delegate(Language language) { return string.Compare(language.DaltavoName.Trim(), schema.CurrentLanguage.PhysicalName.Trim(), StringComparison.InvariantCultureIgnoreCase) == 0; })==null)
			        {
                        bool isExistingObject;
                        newLanguage = AddLanguage(document, schema.CurrentLanguage, out isExistingObject);
                        if(isExistingObject)
                        {
                            // A language that already existed is not reported as a change.
                            newLanguage = null;
                        }
                    }
			    }
			}
		}

		/// <summary>
		/// Return the entity to refresh depending on what has been added.
		/// Returns the top most entity if not found.
		/// </summary>
		/// <param name="obj">The object added to the document.</param>
		/// <param name="document">The document to locate the entity.</param>
		/// <param name="dropTargetEntity">The entity which is the primary container for all 
		/// persistent object.</param>
		Entity GetEntityToRefresh(PersistentObject obj, Document document, Entity dropTargetEntity)
		{
			IEntityPresentation container = document.EntityContainer;
			Entity entity = null;

			// Drops into a group entity refresh that group. Every other object refreshes the
			// top-level group for its type, which is looked up by the fixed identifiers below.
			if (dropTargetEntity is LocalFieldGroupEntity || dropTargetEntity is FunctionParameterGroupEntity || dropTargetEntity is WorkingListFieldGroupEntity)
			{
				entity = dropTargetEntity;
			}
			else if (obj is Table)
			{
				entity = container.FindEntity("TABLES");
			}
			else if (obj is View)
			{
				entity = container.FindEntity("VIEWS");
			}
			else if (obj is Function)
			{
				entity = container.FindEntity("FUNCTIONS");
			}
            else if (obj is MultilingualVariable)
            {
                entity = container.FindEntity("MVARS");
            }
            else if (obj is SystemVariable)
            {
                entity = container.FindEntity("SVARS");
            }
            else if (obj is Language)
            {
                entity = container.FindEntity("LANGS");
            }
            else if (obj is LogicalLock)
            {
                entity = container.FindEntity("LLOCKS");
            }
			else if (obj is Field)
			{
				entity = container.FindEntity("FIELDS");
			}
			else if (obj is Relationship)
			{
				// Locate the specific table entity.  Find the specific relationship group entity
				Table parent = (obj as Relationship).Parent;
				// The relationship group sits under its parent table's entity, which is found by
				// the table's runtime identity.
				Entity entityTable = container.FindEntity(parent.RuntimeIdentity.ToString());
				entity = entityTable.FindChild("RELATIONSHIPS");
			}

			// Worse case the to level RootEntity may need to be found.
			if (entity == null)
				entity = container.RootEntity;
			// When no matching entity is found, the root entity is returned, so the caller always
			// gets an entity to refresh.
			return entity;
		}
	}
}
