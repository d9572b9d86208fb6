/*
 * Fills two caller-supplied byte arrays in place, writing each index from 0 to 255 once in each
 * array with fixed values and touching no other state.
 */
using System.Runtime.InteropServices;
using System.Runtime;


namespace LorvaVel
{
    /// <summary>
    /// ComVisible(false) keeps the class out of any COM type library the assembly exports.
    /// </summary>
    [ComVisible(false)]
    internal class XComTranslationTables
    {
        // Translation table arrays and corresponding values for iSeries, giving the
        // translation between code page 37 and the client character set.
        public static void InitialiseISeriesTranslationTables(byte[] clientToServer, byte[] serverToClient)
        {
            #region Translation tables
            // Both arrays must hold at least 256 entries; a shorter one throws
            // IndexOutOfRangeException partway, leaving the lower indexes already overwritten.
            // Each pair of lines sets one index in both arrays, but the two values are independent
            // entries, so editing one does not change the other.
            clientToServer[0] = 0x00;
            serverToClient[0] = 0x00;

            clientToServer[1] = 0x01;
            serverToClient[1] = 0x01;

            clientToServer[2] = 0x02;
            serverToClient[2] = 0x02;

            clientToServer[3] = 0x03;
            serverToClient[3] = 0x03;

            clientToServer[4] = 0x37;
            serverToClient[4] = 0x9C;

            clientToServer[5] = 0x2D;
            serverToClient[5] = 0x09;

            clientToServer[6] = 0x2E;
            serverToClient[6] = 0x86;

            clientToServer[7] = 0x2F;
            serverToClient[7] = 0x7F;

            clientToServer[8] = 0x16;
            serverToClient[8] = 0x97;

            clientToServer[9] = 0x05;
            serverToClient[9] = 0x8D;

            clientToServer[10] = 0x25;
            serverToClient[10] = 0x8E;

            clientToServer[11] = 0x0B;
            serverToClient[11] = 0x0B;

            clientToServer[12] = 0x0C;
            serverToClient[12] = 0x0C;

            clientToServer[13] = 0x0D;
            serverToClient[13] = 0x0D;

            clientToServer[14] = 0x0E;
            serverToClient[14] = 0x0E;

            clientToServer[15] = 0x0F;
            serverToClient[15] = 0x0F;

            clientToServer[16] = 0x10;
            serverToClient[16] = 0x10;

            clientToServer[17] = 0x11;
            serverToClient[17] = 0x11;

            clientToServer[18] = 0x12;
            serverToClient[18] = 0x12;

            clientToServer[19] = 0x13;
            serverToClient[19] = 0x13;

            clientToServer[20] = 0x3C;
            serverToClient[20] = 0x9D;

            clientToServer[21] = 0x3D;
            serverToClient[21] = 0x85;

            clientToServer[22] = 0x32;
            serverToClient[22] = 0x08;

            clientToServer[23] = 0x26;
            serverToClient[23] = 0x87;
            
            clientToServer[24] = 0x18;
            serverToClient[24] = 0x18;

            clientToServer[25] = 0x19;
            serverToClient[25] = 0x19;

            clientToServer[26] = 0x3F;
            serverToClient[26] = 0x92;

            clientToServer[27] = 0x27;
            serverToClient[27] = 0x8F;

            clientToServer[28] = 0x1C;
            serverToClient[28] = 0x1C;

            clientToServer[29] = 0x1D;
            serverToClient[29] = 0x1D;

            clientToServer[30] = 0x1E;
            serverToClient[30] = 0x1E;

            clientToServer[31] = 0x1F;
            serverToClient[31] = 0x1F;

            clientToServer[32] = 0x40;
            serverToClient[32] = 0x80;

            clientToServer[33] = 0x4F;
            serverToClient[33] = 0x81;

            clientToServer[34] = 0x7F;
            serverToClient[34] = 0x82;

            clientToServer[35] = 0x7B;
            serverToClient[35] = 0x83;

            clientToServer[36] = 0x5B;
            serverToClient[36] = 0x84;
            
            clientToServer[37] = 0x6C;
            serverToClient[37] = 0x0A;
            
            clientToServer[38] = 0x50;
            serverToClient[38] = 0x17;
            
            clientToServer[39] = 0x7D;
            serverToClient[39] = 0x1B;
            
            clientToServer[40] = 0x4D;
            serverToClient[40] = 0x88;
            
            clientToServer[41] = 0x5D;
            serverToClient[41] = 0x89;
            
            clientToServer[42] = 0x5C;
            serverToClient[42] = 0x8A;
            
            clientToServer[43] = 0x4E;
            serverToClient[43] = 0x8B;
            
            clientToServer[44] = 0x6B;
            serverToClient[44] = 0x8C;
            
            clientToServer[45] = 0x60;
            serverToClient[45] = 0x05;
            
            clientToServer[46] = 0x4B;
            serverToClient[46] = 0x06;
            
            clientToServer[47] = 0x61;
            serverToClient[47] = 0x07;
            
            clientToServer[48] = 0xF0;
            serverToClient[48] = 0x90;
            
            clientToServer[49] = 0xF1;
            serverToClient[49] = 0x91;
            
            clientToServer[50] = 0xF2;
            serverToClient[50] = 0x16;

            clientToServer[51] = 0xF3;
            serverToClient[51] = 0x93;
            
            clientToServer[52] = 0xF4;
            serverToClient[52] = 0x94;
            
            clientToServer[53] = 0xF5;
            serverToClient[53] = 0x95;

            clientToServer[54] = 0xF6;
            serverToClient[54] = 0x96;
            
            clientToServer[55] = 0xF7;
            serverToClient[55] = 0x04;
            
            clientToServer[56] = 0xF8;
            serverToClient[56] = 0x98;
            
            clientToServer[57] = 0xF9;
            serverToClient[57] = 0x99;
            
            clientToServer[58] = 0x7A;
            serverToClient[58] = 0x9A;

            clientToServer[59] = 0x5E;
            serverToClient[59] = 0x9B;
            
            clientToServer[60] = 0x4C;
            serverToClient[60] = 0x14;
            
            clientToServer[61] = 0x7E;
            serverToClient[61] = 0x15;
            
            clientToServer[62] = 0x6E;
            serverToClient[62] = 0x9E;
            
            clientToServer[63] = 0x6F;
            serverToClient[63] = 0x1A;
            
            clientToServer[64] = 0x7C;
            serverToClient[64] = 0x20;
            
            clientToServer[65] = 0xC1;
            serverToClient[65] = 0xA0;
            
            clientToServer[66] = 0xC2;
            serverToClient[66] = 0xA1;
            
            clientToServer[67] = 0xC3;
            serverToClient[67] = 0xA2;
            
            clientToServer[68] = 0xC4;
            serverToClient[68] = 0xA3;
            
            clientToServer[69] = 0xC5;
            serverToClient[69] = 0xA4;
            
            clientToServer[70] = 0xC6;
            serverToClient[70] = 0xA5;
            
            clientToServer[71] = 0xC7;
            serverToClient[71] = 0xA6;
            
            clientToServer[72] = 0xC8;
            serverToClient[72] = 0xA7;
            
            clientToServer[73] = 0xC9;
            serverToClient[73] = 0xA8;
            
            clientToServer[74] = 0xD1;
            serverToClient[74] = 0x5B; //'['
            
            clientToServer[75] = 0xD2;
            serverToClient[75] = 0x2E;
            
            clientToServer[76] = 0xD3;
            serverToClient[76] = 0x3C;
            
            clientToServer[77] = 0xD4;
            serverToClient[77] = 0x28;
            
            clientToServer[78] = 0xD5;
            serverToClient[78] = 0x2B;

            clientToServer[79] = 0xD6;
            serverToClient[79] = 0x21;
            
            clientToServer[80] = 0xD7;
            serverToClient[80] = 0x26;
            
            clientToServer[81] = 0xD8;
            serverToClient[81] = 0xA9;
            
            clientToServer[82] = 0xD9;
            serverToClient[82] = 0xAA;
            
            clientToServer[83] = 0xE2;
            serverToClient[83] = 0xAB;

            clientToServer[84] = 0xE3;
            serverToClient[84] = 0xAC;
            
            clientToServer[85] = 0xE4;
            serverToClient[85] = 0xAD;
            
            clientToServer[86] = 0xE5;
            serverToClient[86] = 0xAE;
            
            clientToServer[87] = 0xE6;
            serverToClient[87] = 0xAF;

            clientToServer[88] = 0xE7;
            serverToClient[88] = 0xB0;
            
            clientToServer[89] = 0xE8;
            serverToClient[89] = 0xB1;

            clientToServer[90] = 0xE9;
            serverToClient[90] = 0x5D; //']'
            
            clientToServer[91] = 0x4A;
            serverToClient[91] = 0x24;
            
            clientToServer[92] = 0xE0;
            serverToClient[92] = 0x2A;
            
            clientToServer[93] = 0x5A;
            serverToClient[93] = 0x29;
            
            clientToServer[94] = 0x5F;
            serverToClient[94] = 0x3B;
            
            clientToServer[95] = 0x6D;
            serverToClient[95] = 0x5E; //'^'

            clientToServer[96] = 0x79;
            serverToClient[96] = 0x2D;
                        
            clientToServer[97] = 0x81;
            serverToClient[97] = 0x2F;
            
            clientToServer[98] = 0x82;
            serverToClient[98] = 0xB2;
            
            clientToServer[99] = 0x83;
            serverToClient[99] = 0xB3;
            
            clientToServer[100] = 0x84;
            serverToClient[100] = 0xB4;

            clientToServer[101] = 0x85;
            serverToClient[101] = 0xB5;

            clientToServer[102] = 0x86;
            serverToClient[102] = 0xB6;
            
            clientToServer[103] = 0x87;
            serverToClient[103] = 0xB7;
            
            clientToServer[104] = 0x88;
            serverToClient[104] = 0xB8;
            
            clientToServer[105] = 0x89;
            serverToClient[105] = 0xB9;
            
            clientToServer[106] = 0x91;
            serverToClient[106] = 0x7C;

            clientToServer[107] = 0x92;
            serverToClient[107] = 0x2C;
            
            clientToServer[108] = 0x93;
            serverToClient[108] = 0x25;
            
            clientToServer[109] = 0x94;
            serverToClient[109] = 0x5F;

            clientToServer[110] = 0x95;
            serverToClient[110] = 0x3E;
            
            clientToServer[111] = 0x96;
            serverToClient[111] = 0x3F;
            
            clientToServer[112] = 0x97;
            serverToClient[112] = 0xBA;
            
            clientToServer[113] = 0x98;
            serverToClient[113] = 0xBB;

            clientToServer[114] = 0x99;
            serverToClient[114] = 0xBC;
            
            clientToServer[115] = 0xA2;
            serverToClient[115] = 0xBD;
            
            clientToServer[116] = 0xA3;
            serverToClient[116] = 0xBE;
            
            clientToServer[117] = 0xA4;
            serverToClient[117] = 0xBF;
            
            clientToServer[118] = 0xA5;
            serverToClient[118] = 0xC0;

            clientToServer[119] = 0xA6;
            serverToClient[119] = 0xC1;
            
            clientToServer[120] = 0xA7;
            serverToClient[120] = 0xC2;
            
            clientToServer[121] = 0xA8;
            serverToClient[121] = 0x60; //'`'

            clientToServer[122] = 0xA9;
            serverToClient[122] = 0x3A;
            
            clientToServer[123] = 0xC0;
            serverToClient[123] = 0x23;
            
            clientToServer[124] = 0x6A;
            serverToClient[124] = 0x40;
    
            clientToServer[125] = 0xD0;
            serverToClient[125] = 0x27;

            clientToServer[126] = 0xA1;
            serverToClient[126] = 0x3D;
    
            clientToServer[127] = 0x07;
            serverToClient[127] = 0x22;
    
            clientToServer[128] = 0x20;
            serverToClient[128] = 0xC3;

                        
            clientToServer[129] = 0x21;
            serverToClient[129] = 0x61;
            
            clientToServer[130] = 0x22;
            serverToClient[130] = 0x62;
            
            clientToServer[131] = 0x23;
            serverToClient[131] = 0x63;
            
            clientToServer[132] = 0x24;
            serverToClient[132] = 0x64;

            clientToServer[133] = 0x15;
            serverToClient[133] = 0x65;
            
            clientToServer[134] = 0x06;
            serverToClient[134] = 0x66;
            
            clientToServer[135] = 0x17;
            serverToClient[135] = 0x67;
            
            clientToServer[136] = 0x28;
            serverToClient[136] = 0x68;
            
            clientToServer[137] = 0x29;
            serverToClient[137] = 0x69;

            clientToServer[138] = 0x2A;
            serverToClient[138] = 0xC4;
            
            clientToServer[139] = 0x2B;
            serverToClient[139] = 0xC5;
            
            clientToServer[140] = 0x2C;
            serverToClient[140] = 0xC6;
            
            clientToServer[141] = 0x09;
            serverToClient[141] = 0xC7;

            clientToServer[142] = 0x0A;
            serverToClient[142] = 0xC8;

            clientToServer[143] = 0x1B;
            serverToClient[143] = 0xC9;
            
            clientToServer[144] = 0x30;
            serverToClient[144] = 0xCA;
            
            clientToServer[145] = 0x31;
            serverToClient[145] = 0x6A;
            
            clientToServer[146] = 0x1A;
            serverToClient[146] = 0x6B;

            clientToServer[147] = 0x33;
            serverToClient[147] = 0x6C;
            
            clientToServer[148] = 0x34;
            serverToClient[148] = 0x6D;
            
            clientToServer[149] = 0x35;
            serverToClient[149] = 0x6E;
            
            clientToServer[150] = 0x36;
            serverToClient[150] = 0x6F;

            clientToServer[151] = 0x08;
            serverToClient[151] = 0x70;
            
            clientToServer[152] = 0x38;
            serverToClient[152] = 0x71;
            
            clientToServer[153] = 0x39;
            serverToClient[153] = 0x72;
            
            clientToServer[154] = 0x3A;
            serverToClient[154] = 0xCB;

            clientToServer[155] = 0x3B;
            serverToClient[155] = 0xCC;
            
            clientToServer[156] = 0x04;
            serverToClient[156] = 0xCD;
            
            clientToServer[157] = 0x14;
            serverToClient[157] = 0xCE;
            
            clientToServer[158] = 0x3E;
            serverToClient[158] = 0xCF;

            clientToServer[159] = 0xE1;
            serverToClient[159] = 0xD0;
            
            clientToServer[160] = 0x41;
            serverToClient[160] = 0xD1;
            
            clientToServer[161] = 0x42;
            serverToClient[161] = 0x7E;
            
            clientToServer[162] = 0x43;
            serverToClient[162] = 0x73;
            
            clientToServer[163] = 0x44;
            serverToClient[163] = 0x74;

            clientToServer[164] = 0x45;
            serverToClient[164] = 0x75;
            
            clientToServer[165] = 0x46;
            serverToClient[165] = 0x76;
            
            clientToServer[166] = 0x47;
            serverToClient[166] = 0x77;
            
            clientToServer[167] = 0x48;
            serverToClient[167] = 0x78;

            clientToServer[168] = 0x49;
            serverToClient[168] = 0x79;
            
            clientToServer[169] = 0x51;
            serverToClient[169] = 0x7A;
            
            clientToServer[170] = 0x52;
            serverToClient[170] = 0xD2;
            
            clientToServer[171] = 0x53;
            serverToClient[171] = 0xD3;

            clientToServer[172] = 0x54;
            serverToClient[172] = 0xD4;
            
            clientToServer[173] = 0x55;
            serverToClient[173] = 0xD5;
            
            clientToServer[174] = 0x56;
            serverToClient[174] = 0xD6;
            
            clientToServer[175] = 0x57;
            serverToClient[175] = 0xD7;

            clientToServer[176] = 0x58;
            serverToClient[176] = 0xD8;
            
            clientToServer[177] = 0x59;
            serverToClient[177] = 0xD9;
            
            clientToServer[178] = 0x62;
            serverToClient[178] = 0xDA;
            
            clientToServer[179] = 0x63;
            serverToClient[179] = 0xDB;

            clientToServer[180] = 0x64;
            serverToClient[180] = 0xDC;
            
            clientToServer[181] = 0x65;
            serverToClient[181] = 0xDD;
            
            clientToServer[182] = 0x66;
            serverToClient[182] = 0xDE;
            
            clientToServer[183] = 0x67;
            serverToClient[183] = 0xDF;

            clientToServer[184] = 0x68;
            serverToClient[184] = 0xE0;

            clientToServer[185] = 0x69;
            serverToClient[185] = 0xE1;
            
            clientToServer[186] = 0x70;
            serverToClient[186] = 0xE2;
            
            clientToServer[187] = 0x71;
            serverToClient[187] = 0xE3;
            
            clientToServer[188] = 0x72;
            serverToClient[188] = 0xE4;
            
            clientToServer[189] = 0x73;
            serverToClient[189] = 0xE5;

            clientToServer[190] = 0x74;
            serverToClient[190] = 0xE6;
            
            clientToServer[191] = 0x75;
            serverToClient[191] = 0xE7;
            
            clientToServer[192] = 0x76;
            serverToClient[192] = 0x7B; //'{'
            
            clientToServer[193] = 0x77;
            serverToClient[193] = 0x41;

            clientToServer[194] = 0x78;
            serverToClient[194] = 0x42;

            clientToServer[195] = 0x80;
            serverToClient[195] = 0x43;
            
            clientToServer[196] = 0x8A;
            serverToClient[196] = 0x44;
            
            clientToServer[197] = 0x8B;
            serverToClient[197] = 0x45;

            clientToServer[198] = 0x8C;
            serverToClient[198] = 0x46;
            
            clientToServer[199] = 0x8D;
            serverToClient[199] = 0x47;
            
            clientToServer[200] = 0x8E;
            serverToClient[200] = 0x48;
            
            clientToServer[201] = 0x8F;
            serverToClient[201] = 0x49;

            clientToServer[202] = 0x90;
            serverToClient[202] = 0xE8;

            clientToServer[203] = 0x9A;
            serverToClient[203] = 0xE9;
            
            clientToServer[204] = 0x9B;
            serverToClient[204] = 0xEA;
            
            clientToServer[205] = 0x9C;
            serverToClient[205] = 0xEB;

            clientToServer[206] = 0x9D;
            serverToClient[206] = 0xEC;
            
            clientToServer[207] = 0x9E;
            serverToClient[207] = 0xED;
            
            clientToServer[208] = 0x9F;
            serverToClient[208] = 0x7D; //'}'

            clientToServer[209] = 0xA0;
            serverToClient[209] = 0x4A;
            
            clientToServer[210] = 0xAA;
            serverToClient[210] = 0x4B;

            clientToServer[211] = 0xAB;
            serverToClient[211] = 0x4C;
            
            clientToServer[212] = 0xAC;
            serverToClient[212] = 0x4D;
            
            clientToServer[213] = 0xAD;
            serverToClient[213] = 0x4E;

            clientToServer[214] = 0xAE;
            serverToClient[214] = 0x4F;
            
            clientToServer[215] = 0xAF;
            serverToClient[215] = 0x50;
            
            clientToServer[216] = 0xB0;
            serverToClient[216] = 0x51;
            
            clientToServer[217] = 0xB1;
            serverToClient[217] = 0x52;
 
            clientToServer[218] = 0xB2;
            serverToClient[218] = 0xEE;

            clientToServer[219] = 0xB3;
            serverToClient[219] = 0xEF;
            
            clientToServer[220] = 0xB4;
            serverToClient[220] = 0xF0;

            clientToServer[221] = 0xB5;
            serverToClient[221] = 0xF1;
            
            clientToServer[222] = 0xB6;
            serverToClient[222] = 0xF2;
            
            clientToServer[223] = 0xB7;
            serverToClient[223] = 0xF3;

            clientToServer[224] = 0xB8;
            serverToClient[224] = 0x5C; //'\' - backslash

            clientToServer[225] = 0xB9;
            serverToClient[225] = 0x9F;
            
            clientToServer[226] = 0xBA;
            serverToClient[226] = 0x53;

            clientToServer[227] = 0xBB;
            serverToClient[227] = 0x54;
            
            clientToServer[228] = 0xBC;
            serverToClient[228] = 0x55;
            
            clientToServer[229] = 0xBD;
            serverToClient[229] = 0x56;

            clientToServer[230] = 0xBE;
            serverToClient[230] = 0x57;
            
            clientToServer[231] = 0xBF;
            serverToClient[231] = 0x58;
            
            clientToServer[232] = 0xCA;
            serverToClient[232] = 0x59;

            clientToServer[233] = 0xCB;
            serverToClient[233] = 0x5A;
            
            clientToServer[234] = 0xCC;
            serverToClient[234] = 0xF4;
            
            clientToServer[235] = 0xCD;
            serverToClient[235] = 0xF5;

            clientToServer[236] = 0xCE;
            serverToClient[236] = 0xF6;
            
            clientToServer[237] = 0xCF;
            serverToClient[237] = 0xF7;
            
            clientToServer[238] = 0xDA;
            serverToClient[238] = 0xF8;        
    
            clientToServer[239] = 0xDB;
            serverToClient[239] = 0xF9;

            clientToServer[240] = 0xDC;
            serverToClient[240] = 0x30;
            
            clientToServer[241] = 0xDD;
            serverToClient[241] = 0x31;
            
            clientToServer[242] = 0xDE;
            serverToClient[242] = 0x32;

            clientToServer[243] = 0xDF;
            serverToClient[243] = 0x33;
            
            clientToServer[244] = 0xEA;
            serverToClient[244] = 0x34;
            
            clientToServer[245] = 0xEB;
            serverToClient[245] = 0x35;

            clientToServer[246] = 0xEC;
            serverToClient[246] = 0x36;
            
            clientToServer[247] = 0xED;
            serverToClient[247] = 0x37;
            
            clientToServer[248] = 0xEE;
            serverToClient[248] = 0x38;
            
            clientToServer[249] = 0xEF;
            serverToClient[249] = 0x39;
   
            clientToServer[250] = 0xFA;
            serverToClient[250] = 0xFA;

            clientToServer[251] = 0xFB;
            serverToClient[251] = 0xFB;
            
            clientToServer[252] = 0xFC;
            serverToClient[252] = 0xFC;
            
            clientToServer[253] = 0xFD;
            serverToClient[253] = 0xFD;

            clientToServer[254] = 0xFE;
            serverToClient[254] = 0xFE;
            
            clientToServer[255] = 0xFF;
            // Index 255 is the last one written, so after the call no entry keeps the value it
            // held before.
            serverToClient[255] = 0xFF;

            #endregion // Translation table
        }
    }
}
