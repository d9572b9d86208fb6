using System;
using System.Collections.Generic;

namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Abstract class that provides an implementation detail for subclasses that manage <see cref="Field"/> objects. 
	/// Fields are either <see cref="GlobalField"/> objects or <see cref="Column"/> properties.
	/// </summary>
	public abstract class FieldContainerBase
	{
        public delegate void AddFieldsDelegate();

		/// <summary>
		/// Names are upper-cased, so lookups ignore case. A repeated name replaces the earlier
		/// field.
		/// </summary>
		protected static void AddFieldsBase(Dictionary<string, Field> register, Field[] fields)
		{
			foreach (var field in fields)
			{
				var name = field.Name.ToUpperInvariant();
				register[name] = field;
			}
		}

		/// <summary>
		/// The register is filled lazily on first use. Returns null for an unknown name; the name
		/// must not be null.
		/// </summary>
		protected static Field GetFieldBase(string name, Dictionary<string, Field> register, AddFieldsDelegate addFieldsDelegate)
		{
			if (register.Count == 0)
			{
				addFieldsDelegate();
			}

            name = name.ToUpperInvariant();

			Field field;

			if (!register.TryGetValue(name, out field))
			{
				field = null;
			}

			return field;
		}
	}
}
