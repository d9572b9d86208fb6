/*
 * Turns an argument string into fixed-width encrypted hex text inside a caller's record buffer.
 * EncryptXRunArguments pads the characters to a multiple of 8, converts them to bytes and has
 * Encrypt change those bytes in place. It then writes them out as hex text at the given buffer
 * position. Encrypt cuts the bytes into 8-byte blocks and passes each block to Encipher as two
 * 32-bit halves, and Encipher mixes them with a 128-bit key over a set number of rounds. No state
 * is kept between calls.
 */
using System;

namespace LorvaVel
{
    /// <summary>
    /// Summary description for XComEncryption.
    /// </summary>
    class XComEncryption
    {
        #region Constructors

        public XComEncryption()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Encrypt string and put result in buffer.
        /// </summary>
        /// <param name="connectionType">Conection type</param>
        /// <param name="dataConversion">Data connversion class</param>
        /// <param name="strData">Data to convert</param>
        /// <param name="buffer">Buffer to seend converted data to</param>
        /// <param name="bufferPosition">Position in the buffer to enter the first converted byte</param>
        /// <returns>Size of data after encryption in bytes</returns>
        public static int EncryptXRunArguments( ConnectionType connectionType, XComDataConversion dataConversion,
            string strData, byte[] buffer, int bufferPosition )
        {
            int sizeData = strData.Length;

            int sizeDataMod8 = sizeData % 8;

            char[] data = strData.ToCharArray();

            //Prepare buffer data for encryption. Length and data
            int lengthMod8 = sizeData - sizeDataMod8;

            // Sized so one array holds the padded text (at most lengthMod8 + 8 chars) and later
            // the hex text plus a terminating zero; for 13 chars lengthMod8 is 8, giving 33 slots:
            // 32 hex chars and the zero at index 32.
            char[] ncBuffer = new char[lengthMod8 * 2 + 17];
            // Holds the converted bytes that Encrypt changes in place; it covers every whole
            // 8-byte block Encrypt reads.
            byte[] nBuffer = new byte[lengthMod8 * 2 + 17];

            // Always fits, since the text is at most lengthMod8 + 7 chars and the array has
            // lengthMod8 * 2 + 17.
            Array.Copy( data, ncBuffer, data.GetLength( 0 ) );
            
            //Pad data
            if( sizeDataMod8 > 0 )
            {                    
                int pad = sizeData;
                if( sizeData >= lengthMod8 + 8 )
                {
                    ncBuffer[pad] = (char) 0;
                }
                else
                {
                    // Spaces fill up to the next multiple of 8: for 13 chars, indices 13 to 15
                    // become spaces and pad stops at 16.
                    do
                    {
                        ncBuffer[pad] = ' ';
                        pad++;
                    }
                    while( pad < lengthMod8 + 8 );
                }
                // sizeData is now a whole number of 8-byte blocks, so Encrypt reads no partial
                // block.
                sizeData = pad;
                ncBuffer[pad] = (char) 0;
            }
            // Encryption runs over these converted bytes, not over the .NET chars.
            dataConversion.XConvertDataDefault( sizeData, ncBuffer, 'S', connectionType, nBuffer, 0 );

            //Encrypt
            Encrypt( null, sizeData, nBuffer, 32 ); //not dbKey
            Utility.AsciiToHex( ncBuffer, nBuffer, sizeData );
            // Each encrypted byte is counted as two hex chars, so 16 bytes give 32; this count is
            // both what is written to the caller's buffer and the return value.
            int ret = sizeData * 2;
            ncBuffer[ret] = (char) 0;
            // The caller's buffer needs room for ret bytes from bufferPosition onward.
            dataConversion.XConvertDataDefault( ret, ncBuffer, 'S', connectionType, buffer, bufferPosition );
            
            return ret;
        }

        /// <summary>
        /// A null key keeps the built-in key k; a given key overwrites k from its start and must be
        /// at most 16 bytes, or Array.Copy throws.
        /// </summary>
        private static void Encrypt( byte[] key, int length, byte[] data, int iterations )
        {
            // Placeholder key bytes; set the key agreed with the server.
            byte[] k = new byte[16] {
                ( 0x00 ), ( 0x00 ), ( 0x00 ), ( 0x00 ), ( 0x00 ), ( 0x00 ), ( 0x00 ), ( 0x00 ), ( 0x00 ), ( 0x00 ),
                ( 0x00 ), ( 0x00 ), ( 0x00 ), ( 0x00 ), ( 0x00 ), ( 0x00 ) }; 
            
            byte[] localKey = new byte[16]; 
            uint[] v;
            uint[] sv;
            uint[] vkey;
            int idx;
            int iter;
            int i;

            v = new uint[2]; 
            sv = new uint[2]; 
            vkey = new uint[4];

            idx = 0;

            if( key != null )
            {
                Array.Copy( key, k, key.GetLength( 0 ) );
            }

            for( i = 0, iter = 0; i < 16; i++ )
            {
                if( k[iter] == 0 )
                {
                    iter = 0;
                }
                localKey[i] = k[iter++];
            }

            // The four key words are read from k in the machine's byte order.
            vkey[0] = BitConverter.ToUInt32( k, 0 );
            vkey[1] = BitConverter.ToUInt32( k, 4 );
            vkey[2] = BitConverter.ToUInt32( k, 8 );
            vkey[3] = BitConverter.ToUInt32( k, 12 );

            if( length > 0 )
            {
                // Block count is length divided by 8, rounded up: length 16 gives (15 >> 3) + 1 =
                // 2.
                iter = (int) (( ( length - 1 ) >> 3 ) + 1);
                do
                {
                    v[0] = BitConverter.ToUInt32( data, idx );
                    v[1] = BitConverter.ToUInt32( data, idx + 4 );

                    // encipher
                    Encipher( v, sv, vkey, iterations );

                    // Each result block replaces its source bytes, so data ends up holding only
                    // ciphertext.
                    Array.ConstrainedCopy( BitConverter.GetBytes( sv[0] ), 0, data, idx, 4 );
                    Array.ConstrainedCopy( BitConverter.GetBytes( sv[1] ), 0, data, idx + 4, 4 );
                    idx += 8;
                }
                while( --iter > 0 );
            }
        }

        /// <summary>
        /// Enciphers one 64-bit block from v into w and leaves v and k unchanged. Each round
        /// updates y from z and then z from the new y, and adds a key word picked by the running
        /// sum. The sums rely on uint arithmetic wrapping at 2^32.
        /// </summary>
        private static void Encipher( uint[] v, uint[] w, uint[] k, int n )
        {
            uint y = (uint) v[0];
            uint z = (uint) v[1];
            uint sum = (uint) 0;
            uint[] localKey = new uint[4] { (uint) k[0], (uint) k[1], (uint) k[2], (uint) k[3] };

            // n runs one behind length, so the loop does exactly n rounds: with n = 32 it stops
            // after the round that sets length to 0. An n of zero or less runs no round, and w
            // receives v unchanged.
            int length = n--;
            if( length > 0 )
            {
                do
                {
                    y += (uint) ( ( ( ( z >> 5 ) ^ ( z << 4 ) ) + z ) ^ ( sum + localKey[( sum & 3 )] ));
                    sum += 0x9e3779b9;
                    // This half picks its key word from bits 11 and 12 of the sum, which has
                    // already been updated; the first half uses the sum's low two bits.
                    z += (uint) ( ( ( ( y >> 5 ) ^ ( y << 4 ) ) + y ) ^ ( sum + localKey[( sum >> 11 ) & 3] ));

                    length = n;
                    n--;
                }
                while( ( length ) > 0 );
            }

            w[0] = y;
            w[1] = z;
        }

        #endregion

    }
}
