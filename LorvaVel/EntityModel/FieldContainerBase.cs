/*
 * Keeps a field registry keyed by name that matches without regard to case and is filled lazily.
 */
using System;
using System.Collections.Generic;

namespace LorvaVel.EntityModel {
	public abstract class FieldContainerBase {

		public delegate void AddFieldsDelegate();

		/// <summary>
		/// Keys are upper-cased with the invariant culture, so a later field with the same name
		/// replaces an earlier one.
		/// </summary>
		protected static void AddFieldsBase(Dictionary<string, Field> register, Field[] fields) 
		{
			foreach (Field field in fields) 
			{
				string groupKey = field.Name.ToUpperInvariant();
				register[groupKey] = field;
			}
		}

		/// <summary>
		/// An empty register runs addFieldsDelegate before the lookup; an unknown name returns
		/// null.
		/// </summary>
		protected static Field GetFieldBase(string name, Dictionary<string, Field> register, AddFieldsDelegate addFieldsDelegate) 
		{
			
			if (register.Count == 0) 
			{
				addFieldsDelegate();
			}
			
			string groupKey = name.ToUpperInvariant();
			Field result;
			
			if (!register.TryGetValue(groupKey, out result)) 
			{
				result = null;
			}

			return result;
		}
	}
}
