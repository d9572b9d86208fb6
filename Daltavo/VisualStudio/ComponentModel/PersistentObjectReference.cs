using System.Collections;
using System.Collections.Generic;

namespace Daltavo.VisualStudio.ComponentModel
{
  /// <summary>
  /// Represents an object with an inspectable object lifetime
  /// </summary>
  class PersistentObjectReference<T>: PersistentObjectContainer, ICollection<T> where T : PersistentObject
  {
    private T persistentObject = default(T);

    /// <summary>Gets or sets a single persistent object value</summary>
    public T Value
    {
      get { return persistentObject; }
      set
      {
        // The reference is only swapped when the value changes, which keeps each AddReferencedBy
        // paired with exactly one RemoveReferencedBy.
        if (persistentObject != value)
        {
          // The old object is unregistered before the field is overwritten. If this came later,
          // the back reference on the old object would be lost and never removed.
          if (persistentObject != null)
            persistentObject.RemoveReferencedBy(this);

          persistentObject = value;

          if (persistentObject != null)
            persistentObject.AddReferencedBy(this);
        }
      }
    }

    /// <summary>Return as persistent objects for object foraging</summary>
    /// <returns>PersistentObject objects (usually child objects)</returns>
    /// <remarks>Required for <see cref="PersistentObject.RemoveAllReferencesFromGraph"/></remarks>
    public override IEnumerable<PersistentObject> AsPersistentObjects()
    {
      // A new array is returned each time, so walking the graph while the reference changes does
      // not disturb the enumeration.
      return persistentObject != null ? new PersistentObject[] { persistentObject } : new PersistentObject[0];
    }

    /// <summary>Removes all references to persistent objects this container contains</summary>
    public override void Clear()
    {
      Value = null;
    }

    /// <summary>Adds a reference</summary>
    /// <param name="obj">Persistent object to reference</param>
    public override void Add(PersistentObject obj)
    {
      // Objects that are not of type T are ignored without any error, so adding the wrong type
      // leaves the current value untouched.
      if (obj is T)
        ((ICollection<T>)this).Add(obj as T);
    }

    /// <summary>Remove a reference to a persistent object</summary>
    /// <param name="obj">Object to remove</param>
    /// <returns>True on success</returns>
    public override bool Remove(PersistentObject obj)
    {
      if (obj is T)
        return ((ICollection<T>)this).Remove(obj as T);

      return false;
    }

    /// <summary>Adds a reference</summary>
    /// <param name="item">Object to add</param>
    void ICollection<T>.Add(T item)
    {
      // The reference holds at most one object. Adding replaces the current one, so Count never
      // goes above 1.
      Value = item;
    }

    /// <summary>
    /// "Determines whether this contains the specified item"
    /// </summary>
    /// <param name="item">Object to look for</param>
    /// <returns>True if the item is the referenced object</returns>
    bool ICollection<T>.Contains(T item)
    {
      return persistentObject == item;
    }

    /// <summary>
    /// "Copies to"
    /// </summary>
    /// <param name="array">Array to copy to</param>
    /// <param name="arrayIndex">Index to start at</param>
    void ICollection<T>.CopyTo(T[] array, int arrayIndex)
    {
      // When nothing is referenced, the array is left as it is, which fits Count being 0.
      if (persistentObject != null)
        array[arrayIndex] = persistentObject;
    }

    /// <summary>
    /// Returns the count of the list (1 if an object is referenced, otherwise 0)
    /// </summary>
    int ICollection<T>.Count
    {
      get { return persistentObject != null ? 1 : 0; }
    }

    /// <summary>
    /// Determines whether the list of references is editable (never, always false)
    /// </summary>
    bool ICollection<T>.IsReadOnly
    {
      get { return false; }
    }

    /// <summary>
    /// Removes the specified item, only works if it is the same item as the object this reference references
    /// </summary>
    /// <param name="item">Item to remove</param>
    bool ICollection<T>.Remove(T item)
    {
      if (item == persistentObject)
      {
        Value = null;
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>Return this reference as an array of persistent objects</summary>
    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
      // Enumeration runs over a snapshot array, so a change to Value during a foreach loop does
      // not invalidate the enumerator.
      ICollection<T> dummyResultInCaseSomeoneTriesToChangeContainer = persistentObject != null ? new T[] { persistentObject } : new T[] { };
      return dummyResultInCaseSomeoneTriesToChangeContainer.GetEnumerator();
    }

    /// <summary>A fake enumerator for this reference</summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return AsPersistentObjects().GetEnumerator();
    }
  }
}
