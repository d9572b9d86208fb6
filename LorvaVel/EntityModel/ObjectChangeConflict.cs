/*
 * Gathers the member conflicts for one data object, where an empty list marks the object as
 * deleted. Resolving a deleted object detaches it from its context; otherwise each member conflict
 * is resolved with the same mode. Serialize writes the tracking identity, the count, then a field
 * name and database value per member, and Deserialize reads them back in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LorvaVel.EntityModel {
	public class ObjectChangeConflict {
		
		private readonly MemberChangeConflictCollection memberConflicts;
		private readonly DataObject @object;

		public MemberChangeConflictCollection MemberConflicts { get { return this.memberConflicts; } }
		
		/// <summary>
		/// Derived only from the count, so a conflict built with an empty list reports IsDeleted.
		/// </summary>
		public bool IsDeleted { get { return !this.IsModified; } }
		public bool IsModified { get { return this.memberConflicts.Count > 0; } }
		public DataObject Object { get { return this.@object; } }

		internal ObjectChangeConflict(DataObject @object, IList<MemberChangeConflict> conflicts) {
			this.@object = @object;
			this.memberConflicts = new MemberChangeConflictCollection(conflicts);
		}

		public void Resolve(ConflictResolveMode resolveMode) {
			if (this.IsDeleted) {
				ResolveDeleted();
			} else {
				foreach (MemberChangeConflict conflict in this.memberConflicts) {
					conflict.Resolve(resolveMode);
				}
			}
		}

		private void ResolveDeleted() {
			if (this.IsDeleted) 
			{
				DataObject dataObject = this.Object;
				Context context = this.@object.Context;
				context.Detach(dataObject);
			}
		}

		/// <summary>
		/// With two members the stream holds the identity, the int 2, then name, value, name,
		/// value.
		/// </summary>
		internal void Serialize(SerializationContext sc, System.IO.BinaryWriter writer) {
			this.@object.TrackingID.Serialize(sc, writer);
			writer.Write(this.memberConflicts.Count);
			foreach (MemberChangeConflict m in this.memberConflicts) {
				writer.Write(m.Column.Field.Name);
				object value = m.DatabaseValue;
				sc.WriteSimpleValue(value, writer);
			}
		}

		internal static ObjectChangeConflict Deserialize(SerializationContext sc, System.IO.BinaryReader reader) 
		{
			ObjectChangeConflict change = null;

			Context context = sc.Context;
			TrackingIdentity trackingIdentity = TrackingIdentity.Deserialize(sc, reader);
			// Returns null when the tracked object is no longer present in the context. Entries
			// whose column is unknown are dropped after their data is read,
			// so the reader stays in position.
			DataObject obj = context.GetTrackedObject(trackingIdentity);

			if (obj != null) {
				List<MemberChangeConflict> conflicts = new List<MemberChangeConflict>();
				int n = reader.ReadInt32();
				for (int i=0; i<n; i++) {
					MemberChangeConflict conflict = null;
					
					string fieldName = reader.ReadString();
					Column column = obj.BaseView.GetColumn(fieldName);
					object databaseValue = sc.ReadSimpleValue(reader);
					
					if (column != null) {
						conflict = new MemberChangeConflict(obj, column, databaseValue);
					}

					if (conflict != null) {
						conflicts.Add(conflict);
					}
				}
				
				// If every entry was dropped for an unknown column, the list is empty and the
				// result reports IsDeleted.
				change = new ObjectChangeConflict(obj, conflicts);
			} else {
				// The object is gone, but its entries are still read so the reader ends past this
				// record.
				int n = reader.ReadInt32();
				for (int i=0; i<n; i++) {
					reader.ReadString();
					sc.ReadSimpleValue(reader);
				}
			}

			return change;

		}
	}

}
