using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
  /// <summary>Represents the collection of columns in a table that are part of the table's key</summary>
  class KeyColumnCollection: PersistentObjectCollection<KeyColumn>
  {
    /// <summary>Find a key column based on the column</summary>
    /// <param name="column">Column to match to the key column</param>
    /// <returns>Key column or null</returns>
    public KeyColumn Find(Column column)
    {
      // Matching is by reference identity with the column, so a different Column instance for the
      // same field does not match.
      return Find(item => item.BaseColumn == column);
    }

    /// <summary>Return the key columns ordered by key sequence.</summary>
    /// <returns>Collection ordered by key order</returns>
    public ReadOnlyCollection<KeyColumn> OrderedByKey()
    {
      var sorted = new List<KeyColumn>(this);
      // Subtraction is used as the comparer, which works while key orders are small non-negative
      // numbers. List.Sort is not stable, so equal orders may come back in any order.
      sorted.Sort(
                  (c1, c2) => c1.KeyOrder - c2.KeyOrder);
      return sorted.AsReadOnly();
    }
  }
}
