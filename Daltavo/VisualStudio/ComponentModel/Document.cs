using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Daltavo.Util;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.SchemaModel;
using Schema = Daltavo.VisualStudio.ComponentModel.PersistentObjects.Schema;

namespace Daltavo.VisualStudio.ComponentModel
{
	/// <summary> 
	/// This is the root class for the document that stores the data model. It links
	/// to the EntiityDesignerDocument. EntiityDesignerDocument is where all the business logic
	/// is implemented and is accessible by both Visual Studio and the presetation classes.
	/// The data model is held in the schema object (<see cref="Schema"/>). Most of the methods presented
	/// here are interfacing with the schema objects. This hierarchical model is used in 
	/// Visual Studio under the "Model Explorer" window in Values mode.
	/// </summary>
	internal class Document
	{
		/// <summary>
		/// Raised only when IsDirty actually changes value. Initialize assigns the field directly
		/// and does not raise it.
		/// </summary>
		public event EventHandler IsDirtyChanged;
		public event AfterOperationEventHandler AfterOperation;

		/// <summary>
		/// Maps each schema UniqueKey to its model object. RegisterObject throws if a second,
		/// different object arrives with a key that is already mapped.
		/// </summary>
		private readonly Dictionary<string, PersistentObject> objectMapByKey =
			new Dictionary<string, PersistentObject>();
		/// <summary>
		/// Holds every registered object by its RuntimeIdentity. AllObjects is a live view of these
		/// values.
		/// </summary>
		private readonly Dictionary<RuntimeIdentity, PersistentObject> objectRegister =
			new Dictionary<RuntimeIdentity, PersistentObject>();

		private ContentCache contentCache;
		private RuntimeIdentity nextRuntimeIdentity;
		private IEntityPresentation entityContainer;
		private bool isDirty;
		private OperationContext operationContext;
		private Schema root;
		private static Type[] serializerKnownTypes;
		private bool objectRegisterHasChanged;

		/// <summary>
		/// Returns the EntyDesignDocument that this document belongs to.
		/// The EntyDesignDocument holds the view as well as the implementatoin
		/// of the functionality relating to the data model that the EntityDocument object holds.
		/// </summary>
		public IEntityPresentation EntityContainer
		{
			get { return entityContainer; }
		}

		/// <summary>
		/// Returns a bool indicating state of the data model (EntityDocument).
		/// Setting this value causes a save prompt to occur when a user attempts a 
		/// close of the document or close of the visual studio instance in the case
		/// of multiple data model instances exist.
		/// </summary>
		public bool IsDirty
		{
			get { return isDirty; }
			set
			{
				if (isDirty != value)
				{
					isDirty = value;
					OnDirtyChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Exposes an OperationContext during an operation of the data model.
		/// </summary>
		public OperationContext OperationContext
		{
			get { return operationContext; }
		}

		/// <summary>
		/// Returns the Root Schema Object. The root schema object hierarchy is used by the
		/// Model Explorer in Values mode.
		/// </summary>
		public Schema Root
		{
			get { return root; }
		}

		/// <summary>
		/// Constructs the schema object (<see cref="Schema"/>).
		/// </summary>
		/// <param name="entityContainer">
		/// Refers to an entity designer document - <see cref="IEntityPresentation"/>
		/// </param>
		public Document(IEntityPresentation entityContainer)
		{
			this.entityContainer = entityContainer;

			Initialize(null, null);
		}

		/// <summary>
		/// Maps each schema type to its model counterpart and returns null for any other type. The
		/// first matching branch wins, so a subtype must be tested before its base type.
		/// </summary>
		private PersistentObject CreatePersistentObjectFor(SchemaObject schemaObject)
		{
			PersistentObject obj = null;
			if (schemaObject is Daltavo.VisualStudio.SchemaModel.Column)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.Column();
			}
			else if (schemaObject is Daltavo.VisualStudio.SchemaModel.Field)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.Field();
			}
			else if (schemaObject is Daltavo.VisualStudio.SchemaModel.Function)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.Function();
			}
			else if (schemaObject is Daltavo.VisualStudio.SchemaModel.KeyColumn)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.KeyColumn();
			}
			else if (schemaObject is Daltavo.VisualStudio.SchemaModel.Language)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.Language();
			}
			else if (schemaObject is Daltavo.VisualStudio.SchemaModel.Relationship)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.Relationship();
			}
			else if (schemaObject is Daltavo.VisualStudio.SchemaModel.RelationshipKey)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.RelationshipKey();
			}
			else if (schemaObject is Daltavo.VisualStudio.SchemaModel.Table)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.Table();
			}
			else if (schemaObject is Daltavo.VisualStudio.SchemaModel.View)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.View();
			}
			else if (schemaObject is Daltavo.VisualStudio.SchemaModel.MultilingualVariable)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.MultilingualVariable();
			}
			else if (schemaObject is Daltavo.VisualStudio.SchemaModel.SystemVariable)
			{
				obj = new Daltavo.VisualStudio.ComponentModel.PersistentObjects.SystemVariable();
			}

			return obj;
		}

		/// <summary>
		/// Resets identities, maps and state for a fresh or loaded tree. With no root given, it
		/// builds an empty Schema. The cached XML becomes the text the tree was read from, or none.
		/// </summary>
		private void Initialize(Schema root, ContentCache contentCache)
		{
			nextRuntimeIdentity = RuntimeIdentity.First;
			isDirty = false;
			this.contentCache = contentCache;

			this.operationContext = null;

			this.objectRegister.Clear();
			this.objectMapByKey.Clear();

			this.root = root ?? New<Schema>(null);
		}

		protected void OnDirtyChanged(EventArgs args)
		{
			// Every IsDirty transition also drops the cached XML, so the next ToString serializes
			// again.
			this.contentCache = null; // any change in IsDirty state will invalidate the content cache
			if (this.IsDirtyChanged != null)
			{
				IsDirtyChanged(this, args);
			}
		}

		public void DoOperation(params Operation[] ops)
		{
			DoOperation((IEnumerable<Operation>)ops);
		}

		/// <summary>
		/// Plays a batch of operations in order. Each operation gets the live queue through
		/// OperationInfo and may enqueue follow-up operations. Those run after the operations
		/// already waiting, until the queue is empty.
		/// </summary>
		public void DoOperation(IEnumerable<Operation> ops)
		{
			objectRegisterHasChanged = false;

			// AnalyseRefreshRequest and the Refresh methods read this context, so they only work
			// while a batch is running.
			operationContext = new OperationContext();

			try
			{
				Queue<Operation> queue = new Queue<Operation>();

				foreach (Operation op in ops)
				{
					queue.Enqueue(op);
				}

				{
					bool documentModified = false;

					// play queue until it's empty
					while (queue.Count > 0)
					{
						// fetch front op and remove it from queue
						Operation op = queue.Dequeue();

						OperationInfo opInfo = new OperationInfo(
							this, queue, operationContext);

						// process operation
						op.Do(opInfo);

						// process result
						if (!documentModified)
						{
							// Once any operation reports a modification, the flag stays true for
							// the rest of the batch.
							documentModified = opInfo.Result.DocumentModified;
						}
					}

					// An operation that changed nothing leaves a dirty document dirty. If an
					// operation throws, neither this line nor AfterOperation runs.
					this.IsDirty |= documentModified || objectRegisterHasChanged;
					// A change drops the cached XML also when the document was dirty already.
					if (documentModified || objectRegisterHasChanged)
					{
						this.contentCache = null;
					}
					{
						if (AfterOperation != null)
						{
							AfterOperationEventArgs eventArgs =
								new AfterOperationEventArgs(objectRegisterHasChanged);
							AfterOperation(this, eventArgs);
						}
					}
				}

			}
			finally
			{
				// Cleared even on failure, so a later batch never sees stale per-object refresh
				// flags.
				operationContext = null;
			}
		}

		public ICollection<PersistentObject> AllObjects
		{
			get { return this.objectRegister.Values; }
		}

		public T[] GetObjects<T>() where T: PersistentObject
		{
			List<T> objs = new List<T>();

			foreach (PersistentObject obj in GetObjects(
				delegate(PersistentObject x)
				{
					return x is T;
				}))
			{
				T item = (T)obj;
				objs.Add(item);
			}

			return objs.ToArray();
		}

		/// <summary>
		/// A null predicate returns every registered object. The result is a new array, so it is
		/// safe to change the register while looping over it.
		/// </summary>
		public PersistentObject[] GetObjects(Predicate<PersistentObject> match)
		{
			List<PersistentObject> objs = new List<PersistentObject>();

			foreach (PersistentObject obj in this.AllObjects)
			{
				if (match == null || match(obj))
				{
					objs.Add(obj);
				}
			}

			return objs.ToArray();
		}

		public void AddSchemaObject(SchemaObject schemaObject)
		{
			bool isExistingObject;
			AddSchemaObject(schemaObject, out isExistingObject);
		}

		/// <summary>
		/// isExistingObject is false only when the object was newly added to its parent's default
		/// collection. The root has no parent, so it always reports as existing.
		/// </summary>
		public PersistentObject AddSchemaObject(
			SchemaObject schemaObject, out bool isExistingObject)
		{
			isExistingObject = true;

			PersistentObject obj = GetPersistentObject(schemaObject);
			if (obj.Parent != null)
			{
				Refresh(obj, schemaObject);

				PersistentObjectCollection collection =
					obj.Parent.GetDefaultCollectionFor(obj);

				if (collection != null &&
					!collection.Contains(schemaObject.UniqueKey))
				{
					collection.Add(obj);
					isExistingObject = false;
				}
			}

			return obj;
		}

		/// <summary>
		/// Throws InvalidCastException if the object mapped for this key is not a T.
		/// </summary>
		public T Get<T>(SchemaObject repObject) where T: PersistentObject
		{
			PersistentObject obj = GetPersistentObject(repObject);
			return (T)obj;
		}

		/// <summary>
		/// Builds an unregistered object. It gets the first name "EntityN" (N = 1, 2, …) that no
		/// registered object uses as either its local or its logical name. For example, with
		/// Entity1 and Entity2 taken, the new object becomes Entity3.
		/// </summary>
		public T New<T>(PersistentObject parent) where T: PersistentObject, new()
		{
			T obj = new T();

			// initialize object

			{
				string initialName = "";
				int i = 1;

				Predicate<PersistentObject> match = delegate(PersistentObject x) {
					bool found = Utility.KeyEqual(x.LocalName, initialName);

					if (!found && x is IHasLogicalName)
					{
						found = Utility.KeyEqual(
							((IHasLogicalName)x).LogicalName, initialName);
					}

					return found;
				};

				do
				{
					initialName = String.Format("Entity{0}", i++);
				} while (Utility.Find(this.AllObjects, match) != null);

				if (obj is IHasLogicalName)
				{
					((IHasLogicalName) obj).LogicalName = initialName;
				}
				else
				{
					obj.LocalName = initialName;
				}
			}

			obj.Parent = parent;
			// Identities are handed out in increasing order and restart at RuntimeIdentity.First
			// in Initialize.
			obj.RuntimeIdentity = this.nextRuntimeIdentity++;
			obj.Initialize(this, false);

			return obj;
		}

		/// <summary>
		/// Ensures that an object is in the representation. If not exist one will be created
		/// and initialized.
		/// </summary>
		private PersistentObject GetPersistentObject(SchemaObject schemaObject)
		{
			PersistentObject obj;
			string key = schemaObject.UniqueKey;

			// Every schema node maps to the single Root, so its key is never put into the map.
			if (schemaObject is Daltavo.VisualStudio.SchemaModel.Schema)
			{
				obj = Root;
			}
			else if (!objectMapByKey.TryGetValue(key, out obj))
			{
				PersistentObject parentOfObj = null;
				if (schemaObject.Parent != null)
				{
					parentOfObj = GetPersistentObject(schemaObject.Parent);
				}

				// Resolving the parent may already have created and mapped this key while reading
				// the parent's children. Checking again here avoids creating a second object for
				// the key.
				if (!objectMapByKey.TryGetValue(key, out obj))
				{
					obj = CreatePersistentObjectFor(schemaObject);
					objectMapByKey[key] = obj;

					obj.Parent = parentOfObj;
					obj.RuntimeIdentity = this.nextRuntimeIdentity++;
					obj.Initialize(this, false);

					ReadSchemaOptions options = new ReadSchemaOptions();
					options.Resources = true;
					options.Schema = true;
					Refresh(obj, schemaObject, options);
				}
			}

			return obj;
		}

		public void Refresh(PersistentObject persistentObject, SchemaObject obj)
		{
			ReadSchemaOptions options = new ReadSchemaOptions();
			options.Resources = true;
			options.Schema = true;

			Refresh(persistentObject, obj, options);
		}

		/// <summary>
		/// Only refreshes an object whose key is unset or already equal to the schema object's key;
		/// an object bound to another key is left alone. The schema object must have a Schema
		/// ancestor, because its Server gives the resource language.
		/// </summary>
		public void Refresh(PersistentObject persistentObject,
			SchemaObject obj, ReadSchemaOptions options)
		{
			if (persistentObject is IHasSchemaObjectPeer && obj != null)
			{
				IHasSchemaObjectPeer peerPersistentObject =
					(IHasSchemaObjectPeer) persistentObject;

				if (peerPersistentObject.UniqueKey == null ||
					peerPersistentObject.UniqueKey == obj.UniqueKey)
				{
					peerPersistentObject.UniqueKey = obj.UniqueKey;

					bool shouldProceed;
					ReadSchemaOptions correctedOptions;

					Daltavo.VisualStudio.SchemaModel.Schema schema =
						obj.GetAncestor<Daltavo.VisualStudio.SchemaModel.Schema>();
					AnalyseRefreshRequest(persistentObject, schema.Server, options,
						out shouldProceed, out correctedOptions);

					if (shouldProceed)
					{
						ReadFromSchemaObject(persistentObject, obj, correctedOptions);
					}
				}
			}
		}

		public void Refresh(PersistentObject persistentObject, Server server,
			ReadSchemaOptions options)
		{
			if (persistentObject is IHasSchemaObjectPeer)
			{
				IHasSchemaObjectPeer peerPersistentObject =
					(IHasSchemaObjectPeer) persistentObject;

				bool shouldProceed;
				ReadSchemaOptions correctedOptions;
				AnalyseRefreshRequest(persistentObject, server, options,
					out shouldProceed, out correctedOptions);

				if (shouldProceed)
				{
					SchemaObject result = peerPersistentObject.DiscoverSchemaObject(server);

					if (result != null)
					{
						// Rebinds the object when discovery on this server returns a schema object
						// under a different key.
						if (result.UniqueKey != peerPersistentObject.UniqueKey)
						{
							peerPersistentObject.UniqueKey = result.UniqueKey;
						}

						ReadFromSchemaObject(persistentObject, result, correctedOptions);
					}
				}
			}
		}
		/// <summary>
		/// Within one batch, each object reads its schema at most once, and its resources at most
		/// once per server language. Later requests for parts already read are dropped, and
		/// shouldProceed becomes false when nothing is left to read.
		/// </summary>
		private void AnalyseRefreshRequest(PersistentObject persistentObject, Server server,
			ReadSchemaOptions options, out bool shouldProceed, out ReadSchemaOptions newOptions)
		{
			OperationContext context = OperationContext;

			newOptions = new ReadSchemaOptions();
			newOptions.Schema = false;
			newOptions.Resources = false;

			if (options.Schema && !context.IsPersistentObjectSchemaUpdated(persistentObject))
			{
				context.SetPersistentObjectSchemaUpdated(persistentObject);
				newOptions.Schema = true;
			}

			if (options.Resources && !context.IsPersistentObjectResourceUpdated(
				persistentObject, server.Language))
			{
				context.SetPersistentObjectResourceUpdated(
					persistentObject, server.Language);
				newOptions.Resources = true;
			}

			shouldProceed = newOptions.Schema || newOptions.Resources;
		}

		private void ReadFromSchemaObject(PersistentObject persistentObject,
			SchemaObject schemaObject, ReadSchemaOptions options)
		{
			IHasSchemaObjectPeer peerPersistentObject = persistentObject as IHasSchemaObjectPeer;
			peerPersistentObject.ReadSchemaObject(schemaObject, options);
		}

		/// <summary>
		/// Syncs list1 with list2 by UniqueKey. Every item must yield a non-null key, because
		/// Dictionary rejects null keys. With duplicate keys, the last item wins.
		/// </summary>
		public void RefreshCollection<T>(
			PersistentObjectCollection<T> list1, IEnumerable list2, bool insertNew,
			ReadSchemaOptions options) where T : PersistentObject
		{
			Document thisObj = this;
			Dictionary<string, T> dict1 = new Dictionary<string, T>();
			Dictionary<string, SchemaObject> dict2 = new Dictionary<string, SchemaObject>();

			foreach (T obj in list1)
			{
				dict1[GetItemKey(obj)] = obj;
			}

			foreach (SchemaObject obj in list2)
			{
				dict2[GetItemKey(obj)] = obj;
			}

			// Removal only happens on a schema read: items with no counterpart in list2 are
			// removed. The index only advances when the item stays.
			if (options.Schema)
			{
				for (int i = 0; i < list1.Count;)
				{
					T obj = list1[i];
					string key = GetItemKey(obj);

					if (dict2.ContainsKey(key))
					{
						i++;
					}
					else
					{
						list1.RemoveAt(i);
					}
				}
			}

			foreach (T obj in list1.AsReadOnly())
			{
				string key = GetItemKey(obj);
				// Every remaining item needs a counterpart in list2, or this lookup throws
				// KeyNotFoundException.
				Refresh(obj, dict2[key], options);
			}

			if (options.Schema)
			{
				if (insertNew)
				{
					foreach (SchemaObject obj in list2)
					{
						string key = GetItemKey(obj);
						// dict1 was filled before removals, so "new" means absent from the
						// original list1.
						if (!dict1.ContainsKey(key))
						{
							T newObj = thisObj.Get<T>(obj);
							Refresh(newObj, obj);
							list1.Add(newObj);
						}
					}
				}
			}
		}

		private static string GetItemKey(object obj)
		{
			string key = null;

			if (obj is SchemaObject)
			{
				SchemaObject schemaObj = (SchemaObject)obj;
				key = schemaObj.UniqueKey;
			}
			else if (obj is PersistentObject && obj is IHasSchemaObjectPeer)
			{
				IHasSchemaObjectPeer peer = (IHasSchemaObjectPeer)obj;
				key = peer.UniqueKey;
			}

			return key;
		}


		/// <summary>
		/// The known types are every PersistentObject subclass in this assembly, found once and
		/// kept in a static field. The trailing arguments set no object limit, ignore extension
		/// data and preserve object references. Preserving references keeps shared objects and
		/// cycles, such as Parent links, as single instances.
		/// </summary>
		private static DataContractSerializer CreateSerializer()
		{
			if (serializerKnownTypes == null)
			{
				List<Type> klist = new List<Type>();
				foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
				{
					if (typeof(PersistentObject).IsAssignableFrom(t))
					{
						klist.Add(t);
					}

					serializerKnownTypes = klist.ToArray();
				}
			}

			DataContractSerializer serializer = new DataContractSerializer(typeof(Schema), "Document", "www.daltavo.com",
				serializerKnownTypes, int.MaxValue, true, true, null);

			return serializer;
		}
	
		private void EnsureContentCache()
		{
			if (contentCache == null)
			{
				// Objects get a chance to update their state before it is written out.
				foreach (PersistentObject obj in AllObjects)
				{
					IBeforeSerializationEvent lnk = obj as IBeforeSerializationEvent;
					if (lnk != null)
					{
						lnk.Handle();
					}
				}

				StringWriter textWriter = new StringWriter();
				DataContractSerializer serializer = CreateSerializer();

				XmlWriter xmlWriter = new XmlTextWriter(textWriter);
				serializer.WriteObject(xmlWriter, root);

				this.contentCache = new ContentCache(textWriter.ToString());
			}
		}

		public override string ToString()
		{
			EnsureContentCache();
			return contentCache;
		}

		public static implicit operator string(Document document)
		{
			return document.ToString();
		}

		public static implicit operator byte[] (Document document)
		{
			document.EnsureContentCache();
			return document.contentCache.AsBytes;
		}

		public void Save(TextWriter writer)
		{
			writer.Write(this.ToString());
		}

		public void Load(TextReader reader)
		{
			ContentCache contentCache = null;
			Schema root = null;

			if (reader != null)
			{
				contentCache = new ContentCache(reader);

				DataContractSerializer serializer = CreateSerializer();

				try
				{
					// The XmlReader conversion prohibits DTDs and resolves nothing external.
					root = (Schema) serializer.ReadObject(contentCache);
				}
				catch (Exception x)
				{
					// On a read failure, the document falls back to an empty Schema after showing
					// the message.
					System.Windows.Forms.MessageBox.Show(x.Message);
					contentCache = null;
				}
			}

			Initialize(root, contentCache);
			// Registers the whole loaded tree first. Each object's Initialize then runs only after
			// every other object is already in the register.
			RegisterObject(this.root);

			foreach (PersistentObject obj in AllObjects)
			{
				obj.Initialize(this, true);
			}
		}

		/// <summary>
		/// Registers the object and, recursively, its children. An object whose identity is already
		/// registered is skipped together with its subtree. An object with an Empty identity gets
		/// the next identity.
		/// </summary>
		public void RegisterObject(PersistentObject obj)
		{
			string key = null;

			if (obj is IHasSchemaObjectPeer)
			{
				key = ((IHasSchemaObjectPeer)obj).UniqueKey;
			}

			bool exists = false;

			{
				if (obj.RuntimeIdentity != RuntimeIdentity.Empty)
				{
					exists = objectRegister.ContainsKey(obj.RuntimeIdentity);
				}
			}

			if (!exists)
			{
				if (key != null)
				{
					PersistentObject objAtKey;
					if (objectMapByKey.TryGetValue(key, out objAtKey))
					{
						if (obj != objAtKey)
						{
							throw new Exception(Localizable.Resources.ModelDocumentCorrupted);
						}
					}
					else
					{
						objectMapByKey[key] = obj;
					}
				}

				if (obj.RuntimeIdentity == RuntimeIdentity.Empty)
				{
					obj.RuntimeIdentity = this.nextRuntimeIdentity++;
				}

				objectRegister[obj.RuntimeIdentity] = obj;
				obj.IsInDocument = true;
				OnObjectRegisterChanged(EventArgs.Empty);

				IEnumerable<PersistentObjectContainer> children =
					obj.GetChildrenContainers();

				foreach (PersistentObjectContainer child in children)
				{
					foreach (PersistentObject item in child)
					{
						RegisterObject(item);
					}
				}
			}
		}

		/// <summary>
		/// Removes the object by key and identity. Its children are not removed here; each one
		/// re-evaluates its own status through UpdateRegisteredStatus.
		/// </summary>
		public void UnregisterObject(PersistentObject obj)
		{
			obj.IsInDocument = false;

			if (obj is IHasSchemaObjectPeer)
			{
				string key = ((IHasSchemaObjectPeer)obj).UniqueKey;
				if (key != null)
				{
					objectMapByKey.Remove(key);
				}
			}

			if (obj.RuntimeIdentity != RuntimeIdentity.Empty)
			{
				if (objectRegister.Remove(obj.RuntimeIdentity))
				{
					OnObjectRegisterChanged(EventArgs.Empty);
				}
			}

			IEnumerable<PersistentObjectContainer> children =
				obj.GetChildrenContainers();

			foreach (PersistentObjectContainer child in children)
			{
				foreach (PersistentObject item in child)
				{
					item.UpdateRegisteredStatus();
				}
			}
		}

		protected void OnObjectRegisterChanged(EventArgs args)
		{
			this.objectRegisterHasChanged = true;
		}

		#region ContentCache nested class

		/// <summary>
		/// Holds the XML as text and as UTF-16 bytes for one serialized state.
		/// </summary>
		private class ContentCache
		{
			private readonly string AsText;
			private readonly byte[] asBytes;

			public byte[] AsBytes
			{
				get { return asBytes; }
			}

			public ContentCache(string asText)
			{
				AsText = asText;

				// This is to support visual studio's L-XML editor for this document...
				// As it requires the unicode to contain a trailing null. Adds a null to
				// the end.
				byte[] bytes = System.Text.Encoding.Unicode.GetBytes(asText);
				// Two extra zero bytes form one UTF-16 null char. For example, "ab" becomes 4
				// bytes + 2 = 6 bytes.
				Array.Resize(ref bytes, bytes.Length + 2);
				bytes[bytes.Length - 1] = bytes[bytes.Length - 2] = 0;
				this.asBytes = bytes;
			}

			public ContentCache(TextReader reader)
				: this(reader.ReadToEnd())
			{
			}

			public override string ToString()
			{
				return AsText;
			}

			public static implicit operator string(ContentCache obj)
			{
				return obj.AsText;
			}

			public static implicit operator byte[](ContentCache obj)
			{
				return obj.AsBytes;
			}

			public static implicit operator TextReader(ContentCache obj)
			{
				return new StringReader(obj.ToString());
			}

			public static implicit operator XmlReader(ContentCache obj)
			{
				// note: cannot use "XmlReader = StringReader(string)" because of
				// a known bug in .Net. The constructor seems to eat the last char
				// in a string if the string is the same as the internal char buffer
				// size. Since then the constructor is fixed. This bug should also be
				// "fixed" in .Net 3.0.

				XmlTextReader reader = new XmlTextReader((TextReader)obj);
				reader.DtdProcessing = DtdProcessing.Prohibit;
				reader.XmlResolver = null;
				return reader;
			}
		}

		#endregion
	}
}
