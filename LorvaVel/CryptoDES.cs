/*
 * Provides a DES-named Crypto subclass whose key setup and block transforms are delegated to
 * DesAlgorithm routines. DoSetKey builds a key schedule and a two-word value from the raw key
 * bytes, and both are passed to every CBC encrypt and decrypt call. Padding to the 128-bit block
 * size is handled by the base class.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace LorvaVel
{
	internal class CryptoDES : Crypto
	{
		private uint[] p_keySchedule;

		private uint[] p_keyCipher;

		public override string Name => "des";

		public override CryptoType Type => CryptoType.DES;

		public CryptoDES()
		{
			bool flag = false;
			try
			{
				// A 128-bit block size makes the base class pad plaintext to multiples of 16
				// bytes.
				BlockSize = 128;
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public override void UpdateCipher()
		{
		}

		protected override void DoSetKey(byte[] key, int offset, int count)
		{
			// Both fields are cleared first, so if deriving the new key fails, the old key does
			// not stay in place.
			p_keySchedule = null;
			p_keyCipher = null;
			uint[] key2 = DesAlgorithm.des_bytes_to_key(key, offset, count);
			p_keySchedule = DesAlgorithm.des_set_key(key2);
			// The local array and p_keyCipher refer to the same two-element array.
			uint[] array = (p_keyCipher = new uint[2]);
			if (count >= 8)
			{
				// Packs the first eight key bytes little-endian into two words, so bytes 01 02 03
				// 04 give 0x04030201.
				array[0] = ((uint)((((key[offset + 3] << 8) | key[offset + 2]) << 8) | key[offset + 1]) << 8) | key[offset];
				int num = offset + 4;
				p_keyCipher[1] = ((uint)((((key[num + 3] << 8) | key[num + 2]) << 8) | key[num + 1]) << 8) | key[num];
			}
			else if (count >= 4)
			{
				array[0] = ((uint)((((key[offset + 3] << 8) | key[offset + 2]) << 8) | key[offset + 1]) << 8) | key[offset];
				// For 4 to 7 key bytes, the second word holds only the bytes after the first four,
				// zero-extended. With six key bytes, it is 0x0605 from bytes 05 and 06.
				p_keyCipher[1] = ((count - 4 <= 0) ? 0u : ((count - 4 == 1) ? key[offset + 4] : ((count - 4 == 2) ? (((uint)key[offset + 5] << 8) | key[offset + 4]) : ((uint)((count - 4 == 3) ? ((((key[offset + 6] << 8) | key[offset + 5]) << 8) | key[offset + 4]) : ((((((key[offset + 7] << 8) | key[offset + 6]) << 8) | key[offset + 5]) << 8) | key[offset + 4]))))));
			}
			else
			{
				// With fewer than four bytes, only the first word is filled and the second is
				// zero, so an empty key yields two zero words.
				array[0] = ((count <= 0) ? 0u : ((count == 1) ? key[offset] : ((count == 2) ? (((uint)key[offset + 1] << 8) | key[offset]) : ((uint)((count == 3) ? ((((key[offset + 2] << 8) | key[offset + 1]) << 8) | key[offset]) : ((((((key[offset + 3] << 8) | key[offset + 2]) << 8) | key[offset + 1]) << 8) | key[offset]))))));
				p_keyCipher[1] = 0u;
			}
		}

		protected override byte[] DoEncrypt(byte[] data, int offset, int count)
		{
			return DesAlgorithm.des_cbc_encrypt(data, offset, count, p_keySchedule, p_keyCipher);
		}

		protected override byte[] DoDecrypt(byte[] encryptedData, int offset, int count)
		{
			return DesAlgorithm.des_cbc_decrypt(encryptedData, offset, count, p_keySchedule, p_keyCipher);
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			// Both branches drop the key material and then run the base cleanup with the same
			// disposing flag.
			if (disposing)
			{
				try
				{
					p_keySchedule = null;
					p_keyCipher = null;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					p_keySchedule = null;
					p_keyCipher = null;
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}
	}
}
