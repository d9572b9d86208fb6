using System;

namespace Daltavo.VisualStudio.ComponentModel
{
	/// <summary>
	/// Reflects the permitted parent types of a PersistentObject
	/// </summary>
	internal class PersistentObjectParentAttribute : Attribute
	{
		/// <summary>
		/// The permitted types are not stored, so they cannot be read back from the attribute.
		/// </summary>
		public PersistentObjectParentAttribute(params Type[] types) { }
	}
}
