/*
 * Defines an abstract block-cipher base class. It checks the caller's ranges, pads plaintext to
 * whole blocks before handing it to the subclass's DoEncrypt, and strips that padding after
 * DoDecrypt. Subclasses supply key setup and the raw transforms through DoSetKey, DoEncrypt and
 * DoDecrypt, while BlockSize decides the pad length. When a subclass transform returns null, that
 * null is passed back to the caller without being padded or unpadded.
 */
using System;

namespace LorvaVel
{
	internal abstract class Crypto : ICrypto, IDisposable
	{
		protected static int DefaultBlockSize = 128;

		private int p_blockBits;

		public int BlockSize
		{
			get
			{
				return p_blockBits;
			}
			set
			{
				p_blockBits = value;
			}
		}

		/// <summary>
		/// Uses integer division, so a 128-bit block gives 16 bytes.
		/// </summary>
		public int BlockBytes => p_blockBits / 8;

		public abstract string Name { get; }

		public abstract CryptoType Type { get; }

		public abstract void UpdateCipher();

		protected abstract void DoSetKey(byte[] key, int offset, int count);

		protected abstract byte[] DoEncrypt(byte[] data, int offset, int count);

		protected abstract byte[] DoDecrypt(byte[] encryptedData, int offset, int count);

		protected Crypto()
		{
		}

		public virtual void SetKey(byte[] key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			DoSetKey(key, 0, key.Length);
		}

		/// <summary>
		/// Unlike the whole-array overloads, the range overloads reject a count of zero, as well as
		/// a null array, a negative offset or a range running past the end.
		/// </summary>
		public virtual void SetKey(byte[] key, int offset, int count)
		{
			CheckBytesRange(key, offset, count);
			DoSetKey(key, offset, count);
		}

		/// <summary>
		/// This overload skips CheckBytesRange, so an empty array is accepted and is encrypted as
		/// one full block of padding.
		/// </summary>
		public virtual byte[] Encrypt(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			return BaseEncrypt(data, 0, data.Length);
		}

		public virtual byte[] Encrypt(byte[] data, int offset, int count)
		{
			CheckBytesRange(data, offset, count);
			return BaseEncrypt(data, offset, count);
		}

		public virtual byte[] Decrypt(byte[] encryptedData)
		{
			if (encryptedData == null)
			{
				throw new ArgumentNullException("encryptedData");
			}
			int num = encryptedData.Length;
			// Padding is removed only after the whole input has been transformed, and a last byte
			// outside the range 1 to length makes DoUnpad throw.
			byte[] array = DoDecrypt(encryptedData, 0, num);
			if (array != null)
			{
				return DoUnpad(array, 0, array.Length);
			}
			return null;
		}

		public virtual byte[] Decrypt(byte[] encryptedData, int offset, int count)
		{
			CheckBytesRange(encryptedData, offset, count);
			byte[] array = DoDecrypt(encryptedData, offset, count);
			if (array != null)
			{
				return DoUnpad(array, 0, array.Length);
			}
			return null;
		}

		protected byte[] BaseEncrypt(byte[] data, int offset, int count)
		{
			int blockBits = p_blockBits;
			byte[] array = DoPad(data, offset, count, blockBits);
			if (array == null)
			{
				return null;
			}
			return DoEncrypt(array, 0, array.Length);
		}

		protected byte[] BaseDecrypt(byte[] encryptedData, int offset, int count)
		{
			byte[] array = DoDecrypt(encryptedData, offset, count);
			if (array == null)
			{
				return null;
			}
			return DoUnpad(array, 0, array.Length);
		}

		/// <summary>
		/// Pads to the next whole block with filler bytes of 42 and a final byte holding the pad
		/// length. With 128-bit blocks and a count of 5, the pad is 16 - 5 = 11, so the result is
		/// 16 bytes: bytes 5 to 14 are 42 and byte 15 is 11. A count already on a block boundary,
		/// such as 16, gets a full extra block, 32 bytes in total, so the last byte can always be
		/// read as the pad length.
		/// </summary>
		protected static byte[] DoPad(byte[] data, int offset, int count, int blockBits)
		{
			int num = blockBits / 8;
			int num2 = num - count % num;
			if (num2 == 0)
			{
				num2 = num;
			}
			int num3 = count + num2;
			byte[] array = new byte[num3];
			Array.Copy(data, offset, array, 0, count);
			int i = count;
			int num4 = num3 - 1;
			// When the pad is a single byte, the loop is skipped and only the length byte is
			// written.
			if (count < num4)
			{
				do
				{
					array[i] = 42;
					i++;
				}
				while (i < num4);
			}
			array[i] = (byte)num2;
			return array;
		}

		/// <summary>
		/// Reads the last byte of the range as the pad length and keeps everything before it, so 16
		/// bytes ending in 11 return their first 5 bytes. A length of zero, or one larger than
		/// count, throws.
		/// </summary>
		protected static byte[] DoUnpad(byte[] padded, int offset, int count)
		{
			if (padded == null)
			{
				throw new ArgumentNullException("padded");
			}
			int num = padded[count + offset - 1];
			if (num > 0 && num <= count)
			{
				int num2 = count - num;
				byte[] array = new byte[num2];
				Array.Copy(padded, offset, array, 0, num2);
				return array;
			}
			throw new ArgumentException("Corrupted data.", "padded");
		}

		private static void CheckBytesRange(byte[] data, int offset, int count)
		{
			CheckBytesRange(data, offset, count, 1);
		}

		/// <summary>
		/// The minCount parameter sets the smallest accepted count, and the shorter overload passes
		/// 1.
		/// </summary>
		private static void CheckBytesRange(byte[] data, int offset, int count, int minCount)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset", "Invalid offset.");
			}
			if (count < minCount || offset + count > data.Length)
			{
				throw new ArgumentOutOfRangeException("count", "Invalid count.");
			}
		}

		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
		}

		/// <summary>
		/// Runs subclass cleanup through the virtual overload, then suppresses finalization because
		/// cleanup has already been done.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
