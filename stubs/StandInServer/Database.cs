// Stand-in for the IBM i application server (not the real host): database file I/O and commitment
// control as the LorvaVel runtime's XComFile and XComDatabase speak them. In: net objects 0x40
// (35 function, 36 its fields, 37 statement, 38 group and 39 key vector numbers, 40 where), activates
// 67/68, key count 0x56, vector lists 128, CallIOModule 0x42 (50 fetch, 100/101 select, 130 select
// close, 70 insert, 120 update, 40 delete, 20 close), commit 18, rollback 19. Out: vector lists 128
// (rows of a select split by 72), error list 81, last DBMS error 0x87, text messages 4, IO response
// 0x47 (return code and cursor) and 5. Tables: entries table and column (K key, R real), views in
// standin.dat, records in db/TABLE.txt. A job changes its own copy of a table until it commits;
// rollback and the end of the job drop the copy.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace StandInServer
{
    internal class Table
    {
        public string Name;
        public string[] Keys;
        public string[] Columns;
        /// <summary>Records by relative record number - 1; a deleted record is null.</summary>
        public List<string[]> Rows = new List<string[]>();

        public int Column(string name)
        {
            return Array.FindIndex(Columns, c => c.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The same records (shared) under other keys.</summary>
        public Table Keyed(string[] keys)
        {
            Table t = (Table)MemberwiseClone();
            t.Keys = keys;
            return t;
        }

        public Table Copy()
        {
            Table t = (Table)MemberwiseClone();
            t.Rows = Rows.Select(r => r == null ? null : (string[])r.Clone()).ToList();
            return t;
        }
    }

    /// <summary>A statement (net object 37) with its vector numbers and where clause.</summary>
    internal class Statement
    {
        public uint Function;
        public string Table;
        public bool WithRrno, ReturnRrno, ValidateOnly, Generic, Backwards, StartWithKey;
        public short[] Group = new short[0], Keys = new short[0];
        public List<KeyValuePair<char, short>> Where = new List<KeyValuePair<char, short>>();
    }

    internal class Database
    {
        private static readonly ConditionalWeakTable<Job, Database> jobs = new ConditionalWeakTable<Job, Database>();
        private static readonly Dictionary<string, Table> committed = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private readonly Dictionary<uint, List<Column>> fields = new Dictionary<uint, List<Column>>();
        private readonly Dictionary<uint, Statement> statements = new Dictionary<uint, Statement>();
        private readonly Dictionary<string, Table> pending = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<short, Queue<int>> cursors = new Dictionary<short, Queue<int>>();
        private short lastCursor;
        private Store store;

        public static bool Handles(List<Rec> turn)
        {
            return turn.Any(r => r.Type == 0x42 || r.Type == 18 || r.Type == 19);
        }

        public static List<Rec> Serve(List<Rec> turn, Job job)
        {
            Database db = jobs.GetValue(job, j => new Database { store = j.Store });
            List<Rec> reply = new List<Rec>();
            List<Rec> vectors = new List<Rec>();
            try
            {
                foreach (Rec r in turn)
                {
                    if (r.Type == 0x40) db.Define(r);
                    else if (r.Type == 128) vectors.Add(r);
                    else if (r.Type == 18 || r.Type == 19) db.EndTransaction(r.Type == 18, reply);
                    else if (r.Type == 0x42) db.Io(r, vectors, reply);
                }
            }
            catch (Exception e)
            {
                reply.Clear();
                Fail(reply, "ER", "LON0100", e.Message);
            }
            reply.Add(new Rec(5, 3));
            return reply;
        }

        /// <summary>Net object: type at 3, linked object at 4, id at 8, count at 64, data from 68.</summary>
        private void Define(Rec r)
        {
            uint linked = (uint)r.Int32(4), id = (uint)r.Int32(8);
            int count = r.Int32(64);
            Statement st;
            switch (r.Data[3])
            {
                case 36:
                    // Entries of 43 (38 before protocol 4042) bytes: flag, name 10, info, type,
                    // >2G, DBCS, length, byte length, decimals (4 bytes each) ...
                    int size = count > 0 ? r.Int32(60) / count : 0;
                    List<Column> list = new List<Column>();
                    for (int i = 0, at = 68; i < count; i++, at += size)
                        list.Add(new Column { Name = r.Text(at + 1, 10), Type = (char)r.Data[at + 12], Length = r.Int32(at + 15), Decimals = r.Int32(at + 23) });
                    fields[linked] = list;
                    break;
                case 37:
                    statements[id] = new Statement
                    {
                        Function = linked,
                        Table = r.Text(73, 11),
                        WithRrno = r.Data[114] == 'Y',
                        ReturnRrno = r.Data[117] == 'Y',
                        ValidateOnly = r.Data[121] == 'Y',
                        Generic = r.Data[123] == 'Y',
                        Backwards = r.Data[124] == 'Y',
                        StartWithKey = r.Data[125] == 'Y',
                    };
                    break;
                case 38:
                case 39:
                    short[] numbers = new short[count];
                    for (int i = 0; i < count; i++) numbers[i] = BitConverter.ToInt16(r.Data, 68 + 2 * i);
                    if (statements.TryGetValue(linked, out st))
                    {
                        if (r.Data[3] == 38) st.Group = numbers;
                        else st.Keys = numbers;
                    }
                    break;
                case 40:
                    if (statements.TryGetValue(linked, out st))
                    {
                        st.Where.Clear();
                        for (int i = 0; i < count; i++)
                            st.Where.Add(new KeyValuePair<char, short>((char)r.Data[69 + 4 * i], BitConverter.ToInt16(r.Data, 70 + 4 * i)));
                    }
                    break;
            }
        }

        private void EndTransaction(bool commit, List<Rec> reply)
        {
            lock (committed)
            {
                foreach (Table t in commit ? pending.Values : Enumerable.Empty<Table>())
                {
                    committed[t.Name] = t;
                    Directory.CreateDirectory(Path.Combine(store.Folder, "db"));
                    System.IO.File.WriteAllLines(Path.Combine(store.Folder, "db", t.Name + ".txt"), t.Rows.Select(row => row == null ? "" : string.Join("|", row)));
                }
            }
            pending.Clear();
            reply.Add(Response("OK", 0));
        }

        private static Rec Response(string rc, short cursor)
        {
            Rec r = new Rec(0x47, 8);
            r.PutText(3, 3, rc);
            Array.Copy(BitConverter.GetBytes(cursor), 0, r.Data, 6, 2);
            return r;
        }

        /// <summary>
        /// The committed table, or this job's copy; with forUpdate the copy is made. A view (logical
        /// table) is its table's records in the order of the view's keys.
        /// </summary>
        private Table Open(string name, bool forUpdate)
        {
            Table t;
            string[] view = store.Find("view", name);
            if (view != null)
            {
                t = Open(view[2], forUpdate);
                return t == null ? null : t.Keyed(view.Skip(4).ToArray());
            }
            if (pending.TryGetValue(name, out t)) return t;
            lock (committed)
            {
                if (!committed.TryGetValue(name, out t))
                {
                    string[] e = store.Find("table", name);
                    if (e == null) return null;
                    List<string[]> columns = store.All("column").Where(c => c[1].Equals(e[1], StringComparison.OrdinalIgnoreCase) && (c[3] == "K" || c[3] == "R")).ToList();
                    t = new Table { Name = e[1], Keys = columns.Where(c => c[3] == "K").Select(c => c[2]).ToArray(), Columns = columns.Select(c => c[2]).ToArray() };
                    string path = Path.Combine(store.Folder, "db", t.Name + ".txt");
                    if (System.IO.File.Exists(path))
                        foreach (string line in System.IO.File.ReadAllLines(path))
                            t.Rows.Add(line.Length == 0 ? null : line.Split('|').Concat(Enumerable.Repeat("", t.Columns.Length)).Take(t.Columns.Length).ToArray());
                    committed[t.Name] = t;
                }
            }
            return forUpdate ? (pending[name] = t.Copy()) : t;
        }

        /// <summary>CallIOModule: action 3, cursor 5, function 7, statement 11, block size 15, select limit 19.</summary>
        private void Io(Rec call, List<Rec> vectorRecords, List<Rec> reply)
        {
            short action = BitConverter.ToInt16(call.Data, 3);
            short cursor = BitConverter.ToInt16(call.Data, 5);
            int block = call.Int32(15), limit = call.Int32(19);
            Statement st;
            List<Column> cols;
            if (action == 20 || action == 130)
            {
                if (action == 20) cursors.Clear();
                else cursors.Remove(cursor);
                reply.Add(Response("OK", 0));
                return;
            }
            if (!statements.TryGetValue((uint)call.Int32(11), out st) || !fields.TryGetValue(st.Function, out cols))
            {
                Fail(reply, "ER", "LON0100", "Statement is not defined.");
                return;
            }
            Queue<int> rows;
            if (action == 101)
            {
                if (cursors.TryGetValue(cursor, out rows)) Block(st, cols, Open(st.Table, false), rows, cursor, block, reply);
                else reply.Add(Response("EF", cursor));
                return;
            }
            // Values by vector number: the first of a number is the group value, the last the key,
            // where or record number value (update by key sends the group list before the keys).
            Dictionary<short, string> first = new Dictionary<short, string>(), last = new Dictionary<short, string>();
            foreach (Rec v in vectorRecords)
                for (int pos = 3; pos + 2 <= v.Length;)
                {
                    short n = BitConverter.ToInt16(v.Data, pos);
                    pos += 2;
                    string value = Call.ReadValue(v.Data, ref pos, cols[n]);
                    if (!first.ContainsKey(n)) first[n] = value;
                    last[n] = value;
                }
            Table t = Open(st.Table, (action == 70 || action == 120 || action == 40) && !st.ValidateOnly);
            if (t == null)
            {
                Fail(reply, "ER", "LON0101", "File " + st.Table + " not found.");
                return;
            }
            foreach (short n in st.Group.Concat(st.Keys).Concat(st.Where.Where(w => w.Key == 'O').Select(w => w.Value)))
                if (n != 0 && t.Column(cols[n].Name) < 0)
                {
                    Fail(reply, "ER", "LON0102", "Field " + cols[n].Name + " is not in file " + t.Name + ".");
                    return;
                }
            if (st.Keys.Length > t.Keys.Length)
            {
                Fail(reply, "ER", "LON0103", "File " + t.Name + " has " + t.Keys.Length + " key fields.");
                return;
            }
            string[] key = st.Keys.Select(n => last[n]).ToArray();
            List<int> match = Matches(st, cols, t, key, last);
            if (action == 70)
            {
                string[] row = Updated(st, cols, t, t.Columns.Select(c => "").ToArray(), first);
                if (DuplicateKey(st, cols, t, new[] { row }, t.Rows, reply)) return;
                if (!st.ValidateOnly) t.Rows.Add(row);
                if (st.ReturnRrno && !st.ValidateOnly) reply.Add(Vectors(new short[] { 0 }, cols, row, t.Rows.Count, t));
            }
            else if (match.Count == 0)
            {
                reply.Add(Response(action == 100 ? "EF" : "NR", 0));
                return;
            }
            else if (action == 50)
            {
                reply.Add(Vectors(st.ReturnRrno ? st.Group.Concat(new short[] { 0 }).ToArray() : st.Group, cols, t.Rows[match[0] - 1], match[0], t));
            }
            else if (action == 100)
            {
                cursors[++lastCursor] = new Queue<int>(limit > 0 ? match.Take(limit) : match);
                Block(st, cols, t, cursors[lastCursor], lastCursor, block, reply);
                return;
            }
            else if (action != 40 && action != 120)
            {
                Fail(reply, "ER", "LON0100", "Request " + action + " is not supported.");
                return;
            }
            else if (action == 120 && st.Group.Any(n => t.Keys.Contains(cols[n].Name, StringComparer.OrdinalIgnoreCase))
                && DuplicateKey(st, cols, t, match.Select(rrn => Updated(st, cols, t, t.Rows[rrn - 1], first)), t.Rows.Where((r, i) => !match.Contains(i + 1)), reply))
            {
                return;
            }
            else if (!st.ValidateOnly)
            {
                foreach (int rrn in match)
                {
                    if (action == 40) t.Rows[rrn - 1] = null;
                    else t.Rows[rrn - 1] = Updated(st, cols, t, t.Rows[rrn - 1], first);
                }
                int shown = match[match.Count - 1];
                if (action == 120 && !st.WithRrno && st.ReturnRrno) reply.Add(Vectors(st.Group.Concat(new short[] { 0 }).ToArray(), cols, t.Rows[shown - 1], shown, t));
                else if (action == 120) reply.Add(Vectors(st.Group, cols, t.Rows[shown - 1], shown, t));
                else if (st.ReturnRrno) reply.Add(Vectors(new short[] { 0 }, cols, null, shown, t));
            }
            reply.Add(Response("OK", 0));
        }

        /// <summary>A record with the group's values set in a copy.</summary>
        private static string[] Updated(Statement st, List<Column> cols, Table t, string[] record, Dictionary<short, string> values)
        {
            string[] row = (string[])record.Clone();
            foreach (short n in st.Group) row[t.Column(cols[n].Name)] = values[n];
            return row;
        }

        /// <summary>
        /// True when one of the rows has the key values of another or of a record of the others: the
        /// reply then holds the group's key fields as field errors and LON0104.
        /// </summary>
        private static bool DuplicateKey(Statement st, List<Column> cols, Table t, IEnumerable<string[]> rows, IEnumerable<string[]> others, List<Rec> reply)
        {
            List<string[]> seen = others.Where(r => r != null).ToList();
            foreach (string[] row in rows)
            {
                if (t.Keys.Length > 0 && seen.Any(r => t.Keys.All(k => Same(r[t.Column(k)], row[t.Column(k)], false))))
                {
                    short[] wrong = st.Group.Where(n => t.Keys.Contains(cols[n].Name, StringComparer.OrdinalIgnoreCase)).ToArray();
                    Rec errors = new Rec(81, 3 + 2 * wrong.Length);
                    for (int i = 0; i < wrong.Length; i++) Array.Copy(BitConverter.GetBytes(wrong[i]), 0, errors.Data, 3 + 2 * i, 2);
                    reply.Add(errors);
                    Fail(reply, "VE", "LON0104", "Duplicate key in file " + t.Name + ".");
                    return true;
                }
                seen.Add(row);
            }
            return false;
        }

        private static void Fail(List<Rec> reply, string rc, string id, string text)
        {
            reply.Add(Call.MessageRecord(new Message { Id = id, Text = text }));
            if (rc == "ER")
            {
                Rec dbms = new Rec(0x87, 40);
                dbms.PutInt32(3, int.Parse(id.Substring(3), Inv));
                dbms.PutText(7, 32, "STANDIN");
                reply.Add(dbms);
            }
            reply.Add(Response(rc, 0));
        }

        /// <summary>
        /// The next block of a select (all rows for block size 0): a vector list each, then 72, which
        /// ends the row; OK while rows are left, EF when the cursor is done.
        /// </summary>
        private static void Block(Statement st, List<Column> cols, Table t, Queue<int> rows, short cursor, int block, List<Rec> reply)
        {
            short[] numbers = st.ReturnRrno ? st.Group.Concat(new short[] { 0 }).ToArray() : st.Group;
            for (int sent = 0; rows.Count > 0 && (block <= 0 || sent < block); sent++)
            {
                int rrn = rows.Dequeue();
                reply.Add(Vectors(numbers, cols, t.Rows[rrn - 1], rrn, t));
                reply.Add(new Rec(72, 3));
            }
            reply.Add(Response(rows.Count > 0 ? "OK" : "EF", cursor));
        }

        private static Rec Vectors(short[] numbers, List<Column> cols, string[] row, int rrn, Table t)
        {
            MemoryStream data = new MemoryStream();
            foreach (short n in numbers)
            {
                data.Write(BitConverter.GetBytes(n), 0, 2);
                byte[] v = Call.WriteValue(cols[n], n == 0 ? rrn.ToString(Inv) : row[t.Column(cols[n].Name)]);
                data.Write(v, 0, v.Length);
            }
            Rec r = new Rec(128, 3 + (int)data.Length);
            data.ToArray().CopyTo(r.Data, 3);
            return r;
        }

        /// <summary>Record numbers of the records that the statement reaches, in key order.</summary>
        private static List<int> Matches(Statement st, List<Column> cols, Table t, string[] key, Dictionary<short, string> values)
        {
            string rrn;
            if (st.WithRrno)
            {
                int n = values.TryGetValue(0, out rrn) ? (int)decimal.Parse(rrn, Inv) : 0;
                return n >= 1 && n <= t.Rows.Count && t.Rows[n - 1] != null ? new List<int> { n } : new List<int>();
            }
            int[] keyColumns = t.Keys.Select(t.Column).ToArray();
            IEnumerable<int> all = Enumerable.Range(1, t.Rows.Count).Where(n => t.Rows[n - 1] != null);
            all = all.OrderBy(n => t.Rows[n - 1], Comparer<string[]>.Create((a, b) => CompareKeys(keyColumns.Select(c => a[c]).ToArray(), b, keyColumns)));
            if (st.Backwards) all = all.Reverse();
            return all.Where(n =>
            {
                string[] row = t.Rows[n - 1];
                int c = CompareKeys(key, row, keyColumns);
                bool keyed = st.StartWithKey ? (st.Backwards ? c >= 0 : c <= 0)
                    : key.Select((k, i) => Same(row[keyColumns[i]], k, st.Generic)).All(b => b);
                return keyed && (st.Where.Count == 0 || Truth(new Where(st.Where, cols, t, row, values).Or()));
            }).ToList();
        }

        /// <summary>Compares the given key values with the leading key columns of a record.</summary>
        private static int CompareKeys(string[] key, string[] row, int[] keyColumns)
        {
            for (int i = 0; i < key.Length; i++)
            {
                int c = Compare(key[i], row[keyColumns[i]]);
                if (c != 0) return c;
            }
            return 0;
        }

        private static int Compare(object a, object b)
        {
            decimal x, y;
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (decimal.TryParse(a.ToString(), NumberStyles.Any, Inv, out x) && decimal.TryParse(b.ToString(), NumberStyles.Any, Inv, out y)) return x.CompareTo(y);
            return string.CompareOrdinal(a.ToString().TrimEnd(), b.ToString().TrimEnd());
        }

        private static bool Same(string value, string key, bool generic)
        {
            return generic && value != null ? value.StartsWith(key.TrimEnd(), StringComparison.Ordinal) : Compare(value, key) == 0;
        }

        private static bool Truth(object v)
        {
            return v is bool && (bool)v;
        }

        /// <summary>
        /// Where clause of tokens (A ( B ) C + D - E * F / G == H &lt;&gt; I &lt; J &lt;= K &gt; L &gt;= M and N or,
        /// O a field of the record, P a literal field, Q SQL null) by precedence: or, and, comparison,
        /// sum, product.
        /// </summary>
        private class Where
        {
            private readonly List<KeyValuePair<char, short>> tokens;
            private readonly List<Column> cols;
            private readonly Table table;
            private readonly string[] row;
            private readonly Dictionary<short, string> values;
            private int at;

            public Where(List<KeyValuePair<char, short>> tokens, List<Column> cols, Table table, string[] row, Dictionary<short, string> values)
            {
                this.tokens = tokens;
                this.cols = cols;
                this.table = table;
                this.row = row;
                this.values = values;
            }

            private char Next { get { return at < tokens.Count ? tokens[at].Key : '\0'; } }

            public object Or()
            {
                object v = And();
                while (Next == 'N') { at++; bool r = Truth(And()); v = Truth(v) || r; }
                return v;
            }

            private object And()
            {
                object v = Comparison();
                while (Next == 'M') { at++; bool r = Truth(Comparison()); v = Truth(v) && r; }
                return v;
            }

            private object Comparison()
            {
                object v = Sum();
                char op = Next;
                if (op < 'G' || op > 'L') return v;
                at++;
                int c = Compare(v, Sum());
                return op == 'G' ? c == 0 : op == 'H' ? c != 0 : op == 'I' ? c < 0 : op == 'J' ? c <= 0 : op == 'K' ? c > 0 : c >= 0;
            }

            private object Sum()
            {
                object v = Product();
                while (Next == 'C' || Next == 'D') { char op = tokens[at++].Key; decimal r = Number(Product()); v = op == 'C' ? Number(v) + r : Number(v) - r; }
                return v;
            }

            private object Product()
            {
                object v = Atom();
                while (Next == 'E' || Next == 'F') { char op = tokens[at++].Key; decimal r = Number(Atom()); v = op == 'E' ? Number(v) * r : Number(v) / r; }
                return v;
            }

            private object Atom()
            {
                KeyValuePair<char, short> t = tokens[at++];
                string v;
                switch (t.Key)
                {
                    case 'A':
                        object inner = Or();
                        at++;
                        return inner;
                    case 'O':
                        return row[table.Column(cols[t.Value].Name)];
                    case 'P':
                        return values.TryGetValue(t.Value, out v) ? v : "";
                    default:
                        return null;
                }
            }

            private static decimal Number(object v)
            {
                decimal d;
                return v is decimal ? (decimal)v : decimal.TryParse(Convert.ToString(v, Inv), NumberStyles.Any, Inv, out d) ? d : 0;
            }
        }
    }
}
