/*
 * Describes one database request by its table and physical file names, a request code, group, key
 * and where field counts, and a set of Y/N options, and serializes it into a fixed-layout record.
 * The static factories all call the one constructor, each passing its own inputs and false or zero
 * for everything else. BufferRecord writes the fields into the inherited m_Buffer from byte 68
 * onward. It converts text through XComDataConversion and copies numbers with BitConverter, then
 * records the end offset in m_RecordLength and m_BlockSize before calling the base BufferRecord.
 * Field order and widths in BufferRecord fix the layout, so changing one shifts every later
 * offset.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace LorvaVel
{
    class XComRecordNetObjectDbm : XComRecordNetObject
    {
        /// <summary>
        /// m_TableName receives the constructor's fileName argument; both file names are written as
        /// 11-character fields, the table name near the start of the record and the physical name
        /// near the end.
        /// </summary>
        private string m_TableName;
        private string m_PhysicalFileName;
        /// <summary>
        /// The request code, the sequence and the three field counts are each written as 2 bytes in
        /// the machine's byte order, as BitConverter produces them.
        /// </summary>
        private Int16 m_Request;
        private Int16 m_NumGroupFields;
        private Int16 m_NumKeyFields;
        private Int16 m_NumWhereFields;
        private bool m_WithRRNO;
        /// <summary>
        /// Each RRNO vector is written as 2 bytes directly after its own Y/N flag.
        /// </summary>
        private Int16 m_WithRRNOVector;
        private bool m_ReturnRRNO;
        private Int16 m_ReturnRRNOVector;
        private bool m_ValidateOnly;
        private bool m_ActionRow;
        private bool m_GenericSearch;
        private bool m_Backwards;
        private bool m_StartWithKey;
        private bool m_EndWhere;
        private bool m_ForceClose;
        private Int16 m_Sequence;
        private bool m_Lock;
        private string m_OverrideFile;

        /// <summary>
        /// This constructor only stores values. Every factory below passes false for actionRow and
        /// forceClose, so those two flags can be set only by calling it directly. The MarshalAs(U1)
        /// attributes matter only for interop marshalling, where each bool travels as one byte. The
        /// fixed 37 passed to the base is the code XComNetObjectManager files under its Dbm table.
        /// </summary>
        public XComRecordNetObjectDbm(UInt32 objectId, UInt32 linkedObjectId, string objectName, string fileName, string physicalFileName, Int16 request,
                                Int16 numGroupFields, Int16 numKeyFields, Int16 numWhereFields, [MarshalAs(UnmanagedType.U1)]bool fetchWithRRNO, Int16 withRRNOVector,
                                [MarshalAs(UnmanagedType.U1)]bool returnRRNO, Int16 returnRRNOVector, [MarshalAs(UnmanagedType.U1)]bool validateOnly,
                                [MarshalAs(UnmanagedType.U1)]bool actionRow, [MarshalAs(UnmanagedType.U1)]bool genericSearch, [MarshalAs(UnmanagedType.U1)]bool backwards, [MarshalAs(UnmanagedType.U1)]bool startWithKey,
                                [MarshalAs(UnmanagedType.U1)]bool endWhere, [MarshalAs(UnmanagedType.U1)]bool forceClose, Int16 sequence, [MarshalAs(UnmanagedType.U1)]bool @lock, string overrideFile,
                                MultilingualString strings, Logger log)
            : base(37, 177, objectId, linkedObjectId, objectName, strings, log)
        {
            m_TableName = fileName;
            m_PhysicalFileName = physicalFileName;
            m_Request = request;
            m_NumGroupFields = numGroupFields;
            m_NumKeyFields = numKeyFields;
            m_NumWhereFields = numWhereFields;
            m_WithRRNO = fetchWithRRNO;
            m_WithRRNOVector = withRRNOVector;
            m_ReturnRRNO = returnRRNO;
            m_ReturnRRNOVector = returnRRNOVector;
            m_ValidateOnly = validateOnly;
            m_ActionRow = actionRow;
            m_GenericSearch = genericSearch;
            m_Backwards = backwards;
            m_StartWithKey = startWithKey;
            m_EndWhere = endWhere;
            m_ForceClose = forceClose;
            m_Sequence = sequence;
            m_Lock = @lock;
            m_OverrideFile = overrideFile;
        }

        /// <summary>
        /// The group field count and the return-RRNO options pass through; key and where counts are
        /// zero, and withRRNO and lock are false.
        /// </summary>
        public static XComRecordNetObjectDbm CreateInstanceForInsert(UInt32 objectId, UInt32 linkedObjectId, string objectName, string fileName, string physicalFileName, Int16 request,
                                Int16 numGroupFields, [MarshalAs(UnmanagedType.U1)]bool returnRRNO, Int16 returnRRNOVector, [MarshalAs(UnmanagedType.U1)]bool validateOnly, Int16 sequence,
                                string overrideFile, MultilingualString strings, Logger log)
        {
            return new XComRecordNetObjectDbm(objectId, linkedObjectId, objectName, fileName, physicalFileName, request, numGroupFields,
                                                0, 0, false, 0, returnRRNO, returnRRNOVector, validateOnly, false, false, false, false, false, false,
                                                sequence, false, overrideFile, strings, log);
        }

        /// <summary>
        /// Key and where counts and the return-RRNO options come from the caller, while the group
        /// count is zero; withRRNO and lock stay false.
        /// </summary>
        public static XComRecordNetObjectDbm CreateInstanceForDeleteUsingWithKey(UInt32 objectId, UInt32 linkedObjectId, string objectName, string fileName, string physicalFileName, Int16 request,
                                Int16 numKeyFields, Int16 numWhereFields, [MarshalAs(UnmanagedType.U1)]bool returnRRNO, Int16 returnRRNOVector, [MarshalAs(UnmanagedType.U1)]bool validateOnly,
                                Int16 sequence, string overrideFile, MultilingualString strings, Logger log)
        {
            return new XComRecordNetObjectDbm(objectId, linkedObjectId, objectName, fileName, physicalFileName, request, 0, numKeyFields, numWhereFields,
                                                false, 0, returnRRNO, returnRRNOVector, validateOnly, false, false, false, false, false, false,
                                                sequence, false, overrideFile, strings, log);
        }

        /// <summary>
        /// withRRNO is true with the caller's vector, all three field counts are zero, and
        /// returnRRNO is false with vector 0.
        /// </summary>
        public static XComRecordNetObjectDbm CreateInstanceForDeleteUsingRRNO(UInt32 objectId, UInt32 linkedObjectId, string objectName, string fileName, string physicalFileName, Int16 request,
                                Int16 withRRNOVector, [MarshalAs(UnmanagedType.U1)]bool validateOnly, Int16 sequence, string overrideFile, MultilingualString strings, Logger log)
        {
            return new XComRecordNetObjectDbm(objectId, linkedObjectId, objectName, fileName, physicalFileName, request, 0, 0, 0, true, withRRNOVector, false, 0,
                                                validateOnly, false, false, false, false, false, false, sequence, false,
                                                overrideFile, strings, log);
        }

        /// <summary>
        /// Group and key counts come from the caller with the where count fixed at zero; withRRNO
        /// is false and the return-RRNO options pass through.
        /// </summary>
        public static XComRecordNetObjectDbm CreateInstanceForUpdateUsingWithKey(UInt32 objectId, UInt32 linkedObjectId, string objectName, string fileName, string physicalFileName, Int16 request,
                                Int16 numGroupFields, Int16 numKeyFields, [MarshalAs(UnmanagedType.U1)]bool returnRRNO, Int16 returnRRNOVector, [MarshalAs(UnmanagedType.U1)]bool validateOnly,
                                Int16 sequence, string overrideFile, MultilingualString strings, Logger log)
        {
            return new XComRecordNetObjectDbm(objectId, linkedObjectId, objectName, fileName, physicalFileName, request, numGroupFields, numKeyFields, 0, false, 0, returnRRNO,
                                                returnRRNOVector, validateOnly, false, false, false, false, false, false, sequence, false, overrideFile, strings, log);
        }

        /// <summary>
        /// withRRNO is true with the caller's vector, plus a group field count; return-RRNO is off.
        /// </summary>
        public static XComRecordNetObjectDbm CreateInstanceForUpdateUsingRRNO(UInt32 objectId, UInt32 linkedObjectId, string objectName, string fileName, string physicalFileName, Int16 request,
                                Int16 numGroupFields, Int16 withRRNOVector, [MarshalAs(UnmanagedType.U1)]bool validateOnly, Int16 sequence, string overrideFile, MultilingualString strings, Logger log)
        {
            return new XComRecordNetObjectDbm(objectId, linkedObjectId, objectName, fileName, physicalFileName, request, numGroupFields, 0, 0, true, withRRNOVector,
                                                false, 0, validateOnly, false, false, false, false, false, false, sequence, false, overrideFile, 
                                                strings, log);
        }

        /// <summary>
        /// lockRecord becomes the lock flag, and validateOnly is always false here, unlike the
        /// insert, update and delete factories.
        /// </summary>
        public static XComRecordNetObjectDbm CreateInstanceForFetchWithKey(UInt32 objectId, UInt32 linkedObjectId, string objectName, string fileName, string physicalFileName, Int16 request,
                                Int16 numGroupFields, Int16 numKeyFields, Int16 numWhereFields, [MarshalAs(UnmanagedType.U1)]bool returnRRNO, Int16 returnRRNOVector,
                                [MarshalAs(UnmanagedType.U1)]bool lockRecord, Int16 sequence, string overrideFile, MultilingualString strings, Logger log)
        {
            return new XComRecordNetObjectDbm(objectId, linkedObjectId, objectName, fileName, physicalFileName, request, numGroupFields, numKeyFields, numWhereFields,
                                                false, 0, returnRRNO, returnRRNOVector, false, false, false, false, false, false, false, sequence, lockRecord,
                                                overrideFile, strings, log);
        }

        /// <summary>
        /// withRRNO is true with the caller's vector, together with a group count and the lock
        /// flag; key and where counts are zero.
        /// </summary>
        public static XComRecordNetObjectDbm CreateInstanceForFetchUsingRRNO(UInt32 objectId, UInt32 linkedObjectId, string objectName, string fileName, string physicalFileName,
                                Int16 request, Int16 numGroupFields, Int16 withRRNOVector, [MarshalAs(UnmanagedType.U1)]bool lockRecord, Int16 sequence, string overrideFile,
                                MultilingualString strings, Logger log)
        {
            return new XComRecordNetObjectDbm(objectId, linkedObjectId, objectName, fileName, physicalFileName, request, numGroupFields, 0, 0, true,
                                                withRRNOVector, false, 0, false, false, false, false, false, false, false, sequence, lockRecord, overrideFile,
                                                strings, log);
        }

        /// <summary>
        /// This is the only factory that sets the search options. genericKeySearch becomes
        /// genericSearch, useKeyAsStartingPosition becomes startWithKey and stopWhenWhereFails
        /// becomes endWhere, alongside backwards and lockRecord.
        /// </summary>
        public static XComRecordNetObjectDbm CreateInstanceForSelect(UInt32 objectId, UInt32 linkedObjectId, string objectName, string fileName, string physicalFileName,
                                Int16 request, Int16 numGroupFields, Int16 numKeyFields, Int16 numWhereFields, [MarshalAs(UnmanagedType.U1)]bool genericKeySearch,
                                [MarshalAs(UnmanagedType.U1)]bool returnRRNO, Int16 returnRRNOVector, [MarshalAs(UnmanagedType.U1)]bool lockRecord, [MarshalAs(UnmanagedType.U1)]bool backwards,
                                [MarshalAs(UnmanagedType.U1)]bool useKeyAsStartingPosition, [MarshalAs(UnmanagedType.U1)]bool stopWhenWhereFails, Int16 sequence, string overrideFile,
                                MultilingualString strings, Logger log)
        {
            return new XComRecordNetObjectDbm(objectId, linkedObjectId, objectName, fileName, physicalFileName, request, numGroupFields, numKeyFields, numWhereFields, false, 0, returnRRNO,
                                                returnRRNOVector, false, false, genericKeySearch, backwards, useKeyAsStartingPosition, stopWhenWhereFails, false,
                                                sequence, lockRecord, overrideFile, strings, log);
        }

        /// <summary>
        /// No file names are taken. The table name is the literal "N/AVAIL", the physical name is
        /// empty and the override file is ten spaces, so BufferRecord has non-null strings to
        /// convert.
        /// </summary>
        public static XComRecordNetObjectDbm CreateInstanceForCommitOrRollback(UInt32 objectId, UInt32 linkedObjectId, string objectName, Int16 request, Int16 sequence,
                                MultilingualString strings, Logger log)
        {
            return new XComRecordNetObjectDbm(objectId, linkedObjectId, objectName, "N/AVAIL", "", request, 0, 0, 0, false, 0, false,
                                                0, false, false, false, false, false, false, false, sequence, false, @"          ", strings, log);
        }

        /// <summary>
        /// withRRNO is set to true but with vector 0, and every count and other flag stays at zero
        /// or false.
        /// </summary>
        public static XComRecordNetObjectDbm CreateInstanceForClose(UInt32 objectId, UInt32 linkedObjectId, string objectName, string fileName, string physicalFileName,
                                Int16 request, Int16 sequence, string overrideFile, MultilingualString strings, Logger log)
        {
            return new XComRecordNetObjectDbm(objectId, linkedObjectId, objectName, fileName, physicalFileName, request, 0, 0, 0, true, 0,
                                                false, 0, false, false, false, false, false, false, false, sequence, false, overrideFile, strings, log);
        }

        /// <summary>
        /// Returns the end offset, which is also stored in m_RecordLength; connected is used only
        /// by being forwarded to the base call.
        /// </summary>
        public override int BufferRecord([MarshalAs(UnmanagedType.U1)]bool connected, ConnectionType connectionType, XComDataConversion dataConversion)
        {
            int index = 0;
            UInt32 loop;
            short j;
            // chr is one reusable one-character array; each single-character field reloads chr[0]
            // before it is converted.
            char[] chr = new char[1];

            // The body starts at byte 68 with a byte set to 1; this override writes nothing before
            // offset 68.
            m_Buffer[68] = 001;
            index = 69;

            // The int -9 is written as its four BitConverter bytes at 69..72; GetBytes is called
            // again for each byte and yields the same bytes each time.
            Object z = -9;
            byte[] y = BitConverter.GetBytes((int)z);
            // len is 4 for an int, so the guard holds and the do-while copies every byte; the
            // later 2-byte fields follow the same pattern with len 2.
            Int16 len = (Int16)y.Length;
            j = 0;
            if (0 < len)
            {
                do
                {
                    m_Buffer[index] = BitConverter.GetBytes((int)z)[j];
                    index++;
                    j++;
                } while (j < len);
            }

            // The table name fills 11 bytes at 73..83; it and the override file at the end are the
            // only conversions called with the sixth argument true.
            dataConversion.XConvertDataToServer(11, m_TableName.ToCharArray(), connectionType, false, 0x20, true, m_Buffer, index);
            index = index + 11;

            // The request code takes 2 bytes at 84..85.
            Object x = m_Request;
            byte[] w = BitConverter.GetBytes((Int16)x);
            len = (Int16)w.Length;
            j = 0;
            if (0 < len)
            {
                do
                {
                    m_Buffer[index] = BitConverter.GetBytes((Int16)x)[j];
                    index++;
                    j++;
                } while (j < len);
            }

            // Three characters O, K and NUL go to 86..88, followed by six zero bytes at 89..94.
            char[] chrAction = new char[] { 'O', 'K', (char)0 };
            dataConversion.XConvertDataToServer(3, chrAction, connectionType, false, 0x20, false, m_Buffer, index);
            index = index + 3;
            loop = 6;
            do
            {
                m_Buffer[index] = 0;
                index++;
                loop--;
            } while (loop > 0);

            // The group count takes 2 bytes at 95..96, followed by four zero bytes at 97..100.
            Int16 num = m_NumGroupFields;
            byte[] numBytes = BitConverter.GetBytes(num);
            len = (Int16)numBytes.Length;
            j = 0;
            if (0 < len)
            {
                do
                {
                    m_Buffer[index] = numBytes[j];
                    index++;
                    j++;
                } while (j < len);
            }
            loop = 4;
            do
            {
                m_Buffer[index] = 0;
                index++;
                loop--;
            } while (loop > 0);

            // The key count takes 2 bytes at 101..102, followed by four zero bytes at 103..106.
            num = m_NumKeyFields;
            numBytes = BitConverter.GetBytes(num);
            len = (Int16)numBytes.Length;
            j = 0;
            if (0 < len)
            {
                do
                {
                    m_Buffer[index] = numBytes[j];
                    index++;
                    j++;
                } while (j < len);
            }
            loop = 4;
            do
            {
                m_Buffer[index] = 0;
                index++;
                loop--;
            } while (loop > 0);

            // Character 78 is 'N', a fixed one-byte field at 107 that does not depend on any
            // stored flag.
            chr[0] = (char)78;
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            // The where count takes 2 bytes at 108..109, followed by four zero bytes ending at
            // 113.
            num = m_NumWhereFields;
            numBytes = BitConverter.GetBytes(num);
            len = (Int16)numBytes.Length;
            j = 0;
            if (0 < len)
            {
                do
                {
                    m_Buffer[index] = numBytes[j];
                    index++;
                    j++;
                } while (j < len);
            }
            loop = 4;
            do
            {
                m_Buffer[index] = 0;
                index++;
                loop--;
            } while (loop > 0);

            // Each Y/N flag becomes one converted character, 'Y' when true and 'N' when false;
            // withRRNO sits at 114 and its vector at 115..116.
            if (m_WithRRNO)
            {
                chr[0] = 'Y';
            }
            else
            {
                chr[0] = 'N';
            }
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            num = m_WithRRNOVector;
            numBytes = BitConverter.GetBytes(num);
            len = (Int16)numBytes.Length;
            j = 0;
            if (0 < len)
            {
                do
                {
                    m_Buffer[index] = numBytes[j];
                    index++;
                    j++;
                } while (j < len);
            }

            // The return-RRNO flag sits at 117 and its vector at 118..119.
            if (m_ReturnRRNO)
            {
                chr[0] = 'Y';
            }
            else
            {
                chr[0] = 'N';
            }
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            num = m_ReturnRRNOVector;
            numBytes = BitConverter.GetBytes(num);
            len = (Int16)numBytes.Length;
            j = 0;
            if (0 < len)
            {
                do
                {
                    m_Buffer[index] = numBytes[j];
                    index++;
                    j++;
                } while (j < len);
            }

            // Another fixed 'N' goes to 120.
            chr[0] = (char)78;
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            // Six flags follow in fixed order, one byte each from 121 to 126: validateOnly,
            // actionRow, genericSearch, backwards, startWithKey and endWhere; swapping two blocks
            // would swap their positions in the record.
            if (m_ValidateOnly)
            {
                chr[0] = 'Y';
            }
            else
            {
                chr[0] = 'N';
            }
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            if (m_ActionRow)
            {
                chr[0] = 'Y';
            }
            else
            {
                chr[0] = 'N';
            }
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            if (m_GenericSearch)
            {
                chr[0] = 'Y';
            }
            else
            {
                chr[0] = 'N';
            }
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            if (m_Backwards)
            {
                chr[0] = 'Y';
            }
            else
            {
                chr[0] = 'N';
            }
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            if (m_StartWithKey)
            {
                chr[0] = 'Y';
            }
            else
            {
                chr[0] = 'N';
            }
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            if (m_EndWhere)
            {
                chr[0] = 'Y';
            }
            else
            {
                chr[0] = 'N';
            }
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            // A fixed 'F' goes to 127, and the next step writes a fixed 'N' at 128.
            chr[0] = 'F';
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            chr[0] = 'N';
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            // The test reads the character written for the previous field; with 'N' there, four
            // zero bytes fill 129..132.
            if (chr[0] != 'Y')
            {
                loop = 4;
                do
                {
                    m_Buffer[index] = 0;
                    index++;
                    loop--;
                } while (loop > 0);
            }

            // The force-close flag sits at 133, then the sequence takes 2 bytes at 134..135 and
            // twelve zero bytes run up to 147.
            if (m_ForceClose)
            {
                chr[0] = 'Y';
            }
            else
            {
                chr[0] = 'N';
            }
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            num = m_Sequence;
            numBytes = BitConverter.GetBytes(num);
            len = (Int16)numBytes.Length;
            j = 0;
            if (0 < len)
            {
                do
                {
                    m_Buffer[index] = numBytes[j];
                    index++;
                    j++;
                } while (j < len);
            }
            loop = 12;
            do
            {
                m_Buffer[index] = 0;
                index++;
                loop--;
            } while (loop > 0);

            // The physical file name fills 11 bytes at 148..158; it is the only text field
            // converted with 0 rather than 0x20 as the fifth argument.
            dataConversion.XConvertDataToServer(11, m_PhysicalFileName.ToCharArray(), connectionType, false, 0, false, m_Buffer, index);
            index += 11;

            // A fixed 'N' goes to 159.
            chr[0] = 'N';
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            // A 4-byte int at 160..163 holds 1 for the five client connection types listed and 0
            // for any other type. num is an Int16 cast to int, so four bytes are written, not two.
            switch (connectionType)
            {
                case ConnectionType.ClientToOther:
                case ConnectionType.ClientToVL400:
                case ConnectionType.ClientToUnknown:
                case ConnectionType.ClientToWindows:
                case ConnectionType.ClientToLinux:
                    num = 1;
                    break;
                default:
                    num = 0;
                    break;
            }
            numBytes = BitConverter.GetBytes((int)num);
            len = (Int16)numBytes.Length;
            j = 0;
            if (0 < len)
            {
                do
                {
                    m_Buffer[index] = numBytes[j];
                    index++;
                    j++;
                } while (j < len);
            }

            // The lock flag sits at 164.
            if (m_Lock)
            {
                chr[0] = 'Y';
            }
            else
            {
                chr[0] = 'N';
            }
            dataConversion.XConvertDataToServer(1, chr, connectionType, false, 0x20, false, m_Buffer, index);
            index++;

            // "*LIBL" padded with spaces and ending in NUL fills 11 bytes at 165..175.
            char[] chr11 = new char[11];
            chr11[0] = '*';
            chr11[1] = 'L';
            chr11[2] = 'I';
            chr11[3] = 'B';
            chr11[4] = 'L';
            chr11[5] = ' ';
            chr11[6] = ' ';
            chr11[7] = ' ';
            chr11[8] = ' ';
            chr11[9] = ' ';
            chr11[10] = (char)0;
            dataConversion.XConvertDataToServer(11, chr11, connectionType, false, 0x20, false, m_Buffer, index);
            index = index + 11;

            // "*FIRST" is written twice from the same array, at 176..186 and at 187..197.
            chr11 = new char[11];
            chr11[0] = '*';
            chr11[1] = 'F';
            chr11[2] = 'I';
            chr11[3] = 'R';
            chr11[4] = 'S';
            chr11[5] = 'T';
            chr11[6] = ' ';
            chr11[7] = ' ';
            chr11[8] = ' ';
            chr11[9] = ' ';
            chr11[10] = (char)0;
            dataConversion.XConvertDataToServer(11, chr11, connectionType, false, 0x20, false, m_Buffer, index);
            index = index + 11;

            dataConversion.XConvertDataToServer(11, chr11, connectionType, false, 0x20, false, m_Buffer, index);
            index = index + 11;

            // The override file fills 11 bytes at 198..208. A null override string would throw at
            // ToCharArray, and every factory except the commit/rollback one takes this value from
            // its caller.
            dataConversion.XConvertDataToServer(11, m_OverrideFile.ToCharArray(), connectionType, false, 0x20, true, m_Buffer, index);
            index = index + 11;

            // With the four padding bytes after offset 128 written, the record ends at 209, so the
            // block size is 209 - 68 = 141 and m_RecordLength is 209.
            m_BlockSize = index - 68;
            m_ObjectsInBlock = 0;

            m_RecordLength = index;

            // These fields are assigned before the base call runs, so anything it reads from them
            // holds this record's final values.
            base.BufferRecord(connected, connectionType, dataConversion);
            return index;
        }
    }
}
