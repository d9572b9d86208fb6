/*
 * Read-only view over a list of member conflicts; only this assembly can create one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LorvaVel.EntityModel {
	public class MemberChangeConflictCollection: ReadOnlyCollection<MemberChangeConflict> {
		
		internal MemberChangeConflictCollection(IList<MemberChangeConflict> list): base(list) {}

	}
}
