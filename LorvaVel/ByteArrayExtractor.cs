using System;

namespace LorvaVel
{
  /// <summary>
  /// Provides a simple way to extract information from a byte array. This class does not support UTF-8, UNICODE1 nor UNICODE2 strings.
  /// </summary>
  [CLSCompliant(false)]
  internal class ByteArrayExtractor
  {
    readonly byte[] bytes;
    int index, startIndex;

    /// <remarks>
    /// The array can be null. In that case, 
    /// no errors will be generated, but the extracted results 
    /// will be undefined.
    /// </remarks>
    public ByteArrayExtractor(byte[] bytes, int startIndex)
    {
      this.bytes = bytes;
      this.index = this.startIndex = startIndex;
    }

    /// <summary>
    /// The converter reports how many bytes it consumed, and the cursor advances by that count.
    /// </summary>
    public void Extract<T>(out T obj) where T : IByteArrayConverter, new()
    {
      obj = new T();
      int len = obj.FromByteArray(bytes, index);
      index += len;
    }

    /// <summary>
    /// Throws from Array.Copy if fewer than length bytes remain or the array is null.
    /// </summary>
    public void Extract(out byte[] value, int length)
    {
      value = new byte[length];
      Array.Copy(bytes, index, value, 0, length);
      index += length;
    }

    public void Extract(out byte value)
    {
      value = bytes[index];
      index++;
    }

    /// <summary>
    /// Reads in host byte order, matching ByteArrayBuilder.Append(ushort).
    /// </summary>
    public void Extract(out ushort value)
    {
      value = BitConverter.ToUInt16(bytes, index);
      index += 2;
    }

    public void Extract(out uint value)
    {
      value = BitConverter.ToUInt32(bytes, index);
      index += 4;
    }

    /// <summary>
    /// Bytes consumed since construction, e.g. startIndex 4 and index 10 gives 6.
    /// </summary>
    public int GetSize()
    {
      return index - startIndex;
    }
  }
}
