/*
 * A reflection-backed PropertyDescriptor that reads and writes one property of objectType and
 * supplies its own display name, category and description. It never offers a reset or
 * serialization, and subclasses tighten IsReadOnly and SetValue.
 */
using System;
using System.ComponentModel;

namespace Daltavo.VisualStudio
{
	internal class ObjectPropertyDescriptor : PropertyDescriptor {
		private readonly Type objectType;
		private readonly System.Reflection.PropertyInfo propertyInfo;
		private readonly string displayName;
		private readonly string category;
		private readonly string description;

		/// <summary>
		/// Copies the type, property name, display name and category, but the description becomes
		/// "".
		/// </summary>
		public ObjectPropertyDescriptor(ObjectPropertyDescriptor template) :
			this(template.objectType, template.propertyInfo.Name, template.displayName, template.category) {}

		public ObjectPropertyDescriptor(ObjectPropertyDescriptor template, string displayName, string category) :
			this(template.objectType, template.propertyInfo.Name, displayName, category) {}

		public ObjectPropertyDescriptor(Type objectType, string propertyName) :
			this(objectType, propertyName, null, null) {}

		public ObjectPropertyDescriptor(Type objectType, string propertyName, string displayName, string category)
			: this(objectType, propertyName, displayName, category,"") {}

		public ObjectPropertyDescriptor(Type objectType, string propertyName, string displayName, string category, string description) :
			base(propertyName, new Attribute[0]) {
			this.objectType = objectType;
			// propertyName must name a public property of objectType; otherwise propertyInfo is
			// null and every value or type access fails.
			propertyInfo = objectType.GetProperty(propertyName);
			this.displayName = displayName;
			this.category = category;
			this.description = description;
		}

		protected System.Reflection.PropertyInfo PropertyInfo {
			get { return propertyInfo; }
		}

		public override bool CanResetValue(object component) {
			return false;
		}

		public override string DisplayName {
			// A null display name falls back to the property name.
			get { return displayName ?? base.DisplayName; }
		}

		public override string Category {
			get { return category; }
		}

		public override string Description {
			get { return description; }
		}

		public override Type ComponentType {
			get { return objectType; }
		}

		public override object GetValue(object component) {
			// Indexed properties are not supported, since no index arguments are passed.
			return propertyInfo.GetValue(component, null);
		}

		public override bool IsReadOnly {
			get { return false; }
		}

		public override Type PropertyType {
			get { return propertyInfo.PropertyType; }
		}

		public override void ResetValue(object component) {}

		public override void SetValue(object component, object value) {
			propertyInfo.SetValue(component, value, null);
		}

		/// <summary>
		/// Always false, so designers never report these values as changed from a default.
		/// </summary>
		public override bool ShouldSerializeValue(object component) {
			return false;
		}
	}
}
