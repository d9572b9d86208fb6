/*
 * A property descriptor that ties a property to a PersistentObject and makes edits go through the
 * Document. Behaviour flags decide IsReadOnly and whether blank strings are refused, and an
 * optional uniqueness constraint picks the other objects whose value must differ. SetValue calls
 * ValidateValue, which throws InvalidPropertyValueException on a bad value, and then wraps the
 * change in a SetPropertyOperation run by Document.DoOperation. When the component has no
 * Document, both validation and setting are skipped.
 */
using System;
using System.Collections.Generic;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjectFeatures;

namespace Daltavo.VisualStudio.ComponentModel {
	internal class PersistentObjectProperty : ObjectPropertyDescriptor {
		private readonly ValueUniquenessConstraint valueUniquenessConstraint;
		/// <summary>
		/// Null for descriptors built from a type alone; IsReadOnly and Document then act as if
		/// there were no object.
		/// </summary>
		private PersistentObject obj;
		private readonly Behaviour behaviour;

		protected PersistentObject PersistentObject {
			get { return obj; }
		}
		
		protected Document Document {
			get { return obj == null ? null : obj.Document; }
		}

		/// <summary>
		/// Passed to SetPropertyOperation; LocalNamePropertyDescriptor overrides it to true.
		/// </summary>
		public virtual bool RefreshAllObjectInstances {
			get { return false; }
		}

		[Flags]
		public enum Behaviour {
			/// <summary>
			/// Editable is 3, so it contains the EditableWhenNoPeer bit; IsReadOnly tests the full
			/// Editable mask first.
			/// </summary>
			Default = 0,

			//When there is not peer, a logical name is not used and should be editable.
			EditableWhenNoPeer = 1,

			//updates to file 
			Editable = 1 | 2,

			//Does not allow blank or empty values.
			NoBlank = 4
		}

		#region constraint classes

		public class ValueUniquenessConstraint {
			/// <summary>
			/// These two are shared instances; ValidateValue tells the constraints apart by type
			/// tests, not by identity.
			/// </summary>
			public static readonly ValueUniquenessConstraint WithinCollection =
				new ValueUniquenessWithinCollectionConstraint();

			public static readonly ValueUniquenessConstraint WithinObjectsOfSameType =
				new ValueUniquenessWithinObjectsOfSameTypeConstraint();

			/// <summary>
			/// Values must differ across every document object assignable to any of the given
			/// types.
			/// </summary>
			public static ValueUniquenessConstraint WithinObjectsOfSpecificType(params Type[] types) {
				return new ValueUniquenessWithinObjectsOfTypeConstraint(types);
			}
		}

		public class ValueUniquenessWithinCollectionConstraint : ValueUniquenessConstraint {}

		public class ValueUniquenessWithinObjectsOfSameTypeConstraint : ValueUniquenessConstraint {}

		public class ValueUniquenessWithinObjectsOfTypeConstraint : ValueUniquenessConstraint {
			public readonly Type[] BaseTypes;

			public ValueUniquenessWithinObjectsOfTypeConstraint(Type[] baseTypes) {
				BaseTypes = baseTypes;
			}
		}
		#endregion

		public PersistentObjectProperty(
			Type type, string propertyName, string displayName, string category, Behaviour behaviour) :
			this(null, type, propertyName, displayName, category, behaviour, null) {}

		public PersistentObjectProperty(
			Type type, string propertyName, string displayName, string category, string description, Behaviour behaviour) :
			this(null, type, propertyName, displayName, category, description, behaviour, null) {}

		/// <summary>
		/// persistentObject must not be null, because its runtime type becomes the reflected type.
		/// </summary>
		public PersistentObjectProperty(
			PersistentObject persistentObject, string propertyName, string displayName,
			string category, Behaviour behaviour) :
			this(persistentObject, persistentObject.GetType(), propertyName, displayName, category, behaviour, null) {}

		public PersistentObjectProperty(
			PersistentObject persistentObject, string propertyName, string displayName,
			string category, string description, Behaviour behaviour) :
			this(persistentObject, persistentObject.GetType(), propertyName, displayName, category, description, behaviour, null) {}
		
		public PersistentObjectProperty(
			PersistentObject persistentObject, string propertyName, string displayName,
			string category, Behaviour behaviour, ValueUniquenessConstraint valueUniquenessConstraint) :
			this(persistentObject, persistentObject.GetType(), propertyName, displayName, category, behaviour, valueUniquenessConstraint) {}
		
		public PersistentObjectProperty(
			PersistentObject persistentObject, string propertyName, string displayName,
			string category, string description, Behaviour behaviour, ValueUniquenessConstraint valueUniquenessConstraint) :
			this(persistentObject, persistentObject.GetType(), propertyName, displayName, category, description, behaviour, valueUniquenessConstraint) {}


		/// <summary>
		/// Forwards with an empty description.
		/// </summary>
		public PersistentObjectProperty(
			PersistentObject persistentObject, Type type, string propertyName, string displayName,
			string category, Behaviour behaviour, ValueUniquenessConstraint valueUniquenessConstraint) :
			this(persistentObject, type, propertyName, displayName, category, "", behaviour, valueUniquenessConstraint) {
		}

		public PersistentObjectProperty(
			PersistentObject persistentObject, Type type, string propertyName, string displayName,
			string category, string description, Behaviour behaviour, ValueUniquenessConstraint valueUniquenessConstraint) :
			base(type, propertyName, displayName, category, description) {
			this.behaviour = behaviour;
			this.valueUniquenessConstraint = valueUniquenessConstraint;
			obj = persistentObject;
		}

		/// <summary>
		/// Examples: Editable|NoBlank (7) is writable; EditableWhenNoPeer (1) is writable until the
		/// bound object's peer UniqueKey is non-null; Default (0) or NoBlank (4) alone is
		/// read-only.
		/// </summary>
		public override bool IsReadOnly {
			get {
				bool isReadOnly = true;
				if((behaviour & Behaviour.Editable) == Behaviour.Editable) isReadOnly = false;
				else if((behaviour & Behaviour.EditableWhenNoPeer) == Behaviour.EditableWhenNoPeer) {
					isReadOnly = false;
					// Only the bound object is checked, not the component being edited.
					if(PersistentObject is IHasSchemaObjectPeer) {
						IHasSchemaObjectPeer hasPeer = (IHasSchemaObjectPeer)PersistentObject;
						isReadOnly = hasPeer.UniqueKey != null;
					}
				}
				else isReadOnly = true;
				return isReadOnly;
			}
		}

		public override void SetValue(object component, object value) {
			Document document = null;
			if(component is PersistentObject) document = ((PersistentObject)component).Document;
			// With no Document, the edit is silently dropped.
			if(document != null) {
				ValidateValue(component, value); // throws if not
				// The change goes through SetPropertyOperation and Document.DoOperation rather
				// than being written directly here.
				var op = new SetPropertyOperation(component, PropertyInfo, value, RefreshAllObjectInstances);

				document.DoOperation(new Operation[] { op });
			}
		}

		public void ValidateValue(object component, object value) {
			Document document = null;
			if(component is PersistentObject) document = ((PersistentObject)component).Document;
			if(document != null) {
				// Only string values are checked, after trimming, so "  " is rejected; non-string
				// and null values pass.
				if((behaviour & Behaviour.NoBlank) != 0) {
					string sValue = value as string;
					if(sValue != null) {
						sValue = sValue.Trim();
						if(sValue.Length == 0) throw new InvalidPropertyValueException(Resources.PropertyValueBlankNotAllowed);
					}
				}
				if(valueUniquenessConstraint != null) {
					IEnumerable<PersistentObject> objects = null;
					var tObj = component as PersistentObject;
					if(valueUniquenessConstraint is ValueUniquenessWithinCollectionConstraint) {
						// An object outside any collection skips the check.
						if(tObj.ParentCollection != null) objects = tObj.ParentCollection;
					}
					else if(valueUniquenessConstraint is ValueUniquenessWithinObjectsOfSameTypeConstraint ||
					        valueUniquenessConstraint is ValueUniquenessWithinObjectsOfTypeConstraint) {
						// Same-type matching uses IsAssignableFrom, so objects of derived types
						// take part as well.
						var baseTypes = new[] { tObj.GetType() };
						if(valueUniquenessConstraint is ValueUniquenessWithinObjectsOfTypeConstraint)
							baseTypes = ((ValueUniquenessWithinObjectsOfTypeConstraint)valueUniquenessConstraint).BaseTypes;
						objects = document.GetObjects(o => {
						                              	var tInAllowedBaseType = false;
						                              	foreach(var t in baseTypes) {
						                              		if(t.IsAssignableFrom(o.GetType())) {
						                              			tInAllowedBaseType = true;
						                              			break;
						                              		}
						                              	}
						                              	return tInAllowedBaseType;
						                              });
					}
					// The edited object is skipped, so re-entering its own current value is
					// allowed.
					if(objects != null) foreach(PersistentObject o in objects) {
							if(ReferenceEquals(o, tObj)) continue;
							// Reads the other object through this descriptor's reflected property.
							object otherValue = GetValue(o);
							var compareEqual = IsValueEqual(value, otherValue);
							if(compareEqual) throw new InvalidPropertyValueException(Resources.PropertyValueNotUniqueWithinCollection);
						}
				}
			}
		}
		/// <summary>
		/// Two nulls are equal; strings are compared after trimming and case-sensitively, so "A "
		/// equals "A" but not "a"; other values use Equals.
		/// </summary>
		private static bool IsValueEqual(object o1, object o2) {
			var ret = false;
			if(o1 == null && o2 == null) ret = true;
			else if(o1 != null && o2 != null)
				if(o1 is string && o2 is string) ret = ((string)o1).Trim() == ((string)o2).Trim();
				else ret = o1.Equals(o2);
			return ret;
		}
	}
}
