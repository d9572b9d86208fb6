/*
 * Describes columns and the values stored in them. XComField is built once from a column's raw
 * type code, length and flags. Its constructor maps the type and derives a FieldInfo bit set, a
 * byte length and, for Unicode columns, a version marker and a maximum character count. Later
 * calls read these values to size field values and dictionary entries. XComFieldValue pairs a
 * value with a State bit set for SQL null and Unicode strings, and XComSessionConfig holds a text
 * encoding, a number culture and an initialisation flag.
 */
using System;
using System.Net.Sockets;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace LorvaVel
{
    /// <summary>
    /// Holds one column value with a State bit set: bit 0 (0x01) marks SQL null and bit 5 (0x20) a
    /// Unicode string. Any other bits are kept as given through State.
    /// </summary>
    internal class XComFieldValue
    {
        /// <summary>
        /// sqlNull sets the state to 0x01 before unicodeString ORs in 0x20, so both true gives
        /// 0x21.
        /// </summary>
        public XComFieldValue(object value, [MarshalAs(UnmanagedType.U1)] bool sqlNull, [MarshalAs(UnmanagedType.U1)] bool unicodeString)
        {
            this.m_Value = value;
            this.m_State = 0; //unknown state at this time
            if (sqlNull)
                this.m_State = 1 << 0;
            if (unicodeString)
                this.m_State |= 1 << 5; //1=0x20
        }

        public XComFieldValue()
        {
            this.m_State = 0; //unknown state at this time
            this.m_Value = null;
        }

        /// <summary>
        /// Reads and changes only bit 0, leaving the Unicode bit and any other bits as they are.
        /// </summary>
        public bool SqlNull
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((uint)(this.m_State & 1) != 0);
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (value)
                    this.m_State |= 1 << 0;
                else
                    this.m_State &= ~(1u << 0);
            }
        }

        public object Value
        {
            get
            {
                return (this.m_Value);
            }
            set
            {
                this.m_Value = value;
            }
        }

        /// <summary>
        /// The setter replaces the whole bit set, including the SQL-null and Unicode bits.
        /// </summary>
        public uint State
        {
            get
            {
                return (this.m_State);
            }
            set
            {
                this.m_State = value;
            }
        }

        private uint m_State;
        private object m_Value;
    }

    /// <summary>
    /// Column description. The constructor fixes every derived value; afterwards only Name and Misc
    /// can change.
    /// </summary>
    internal class XComField
    {
        /// <summary>
        /// type is cast to sbyte and then to XComFieldType, so its low byte selects the enum value.
        /// Char and CharYear columns whose length is within shortCharCutOff become ShortChar, and
        /// Float becomes Binary. Every later decision uses the mapped type.
        /// </summary>
        public XComField(string name,
            [MarshalAs(UnmanagedType.U2)] char type,
            [MarshalAs(UnmanagedType.U1)] bool dbcs,
            [MarshalAs(UnmanagedType.U2)] char keyboardShift,
            int length,
            int decimals,
            [MarshalAs(UnmanagedType.U1)] bool allowSQLNull,
            [MarshalAs(UnmanagedType.U1)] bool unsignedInt,
            [MarshalAs(UnmanagedType.U1)] bool dateTimeInUTC,
            short shortCharCutOff,
            [MarshalAs(UnmanagedType.U1)] bool storedAsUnicode)
        {
            bool isStringType = false;
            this.m_Name = name;

            sbyte mytype = (sbyte)type;

            //Map to local types:
            this.m_Type = (XComFieldType)mytype;
            this.m_DBCS = dbcs;

            if ((((mytype == (sbyte)XComFieldType.Char) || (mytype == (sbyte)XComFieldType.CharYear))
                  && (length <= shortCharCutOff)))
            {
                this.m_Type = XComFieldType.ShortChar; //map always Char to ShortChar
            }

            if (mytype == (sbyte)XComFieldType.Float)
                this.m_Type = XComFieldType.Binary; //map always Float to Binary

            XComFieldType localType = this.m_Type;

            this.m_FieldInfo = 0x00;

            // Bit 0x80 marks every type except Alpha and except Packed or Signed with length up to
            // 30. Fields with 0x80 also count as string types for the null flag below.
            switch (localType)
            {
                case XComFieldType.Packed:
                case XComFieldType.Signed:
                {
                    if (length > 30)
                    {
                        this.m_FieldInfo = 0x80;
                        isStringType = true;
                    }
                    break;
                }

                case XComFieldType.Alpha:
                    break;

                default:
                    {
                        this.m_FieldInfo = 0x80;
                        isStringType = true;
                        break;
                    }
            }

            // Bit 0x02 is added only to fields that already have 0x80. IsSqlNullAllowed masks with
            // 0x82 and so needs both bits.
            if (allowSQLNull)
            {
                if (isStringType)
                    this.m_FieldInfo |= 0x82;
            }

            // Bit 0x04 marks a length-1 unsigned Integer or a UTC Datetime. Both types already
            // carry 0x80 from the default branch, so ORing 0x84 only adds 0x04.
            if ((localType == XComFieldType.Integer) && (length == 1))
            {
                if (unsignedInt)
                    this.m_FieldInfo |= 0x84;
            }

            if ((dateTimeInUTC) && (localType == XComFieldType.Datetime))
            {
                this.m_FieldInfo |= 0x84;
            }

            this.m_Length = length;
            this.m_Decimals = decimals;

            // Byte size of the stored field: Packed of length 7 takes 7/2+1 = 4 bytes; Date, Time,
            // Datetime, Clob and Blob add one byte to length; every other type uses length as is.
            switch (localType)
            {
                case XComFieldType.Packed:
                    this.m_ByteLength = (length / 2) + 1;
                    break;

                case XComFieldType.Date:
                case XComFieldType.Time:
                case XComFieldType.Datetime:
                case XComFieldType.Clob:
                case XComFieldType.Blob:
                    this.m_ByteLength = length + 1;
                    break;

                default:
                    this.m_ByteLength = length;
                    break;
            }

            this.m_Misc = 0; //used flag for columns

            // IsUnicode reads the already mapped m_Type, so NChar and NVarchar columns take this
            // branch even when storedAsUnicode is false.
            if (storedAsUnicode || IsUnicode())
            {
                this.m_Version = 254;
                //Determine Size in Characters:
                uint size;
                // Character count from byte length. For 'O', length 11 gives (10/5)*2 = 4; for 'E'
                // or 'J', length 12 gives (12-2)/2 = 5; any other shift gives length itself. Zero
                // or negative length gives 0.
                if (length <= 0)
                {
                    size = 0;
                }
                else
                {
                    switch (keyboardShift)
                    {
                        case 'O':
                            size = (uint)((((length - 1) / 5) * 2));
                            break;
                        case 'E':
                        case 'J':
                            size = (uint)((length - 2) / 2);
                            break;
                        default:
                            size = (uint)length;
                            break;
                    }
                }
                this.m_MaxChars = size;
            }
            else
            {
                // Non-Unicode columns carry 255 and MaxChars 0.
                this.m_Version = 255;
                this.m_MaxChars = 0;
            }
        }

        public string Name
        {
            get
            {
                return (this.m_Name);
            }
            set
            {
                this.m_Name = value;
            }
        }

        public byte FieldInfo
        {
            get
            {
                return (this.m_FieldInfo);
            }
        }

        /// <summary>
        /// True for every field whose FieldInfo has bit 0x80, which the constructor sets for all
        /// types except Alpha and the short Packed and Signed cases.
        /// </summary>
        public bool IsRdmlX
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((uint)(this.m_FieldInfo & 0x80) != 0);
            }
        }

        public bool IsSqlNullAllowed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((uint)(this.m_FieldInfo & 0x82) == 0x82);
            }
        }

        public bool IsUnsigned
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return ((uint)(this.m_FieldInfo & 0x84) == 0x84);
            }
        }

        public XComFieldType Type
        {
            get
            {
                return (this.m_Type);
            }
        }

        public bool DBCS
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.m_DBCS);
            }
        }

        public int Length
        {
            get
            {
                return (this.m_Length);
            }
        }

        public int ByteLength
        {
            get
            {
                return (this.m_ByteLength);
            }
        }

        public int Decimals
        {
            get
            {
                return (this.m_Decimals);
            }
        }

        public byte Version
        {
            get
            {
                return (this.m_Version);
            }
        }

        public uint MaxChars
        {
            get
            {
                return (this.m_MaxChars);
            }
        }

        public short Misc
        {
            get
            {
                return (this.m_Misc);
            }
            set
            {
                this.m_Misc = value;
            }
        }

        /// <summary>
        /// Maps each byte to the char with the same code (0x41 to 'A') after dropping trailing
        /// spaces and NUL bytes. So {0x41, 0x20, 0x00} gives "A", and an all-blank array gives an
        /// empty string.
        /// </summary>
        public static string ByteArrayToString(byte[] data)
        {
            int i = data.GetLength(0);
            for (int j = i - 1; j >= 0; j--)
            {
                byte c = data[j];
                if ((c != (byte)' ') && (c != 0))
                    break;
                i--;
            }
            char[] result = new char[i];
            for (int j = i - 1; j >= 0; j--)
                result[j] = (char)data[j];
            return (new String(result));
        }

        /// <summary>
        /// Decodes with the code page of Encoding.Default, then trims trailing spaces and NULs.
        /// Unlike ByteArrayToString, multi-byte characters are decoded by that encoding.
        /// </summary>
        public static string ByteArrayToTextString(byte[] data)
        {
            return (System.Text.Encoding.GetEncoding(System.Text.Encoding.Default.CodePage).GetString(data).TrimEnd(new char[2] { ' ', '\0' }));
        }

        /// <summary>
        /// Same byte-to-char mapping as ByteArrayToString, but every byte is kept, trailing blanks
        /// included.
        /// </summary>
        public static string ByteArrayToByteString(byte[] data)
        {
            int i = data.GetLength(0);
            char[] result = new char[i];
            for (int j = 0; j < i; ++j)
                result[j] = (char)data[j];
            return (new String(result));
        }

        /// <summary>
        /// Only NChar and NVarchar count as Unicode here. A Char column flagged storedAsUnicode in
        /// the constructor still returns false, though it gets Version 254.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsUnicode()
        {
            switch (this.m_Type)
            {
                case XComFieldType.NChar:
                case XComFieldType.NVarchar:
                    return (true);
            }
            return (false);
        }

        /// <summary>
        /// Reports NChar and NVarchar as Char; every other type is returned unchanged.
        /// </summary>
        public XComFieldType GetServerType()
        {
            switch (this.m_Type)
            {
                case XComFieldType.NChar:
                case XComFieldType.NVarchar:
                    return (XComFieldType.Char);
            }

            return (this.m_Type);
        }

        /// <summary>
        /// Exact match on mapped type, DBCS flag, length and Misc; decimals are not compared.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SameType(XComFieldType type, [MarshalAs(UnmanagedType.U1)] bool dbcs, int length, short used)
        {
            if ((type == this.m_Type) && (dbcs == this.m_DBCS) && (length == this.m_Length) && (used == this.m_Misc))
                return (true);

            return (false);
        }

		/// <summary>
		/// Same check, with decimals in place of the DBCS flag.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool SameType(XComFieldType type, int length, int decimals, short used)
		{
			if ((type == this.m_Type) && (length == this.m_Length) && (decimals == this.m_Decimals) && (used == this.m_Misc))
				return (true);

			return (false);
		}

        /// <summary>
        /// Size of a value in this field. Fields with 0x80 measure variable types from the value
        /// itself: a ShortChar holding "abc" gives 4, a 10-byte byte[] in a Binary field gives 10,
        /// and a Blob value "dir/pic.png" gives 7 from the file name. value must not be null for
        /// those types. Fields without 0x80 use the declared length, with Packed as length/2+1.
        /// </summary>
        internal int GetDataLength(object value)
        {
            if ((this.m_FieldInfo & 0x80) != 0)
            {
                //RDM-Direktmodus: liefere Länge des Wertes: Stringlänge + RowState
                switch (this.m_Type)
                {
                    case XComFieldType.Packed:
                        return ((this.m_Length / 2) + 1);

                    case XComFieldType.Signed:
                        return (this.m_Length);

                    case XComFieldType.Alpha:
                    case XComFieldType.AlphaLower:
                    case XComFieldType.Integer:
                    case XComFieldType.Float: //wird nicht verwendet: Float == Binary
                    case XComFieldType.Double:
                    case XComFieldType.Boolean:
                        return (this.m_Length);

                    case XComFieldType.Char:
                    case XComFieldType.CharLower:
                    case XComFieldType.Varchar:
                        return (value.ToString().Length);

                    case XComFieldType.ShortChar:
                        return (value.ToString().Length + 1);

                    case XComFieldType.Varbinary:
                    case XComFieldType.Binary:
                        // The type is recognised by its runtime name, so only a byte array is
                        // measured by element count; anything else is measured by its ToString
                        // length.
                        if (value.GetType().Name == "Byte[]")
                        {
                            return (((byte[])value).Length);
                        }
                        return (value.ToString().Length);

                    case XComFieldType.Blob:
                    case XComFieldType.Clob:
                        return (Path.GetFileName(value.ToString()).Length);

                    case XComFieldType.Decimal:
                        return (this.m_Length);

                    // Datetime reports 30 whatever the length or value.
                    case XComFieldType.Datetime:
                        return (30);

                    case XComFieldType.Date:
                    case XComFieldType.Time:
                        return (this.m_Length + 1);

                    default:
                        return (this.m_Length);

                }
            }
            else
            {
                if (this.m_Type == XComFieldType.Packed)
                {
                    return ((this.m_Length / 2) + 1);
                }
                else
                    return (this.m_Length);
            }
        }

        /// <summary>
        /// Dictionary entry size per field. Types with 0x80 add fixed overhead to length, 5 for
        /// numeric types and 9 for Char, Varchar and Binary, so a Char of length 10 takes 19; other
        /// types use fixed sizes. Fields without 0x80 fall back to the same sizes as GetDataLength.
        /// </summary>
        internal int GetVectorPDictionaryLength()
        {
            if ((this.m_FieldInfo & 0x80) != 0)
            {
                //RDM-Direktmodus: liefere Länge des Wertes: Stringlänge + RowState
                switch (this.m_Type)
                {
                    case XComFieldType.Packed:
                        return ((this.m_Length / 2) + 6);

                    case XComFieldType.Signed:
                        return (this.m_Length + 5);

                    case XComFieldType.Alpha:
                    case XComFieldType.AlphaLower:
                    case XComFieldType.Integer:
                    case XComFieldType.Float: //wird nicht verwendet: Float == Binary
                    case XComFieldType.Double:
                    case XComFieldType.Boolean:
                        return (this.m_Length + 5);

                    case XComFieldType.Char:
                    case XComFieldType.CharLower:
                    case XComFieldType.Varchar:
                        return (this.m_Length + 9);

                    case XComFieldType.NChar:
                    case XComFieldType.NVarchar:
                        return (17);

                    case XComFieldType.ShortChar:
                        return (262);

                    case XComFieldType.Varbinary:
                    case XComFieldType.Binary:
                        return (this.m_Length + 9);

                    case XComFieldType.Blob:
                    case XComFieldType.Clob:
                        return (262);

                    case XComFieldType.Decimal:
                        return (9);

                    case XComFieldType.Datetime:
                        return (35);

                    case XComFieldType.Time:
                        return (14);

                    case XComFieldType.Date:
                        return (16);

                    default:
                        return (this.m_Length + 5); /* default: like Integer */
                }
            }
            else
            {
                if (this.m_Type == XComFieldType.Packed)
                {
                    return ((this.m_Length / 2) + 1);
                }
                else
                    return (this.m_Length);
            }
        }

        /// <summary>
        /// Same shift-based character count the constructor computes inline for MaxChars.
        /// </summary>
        private uint GetMaximumUnicodeCharacters(int length, [MarshalAs(UnmanagedType.U2)] char keyboardShift)
        {
            if (length <= 0)
            {
                return (0);
            }

            switch (keyboardShift)
            {
                case 'O':
                    return ((uint)((((length - 1) / 5) * 2)));
                case 'E':
                case 'J':
                    return ((uint)((length - 2) / 2));
                default:
                    return ((uint)length);
            }
        }

        /// <summary>
        /// Bit set built in the constructor: 0x80 for the marked types, 0x02 for SQL null allowed,
        /// 0x04 for unsigned or UTC.
        /// </summary>
        byte m_FieldInfo;
        string m_Name;

        XComFieldType m_Type;
        bool m_DBCS;
        int m_Length;
        int m_Decimals;
        int m_ByteLength;
        /// <summary>
        /// Compared by both SameType overloads and settable by callers.
        /// </summary>
        short m_Misc;
        byte m_Version;
        uint m_MaxChars;
    }

    /// <summary>
    /// Session settings: the text encoding given by the caller, a number culture fixed at
    /// construction, and an initialisation flag that starts false.
    /// </summary>
    internal class XComSessionConfig
    {
        public XComSessionConfig(System.Text.Encoding encoding)
        {
            this.m_Encoding = encoding;
            // The culture comes from a fixed identifier rather than the current culture;
            // ServerNumberDecimalSeparator reads its separator from it.
            this.m_ServerNumberCultureInfo = new System.Globalization.CultureInfo(127);
            this.m_IsSessionInitialising = false;
        }

        public System.Globalization.CultureInfo ServerNumberCultureInfo
        {
            get
            {
                return (this.m_ServerNumberCultureInfo);
            }
        }

        public String ServerNumberDecimalSeparator
        {
            get
            {
                return (this.m_ServerNumberCultureInfo.NumberFormat.NumberDecimalSeparator);
            }
        }
        
        public System.Text.Encoding LanguageEncoding
        {
            get
            {
                return (m_Encoding);
            }
        }
        
        public bool IsSessionInitialising
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return (this.m_IsSessionInitialising);
            }
        
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_IsSessionInitialising = value;
            }
        }

		private System.Globalization.CultureInfo m_ServerNumberCultureInfo;
		private bool m_IsSessionInitialising;
		/// <summary>
		/// Protected, so derived classes can replace the encoding returned by LanguageEncoding.
		/// </summary>
		protected System.Text.Encoding m_Encoding;
	}
}
