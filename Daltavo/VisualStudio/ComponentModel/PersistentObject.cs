/*
 * Base for document model nodes that a Document registers and that a property grid reads through
 * ICustomTypeDescriptor. Initialize attaches the Document, runs the IOnInitializeEvent hook and
 * gives this object as owner to each child container, found by reflection over [DataMember]
 * fields. Containers that hold the object call AddReferencedBy and RemoveReferencedBy, and
 * UpdateRegisteredStatus turns their owners' IsInDocument flags into a RegisterObject or
 * UnregisterObject call on the Document. Property descriptors are created lazily, once per object.
 * The LocalName descriptor validates an edit, applies it through the Document and refreshes the
 * editor's object list when the name changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Reflection;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel {
	[DataContract]
	internal abstract class PersistentObject : ICustomTypeDescriptor {
		/// <summary>
		/// Set only by Initialize; while it is null, UpdateRegisteredStatus does nothing and
		/// property edits are neither validated nor applied.
		/// </summary>
		private Document document;
		private bool isInDocument;
		/// <summary>
		/// Kept in step by PersistentObjectCollection Add, Remove, RemoveAt and Clear; the
		/// WithinCollection uniqueness check compares against this collection.
		/// </summary>
		private PersistentObjectCollection collection;
		/// <summary>
		/// Created on the first AddReferencedBy; holds each container at most once.
		/// </summary>
		private List<PersistentObjectContainer> referencedByList;
		[DataMember(Name = "Parent")] private PersistentObject parent;
		/// <summary>
		/// Null means no explicit name, so LocalName falls back to the logical name; ResetValue on
		/// the LocalName descriptor sets it back to null.
		/// </summary>
		[DataMember(Name = "Alias")] private string localName;
		private PersistentObjectContainer[] childContainers;
		private LogicalNamePropertyDescriptor logicalNameProperty;
		private IBMObjectNamePropertyDescriptor ibmObjectNameProperty;
		private LocalNamePropertyDescriptor localNameProperty;
		private RuntimeIdentity runtimeIdentity = RuntimeIdentity.Empty;

		protected PersistentObject() : base() {
		}

		public Document Document {
			get { return document; }
		}

		/// <summary>
		/// UpdateRegisteredStatus reads this flag both on this object and on the owners of the
		/// containers that reference it, but it never sets it.
		/// </summary>
		public bool IsInDocument {
			get { return isInDocument; }
			set { isInDocument = value; }
		}

		public RuntimeIdentity RuntimeIdentity {
			get { return runtimeIdentity; }
			set { runtimeIdentity = value; }
		}

		public PersistentObjectCollection ParentCollection {
			get { return collection; }
			set {
				if(ReferenceEquals(collection, value))
					return;
				collection = value;
			}
		}

		public PersistentObject Parent {
			get { return parent; }
			set {
				// ValidateParent runs before the assignment, so an override that throws leaves the
				// old parent in place.
				ValidateParent(value);
				parent = value;
			}
		}

		public string LocalName {
			// An explicit name wins; otherwise IHasLogicalName.LogicalName is used, and an object
			// with neither gives "".
			get {
				if(localName != null)
					return localName;
				var h = this as IHasLogicalName;
				return h == null ? "" : h.LogicalName;
			}
			set { localName = value; }
		}

		public void Initialize(Document document, bool isDeserialized) {
			// The Document is stored before the hook runs, so the IOnInitializeEvent handler can
			// already use it.
			this.document = document;
			var h = this as IOnInitializeEvent;
			if(h != null) h.Handle(isDeserialized);
			var children = GetChildrenContainers();
			// Each container gets this object as Owner, which UpdateRegisteredStatus later needs
			// to decide registration.
			foreach(var c in children) c.Initialize(this);
		}

		public virtual PersistentObjectCollection GetDefaultCollectionFor(PersistentObject child) {
			return null;
		}
		
		/// <summary>
		/// Bound to the IDescription interface type with no object, and Default behaviour makes it
		/// read-only (see PersistentObjectProperty.IsReadOnly).
		/// </summary>
		protected static readonly PersistentObjectProperty DescriptionProperty =
			new PersistentObjectProperty(
				typeof(IDescription), "Description", Resources.DispDescription,
				Resources.PropCategoryDaltavo, Resources.DescDescription,
				PersistentObjectProperty.Behaviour.Default);

		/// <summary>
		/// Starts at Parent, never at this object, and returns the nearest ancestor of type T, or
		/// null when the chain ends without one.
		/// </summary>
		public T GetAncestor<T>() where T : PersistentObject {
			var parent = Parent;
			while(!(parent is T) && parent != null) parent = parent.Parent;
			return (T)parent;
		}

		/// <summary>
		/// Hosting objects (or objects whom it's important to notify of the lifetime status of this object) should call this function on their children so
		/// that this object knows with which collections it is currently registered
		/// </summary>
		/// <param name="referencedBy"></param>
		public void AddReferencedBy(PersistentObjectContainer referencedBy) {
			if(referencedByList == null) referencedByList = new List<PersistentObjectContainer>();
			if(referencedByList.Contains(referencedBy)) return; // already registered with this object
			referencedByList.Add(referencedBy);
			// Only a newly recorded container triggers a status check; a repeated call returns
			// before it.
			UpdateRegisteredStatus();
		}

		/// <summary>
		/// The opposite of AddReferencedBy, above
		/// </summary>
		/// <param name="referencedBy"></param>
		public void RemoveReferencedBy(PersistentObjectContainer referencedBy) {
			if(referencedByList == null) return;
			// Only a container that was actually recorded triggers a status check.
			if(referencedByList.Remove(referencedBy)) UpdateRegisteredStatus();
		}

		internal void UpdateRegisteredStatus() {
			// Before Initialize, or before any container has referenced this object, registration
			// is left alone.
			if(referencedByList == null || Document == null) return; // nothing to do
			var alwaysUnregistered = true;
			var registered = false;
			// Containers are scanned in the order they were added. The scan stops at the first one
			// whose owner is in the document, or at the first one with no owner yet.
			foreach(var r in referencedByList) {
				var owner = r.Owner;
				if(owner == null) {
					// A container with no owner met before any registered one means the status
					// can't be decided yet, so the method returns without a change.
					alwaysUnregistered = false;
					break;
				}
				registered = owner.IsInDocument;
				if(registered) break; // as soon as one reference is registered, this entity is registered
			}
			// Example: with every owner set and none in the document while IsInDocument is true,
			// registered is false and the object is unregistered. An empty list after the last
			// RemoveReferencedBy gives the same result.
			if(!alwaysUnregistered || registered == IsInDocument) return;
			if(registered)
				Document.RegisterObject(this);
			else
				Document.UnregisterObject(this);
		}

		protected virtual void ValidateParent(PersistentObject parent) {}

		/// <summary>
		/// The result is cached on the first call, so a container field that is null then, or
		/// replaced later, is not seen afterwards.
		/// </summary>
		public PersistentObjectContainer[] GetChildrenContainers() {
			if(childContainers == null) {
				var list = new List<PersistentObjectContainer>();
				var fields = new List<FieldInfo>();
				var t = GetType();
				// Walks from the runtime type up to, but not including, PersistentObject, so the
				// Parent and Alias fields declared here are never collected.
				do {
					var f = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					fields.AddRange(f);
					t = t.BaseType;
				}
				while(t != null && t != typeof(PersistentObject));
				foreach(var f in fields) {
					var attributes = f.GetCustomAttributes(typeof(DataMemberAttribute), true);
					if(attributes.Length <= 0) continue;
					// Null field values and [DataMember] fields of other types are skipped.
					var o = f.GetValue(this);
					if(o is PersistentObjectContainer) list.Add((PersistentObjectContainer)o);
				}
				childContainers = list.ToArray();
			}
			return childContainers;
		}

		public override string ToString() {
			// Shows IDisplayName.Value when the object implements it, otherwise LocalName.
			return ((ICustomTypeDescriptor)this).GetComponentName();
		}

		protected LogicalNamePropertyDescriptor LogicalNameProperty {
			get {
				// Created once per object on first use and reused after that, like the other two
				// descriptor properties below.
				if(logicalNameProperty == null) logicalNameProperty = new LogicalNamePropertyDescriptor(this);
				return logicalNameProperty;
			}
		}

		protected IBMObjectNamePropertyDescriptor IbmObjectNameProperty {
			get {
				if(ibmObjectNameProperty == null) ibmObjectNameProperty = new IBMObjectNamePropertyDescriptor(this);
				return ibmObjectNameProperty;
			}
		}

		protected internal LocalNamePropertyDescriptor LocalNameProperty {
			get {
				// The virtual LocalNameUniquenessConstraint is read only once, when the descriptor
				// is first built.
				if(localNameProperty == null)
					localNameProperty = new LocalNamePropertyDescriptor(this, LocalNameUniquenessConstraint);
				return localNameProperty;
			}
		}

		/// <summary>
		/// True only when the object implements IProperties and its list contains the descriptor
		/// from LocalNameProperty; reading it creates that descriptor.
		/// </summary>
		internal bool HasLocalNameProperty {
			get {
				var hasProperty = false;
				var getProperties = this as IProperties;
				if(getProperties != null)
					hasProperty = Array.IndexOf<PropertyDescriptor>(getProperties.Properties, LocalNameProperty) >= 0;
				return hasProperty;
			}
		}

		/// <summary>
		/// By default a local name must differ from those of the other items in the same
		/// ParentCollection.
		/// </summary>
		protected virtual PersistentObjectProperty.ValueUniquenessConstraint LocalNameUniquenessConstraint {
			get { return PersistentObjectProperty.ValueUniquenessConstraint.WithinCollection; }
		}

		/// <summary>
		/// One empty collection is shared by every instance.
		/// </summary>
		private static readonly AttributeCollection emptyAttributes = new AttributeCollection(new Attribute[0]);

		AttributeCollection ICustomTypeDescriptor.GetAttributes() {
			return emptyAttributes;
		}

		string ICustomTypeDescriptor.GetClassName() {
			var disp = "";
			var c = this as IDisplayClass;
			if(c != null) disp = c.Value;
			return disp;
		}

		string ICustomTypeDescriptor.GetComponentName() {
			var disp = "";
			var c = this as IDisplayName;
			if(c != null) disp = c.Value;
			else disp = LocalName;
			return disp;
		}

		TypeConverter ICustomTypeDescriptor.GetConverter() {
			// Passing true skips this ICustomTypeDescriptor, so the lookup does not call back into
			// this method.
			return TypeDescriptor.GetConverter(this, true);
		}

		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() {
			return null;
		}

		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() {
			return null;
		}

		object ICustomTypeDescriptor.GetEditor(Type editorBaseType) {
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) {
			return new EventDescriptorCollection(new EventDescriptor[0]);
		}
		
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents() {
			return new EventDescriptorCollection(new EventDescriptor[0]);
		}
		
		/// <summary>
		/// The attribute filter is ignored; the list comes from IProperties, or is empty when the
		/// object doesn't implement it.
		/// </summary>
		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes) {
			var properties = new PropertyDescriptor[0];
			var getProperties = this as IProperties;
			if(getProperties != null) properties = getProperties.Properties;
			return new PropertyDescriptorCollection(properties);
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() {
			// With noCustomTypeDesc set to true, this returns the type's reflected properties
			// rather than the IProperties list given by the overload above.
			return TypeDescriptor.GetProperties(this, true); // Just sending out the properties of this node, doesn't matter how many nodes are selected

		}

		object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) {
			return this;
		}
		
		#region property descriptors

		/// <summary>
		/// This descriptor and the next one both edit LogicalName and differ only in category and
		/// description; each is writable only while the object has no peer key.
		/// </summary>
		protected class LogicalNamePropertyDescriptor : PersistentObjectProperty {
			public LogicalNamePropertyDescriptor(PersistentObject obj) :
				base(
					obj, "LogicalName", Resources.DispLogicalName, Resources.PropCategoryDaltavo,
					Resources.DescDaltavoName, Behaviour.EditableWhenNoPeer) {}
		}

		protected class IBMObjectNamePropertyDescriptor : PersistentObjectProperty {
			public IBMObjectNamePropertyDescriptor(PersistentObject obj) :
				base(
					obj, "LogicalName", Resources.DispLogicalName, Resources.PropCategoryIbm,
					Resources.DescIbmObjectName, Behaviour.EditableWhenNoPeer) {}
		}

		/// <summary>
		/// Edits LocalName with editing and no-blank behaviour, and enforces the owner's uniqueness
		/// constraint.
		/// </summary>
		protected internal class LocalNamePropertyDescriptor : PersistentObjectProperty {
			public LocalNamePropertyDescriptor(PersistentObject obj, ValueUniquenessConstraint uniquenessConstraint) :
				base(
					obj, "LocalName", Resources.DispLocalName, Resources.PropCategoryLocal, Resources.DescLocalName,
					Behaviour.Editable | Behaviour.NoBlank, uniquenessConstraint) {}

			/// <summary>
			/// Passed on to SetPropertyOperation for every LocalName change.
			/// </summary>
			public override bool RefreshAllObjectInstances {
				get { return true; }
			}

			/// <summary>
			/// Reset is offered only for an object that has a schema peer and an explicit local
			/// name, so a name that already falls back can't be reset again.
			/// </summary>
			public override bool CanResetValue(object component) {
				bool ret = false;
				var peerExists = component as IHasSchemaObjectPeer;
				PersistentObject persistentObject = component as PersistentObject;
				if(persistentObject != null)
				{
					if(peerExists != null && persistentObject.localName != null) ret = true;
				}

				return ret;
			}

			public override void ResetValue(object component) {
				PersistentObject p = (PersistentObject)component;
				// Writes the field directly, bypassing validation and the Document operation;
				// LocalName then falls back to the logical name.
				p.localName = null;
			}

			/// <summary> This needed to refresh outline view after each change of the LocalName = partlist name or attribute of related partlist attribute object
			/// Best place seemed to be here. This is the status before the change. 
			/// SetValue will set new value.
			/// GetValue is called after SetValue
			/// </summary>
			/// <param name="component"></param>
			/// <param name="value"></param>
			
			public override void SetValue(object component, object value) 
			{
			
				// A null component means the object this descriptor was created for.
				if( component == null )
					component = this.PersistentObject;

				// The old value is read before the change so that the refresh below runs only when
				// the name really changes.
				var v1 = GetValue(component);

				// Validates (throwing InvalidPropertyValueException on a bad value) and then
				// applies the change through the Document; nothing is applied when the component
				// has no Document.
				base.SetValue(component, value);
				
				// The comparison is against the requested value, so setting the current name again
				// does not refresh the list.
				if( !v1.Equals(value) && Document != null )
				{
					IEntityPresentation entityView = Document.EntityContainer as IEntityPresentation;
					// The list refreshes only when the entity view's data is a
					// ComponentModelEditor.
					var tve = entityView.GetData() as ComponentModelEditor;
					if( tve != null )
					{
						tve.RefreshObjectList();
					}
				}
			}
			/// <summary>This is copied here (in local descriptor class) from object property descriptor ( base class)
			/// This needed to refresh outline view after each change of the LocalName = partlist name or attribute of related partlist attribute object
			/// </summary>
			/// <param name="component"></param>
			/// <returns></returns>

			public override object GetValue(object component) 
			{
				// Null means the bound object, matching SetValue.
				if (component == null)
				  component = this.PersistentObject;

				return  base.GetValue(component);
			}
			
		}
		#endregion
	}

}
