using System;
using System.Collections;
using System.Collections.Generic;

namespace LorvaVel.EntityModel
{
	/// <summary>
	/// A class for containing items of a specified type in a working list.
	/// </summary>
	/// <typeparam name="T">The type of the items in the working list.</typeparam>
	public abstract class WorkingList<T> : WorkingList, ICollection<T> where T : WorkingListItem, new()
	{
		readonly List<T> items = new List<T>();

		internal override IList Items
		{
			get
			{
				return items;
			}
		}

		protected override WorkingListItem CreateNew()
		{
			return new T();
		}
		
		/// <summary>
		/// Gets or sets the working list item at the specified zero-based index.
		/// </summary>
		/// <param name="index">The zero-based index of the working list item to get or set</param>
		/// <returns></returns>
		public T this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		/// <summary>
		/// Creates a new instance of the working list item class.
		/// You can use it for adding an item to the list.
		/// </summary>
		/// <returns>The newly created item.</returns>
		public T NewItem()
		{
			return (T)CreateNew();
		}
		
		/// <summary>
		/// Adds an item to the end of the working list.
		/// </summary>
		/// <param name="item">The object to be added to the working list.</param>
		public void Add(T item)
		{
			items.Add(item);
		}

		/// <summary>
		/// Removes the first occurence of a specific object from this working list.
		/// </summary>
		/// <param name="item">The object to be removed from the working list.</param>
		/// <returns>True if the object was removed</returns>
		public bool Remove(T item)
		{
			return items.Remove(item);
		}
		
		/// <summary>
		/// Removes all items from the working list.
		/// </summary>
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Gets a boolean value indicating if this working list contains a specific object.
		/// </summary>
		/// <param name="item">The object to locate in the working list.</param>
		/// <returns>False if not found</returns>
		public bool Contains(T item)
		{
			return items.Contains(item);
		}
		
		/// <summary>
		/// Copies the items of this working list to an array, starting at a particular array index.
		/// </summary>
		/// <param name="array">The array that is the destination of the items copied from the working list.</param>
		/// <param name="arrayIndex">The index within the array at which copying starts.</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets the number of items that are contained in this working list.
		/// </summary>
		/// <returns>The number of items that are contained in this working list.</returns>
		public int Count
		{
			get { return items.Count; }
		}
		
		/// <summary>
		/// Returns an IEnumerator that iterates through the working list.
		/// </summary>
		/// <returns>A System.Collections.Generic.IEnumerator for the working list.</returns>
		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}

		bool ICollection<T>.IsReadOnly
		{
			get
			{
				return false;
			}
		}
	}

	/// <summary>
	/// A class for containing items of a specified type in a working list.
	/// </summary>
	public abstract class WorkingList
	{
		/// <summary>
		/// Clears the host list, then reuses one set of host fields for every record; AddRecord is
		/// assumed to take the values at call time.
		/// </summary>
		internal void ToDaltavoWorkingList(LorvaVel.Function lnsFunction, Session session)
		{
			LorvaVel.WorkingList lnsOpenWorkingList = GetDaltavoWorkingList(lnsFunction, session);
			LorvaVel.Field[] lnsFields = GetDaltavoFields(session);
			Field[] fields = GetFields();
			lnsOpenWorkingList.ClearList();
			foreach (WorkingListItem item in Items)
			{
				// Host fields and model fields are matched by position, both built from GetFields.
				for (int i = 0; i < fields.Length; i++)
				{
					object value = item.GetValue(fields[i]);
					LorvaVel.Field lnsField = lnsFields[i];
					value = Field.ConvertType(lnsField.Type, value);
					lnsField.Value = value; 
				}
				lnsOpenWorkingList.AddRecord(lnsFields);
			}
		}

		internal void FromDaltavoWorkingList(LorvaVel.Function lnsFunction, Session session)
		{
			LorvaVel.WorkingList lnsOpenWorkingList = GetDaltavoWorkingList(lnsFunction, session);
			
			// Existing items are discarded before reading.
			Items.Clear();
			
			LorvaVel.Field[] lnsFields = GetDaltavoFields(session);
			Field[] fields = GetFields();
			// The item is added before its values are filled; a failure partway leaves a partly
			// filled item in the list.
			for (int count = 0; count < lnsOpenWorkingList.NumberOfRows; count++)
			{
				WorkingListItem item = CreateNew();
				Items.Add(item);
				lnsOpenWorkingList.GetRecord(count, lnsFields);
				for (int fieldNumber = 0; fieldNumber < fields.Length; fieldNumber++)
				{
					item.SetValue(fields[fieldNumber], lnsFields[fieldNumber].Value);
				}
			}
		}

		LorvaVel.Field[] GetDaltavoFields(Session session)
		{
			List<LorvaVel.Field> list = new List<LorvaVel.Field>();
			
			foreach (Field field in GetFields())
			{
				LorvaVel.Field lnsField = field.ToDaltavoField(session);
				list.Add(lnsField);
			}
			
			return list.ToArray();
		}

		LorvaVel.WorkingList GetDaltavoWorkingList(LorvaVel.Function lnsFunction, Session session)
		{
			// Zero or negative means no limit.
			int maxItems = MaxItemCount;
			if (maxItems <= 0)
				maxItems = int.MaxValue;
			return lnsFunction.WorkingList(Name, maxItems, GetDaltavoFields(session));
		}
		internal abstract IList Items { get; }
		protected internal abstract string Name { get; }
		protected abstract WorkingListItem CreateNew();
		protected internal abstract Field[] GetFields();
		protected abstract int MaxItemCount { get; }

		#region Serialization Members

		/// <summary>
		/// Writes the count then each item; Deserialize reads the same layout.
		/// </summary>
		internal void Serialize(SerializationContext sc, System.IO.BinaryWriter writer)
		{
			IList items = this.Items;
			writer.Write(items.Count);
			foreach (WorkingListItem item in items)
			{
				item.Serialize(sc, writer);
			}
		}

		internal void Deserialize(SerializationContext sc, System.IO.BinaryReader reader)
		{
			IList items = this.Items;
			items.Clear();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				WorkingListItem item = CreateNew();
				item.Deserialize(sc, reader);
				items.Add(item);
			}
		}

		#endregion
	}
}
