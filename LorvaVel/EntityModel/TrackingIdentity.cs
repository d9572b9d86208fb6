using System;
using System.IO;

namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Uniquely identifies a data object within a context.
	/// INTERNAL.
	/// </summary>
	internal struct TrackingIdentity
	{
		#region Members

		System.Type type;
		long id;
		string pk;

		#endregion

		#region Properties

		/// <summary>The object's <see cref="Container"/> type.</summary>
		public System.Type Container
		{ get { return type; } }

		/// <summary>
		/// if true, then the unique identifier is a temporary ID which has no relation to a database or persistent store.
		/// </summary>
		public bool IsTemporaryID
		{ get { return type == null; } }

		/// <summary>
        /// the unique identifier within the data store and for the given container type. <c>0</c> if the container has not yet been created in the database.
		/// </summary>
		public long ID
		{ get { return id; } }

        public string PrimaryKeysAsID
        { get { return pk; } }

        public bool IsUsingPrimaryKeysAsID
        { get { return pk != null; } }

		#endregion

		#region Constructors

		/// <summary>
		/// Create an identity for a data object.
		/// </summary>
		/// <param name="type">Type of the object's container. If <c>null</c>, the identity is temporary.</param>
		public TrackingIdentity(System.Type type, long id)
		{
			this.type = type;
			this.id = id;
            this.pk = null;
		}

		/// <summary>
		/// Create an identity for a temporary data object.
		/// </summary>
		public TrackingIdentity(long temporaryID)
			: this(null, temporaryID)
		{ }

        /// <summary>
        /// WILL BE REMOVED!!!!! Do not use.
        /// </summary>
        public TrackingIdentity(Type type, string strID)
        {
            this.type = type;
            // Int64.MinValue marks the numeric ID as unused when a string key is given.
            this.id = Int64.MinValue;
            this.pk = strID;
        }

		#region Static / Instance members

		/// <summary>WILL BE REMOVED!</summary>
		public static readonly TrackingIdentity Empty = new TrackingIdentity(null, -9223372036854775808);
        
		#endregion

		#endregion

		#region Miscellaneous

		/// <summary>Returns <c>true</c> if two identities are the same.</summary>
		public override bool Equals(object obj)
		{
            bool res = false;
			if (obj is TrackingIdentity)
			{
                var other = (TrackingIdentity)obj;
                // The type, ID and string key must all match; two temporary IDs with the same
                // number are equal.
                res = (this.type == other.type && this.id == other.id && this.pk == other.pk);
			}
            return res;
		}

		/// <summary>A hash code for the identity based on the identity's ID.</summary>
		public override int GetHashCode()
		{
			// Hashes only the ID, so every string-keyed identity (ID set to Int64.MinValue) lands
			// in the same bucket.
			return id.GetHashCode();
		}

		/// <summary>Returns <c>true</c> if two identities are the same.</summary>
		public static bool operator ==(TrackingIdentity o1, TrackingIdentity o2)
		{
			return o1.Equals(o2);
		}

		/// <summary>Returns <c>true</c> if two identities are <b>not</b> the same.</summary>
		public static bool operator !=(TrackingIdentity o1, TrackingIdentity o2)
		{
			return !o1.Equals(o2);
		}

		#endregion

        #region Serialization methods

        /// <summary>
        /// Layout: container type, a flag for string key, then either the string or the Int64 ID;
        /// Deserialize must read in the same order.
        /// </summary>
        public void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            sc.WriteType(Container, writer);
            writer.Write(IsUsingPrimaryKeysAsID);
            if (IsUsingPrimaryKeysAsID)
                writer.Write(PrimaryKeysAsID);
            else
                writer.Write(ID);
        }

        public static TrackingIdentity Deserialize(SerializationContext sc, BinaryReader reader)
        {
            var classType = sc.ReadType(reader);
            bool isStringKey = reader.ReadBoolean();
            string strKey = null;
            Int64 idKey = 0L;

            if (isStringKey)
                strKey = reader.ReadString();
            else
                idKey = reader.ReadInt64();

            // A null type always gives a temporary identity, even if a string key was written, so
            // the string is dropped in that case.
            var ti = (classType == null) ? (new TrackingIdentity(idKey))
                : (strKey == null) ? new TrackingIdentity(classType, idKey)
                : new TrackingIdentity(classType, strKey);
            return ti;
        }

        #endregion
    }


}
