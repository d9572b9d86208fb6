/*
 * Gathers static helpers for message boxes titled with a shared resource string, and for small
 * collection chores: first element, copying, conversion, deduplication, removal by key, searching
 * and nested-value equality. Most collection helpers build and return a new List rather than
 * changing their input. The key-based ones match items through a Dictionary keyed either by the
 * item itself or by a caller-supplied key.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.Util
{
	static class Utility
	{
		/// <summary>
		/// case insensitive trimmed comparison
		/// </summary>
		public static bool KeyEqual(string str1, string str2)
		{
			// Both arguments must be non-null because Trim is called on each; e.g. " Abc" and "ABC
			// " are equal.
			return string.Compare(str1.Trim(), str2.Trim(), StringComparison.InvariantCultureIgnoreCase) == 0;
		}
		public static void ShowError(string message)
		{
			MessageBox.Show(message, DefaultDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Only the exception's Message is shown; its type and stack trace are dropped.
		/// </summary>
		public static void ShowError(Exception e)
		{
			ShowError(e.Message);
		}

		public static void ShowMessage(string message)
		{
			MessageBox.Show(message, DefaultDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static bool Ask(string message)
		{
			return MessageBox.Show(message, DefaultDialogTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// Show yesno cancel message box.
		/// <para/>
		/// If the user clicked Yes/No, returns true or false.
		/// If the user clicked Cancel, returns null.
		/// </summary>
		public static bool? AskAllowCancel(string message)
		{
			DialogResult result = MessageBox.Show(message, DefaultDialogTitle, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
			switch (result)
			{
				case DialogResult.Yes:
					return true;
				case DialogResult.No:
					return false;
				default:
					return null;
			}
		}

		static string DefaultDialogTitle
		{
			get
			{
				return Resources.DefaultMessageBoxTitle;
			}
		}

		/// <summary>
		/// Returns null for an empty collection, which cannot be told apart from a collection whose
		/// first element is null.
		/// </summary>
		public static T First<T>(ICollection<T> collection) where T : class
		{
            T result = null;
			IEnumerator<T> e =  collection.GetEnumerator();
			if (e.MoveNext()) {
				result = e.Current;
			}
            return result;
		}

		public static U First<T, U>(ICollection<T> collection) where T : class where U : T
		{
			T result = null;
			IEnumerator<T> e = collection.GetEnumerator();
			if (e.MoveNext())
			{
				result = e.Current;
			}
			// The cast throws InvalidCastException when the first element is not a U; an empty
			// collection yields null.
			return (U)result;
		}

        public static void Copy<T, U>(IEnumerable<T> source, IList<U> destination) where T : U
        {
            foreach (T item in source)
            {
                destination.Add(item);
            }
        }

		public static U[] ConvertArray<T, U>(T[] items)
		{
			ArrayList list = new ArrayList();
			foreach (T item in items)
			{
				list.Add(item);
			}
			// ToArray(typeof(U)) throws when an item cannot be stored in a U array; no
			// user-defined conversion operators are applied.
			return (U[])list.ToArray(typeof(U));
		}

		/// <summary>
		/// Copy items into new array.
		/// </summary>
		public static T[] ToArray<T>(IEnumerable<T> items)
		{
			List<T> list = new List<T>(items);
			return list.ToArray();
		}

		public static List<T> EliminateDuplicates<T>(IEnumerable<T> items, Converter<T, object> getKeyDelegate)
		{
			List<T> result = new List<T>();
			Dictionary<object, bool> dict = new Dictionary<object, bool>();
			foreach (T item in items)
			{
				object key = item;
				if (getKeyDelegate != null)
				{
					key = getKeyDelegate(item);
				}
				// The first item seen for each key wins and order is kept; e.g. "a","b","A" under
				// a lower-casing key delegate give ["a","b"]. A null key makes the Dictionary
				// throw.
				if (!dict.ContainsKey(key))
				{
					dict.Add(key, true);
					result.Add(item);
				}
			}
			return result;
		}

		public static List<T> RemoveElements<T, U>(IEnumerable<T> list, IEnumerable<U> elementsToRemove,
			Converter<object, object> getKeyDelegate)
		{
			List<T> result = new List<T>();
			Dictionary<object, bool> dict = new Dictionary<object, bool>();

			foreach (U item in elementsToRemove)
			{
				object key = item;
				if (getKeyDelegate != null)
				{
					key = getKeyDelegate(item);
				}
				// Unlike Add, the indexer write tolerates duplicate keys among the elements to
				// remove.
				dict[key] = true;
			}
			foreach (T item in list)
			{
				object key = item;
				if (getKeyDelegate != null)
				{
					key = getKeyDelegate(item);
				}
				// The same key delegate is applied to both sequences, so it must accept items of
				// both T and U.
				if (!dict.ContainsKey(key))
				{
					result.Add(item);
				}
			}
			return result;
		}

		public static T Find<T>(IEnumerable<T> list, Predicate<T> predicate) where T : class
		{
			T result = null;
			foreach (T item in list)
			{
				if (predicate(item))
				{
					result = item;
					break;
				}
			}
			return result;
		}

        public static T Find<T>(IEnumerable<T> list, object value, Converter<T, string> objectValueAccessor) where T : class
		{
			T result = null;
			foreach (T item in list)
			{
				object itemValue = objectValueAccessor(item);
                bool equal;
				// Two strings match ignoring surrounding spaces and case. Any other pair uses
				// value.Equals, so a null value matches only a null accessor result.
				if (value is string && itemValue is string)
				{
                    equal = string.Compare(((string)itemValue).Trim(), ((string)value).Trim(), StringComparison.InvariantCultureIgnoreCase) == 0;
				}
				else
				{
					equal = (value == null && itemValue == null) || (value != null && value.Equals(itemValue));
				}
                if (equal)
				{
					result = item;
					break;
				}
			}
			return result;
		}

		public static ICollection<T> Append<T>(params IEnumerable<T>[] lists)
		{
			List<T> list = new List<T>();
			foreach (IEnumerable<T> sublist in lists)
			{
				list.AddRange(sublist);
			}
			return list;
		}

		public static ICollection<T> Filter<T>(ICollection<T> collection, Predicate<T> predicate)
		{
			List<T> list = new List<T>();
			foreach (T o in collection)
			{
				if (predicate(o))
				{
					list.Add(o);
				}
			}
			return list;
		}

		public static bool ValuesEqual(object v1, object v2)
		{
			bool result = false;
			// Array equal
			if (v1 is Array && v2 is Array)
			{
				Array array1 = (Array)v1;
				Array array2 = (Array)v2;
				// Arrays match only when they have equal length and pairwise ValuesEqual elements,
				// recursing into nested arrays; e.g. int[]{1,2} equals object[]{1,2} because the
				// boxed elements compare with Equals.
				if (array1.Length == array2.Length)
				{
					result = true;
					for (int i = 0; i < array1.Length; i++)
					{
						result = ValuesEqual(array1.GetValue(i), array2.GetValue(i));
						if (!result)
						{
							break;
						}
					}
				}
			}
			// Both are null
			else if (v1 == null && v2 == null)
			{
				result = true;
			}
			// One is null, the other isn't
			else if (v1 == null || v2 == null)
			{
				result = false;
			}
			// Normal equal
			else
			{
				// An array paired with a non-array lands here and uses the array's own Equals.
				result = v1.Equals(v2);
			}
			return result;
		}
	}
}
