/*
 * Keeps a field's base value as a byte array, starting as one zero byte, and stores a copy of each
 * array assigned.
 */
using System;

namespace LorvaVel
{
    public class ByteField : Field
    {
        internal ByteField(FieldDefinition definition) : base(definition, typeof(byte[])) 
        {
            Definition = definition;
            base.Value = new byte[1];
            m_Initialized = true;

        }

        public byte[] Value
        {
            get 
            {
                return ((byte[])(base.Value));
            }
            
            set 
            { 
                // Copying keeps later edits to the caller's array out of the field.
                base.Value = new byte[value.Length];
                Array.Copy(value, (byte[])(base.Value), value.Length);
            }
        }

    }
}
