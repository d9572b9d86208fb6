/*
 * Writes and reads a binary object graph with BinaryWriter and BinaryReader, sharing one register
 * of object ids across the whole stream. Objects are first passed to Register, which assigns ids
 * and recurses through RegisterChildren; WriteObjectRegister then emits each id with its type
 * code, followed by every object's own data, where references appear as ids through WriteObject.
 * Reading reverses this: ReadObjectRegister creates all objects before any Deserialize runs, so
 * ReadObject can resolve a reference to an object whose data comes later. Simple values carry a
 * one-byte type tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LorvaVel.EntityModel
{
    internal class SerializationContext
    {

        private readonly Context context;
        public Context Context {
            get { return context; }
        }

        public SerializationContext(Context context) {
            this.context = context;
        }

        // -----------------------------------------------------
        // SIMPLE VALUE TYPES
        // -----------------------------------------------------

        public void WriteSimpleValue(object value, BinaryWriter writer)
        {

            // Tag 0 is null and 255 is DBNull, the only tags without a payload; the DBNull check
            // runs before the type tests because DBNull.Value matches none of them.
            if (value == null)
            {
                writer.Write((byte)0);
                return;
            }

            if (Convert.IsDBNull(value))
            {
                writer.Write((byte)255);
                return;
            }

            // Strings use BinaryWriter's length-prefixed encoding, which ReadString reverses.
            if (value is string)
            {
                writer.Write((byte)1);
                writer.Write((String)value);
                return;
            }

            if (value is Int64)
            {
                writer.Write((byte)2);
                writer.Write((Int64)value);
                return;
            }

            if (value is double)
            {
                writer.Write((byte)3);
                writer.Write((double)value);
                return;
            }

            if (value is decimal)
            {
                writer.Write((byte)4);
                writer.Write((decimal)value);
                return;
            }

            // Only Ticks are stored, so the DateTime read back has Kind Unspecified whatever Kind
            // it was written with.
            if (value is DateTime)
            {
                writer.Write((byte)5);
                writer.Write(((DateTime)value).Ticks);
                return;
            }

            // Written as an Int32 length followed by the raw bytes; the reader passes that length
            // to ReadBytes.
            if (value is byte[])
            {
                writer.Write((byte)6);
                byte[] ba = (byte[])value;
                writer.Write(ba.Length);
                writer.Write(ba);
                return;
            }

            if (value is SByte)
            {
                writer.Write((byte)7);
                writer.Write((SByte)value);
                return;
            }

            if (value is byte)
            {
                writer.Write((byte)8);
                writer.Write((byte)value);
                return;
            }

            if (value is Int16)
            {
                writer.Write((byte)9);
                writer.Write((Int16)value);
                return;
            }

            if (value is Int32)
            {
                writer.Write((byte)10);
                writer.Write((Int32)value);
                return;
            }

            if (value is UInt16)
            {
                writer.Write((byte)11);
                writer.Write((UInt16)value);
                return;
            }

            if (value is UInt32)
            {
                writer.Write((byte)12);
                writer.Write((UInt32)value);
                return;
            }

            if (value is float)
            {
                writer.Write((byte)13);
                writer.Write((float)value);
                return;
            }

            if (value is bool)
            {
                writer.Write((byte)14);
                writer.Write((bool)value);
            }

        }

        /// <summary>
        /// Reads the tag byte, then the payload that tag selects. The result is boxed, for example
        /// tag 10 yields a boxed Int32, so the generic overload below, which unboxes, needs T to be
        /// that exact type: an Int32 value read as long throws InvalidCastException.
        /// </summary>
        public object ReadSimpleValue(BinaryReader reader) {

            object result = null;
            byte valueType = reader.ReadByte();
            switch (valueType)
            {
                case 0 : result = null; break;
                case 255: result = System.Convert.DBNull; break;
                case 1 : result = reader.ReadString(); break;
                case 2: result = reader.ReadInt64(); break;
                case 3: result = reader.ReadDouble(); break;
                case 4: result = reader.ReadDecimal(); break;
                case 5: result = new System.DateTime(reader.ReadInt64()); break;
                case 6: result = reader.ReadBytes(reader.ReadInt32()); break;
                case 7: result = reader.ReadSByte(); break;
                case 8: result = reader.ReadByte(); break;
                case 9: result = reader.ReadInt16(); break;
                case 10: result = reader.ReadInt32(); break;
                case 11: result = reader.ReadUInt16(); break;
                case 12: result = reader.ReadUInt32(); break;
                case 13: result = reader.ReadSingle(); break;
                case 14: result = reader.ReadBoolean(); break;
            }
            return result;

        }

        private T ReadSimpleValue<T>(BinaryReader reader)
        {
            return (T)ReadSimpleValue(reader);
        }

        // -----------------------------------------------------
        // OBJECTS
        // -----------------------------------------------------

        public void WriteObject(Object obj, BinaryWriter writer)
        {

            // long.MinValue marks null; any other value is the id Register gave obj, and an
            // unregistered obj makes the lookup throw KeyNotFoundException. Ids start at 1, so
            // they never equal the marker.
            long id = long.MinValue;
            if (obj != null)
            {
                id = this.objectToIDMap[obj];
            }
            writer.Write(id);
        }

        public T ReadObject<T>(BinaryReader reader) where T : class
        {

            T result = default(T);

            // The id resolves only after ReadObjectRegister has filled the map, and a T that does
            // not fit the object makes the cast throw.
            long id = reader.ReadInt64();
            if (id != long.MinValue)
            {
                result = (T)this.idToObjectMap[id];
            }
            return result;

        }

        public void WriteType(Type type, BinaryWriter writer) {

            // A type is written as the code the Context assigns to it, with long.MinValue again
            // meaning null.
            long code = long.MinValue;
            if (type != null) {
                code = context.GetCodeFromType(type);
            }
            writer.Write(code);

        }

        public Type ReadType(BinaryReader reader) {

            long code = reader.ReadInt64();
            Type type = null;
            if (code != long.MinValue) {
                type = context.GetTypeFromCode(code);
            }
            return type;

        }

        // -----------------------------------------------------
        // COLLECTIONS
        // -----------------------------------------------------

        public void WriteSimpleDictionary<U, V>(IDictionary<U, V> dictionary, BinaryWriter writer)
        {
            // Int32.MinValue marks a null dictionary so it stays distinct from an empty one, which
            // writes 0; each pair follows as key then value, both tagged simple values.
            writer.Write(dictionary != null ? dictionary.Count : Int32.MinValue);
            if (dictionary != null)
            {
                foreach (KeyValuePair<U, V> pair in dictionary)
                {
                    this.WriteSimpleValue(pair.Key, writer);
                    this.WriteSimpleValue(pair.Value, writer);
                }
            }
        }


        public W ReadSimpleDictionary<U, V, W>(BinaryReader reader) where W : class, IDictionary<U, V>, new() {

            W result = null;
            int size = reader.ReadInt32();
            if (size != Int32.MinValue)
            {
                result = new W();
                while ((size--) > 0)
                {
                    // C# evaluates the indexer's key before the right-hand value, so the key is
                    // read first, matching the writer; a repeated key overwrites the earlier
                    // entry.
                    result[ReadSimpleValue<U>(reader)] = ReadSimpleValue<V>(reader);
                }
            }
            return result;
        }

        public void WriteList<T>(ICollection<T> list, BinaryWriter writer) {
            // Uses the same null marker as dictionaries; elements go out as object ids, so each
            // must be registered or null.
            writer.Write(list != null ? list.Count : Int32.MinValue);
            if (list != null) {
                foreach (T element in list) {
                    WriteObject(element, writer);
                }
            }
        }

        public ICollection<T> ReadList<T>(BinaryReader reader) where T : class {
            List<T> result = null;
            int size = reader.ReadInt32();
            if (size != Int32.MinValue) {
                result = new List<T>();
                while ((size--) > 0) {
                    result.Add(ReadObject<T>(reader));
                }
            }
            return result;
        }

        /// <summary>
        /// A size of 0 gives an empty array, while the Int32.MinValue marker gives null.
        /// </summary>
        public T[] ReadArray<T>(BinaryReader reader) where T : class {
            T[] result = null;
            int size = reader.ReadInt32();
            if (size != Int32.MinValue) {
                result = new T[size];
                for (int i = 0; i < size; i++) {
                    T obj = this.ReadObject<T>(reader);
                    result[i] = obj;
                }
            }
            return result;
        }

        // ---------------------------------------------
        // OBJECT REGISTRATION
        // ---------------------------------------------

        public ICollection<Object> RegisteredObjects {
            // Returns the map's live Values view, so it also reflects objects added later.
            get { return this.idToObjectMap.Values; }
        }

        /// <summary>
        /// Register fills both maps for each object; ReadObjectRegister fills only idToObjectMap,
        /// which is all ReadObject needs.
        /// </summary>
        private readonly Dictionary<long, object> idToObjectMap = new Dictionary<long, object>();
        private readonly Dictionary<object, long> objectToIDMap = new Dictionary<object, long>();
        /// <summary>
        /// Starts at 1 and only increases, keeping every id different from long.MinValue.
        /// </summary>
        private long nextID = 1;

        public void WriteObjectRegister(BinaryWriter writer) {

            // Two passes: first every id with its type code, then each object's Serialize output,
            // so the reader has all headers before any body and can create every object up front.
            writer.Write(this.idToObjectMap.Count);
            foreach (KeyValuePair<long, object> pair in this.idToObjectMap)
            {
                writer.Write(pair.Key);
                long typeCode = context.GetCodeFromType(pair.Value.GetType());
                writer.Write(typeCode);
            }

            foreach (KeyValuePair<long, object> pair in this.idToObjectMap)
            {
                // Entries added by Register are always ISerializable, so the cast succeeds for
                // them.
                ISerializable serializable = pair.Value as ISerializable;
                serializable.Serialize(this, writer);
            }

        }

        public void ReadObjectRegister(BinaryReader reader) {

            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++) {
                long id = reader.ReadInt64();
                // Each object is created from its type code alone; its contents stay unset until
                // the second loop.
                object obj = context.CreateObjectFromCode(reader.ReadInt64());
                this.idToObjectMap.Add(id, obj);
            }

            // Bodies are read back in the order of this map's values, which has to be the order
            // Serialize wrote them in; any id a Deserialize reads can already be resolved, because
            // every object exists by now.
            foreach (ISerializable obj in this.idToObjectMap.Values) {
                obj.Deserialize(this, reader);
            }

        }



        /// <summary>
        /// Objects that are not ISerializable or are already registered are ignored, so a repeated
        /// call keeps the first id. Mapping obj before RegisterChildren means a later Register of
        /// obj stops at the ContainsKey check instead of recursing again.
        /// </summary>
        public void Register(Object obj)
        {
            ISerializable id = obj as ISerializable;
            if (id != null && !this.objectToIDMap.ContainsKey(obj))
            {
                long newID = nextID++;
                this.idToObjectMap.Add(newID, obj);
                this.objectToIDMap.Add(obj, newID);
                id.RegisterChildren(this);
            }
        }

    }
}
