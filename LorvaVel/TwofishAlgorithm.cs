using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace LorvaVel
{
    /// <summary>
    /// Twofish in CBC mode for CryptoTwofish, handed on to the Portable.BouncyCastle TwofishEngine.
    /// Key material is given as hex digits (keyBits / 4 of them); cipherInit takes its first
    /// block's worth of digits as the IV and restarts the chain.
    /// </summary>
    internal class TwofishAlgorithm
    {
        private readonly int m_BlockBytes;
        private byte[] m_Key;
        private byte[] m_IV;

        public TwofishAlgorithm(int blockSize)
        {
            m_BlockBytes = blockSize / 8;
        }

        public void twf_makeKey(int keyBits, byte[] keyMaterial)
        {
            m_Key = FromHex(keyMaterial, keyBits / 8);
        }

        public void twf_cipherInit(byte[] iv)
        {
            m_IV = FromHex(iv, m_BlockBytes);
        }

        public byte[] twf_blockEncrypt(byte[] data, int offset, int count)
        {
            return Process(true, data, offset, count);
        }

        public byte[] twf_blockDecrypt(byte[] data, int offset, int count)
        {
            return Process(false, data, offset, count);
        }

        private byte[] Process(bool encrypt, byte[] data, int offset, int count)
        {
            IBlockCipher cipher = new CbcBlockCipher(new TwofishEngine());
            cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(m_Key), m_IV));
            byte[] result = new byte[count - count % m_BlockBytes];
            for (int i = 0; i < result.Length; i += m_BlockBytes)
                cipher.ProcessBlock(data, offset + i, result, i);
            // The chain continues from the last block until the next cipherInit.
            if (result.Length > 0)
                Array.Copy(encrypt ? result : data, encrypt ? result.Length - m_BlockBytes : offset + result.Length - m_BlockBytes, m_IV, 0, m_BlockBytes);
            return result;
        }

        private static byte[] FromHex(byte[] hex, int length)
        {
            byte[] bytes = new byte[length];
            for (int i = 0; i < length && 2 * i + 1 < hex.Length; i++)
                bytes[i] = (byte)(Convert.ToByte(((char)hex[2 * i]).ToString(), 16) << 4 | Convert.ToByte(((char)hex[2 * i + 1]).ToString(), 16));
            return bytes;
        }
    }
}
