/*
 * A read-only list of one object's column conflicts, built only inside this assembly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LorvaVel.EntityModel
{
    public class MemberChangeConflictCollection : ReadOnlyCollection<MemberChangeConflict>
    {
        internal MemberChangeConflictCollection(IList<MemberChangeConflict> list) : base(list)
        {
        }
    }
}
