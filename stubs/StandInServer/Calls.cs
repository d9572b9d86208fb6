// Stand-in for the IBM i application server (not the real host): reads a server function call
// (exchange fields 0x82/0x83 or old 21, working lists 22 + 23 or 0x81, call record 24, LOB files
// 0x31/0x61/0x33/52/0x35) and writes the reply (0x82/0x83, 22/0x81, text messages 4, 16, 5).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace StandInServer
{
    /// <summary>A working list column, given by the data file in the client's field terms.</summary>
    internal class Column
    {
        public string Name;
        public char Type;
        public int Length;
        public int Decimals;

        /// <summary>Alpha, and Packed/Signed up to 30 digits, travel in fixed form; the rest as RDMLX blocks.</summary>
        public bool IsRdmlX
        {
            get { return !(Type == 'A' || ((Type == 'P' || Type == 'S') && Length <= 30)); }
        }

        public int ByteLength
        {
            get { return Type == 'P' ? Length / 2 + 1 : Length; }
        }
    }

    internal class ListData
    {
        public string Name;
        public List<Column> Columns = new List<Column>();
        public List<string[]> Rows = new List<string[]>();

        public int Index(string column)
        {
            return Columns.FindIndex(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal class Message
    {
        public string Id;
        public string Text;
    }

    /// <summary>One server function call: what came in, and what goes back.</summary>
    internal class Call
    {
        public string Function;
        public bool ReturnFields = true;
        public Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, char> Types = new Dictionary<string, char>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public List<ListData> Lists = new List<ListData>();
        public List<Message> Messages = new List<Message>();
        public string ReturnCode = "OK";
        /// <summary>LOB file sent back after the field of this name.</summary>
        public string ReplyFileField;
        public byte[] ReplyFile;

        public string Get(string name)
        {
            string v;
            return Fields.TryGetValue(name, out v) ? v : "";
        }

        public void Set(string name, string value)
        {
            Fields[name] = value;
        }

        public ListData List(string name)
        {
            return Lists.Find(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public string Fail(string id, string text)
        {
            Messages.Add(new Message { Id = id, Text = text });
            ReturnCode = "ER";
            return "ER";
        }

        // ---------------------------------------------------------------- request

        /// <summary>Reads the records of one client turn into this call.</summary>
        public static Call Parse(List<Rec> records, Store store)
        {
            Call call = new Call();
            int i = 0;
            string lastField = null;
            List<List<Rec>> listRecords = new List<List<Rec>>();
            Rec callRecord = records.Find(r => r.Type == 24);
            if (callRecord == null) throw new InvalidDataException("No call record.");
            call.Function = callRecord.Length == 13 ? callRecord.Text(3, 7) : Default(callRecord.Text(3, 7));
            call.ReturnFields = callRecord.Length != 13 || callRecord.Data[10] == (byte)'Y';
            for (; i < records.Count; i++)
            {
                Rec r = records[i];
                switch (r.Type)
                {
                    case 0x83:
                        lastField = call.ReadFieldX(r);
                        break;
                    case 21:
                        call.ReadFieldOld(r);
                        break;
                    case 0x61:
                        MemoryStream file = new MemoryStream();
                        for (i++; i < records.Count && records[i].Type == 51; i++)
                        {
                            int n = records[i].ComInteger(3);
                            file.Write(records[i].Data, 14, n);
                        }
                        if (lastField != null) call.Files[lastField] = file.ToArray();
                        i--;
                        break;
                    case 23:
                    case 0x81:
                        // A list's records follow each other; the count in the first one ends it.
                        if (listRecords.Count == 0 || !ListOpen(listRecords[listRecords.Count - 1], store, call, listRecords.Count - 1))
                            listRecords.Add(new List<Rec>());
                        listRecords[listRecords.Count - 1].Add(r);
                        break;
                }
            }
            for (int l = 0; l < listRecords.Count; l++)
            {
                ListData list = store.Layout(call.Function, l);
                if (list == null) throw new InvalidDataException("No layout for list " + l + " of " + call.Function);
                ReadList(listRecords[l], list);
                call.Lists.Add(list);
            }
            return call;
        }

        /// <summary>Undoes the fixed mapping of $, # and @ of XConvertDataDefault.</summary>
        private static string Default(string s)
        {
            return s.Replace('[', '$').Replace('{', '#').Replace('|', '@');
        }

        /// <summary>True while the list in these records still lacks entries.</summary>
        private static bool ListOpen(List<Rec> recs, Store store, Call call, int index)
        {
            ListData layout = store.Layout(call.Function, index);
            if (layout == null) return false;
            int count = recs[0].Type == 23 ? recs[0].ComInteger(14) : recs[0].Int32(3);
            int read = ReadList(recs, layout);
            return read < count;
        }

        private string ReadFieldX(Rec r)
        {
            string name;
            int pos = 23;
            if (r.Data[3] == 3)
            {
                int nameLength = r.Int32(4);
                name = r.Text(23, nameLength);
                pos += nameLength;
            }
            else
            {
                name = r.Text(3, 10);
            }
            char type = (char)r.Data[14];
            int length = r.Int32(19);
            length = Math.Min(length, r.Length - pos);
            Types[name] = type;
            if (type == '8' || type == '9')
                Fields[name] = Encoding.UTF8.GetString(r.Data, pos, length);
            else if (type == 'B' || type == '2')
                Fields[name] = Wire.Latin1.GetString(r.Data, pos, length);
            else
                Fields[name] = r.Text(pos, length).Trim();
            return name;
        }

        private void ReadFieldOld(Rec r)
        {
            Column c = new Column
            {
                Name = r.Text(3, 10),
                Type = (char)r.Data[13],
                Length = int.Parse(r.Text(14, 3).Trim()),
                Decimals = r.Data[17] & 0x0f,
            };
            int pos = 29;
            Types[c.Name] = c.Type;
            Fields[c.Name] = ReadValue(r.Data, ref pos, c);
        }

        /// <summary>Reads the entries of one list (records 23 or 0x81); returns the entry count read.</summary>
        private static int ReadList(List<Rec> recs, ListData list)
        {
            list.Rows.Clear();
            bool old = recs[0].Type == 23;
            int count = old ? recs[0].ComInteger(14) : recs[0].Int32(3);
            int start = old ? 25 : 7;
            int rec = 0;
            int pos = start;
            while (list.Rows.Count < count)
            {
                string[] row = new string[list.Columns.Count];
                for (int c = 0; c < row.Length; c++)
                {
                    if (pos >= recs[rec].Length)
                    {
                        if (++rec >= recs.Count) return list.Rows.Count;
                        pos = start;
                    }
                    row[c] = ReadValue(recs[rec].Data, ref pos, list.Columns[c]);
                }
                list.Rows.Add(row);
            }
            return list.Rows.Count;
        }

        /// <summary>One value as ConvertVectorToServer writes it.</summary>
        internal static string ReadValue(byte[] b, ref int pos, Column c)
        {
            int length = c.ByteLength;
            if (c.IsRdmlX)
            {
                length = BitConverter.ToInt32(b, pos + 4) - 8;
                pos += 8;
            }
            int at = pos;
            pos += length;
            switch (c.Type)
            {
                case 'P':
                    if (!c.IsRdmlX) return Unpack(b, at, length, c.Decimals);
                    break;
                case 'S':
                    if (!c.IsRdmlX) return Unzone(b, at, length, c.Decimals);
                    break;
                case 'I':
                    if (length == 1) return b[at].ToString();
                    if (length == 2) return BitConverter.ToInt16(b, at).ToString();
                    if (length == 8) return BitConverter.ToInt64(b, at).ToString();
                    return length == 4 ? BitConverter.ToInt32(b, at).ToString() : "0";
                case 'Y':
                    return BitConverter.ToInt32(b, at) != 0 ? "1" : "0";
                case 'D':
                    return BitConverter.ToDouble(b, at).ToString("R", CultureInfo.InvariantCulture);
                case 'B':
                case '2':
                case 'F':
                    return Wire.Latin1.GetString(b, at, length);
                case '8':
                case '9':
                    return Encoding.UTF8.GetString(b, at, length);
            }
            // a fixed-length value is padded with blanks; a variable-length one keeps its own
            string text = Wire.Latin1.GetString(b, at, length);
            return c.IsRdmlX ? text : text.TrimEnd(' ', '\0');
        }

        private static string Unpack(byte[] b, int at, int length, int decimals)
        {
            StringBuilder digits = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                digits.Append((char)('0' + (b[at + i] >> 4)));
                if (i < length - 1) digits.Append((char)('0' + (b[at + i] & 0x0f)));
            }
            return Number(digits.ToString(), decimals, (b[at + length - 1] & 0x0f) == 0x0d);
        }

        private static string Unzone(byte[] b, int at, int length, int decimals)
        {
            StringBuilder digits = new StringBuilder();
            for (int i = 0; i < length; i++) digits.Append((char)('0' + (b[at + i] & 0x0f)));
            return Number(digits.ToString(), decimals, length > 0 && (b[at + length - 1] & 0xf0) == 0xd0);
        }

        private static string Number(string digits, int decimals, bool negative)
        {
            decimal v = decimal.Parse(digits, CultureInfo.InvariantCulture);
            for (int i = 0; i < decimals; i++) v /= 10;
            return (negative ? -v : v).ToString(CultureInfo.InvariantCulture);
        }

        // ---------------------------------------------------------------- reply

        /// <summary>The reply records, ending with the return code and the end-of-exchange record.</summary>
        public List<Rec> Reply()
        {
            List<Rec> reply = new List<Rec>();
            if (ReturnFields && Fields.Count > 0)
            {
                Rec begin = new Rec(0x82, 11);
                begin.PutInt32(3, -1);
                Array.Copy(BitConverter.GetBytes((short)Fields.Count), 0, begin.Data, 9, 2);
                reply.Add(begin);
                foreach (KeyValuePair<string, string> f in Fields)
                {
                    char type;
                    if (!Types.TryGetValue(f.Key, out type)) type = 'A';
                    reply.Add(FieldRecord(f.Key, type, f.Value));
                    if (f.Key == ReplyFileField && ReplyFile != null) reply.AddRange(FileRecords(f.Value, ReplyFile, type == '3' ? (char)2 : (char)1));
                }
                reply.Add(new Rec(5, 3));
            }
            if (Lists.Count > 0)
            {
                reply.Add(new Rec(22, 3));
                foreach (ListData list in Lists) reply.AddRange(ListRecords(list));
            }
            foreach (Message m in Messages) reply.Add(MessageRecord(m));
            Rec rc = new Rec(16, 5);
            rc.PutText(3, 2, ReturnCode);
            reply.Add(rc);
            reply.Add(new Rec(5, 3));
            return reply;
        }

        private static Rec FieldRecord(string name, char type, string value)
        {
            byte[] v = type == '8' || type == '9' ? Encoding.UTF8.GetBytes(value) : Wire.Latin1.GetBytes(value);
            bool longName = name.Length > 10;
            int pos = 23 + (longName ? name.Length : 0);
            Rec r = new Rec(0x83, pos + v.Length);
            if (longName)
            {
                r.Data[3] = 3;
                r.PutInt32(4, name.Length);
                r.PutText(23, name.Length, name);
            }
            else
            {
                r.PutText(3, 10, name);
            }
            r.Data[13] = 0x80;
            r.Data[14] = (byte)type;
            r.PutInt32(19, v.Length);
            Array.Copy(v, 0, r.Data, pos, v.Length);
            return r;
        }

        /// <summary>A LOB file as the records 0x31 directory, 0x61 open, 0x33 data, 52 close and 0x35 result.</summary>
        public static List<Rec> FileRecords(string name, byte[] content, char type)
        {
            List<Rec> recs = new List<Rec>();
            Rec dir = new Rec(0x31, 270);
            dir.PutComInteger(3, 5);
            dir.PutText(14, 256, "*LTPP");
            recs.Add(dir);
            DateTime now = DateTime.Now;
            Rec open = new Rec(0x61, 275);
            open.PutComInteger(3, name.Length);
            open.PutText(14, 256, name);
            Array.Copy(BitConverter.GetBytes((short)(((now.Year - 1980) << 9) | (now.Month << 5) | now.Day)), 0, open.Data, 270, 2);
            Array.Copy(BitConverter.GetBytes((short)((now.Hour << 11) | (now.Minute << 5) | (now.Second / 2))), 0, open.Data, 272, 2);
            open.Data[274] = (byte)type;
            recs.Add(open);
            for (int pos = 0; pos < content.Length; pos += 9000)
            {
                int n = Math.Min(9000, content.Length - pos);
                Rec data = new Rec(51, 14 + n);
                data.PutComInteger(3, n);
                Array.Copy(content, pos, data.Data, 14, n);
                recs.Add(data);
            }
            recs.Add(new Rec(52, 3));
            Rec result = new Rec(0x35, 5);
            result.PutText(3, 2, "OK");
            recs.Add(result);
            return recs;
        }

        public static Rec MessageRecord(Message m)
        {
            Rec r = new Rec(4, 3163);
            r.PutText(3, 7, m.Id);
            r.PutText(10, 10, "LOPENMSG");
            r.PutText(20, 132, m.Text);
            r.PutComInteger(152, m.Text.Length);
            r.PutText(163, 3000, m.Text);
            return r;
        }

        /// <summary>The list as 0x81 records: 4-byte entry count, then values as ConvertVectorToClient reads them.</summary>
        private static List<Rec> ListRecords(ListData list)
        {
            List<Rec> recs = new List<Rec>();
            MemoryStream data = new MemoryStream();
            Action flush = () =>
            {
                byte[] d = data.ToArray();
                Rec r = new Rec(0x81, 7 + d.Length);
                r.PutInt32(3, list.Rows.Count);
                Array.Copy(d, 0, r.Data, 7, d.Length);
                recs.Add(r);
                data.SetLength(0);
            };
            foreach (string[] row in list.Rows)
            {
                MemoryStream entry = new MemoryStream();
                for (int c = 0; c < list.Columns.Count; c++)
                {
                    byte[] v = WriteValue(list.Columns[c], c < row.Length ? row[c] : null);
                    entry.Write(v, 0, v.Length);
                }
                if (data.Length > 0 && data.Length + entry.Length > 30000) flush();
                entry.WriteTo(data);
            }
            flush();
            return recs;
        }

        internal static byte[] WriteValue(Column c, string value)
        {
            value = value ?? "";
            byte[] v;
            switch (c.Type)
            {
                case 'P':
                case 'S':
                    if (!c.IsRdmlX) return c.Type == 'P' ? Pack(value, c) : Zone(value, c);
                    v = Wire.Latin1.GetBytes(value.Length == 0 ? "0" : value);
                    break;
                case 'I':
                    long n = value.Length == 0 ? 0 : long.Parse(value, CultureInfo.InvariantCulture);
                    v = c.Length == 8 ? BitConverter.GetBytes(n) : c.Length == 2 ? BitConverter.GetBytes((short)n)
                        : c.Length == 1 ? new[] { (byte)n } : BitConverter.GetBytes((int)n);
                    break;
                case 'Y':
                    v = BitConverter.GetBytes(value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0);
                    break;
                case 'D':
                    v = BitConverter.GetBytes(value.Length == 0 ? 0.0 : double.Parse(value, CultureInfo.InvariantCulture));
                    break;
                case '8':
                case '9':
                    v = Encoding.UTF8.GetBytes(value.Length == 0 ? " " : value);
                    break;
                case 'B':
                case '2':
                case 'F':
                    v = Wire.Latin1.GetBytes(value);
                    break;
                default:
                    if (!c.IsRdmlX) return Wire.Latin1.GetBytes(value.PadRight(c.Length).Substring(0, c.Length));
                    v = Wire.Latin1.GetBytes(value.Length == 0 ? " " : value);
                    break;
            }
            byte[] block = new byte[8 + v.Length];
            Array.Copy(BitConverter.GetBytes(8 + v.Length), 0, block, 4, 4);
            Array.Copy(v, 0, block, 8, v.Length);
            return block;
        }

        private static string Digits(string value, Column c, out bool negative)
        {
            decimal v = value.Trim().Length == 0 ? 0 : decimal.Parse(value.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture);
            negative = v < 0;
            for (int i = 0; i < c.Decimals; i++) v *= 10;
            return decimal.Truncate(Math.Abs(v)).ToString(CultureInfo.InvariantCulture);
        }

        private static byte[] Pack(string value, Column c)
        {
            bool negative;
            string d = Digits(value, c, out negative).PadLeft(c.ByteLength * 2 - 1, '0');
            d = d.Substring(d.Length - (c.ByteLength * 2 - 1)) + (negative ? (char)('0' + 0x0d) : (char)('0' + 0x0f));
            byte[] b = new byte[c.ByteLength];
            for (int i = 0; i < b.Length; i++) b[i] = (byte)(((d[2 * i] - '0') << 4) | (d[2 * i + 1] - '0'));
            return b;
        }

        private static byte[] Zone(string value, Column c)
        {
            bool negative;
            string d = Digits(value, c, out negative).PadLeft(c.Length, '0');
            d = d.Substring(d.Length - c.Length);
            byte[] b = new byte[c.Length];
            for (int i = 0; i < b.Length; i++) b[i] = (byte)(0xf0 | (d[i] - '0'));
            if (negative && b.Length > 0) b[b.Length - 1] = (byte)(0xd0 | (b[b.Length - 1] & 0x0f));
            return b;
        }
    }
}
