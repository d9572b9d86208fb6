/*
 * Common cipher contract. It takes a key as a whole array or as a slice, and offers UpdateCipher,
 * Encrypt and Decrypt over whole arrays or offset-count ranges. It also exposes a display name and
 * a CryptoType tag.
 */
using System;
using System.Security.Cryptography;

namespace LorvaVel
{
  internal interface ICrypto
  {
    string Name { get; }
    CryptoType Type { get; }
    void SetKey(byte[] key);
    void SetKey(byte[] key, int offset, int count);
    void UpdateCipher();
    byte[] Encrypt(byte[] data);
    byte[] Encrypt(byte[] data, int offset, int count);
    byte[] Decrypt(byte[] encryptedData);
    byte[] Decrypt(byte[] encryptedData, int offset, int count);
  }
}
