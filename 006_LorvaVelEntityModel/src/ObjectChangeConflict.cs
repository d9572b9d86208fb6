/*
 * Groups the column conflicts of one tracked DataObject so they can be resolved or serialized
 * together. An empty conflict list marks the object as deleted, so resolving it detaches the
 * object from its context whatever the mode. Otherwise each member conflict is resolved with the
 * given mode.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LorvaVel.EntityModel
{
	public class ObjectChangeConflict
	{
		private readonly MemberChangeConflictCollection memberConflicts;
		private readonly DataObject @object;

		public MemberChangeConflictCollection MemberConflicts { get { return this.memberConflicts; } }
		public bool IsDeleted { get { return !IsModified;} }
		public bool IsModified { get { return memberConflicts.Count > 0; } }
		public DataObject Object { get { return this.@object; } }

		internal ObjectChangeConflict(DataObject @object, IList<MemberChangeConflict> conflicts)
		{
			this.@object = @object;
			this.memberConflicts = new MemberChangeConflictCollection(conflicts);
		}

		public void Resolve(ConflictResolveMode resolveMode)
		{
            if(IsDeleted)
            {
               ResolveDeleted();
               return;
            }

			foreach (MemberChangeConflict memberConflict in memberConflicts)
			{
				memberConflict.Resolve(resolveMode);
			}
		}

		private void ResolveDeleted()
		{
		    if (!IsDeleted) return;

		    var obj = Object;
		    var context = @object.Context;

		    context.Detach(obj);
		}

		/// <summary>
		/// Writes the tracking identity, then the member count as Int32, then each member's field
		/// name and database value; Deserialize reads them back in the same order.
		/// </summary>
		internal void Serialize(SerializationContext sc, BinaryWriter writer)
		{
			@object.TrackingID.Serialize(sc, writer);
			writer.Write(memberConflicts.Count);

			foreach (var memberConflict in memberConflicts)
			{
				writer.Write(memberConflict.Column.Field.Name);
				var value = memberConflict.DatabaseValue;
				sc.WriteSimpleValue(value, writer);
			}
		}

		/// <summary>
		/// Binds the conflicts to the object tracked under the serialized identity and looks up
		/// each field name as a column of its base view. Every member entry is consumed even when
		/// no object is found, so the reader is left at the start of the next record.
		/// </summary>
		internal static ObjectChangeConflict Deserialize(SerializationContext sc, BinaryReader reader)
		{
            ObjectChangeConflict objectChangeConflict = null;

            var context = sc.Context;
			var trackingIdentity = TrackingIdentity.Deserialize(sc, reader);
			var @object = context.GetTrackedObject(trackingIdentity);

			// An object no longer tracked gives null and its member data is read and discarded.
			if (@object != null)
			{
				var conflictList = new List<MemberChangeConflict>();
				int memberCount = reader.ReadInt32();

				for (int memberIndex = 0; memberIndex < memberCount; memberIndex++)
				{
					MemberChangeConflict conflict = null;

					var fieldName = reader.ReadString();
					var column = @object.BaseView.GetColumn(fieldName);
					var value = sc.ReadSimpleValue(reader);

					// Unknown columns are skipped, so a conflict read back may
					// have fewer members than were written and may then count as deleted.
					if (column != null)
					{
						conflict = new MemberChangeConflict(@object, column, value);
					}

					if (conflict != null)
					{
						conflictList.Add(conflict);
					}
				}

				objectChangeConflict = new ObjectChangeConflict(@object, conflictList);
			}
			else
			{
				int memberCount = reader.ReadInt32();

				for (int memberIndex = 0; memberIndex < memberCount; memberIndex++)
				{
					reader.ReadString();
					sc.ReadSimpleValue(reader);
				}
			}
			return objectChangeConflict;
		}
	}
}
