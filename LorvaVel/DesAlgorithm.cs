/*
 * DesAlgorithm gives DES-CBC with a word-based key interface on top of the framework DES class.
 * Keys and IVs are held as two 32-bit words and turned back into 8 bytes for every call; no
 * padding is applied.
 */
using System;
using System.Security.Cryptography;

namespace LorvaVel
{
    /// <summary>
    /// DES in CBC mode for CryptoDES, handed on to System.Security.Cryptography.DES. A key and an
    /// IV travel as two little-endian words; the schedule is the key itself, which DES expands.
    /// </summary>
    internal static class DesAlgorithm
    {
        public static uint[] des_bytes_to_key(byte[] key, int offset, int count)
        {
            byte[] bytes = new byte[8];
            // Fewer than 8 bytes leave the rest zero; more than 8 are ignored.
            Array.Copy(key, offset, bytes, 0, Math.Min(count, 8));
            return new uint[] { BitConverter.ToUInt32(bytes, 0), BitConverter.ToUInt32(bytes, 4) };
        }

        public static uint[] des_set_key(uint[] key)
        {
            // A copy, so later changes to the caller's key array do not reach the schedule.
            return (uint[])key.Clone();
        }

        public static byte[] des_cbc_encrypt(byte[] data, int offset, int count, uint[] schedule, uint[] iv)
        {
            // Each call starts a fresh chain from iv; count must be a multiple of 8, or
            // TransformFinalBlock throws with PaddingMode.None.
            using (DES des = Create())
            using (ICryptoTransform t = des.CreateEncryptor(ToBytes(schedule), ToBytes(iv)))
                return t.TransformFinalBlock(data, offset, count);
        }

        public static byte[] des_cbc_decrypt(byte[] data, int offset, int count, uint[] schedule, uint[] iv)
        {
            using (DES des = Create())
            using (ICryptoTransform t = des.CreateDecryptor(ToBytes(schedule), ToBytes(iv)))
                return t.TransformFinalBlock(data, offset, count);
        }

        private static DES Create()
        {
            DES des = DES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.None;
            return des;
        }

        private static byte[] ToBytes(uint[] words)
        {
            byte[] bytes = new byte[8];
            // GetBytes reverses ToUInt32, so the original key bytes return whatever the machine's
            // byte order.
            BitConverter.GetBytes(words[0]).CopyTo(bytes, 0);
            BitConverter.GetBytes(words[1]).CopyTo(bytes, 4);
            return bytes;
        }
    }
}
