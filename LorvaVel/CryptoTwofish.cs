/*
 * Wraps a TwofishAlgorithm instance behind the Crypto base class, using a 128-bit block size. A
 * key must be set through DoSetKey before encrypting, decrypting or calling UpdateCipher, because
 * that step copies the key, builds the algorithm object and initializes the cipher. The encrypt
 * and decrypt overrides forward to that object. FreeTwofish drops the key copy and the algorithm,
 * and runs both on re-keying and on disposal.
 */
using System;
using LorvaVel;
using System.Globalization;

namespace LorvaVel
{
    internal class CryptoTwofish : Crypto
    {
        private byte[] p_key;
        private TwofishAlgorithm p_twofish;

        /// <summary>
        /// Sets the block size first; if that throws, the base is disposed so the partly built
        /// object still releases what the base holds.
        /// </summary>
        public CryptoTwofish()
        {
            var success = false;
            try
            {
                BlockSize = 128;
                success = true;
            }
            finally
            {
                if (!success)
                {
                    base.Dispose(true);
                }
            }
        }

        private void ReleaseOnDispose()
        {
            FreeTwofish();
        }

        private void ReleaseOnFinalize()
        {
            FreeTwofish();
        }

        public override string Name
        {
            get
            {
                return "twofish";
            }
        }

        public override CryptoType Type
        {
            get
            {
                return CryptoType.Twofish;
            }
        }

        /// <summary>
        /// Re-runs cipher initialization with the stored key copy, so it depends on an earlier
        /// DoSetKey; until then p_twofish is null.
        /// </summary>
        public override void UpdateCipher()
        {
            p_twofish.twf_cipherInit(p_key);
        }

        protected override void DoSetKey(byte[] key, int offset, int count)
        {
            // Clears any previous key and algorithm so a re-key starts fresh.
            FreeTwofish();
            // The shift multiplies count by four, so a count of 32 gives 128, 48 gives 192 and 64
            // gives 256.
            var lkeyLen = count << 2;     // key-length

            // Only those three lengths pass; a count of 40 gives 160, which is not a multiple of
            // 64 and is rejected.
            if (lkeyLen >= 128 && lkeyLen <= 256 && lkeyLen % 64 == 0)
            {
                // The key is copied, so later changes to the caller's array do not reach the
                // cipher.
                p_key = new byte[count];
                Array.Copy(key, offset, p_key, 0, count);
                p_twofish = new TwofishAlgorithm(this.BlockSize);
                p_twofish.twf_makeKey(lkeyLen, p_key);
                p_twofish.twf_cipherInit(p_key);
            }
            else
            {
                throw new ArgumentOutOfRangeException("count",
                    string.Format(CultureInfo.InvariantCulture, "Hex key string length must be between {0} and {1} inclusively and a multiple of {2}.", 32, 64, 16));
            }
        }

        protected override byte[] DoEncrypt(byte[] data, int offset, int count)
        {
            // encryption mode
            return p_twofish.twf_blockEncrypt(data, offset, count);
        }

        protected override byte[] DoDecrypt(byte[] encryptedData, int offset, int count)
        {
            // decryption mode
            return p_twofish.twf_blockDecrypt(encryptedData, offset, count);
        }

        /// <summary>
        /// Can run more than once, since each field is null-checked before it is cleared. The
        /// algorithm is disposed only if it implements IDisposable.
        /// </summary>
        private void FreeTwofish()
        {
            if (p_key != null)
            {
                p_key = null;
            }

            if (p_twofish != null)
            {
                if (p_twofish is IDisposable)
                {
                    ((IDisposable)p_twofish).Dispose();
                }

                p_twofish = null;
            }
        }

        /// <summary>
        /// Both paths free the cipher state. The finally blocks make sure base disposal still runs
        /// with the matching flag even if freeing throws.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    FreeTwofish();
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
                    FreeTwofish();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
