/*
 * Writes two uppercase hexadecimal characters into hex for each of the first charsToConvert bytes
 * of ascii, high nibble first.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LorvaVel
{
    [ComVisible(false)]
    internal class Utility
    {
        
        public static void AsciiToHex(char[] hex, byte[] ascii, int charsToConvert)
        {
            int h = 0;
            int a = 0;
            sbyte[] xx = { 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46 }; //hex values of '0' - '9', 'A' - 'F'

            // hex must hold twice charsToConvert characters; byte 0x3C, for example, gives '3'
            // then 'C'.
            for (; charsToConvert-- != 0; )
            {
                int c = ascii[a++];
                hex[h++] = (char) xx[(c >> 4) & 0x0f];
                hex[h++] = (char) xx[c & 0x0f];
            }
        }
    }
}
