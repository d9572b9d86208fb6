namespace LorvaVel
{
    /// <summary>
    /// Object types of the net-object record (0x40, byte 3), as the callers number their net
    /// objects: 33 list definition and 34 list columns (XComServerFunction), 35 function, 36 fields,
    /// 40 where (XComFile), 37 dbm (XComRecordNetObjectDbm).
    /// </summary>
    internal enum XComRecordNetObjectTypes
    {
        WorkingList = 33,
        WorkingListColumn = 34,
        Function = 35,
        Field = 36,
        Where = 40
    }

    /// <summary>
    /// Offsets in the net-object record: header 0-2, type 3, linked id 4, id 8, name 12 (48),
    /// block size 60, object count 64, data from 68.
    /// </summary>
    internal enum XComRecordNetObjectOffsets
    {
        Data = 68
    }

    /// <summary>
    /// Bytes of each entry of a field net object (at most 47 a field): names are 10 characters,
    /// numbers 4 bytes in machine order.
    /// </summary>
    internal enum XComRecordNetObjectFieldSizes
    {
        FieldFlag = 1,
        Name = 10,
        FieldInfo = 1,
        Type = 1,
        HasLargerThan2Gtype = 1,
        DBCS = 1,
        Length = 4,
        VectorOffset = 4,
        Reserved2Bytes = 2,
        Optional = 1,
        Version = 1,
        MaxChars = 4,
        MaxLength = 4
    }

    /// <summary>
    /// Bytes of each entry of a working-list column net object; the rest as for fields.
    /// </summary>
    internal enum XComRecordNetObjectWorkingListColumnsSizes
    {
        FieldFlag = 1,
        Name = 10,
        FieldInfo = 1,
        Type = 1,
        HasLargerThan2Gtype = 1,
        DBCS = 1,
        Length = 4,
        Optional = 1,
        MaxChars = 4,
        MaxLength = 4
    }

    /// <summary>
    /// Bytes of the entries of a function net object; Entry is the data length the record
    /// reserves after offset 68.
    /// </summary>
    internal enum XComRecordNetObjectFunctionSizes
    {
        Entry = 156,
        OwnerProcessName = 10,
        Name = 10,
        Description = 40,
        ObjectIdName = 10,
        Shutdown = 1,
        MultipleInstancesFlag = 1,
        Persistent = 1,
        ProgramType = 1,
        RestartFlag = 1,
        Mode = 1,
        Language = 4,
        Debug = 1,
        Spare = 10,
        Reserved6Bytes = 6,
        Reserved10Bytes = 10,
        Reserved14Bytes = 14
    }

    /// <summary>
    /// Bytes of a working-list definition net object: flag 68, list name 69 (11), sort type 80,
    /// entry length 81 (2), numbers from 83, reserved from 101, page size from 110.
    /// </summary>
    internal enum XComRecordNetObjectWorkingListSizes
    {
        Entry = 80,
        Listname = 11,
        Flag = 1,
        EntryLength = 2,
        Reserved = 9,
        ListFlag = 1
    }

    /// <summary>
    /// Activate working list record (65): list number at 3 (2 bytes), list object id at 5
    /// (4 bytes), record length 9.
    /// </summary>
    internal enum XComRecordActivateWorkingListSizes
    {
        ListNo = 3,
        ListObjectId = 5,
        Entry = 9
    }

    /// <summary>
    /// Record types that XComFile's receive loop reads: 81 error list, 128 vector list.
    /// </summary>
    internal static class XComRecordType
    {
        public const byte ErrorList = 81;
        public const byte VectorList = 128;
    }

    /// <summary>
    /// Byte widths of the binary numbers written into records.
    /// </summary>
    internal static class XComDataConverter
    {
        public const int CInt32 = sizeof(int);
    }
}
