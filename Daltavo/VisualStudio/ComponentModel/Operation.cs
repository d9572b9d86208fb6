/*
 * Runs document edits as queued units of work. Each Operation receives an OperationInfo carrying
 * the document, a shared OperationContext and a result flag, and it can add follow-up operations
 * to a queue that the caller owns. OperationContext records which persistent objects had their
 * schema updated, and which had their resources updated per language code.
 */
using System.Collections.Generic;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Daltavo.VisualStudio.ComponentModel
{
	internal abstract class Operation
	{
		public abstract void Do(OperationInfo info);
	}

	internal class OperationInfo
	{
		private readonly OperationResult result = new OperationResult();
		public OperationResult Result
		{
			get
			{
				return this.result;
			}
		}

		private readonly Queue<Operation> queue;

		private readonly Document document;
		public Document Document
		{
			get
			{
				return this.document;
			}
		}

		private readonly OperationContext context;
		public OperationContext Context
		{
			get
			{
				return this.context;
			}
		}
		
		public OperationInfo(Document document,
			Queue<Operation> queue,
			OperationContext context)
		{
			this.document = document;
			this.queue = queue;
			this.context = context;
		}

		/// <summary>
		/// Only appends to the shared queue; running the queued operations is left to whoever owns
		/// it.
		/// </summary>
		public void Queue(Operation operation)
		{
			queue.Enqueue(operation);
		}
	}

	internal class OperationResult
	{
		private bool modifyDocument;
		public bool DocumentModified
		{
			get { return this.modifyDocument; }
			set { this.modifyDocument = value; }
		}
	}

	internal class OperationContext
	{
		private readonly Dictionary<string, PersistentObject> schemaUpdatedPersistentObjects = new Dictionary<string, PersistentObject>();
		
		private readonly Dictionary<string, PersistentObject> resourceUpdatedPersistentObjects = new Dictionary<string, PersistentObject>();

		public void SetPersistentObjectSchemaUpdated(PersistentObject obj)
		{
			// Entries are keyed by RuntimeIdentity cast to string, so recording the same object
			// twice just overwrites the entry.
			this.schemaUpdatedPersistentObjects[(string)obj.RuntimeIdentity] = obj;
		}

		public void SetPersistentObjectResourceUpdated(PersistentObject obj, string languageCode)
		{
			this.resourceUpdatedPersistentObjects[this.GetMapKey(obj,languageCode)] = obj;
		}

		public bool IsPersistentObjectSchemaUpdated(PersistentObject obj)
		{
			return this.schemaUpdatedPersistentObjects.ContainsKey((string)obj.RuntimeIdentity);
		}

		public bool IsPersistentObjectResourceUpdated(PersistentObject obj, string languageCode)
		{
			return this.resourceUpdatedPersistentObjects.ContainsKey(this.GetMapKey(obj, languageCode));
		}

		/// <summary>
		/// Combines the identity and the language code around "!". For example, identity "a1" with
		/// code "de" gives "a1!de".
		/// </summary>
		private string GetMapKey(PersistentObject obj, string languageCode)
		{
			return (string)obj.RuntimeIdentity + "!" + languageCode;
		}
	}
}
