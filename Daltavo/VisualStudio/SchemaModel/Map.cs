using System;
using System.Collections;
using System.Collections.Generic;

namespace Daltavo.VisualStudio.SchemaModel
{
    // This is similar to a .Net Dictionary<string,T>, however the names are case insensitive which
    // little overhead for string comparison (using same comparer for all instances) 
    internal class Map<T>
	{
        private readonly Dictionary<string, T> values = new Dictionary<string, T>();
        private bool isComplete;
        private bool hasExtendedInfo;
        
        /// <summary>
        /// A missing name returns default(T) rather than throwing, so callers cannot tell an absent
        /// entry from a stored default.
        /// </summary>
        public T this[string name]
		{
			get
			{
                T target;
                // A null name throws here.
                string key = GetCacheKey(name);
                if (!values.TryGetValue(key, out target))
                {
                    target = default(T);
                }

				return target;
			}

			set
			{
                string key = GetCacheKey(name);
                // Assigning to an existing name, in any case or with any surrounding blanks,
                // replaces the stored value.
                values[key] = value;
			}
		}

		public ICollection<T> Contents
		{
			get { return values.Values; }
		}

		/// <summary>
		/// The raw dictionary is keyed by trimmed lower-case names, so lookups made directly
		/// through it must normalise the same way.
		/// </summary>
		public Dictionary<string, T> Entries
		{
			get { return values; }
		}

		public bool Contains(string name)
		{
            string key = GetCacheKey(name);
            return values.ContainsKey(key);
		}

        private static string GetCacheKey(string name)
        {
            // Trimmed and lower-cased invariantly, so " Name" and "NAME" map to the same entry.
            return name.Trim().ToLowerInvariant();
        }

        public bool IsComplete 
        {
            set { isComplete = value; }
            get { return isComplete; }
        }

        public bool HasExtendedInfo
        {
            set { hasExtendedInfo = value; }
            get { return hasExtendedInfo; }
        }
    }

    // Simple wrapper on top of a List<T>, where you can only add to the list. This is useful for CHILDREN which 
    // is one example.
    internal class SimpleList<T>
    {
        private readonly List<T> list = new List<T>();

        public void Add(T item)
        {
            list.Add(item);
        }

        public T[] ToArray()
        {
            return list.ToArray();
        }

        public ICollection<T> Contents
        {
            get { return list.AsReadOnly(); }
        }

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        /// <summary>
        /// Returns the index of the first item the predicate matches, or -1 when none matches or
        /// the list is empty.
        /// </summary>
        public int IndexOf(Predicate<T> predicate)
        {
            int index = -1;
            foreach (T item in list)
            {
                index++;
                if (predicate(item)) return index;
            }
            return -1;
        }
    }

    // Simple wrapper on top of a Dictionary<K,V> using a value of type T.
    internal class Map<U,T>
	{
        private readonly Dictionary<U, T> values = new Dictionary<U, T>();

        /// <summary>
        /// Unlike Map&lt;T&gt;, keys are compared with the default comparer, and a missing key
        /// returns default(T).
        /// </summary>
        public T this[U name]
		{
			get
			{
                T target;
                if (!values.TryGetValue(name, out target))
                {
                    target = default(T);
                }

				return target;
			}

			set
			{
                values[name] = value;
			}
		}

		public ICollection<T> Contents
		{
			get { return values.Values; }
		}

        public ICollection<U> Keys
        {
            get { return values.Keys; }
        }

		public Dictionary<U, T> Entries
		{
			get { return values; }
		}
	}
}
