/*
 * Maps a type to a boxed default value: numeric types get zero of that exact type, string gets an
 * empty string, bool gets false, byte[] gets an empty array and DateTime gets one fixed date. Any
 * other type gets null.
 */
using System;

namespace LorvaVel.EntityModel
{
    internal static class DefaultValues
    {
        public static object Get(Type type)
        {
            object value = null;
            // The checks compare types for exact equality, so a nullable, enum or derived type
            // never matches and falls through to null.
            if (type == typeof(byte)) { value = (byte)0; }
            else if (type == typeof(sbyte)) { value = (sbyte)0; }
            else if (type == typeof(string)) { value = ""; }
            else if (type == typeof(short)) { value = (short)0; }
            else if (type == typeof(int)) { value = (int)0; }
            else if (type == typeof(ushort)) { value = (ushort)0; }
            else if (type == typeof(uint)) { value = (uint)0; }
            else if (type == typeof(long)) { value = (long)0; }
            else if (type == typeof(decimal)) { value = (decimal)0; }
            else if (type == typeof(float)) { value = (float)0; }
            else if (type == typeof(double)) { value = (double)0; }
            else if (type == typeof(DateTime)) { value = new DateTime(1990, 1, 1, 0, 0, 0); }
            else if (type == typeof(byte[])) { value = new byte[0]; }
            else if (type == typeof(bool)) {value= false; }

            return value;
        }
    }
}
