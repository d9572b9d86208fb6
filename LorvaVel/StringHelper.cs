/*
 * Encodes strings as UTF-8 into fixed-length buffers, padded with zeros or blanks and optionally
 * ending in a zero byte. Decoding stops at the first zero byte.
 */
using System;
using System.Text;
using System.Security.Permissions;

namespace LorvaVel
{
  internal abstract class StringHelper
  {
    #region String <==> Bytes
    public static byte[] StringToUTF8Bytes(string text)
    {
      return UTF8Encoding.UTF8.GetBytes(text);
    }

    private static byte[] StringToPaddedUTF8Bytes(string text, int len, bool nullTerminating, byte padByte)
    {
      // With null termination, len must be at least 2; without it, len must be at least 1.
      // Otherwise this throws ArgumentException.
      if (len <= (nullTerminating ? 1 : 0))
        throw new ArgumentException();

      byte[] temp = StringToUTF8Bytes(text);
      int originalTempLen = temp.Length;

      // A longer encoding is cut to len bytes, and any new bytes start as zero, so zero padding
      // needs no further loop.
      Array.Resize<byte>(ref temp, len);

      if (len > originalTempLen)
      {
        if (padByte != (byte)0)
        {
          // For example, "AB" with a length of 5, blank padding and termination gives 41 42 20 20
          // 00.
          for (int i = len - (nullTerminating ? 1 : 0), j = originalTempLen; j < i; j++)
            temp[j] = padByte;
        }
      }
      if (nullTerminating)
        temp[len - 1] = 0;

      return temp;
    }

    public static byte[] StringToZeroPaddedUTF8Bytes(string text, int len, bool nullTerminating)
    {
      return StringToPaddedUTF8Bytes(text, len, nullTerminating, (byte)0);
    }

    public static byte[] StringToZeroPaddedUTF8Bytes(string text, int len)
    {
      return StringToZeroPaddedUTF8Bytes(text, len, true);
    }

    public static byte[] StringToBlankPaddedUTF8Bytes(string text, int len, bool nullTerminating)
    {
      return StringToPaddedUTF8Bytes(text, len, nullTerminating, (byte)' ');
    }

    public static byte[] StringToBlankPaddedUTF8Bytes(string text, int len)
    {
      return StringToBlankPaddedUTF8Bytes(text, len, true);
    }

    private static int UTF8BytesLen(byte[] utf8Data)
    {
      int len = 0;
      // Counts the bytes before the first zero, or the whole array if there is none.
      for (; len < utf8Data.Length; len++)
      {
        if (utf8Data[len] == 0)
          break;
      }

      return len;
    }

    public static string UTF8BytesToString(byte[] utf8Data)
    {
      return UTF8Encoding.UTF8.GetString(utf8Data, 0, UTF8BytesLen(utf8Data));
    }
    #endregion //String <==> Bytes
  }
}
