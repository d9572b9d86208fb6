/*
 * Holds relationship keys and returns a read-only copy sorted by each key column's position in its
 * table's primary key, leaving the collection itself unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Daltavo.VisualStudio.ComponentModel.PersistentObjects
{
  class RelationshipKeyCollection: PersistentObjectCollection<RelationshipKey>
  {
    public ReadOnlyCollection<RelationshipKey> Ordered()
    {
      List<RelationshipKey> result = new List<RelationshipKey>(this);
      // Column.KeyOrder is -1 for a column outside its parent table's key, so such keys sort
      // before orders 0, 1 and so on.
      result.Sort(
                  (c1, c2) => c1.Column.KeyOrder - c2.Column.KeyOrder);
      return result.AsReadOnly();
    }
  }
}
