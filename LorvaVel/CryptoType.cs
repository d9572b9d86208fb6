/*
 * Tags a cipher as DES or Twofish, each with an LC variant.
 */
using System.Security.Cryptography;

namespace LorvaVel
{
  internal enum CryptoType
  {
    DES = 0,
    DESLC = 1,
    Twofish = 2,
    TwofishLC = 3
  }
}
