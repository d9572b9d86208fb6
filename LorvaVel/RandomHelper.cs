/*
 * Produces random byte arrays from one shared cryptographic generator. NextValue draws single
 * bytes and rejects the top values that would make some results more likely than others. The
 * public methods fill arrays with uppercase hex digit characters, nonzero bytes, or any bytes.
 */
using System;
using System.Security.Cryptography;

namespace LorvaVel
{
  internal abstract class RandomHelper
  {
    private static readonly RandomNumberGenerator p_random = RandomNumberGenerator.Create();

    private static int NextValue(int minValue, int maxValue)
    {
      int range = maxValue - minValue;
      // The range must be between 1 and 256. For a range of 16, the limit is 256 and nothing is
      // rejected. For 1 to 255, the range is 255, so the limit is 255 and byte 255 is redrawn.
      int limit = 256 - (256 % range);
      byte[] buffer = new byte[1];
      int value;
      do
      {
        p_random.GetBytes(buffer);
        value = buffer[0];
      } while (value >= limit);
      return minValue + value % range;
    }

    public static byte[] GetRandomHex(int len)
    {
      if (len <= 0)
        throw new ArgumentOutOfRangeException("len", "Invalid length.");

      byte[] result = new byte[len];
      for (int i = 0; i < len; i++)
        result[i] = (byte)DataHelper.ByteToHexDigit((byte)NextValue(0, 0x10));
      return result;
    }

    public static byte[] GetRandomText(int len)
    {
      if (len <= 0)
        throw new ArgumentOutOfRangeException("len", "Invalid length.");

      byte[] result = new byte[len];
      for (int i = 0; i < len; i++)
        result[i] = (byte)NextValue(0x01, 0x100);
      return result;
    }

    public static byte[] GetRandomData(int len)
    {
      if (len <= 0)
        throw new ArgumentOutOfRangeException("len", "Invalid length.");

      byte[] result = new byte[len];
      for (int i = 0; i < len; i++)
        result[i] = (byte)NextValue(0, 0x100);
      return result;
    }
  }
}
