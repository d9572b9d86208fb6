/*
 * Converts objects to and from byte arrays along one of two paths, chosen by a static flag. When
 * full trust is available, types are marshalled through unmanaged memory with Marshal. Otherwise
 * the type's own IByteArrayConverter implementation does the work. SizeOf, StructureToBytes and
 * BytesToStructure all check the same flag, so the same path is used for sizing, writing and
 * reading. The class also holds a hex-digit lookup and a byte-range check that HexDumper relies
 * on.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace LorvaVel
{
  internal abstract class DataHelper
  {
    /// <summary>
    /// Set once by the static constructor and afterwards only ever cleared, by DisableUnmanaged,
    /// which forces every later call onto the IByteArrayConverter path.
    /// </summary>
    private static bool allowUnmanaged;

    static DataHelper()
    {
      allowUnmanaged = false;
      try
      {
        // Demand throws SecurityException when the caller lacks unrestricted permission, so the
        // flag stays false.
        new SecurityPermission(PermissionState.Unrestricted).Demand();
        allowUnmanaged = true;
      }
      catch (System.Security.SecurityException)
      {
        allowUnmanaged = false;
      }
    }

    public static void DisableUnmanaged()
    {
      allowUnmanaged = false;
    }

    private static int UnmanagedSizeOf(Type type)
    {
      return Marshal.SizeOf(type);
    }

    public static int SizeOf(Type type)
    {
      if (allowUnmanaged)
      {
        return UnmanagedSizeOf(type);
      }
      else
      {
        // CreateInstance needs a public parameterless constructor. The temporary instance is used
        // only to ask GetSize.
        IByteArrayConverter obj = Activator.CreateInstance(type) as IByteArrayConverter;
        if (obj == null)
          throw new System.InvalidOperationException("Type does not implement IByteArrayConverter");
        return obj.GetSize();
      }
    }

    #region Byte Array <==> Structure

    /// <summary>
    /// Converts a data structure to an array of bytes. 
    /// </summary>
    /// <returns>The byte array representing the data structure.</returns>
    private static byte[] UnmanagedStructureToBytes(object obj)
    {
      int len = Marshal.SizeOf(obj);
      IntPtr i = Marshal.AllocHGlobal(len);
      Marshal.StructureToPtr(obj, i, false);
      byte[] temp = new byte[len];
      Marshal.Copy(i, temp, 0, len);
      // DestroyStructure releases memory owned by marshalled fields, such as strings, before the
      // buffer itself is freed.
      Marshal.DestroyStructure(i, obj.GetType());
      Marshal.FreeHGlobal(i);
      return temp;
    }

    public static byte[] StructureToBytes(object obj)
    {
      if (obj == null)
        throw new ArgumentNullException("dataStruct");

      if (allowUnmanaged)
      {
        return UnmanagedStructureToBytes(obj);
      }
      else
      {
        IByteArrayConverter c = obj as IByteArrayConverter;
        if (c == null)
          throw new System.InvalidOperationException("Type does not implement IByteArrayConverter");
        return c.ToByteArray();
      }
    }

    /// <summary>
    /// Converts block of data to a data structure.
    /// </summary>
    /// <param name="data">The data to be converted.</param>
    private static object UnmanagedBytesToStructure(byte[] data, int offset, Type type)
    {
      int len = Marshal.SizeOf(type);
      object obj = null;

      // With null data, the unmanaged path returns null and raises no error.
      if (data != null)
      {
        // The structure must fit after offset. For example, with a length of 10, an offset of 4
        // and a size of 8, only 6 bytes remain, so this throws.
        if ((data.Length - offset) < len)
          throw new ArgumentException("Data size does not match the required data structure.", "data");

        IntPtr i = Marshal.AllocHGlobal(len);
        Marshal.Copy(data, offset, i, len);
        obj = Marshal.PtrToStructure(i, type);
        Marshal.FreeHGlobal(i);
      }

      return obj;
    }

    public static object BytesToStructure(byte[] data, int offset, Type type)
    {
      if (type == null)
        throw new ArgumentNullException("dataType");

      if (allowUnmanaged)
      {
        return UnmanagedBytesToStructure(data, offset, type);
      }
      else
      {
        object obj = Activator.CreateInstance(type);
        IByteArrayConverter c = obj as IByteArrayConverter;
        if (c == null)
          throw new System.InvalidOperationException("Type does not implement IByteArrayConverter");
        // The byte count returned by FromByteArray is discarded. On this path, any length check
        // depends on the type's own FromByteArray.
        c.FromByteArray(data, offset);
        return obj;
      }
    }

    public static object BytesToStructure(byte[] data, Type dataType)
    {
      return BytesToStructure(data, 0, dataType);
    }
    #endregion //Byte Array <==> Structure

    #region Converters
    private static readonly char[] p_hexDigits = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

    public static char ByteToHexDigit(byte hex)
    {
      // Only the low nibble is used, so 0x3C gives 'C'.
      return p_hexDigits[hex & 0x0F];
    }
    #endregion //Converters

    #region Checks
    public static void CheckBytesRange(byte[] data, int offset, int count, int minCount)
    {
      if (data == null)
        throw new ArgumentNullException("data");

      if (offset < 0)
        throw new ArgumentOutOfRangeException("offset", "Invalid offset.");

      // Passing minCount 0 allows an empty range. For example, with a length of 8, an offset of 6
      // and a count of 3, the end is 9, which is past the array, so this throws.
      if (count < minCount || ((offset + count) > data.Length))
        throw new ArgumentOutOfRangeException("count", "Invalid bytes count.");
    }

    public static void CheckBytesRange(byte[] data, int offset, int count)
    {
      CheckBytesRange(data, offset, count, 1);
    }
    #endregion //Checks
  }
}
