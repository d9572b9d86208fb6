/*
 * Adapts DES to the Crypto base class by holding two key-derived arrays. DoSetKey fills them: a
 * key schedule from DesAlgorithm, and two words packed from the raw key bytes. DoEncrypt and
 * DoDecrypt pass both arrays to the DesAlgorithm CBC routines, so DoSetKey must run first. Dispose
 * and the private helpers set the arrays back to null.
 */
using System;

namespace LorvaVel
{
    internal class CryptoDES : Crypto
    {
        public CryptoDES()
        {
            // The flag is set only after BlockSize is assigned, so the finally block can tell
            // whether construction failed.
            bool flag = false;
            try
            {
                this.BlockSize = 128;
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    // If setting BlockSize throws, the base class is disposed before the exception
                    // leaves the constructor.
                    base.Dispose(true);
                }
            }
        }

        private void ReleaseManaged()
        {
            this.p_keySchedule = null;
            this.p_keyCipher = null;
        }

        private void ReleaseUnmanaged()
        {
            this.p_keySchedule = null;
            this.p_keyCipher = null;
        }

        public override string Name
        {
            get
            {
                return "des";
            }
        }

        public override CryptoType Type
        {
            get
            {
                return CryptoType.DES;
            }
        }

        /// <summary>
        /// Nothing is recomputed here; both arrays are rebuilt only in DoSetKey.
        /// </summary>
        public override void UpdateCipher()
        {
        }

        protected override void DoSetKey(byte[] key, int offset, int count)
        {
            // Clearing both fields first means a failure in DesAlgorithm leaves no schedule from
            // the previous key.
            p_keySchedule = null;
            p_keyCipher = null;
            uint[] array = DesAlgorithm.des_bytes_to_key(key, offset, count);
            this.p_keySchedule = DesAlgorithm.des_set_key(array);
            // The two-word array is stored in the field before it is filled, and the branches
            // below write through either reference.
            uint[] array2 = new uint[2];
            this.p_keyCipher = array2;
            // Eight or more bytes: only the first eight are used, each four packed little-endian.
            // For example, 01 02 03 04 05 06 07 08 gives 0x04030201 and 0x08070605.
            if (count >= 8)
            {
                array2[0] = (((((uint)key[offset + 3] << 8 | (uint)key[offset + 2]) << 8 | (uint)key[offset + 1]) << 8 | (uint)key[offset]));
                int num = offset + 4;
                this.p_keyCipher[1] = (((((uint)key[num + 3] << 8 | (uint)key[num + 2]) << 8 | (uint)key[num + 1]) << 8 | (uint)key[num]));
                return;
            }
            // Four to seven bytes: the first word takes bytes 0 to 3, and the second packs the
            // remaining one to three bytes little-endian. For example, six bytes ending 05 06 give
            // a second word of 0x0605.
            if (count >= 4)
            {
                array2[0] = (((((uint)key[offset + 3] << 8 | (uint)key[offset + 2]) << 8 | (uint)key[offset + 1]) << 8 | (uint)key[offset]));
                uint num2;
                if (count - 4 <= 0)
                {
                    num2 = 0U;
                }
                else
                {
                    uint num3;
                    if (count - 4 == 1)
                    {
                        num3 = (uint)key[offset + 4];
                    }
                    else
                    {
                        uint num4;
                        if (count - 4 == 2)
                        {
                            num4 = ((uint)key[offset + 5] << 8 | (uint)key[offset + 4]);
                        }
                        else
                        {
                            num4 = ((count - 4 == 3) ? (((uint)key[offset + 6] << 8 | (uint)key[offset + 5]) << 8 | (uint)key[offset + 4]) : (((((uint)key[offset + 7] << 8 | (uint)key[offset + 6]) << 8 | (uint)key[offset + 5]) << 8 | (uint)key[offset + 4])));
                        }
                        num3 = num4;
                    }
                    num2 = num3;
                }
                this.p_keyCipher[1] = num2;
                return;
            }
            // Fewer than four bytes fill only the first word, and the second is zero. For example,
            // AA BB gives 0xBBAA; a count of zero or less gives zero.
            uint num5;
            if (count <= 0)
            {
                num5 = 0U;
            }
            else
            {
                uint num6;
                if (count == 1)
                {
                    num6 = (uint)key[offset];
                }
                else
                {
                    uint num7;
                    if (count == 2)
                    {
                        num7 = ((uint)key[offset + 1] << 8 | (uint)key[offset]);
                    }
                    else
                    {
                        num7 = ((count == 3) ? (((uint)key[offset + 2] << 8 | (uint)key[offset + 1]) << 8 | (uint)key[offset]) : (((((uint)key[offset + 3] << 8 | (uint)key[offset + 2]) << 8 | (uint)key[offset + 1]) << 8 | (uint)key[offset])));
                    }
                    num6 = num7;
                }
                num5 = num6;
            }
            array2[0] = num5;
            this.p_keyCipher[1] = 0U;
        }

        protected override byte[] DoEncrypt(byte[] data, int offset, int count)
        {
            // The result comes from DesAlgorithm, which receives the schedule and the packed key
            // words set by DoSetKey.
            return DesAlgorithm.des_cbc_encrypt(data, offset, count, this.p_keySchedule, this.p_keyCipher);
        }

        protected override byte[] DoDecrypt(byte[] encryptedData, int offset, int count)
        {
            return DesAlgorithm.des_cbc_decrypt(encryptedData, offset, count, this.p_keySchedule, this.p_keyCipher);
        }

        private void FreeKey()
        {
            this.p_keySchedule = null;
        }

        private void FreeCipher()
        {
            this.p_keyCipher = null;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
                                        bool A_0)
        {
            // Both paths clear the arrays and then call the base with the same A_0 value. The base
            // call sits in a finally block, so it runs even if the clearing throws.
            if (A_0)
            {
                try
                {
                    this.p_keySchedule = null;
                    this.p_keyCipher = null;
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            try
            {
                this.p_keySchedule = null;
                this.p_keyCipher = null;
            }
            finally
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Key schedule built by DesAlgorithm.des_set_key from the key words.
        /// </summary>
        private uint[] p_keySchedule;

        /// <summary>
        /// Two little-endian words taken from the first eight key bytes, zero-padded when the key
        /// is shorter.
        /// </summary>
        private uint[] p_keyCipher;
    }
}
