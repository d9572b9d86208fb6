using System;
using System.Collections.Generic;

namespace LorvaVel
{
  /// <summary>
  /// Provides a simple way to build byte arrays dynamically. This class does not support UTF-8, UNICODE1 nor UNICODE2 strings.
  /// </summary>
  [CLSCompliant(false)]
  internal class ByteArrayBuilder
  {
    /// <summary>
    /// When true, no bytes are stored and only the running size is kept, so the same append
    /// sequence can measure a message before building it.
    /// </summary>
    readonly bool calculateSizeOnly;
    List<byte> result = new List<byte>();
    int size = 0;

    /// <summary>
    /// Creates a new instance of ByteArrayBuilder that calculates byte array size only.
    /// </summary>
    public ByteArrayBuilder(bool calculateSizeOnly)
    {
      this.calculateSizeOnly = calculateSizeOnly;
    }

    /// <summary>
    /// Creates a new instance of ByteArrayBuilder.
    /// </summary>
    public ByteArrayBuilder() : this(false)
    {
    }

    /// <summary>
    /// Lets a builder be passed where a byte array is expected; in size-only mode this yields null.
    /// </summary>
    public static implicit operator byte[](ByteArrayBuilder builder)
    {
      return builder.ToByteArray();
    }

    public void Append(IByteArrayConverter obj)
    {
      if (calculateSizeOnly)
      {
        size += obj.GetSize();
      }
      else
      {
        byte[] temp = obj.ToByteArray();
        result.AddRange(temp);
        size += temp.Length;
      }
    }

    /// <param name="length">Length of valid data</param>
    public void Append(byte[] bytes, int startIndex, int length)
    {
      // Bytes past the end of the source, or all of them when the source is null, are written as
      // zero, so the output always grows by exactly length bytes.
      if (!calculateSizeOnly)
      {
        for (int i = 0; i < length; i++)
        {
          byte by;

          if (bytes != null && startIndex < bytes.Length)
          {
            by = bytes[startIndex];
          }
          else
          {
            by = (byte)0;
          }

          result.Add(by);
          startIndex++;
        }
      }

      // Size counts the requested length, not the bytes actually read from the source.
      size += length;
    }

    /// <param name="length">Length of valid data (from index 0).</param>
    public void Append(byte[] bytes, int length)
    {
      Append(bytes, 0, length);
    }

    public void Append(ushort value)
    {
      // BitConverter uses the machine's byte order, so the layout follows the host and is not a
      // fixed network order.
      if (!calculateSizeOnly)
        result.AddRange(BitConverter.GetBytes(value));
      size += 2;
    }

    public void Append(uint value)
    {
      if (!calculateSizeOnly)
        result.AddRange(BitConverter.GetBytes(value));
      size += 4;
    }

    public void Append(byte value)
    {
      if (!calculateSizeOnly)
        result.Add(value);
      size++;
    }

    /// <summary>
    /// Returns null in size-only mode; use GetSize instead.
    /// </summary>
    public byte[] ToByteArray()
    {
      if (!calculateSizeOnly)
        return result.ToArray();
      else
        return null;
    }

    public int GetSize()
    {
      return size;
    }
  }
}
