// Stand-in for the IBM i application server (not the real host): the server functions the runtime
// calls, each doing its work on the data file and folders of the Store. LOSY002, the licence
// function, always refuses: nothing here passes the licence check.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace StandInServer
{
    /// <summary>The server job of one client connection.</summary>
    internal class Job
    {
        public int Number;
        public string User = "";
        public Store Store;
        /// <summary>The language the client opened the session with; the texts of LOSY056, LOSY057 and LOSY107 are in it.</summary>
        public string Language = "";

        public string JobName { get { return "STANDIN"; } }
        public string JobNumber { get { return Number.ToString("000000"); } }

        /// <summary>Locks of the job level end with the job.</summary>
        public void ReleaseLocks()
        {
            lock (Store.Locks)
            {
                foreach (string key in Store.Locks.Where(l => l.Value == Number && !Store.PermanentLocks.Contains(l.Key)).Select(l => l.Key).ToList())
                    Store.Locks.Remove(key);
            }
        }
    }

    internal static class Functions
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Run(Call c, Job job)
        {
            switch (c.Function.ToUpperInvariant())
            {
                case "LOSY002": c.Fail("LIC0001", "No licence: the stand-in server refuses the licence check."); break;
                case "*NAMMAP": NameMap(c, job.Store); break;
                case "LOSY001": SyncFields(c, job.Store); break;
                case "LOSY003": HelpText(c, job.Store); break;
                case "LOSY004": DataArea(c, job); break;
                case "LOSY005": Command(c, job); break;
                case "LOSY006": ObjectList(c, job.Store); break;
                case "LOSY007": SpoolList(c, job.Store); break;
                case "LOSY008": SpoolFile(c, job); break;
                case "LOSY009": CopyFile(c, job.Store); break;
                case "LOSY010": Lock(c, job); break;
                case "LOSY011": ServerFile(c, job.Store); break;
                case "LOSY012": ReadMember(c, job.Store); break;
                case "LOSY015": Program3GL(c, job.Store); break;
                case "LOSY016": Email(c, job); break;
                case "LOSY017": Submit(c, job); break;
                case "LOSY018": DataQueue(c, job.Store); break;
                case "LOSY060": SystemVariables(c, job); break;
                default: if (!Repository.Run(c, job.Store, job.Language)) Generic(c, job.Store); break;
            }
        }

        private static string Rc(Call c, string rc, string field = "LopnRetc")
        {
            c.Set(field, rc);
            return rc;
        }

        // *NAMMAP: LIST_IN LopnLNam, LopnLTyp, LopnLExt, LopnLId - the identifier is filled in.
        private static void NameMap(Call c, Store s)
        {
            foreach (string[] row in c.List("LIST_IN").Rows)
            {
                string[] e = s.All("name").FirstOrDefault(n => n[1].Equals(row[0], StringComparison.OrdinalIgnoreCase)
                    && n[2].Equals(row[1], StringComparison.OrdinalIgnoreCase));
                if (e == null) c.Fail("LON0001", "Name " + row[0] + " (" + row[1] + ") is not known to the server.");
                else row[3] = e[3];
            }
        }

        // LOSY001: LIST_IN LopnName -> LIST_OUT one row a name, LopnRetc OK or ER per row.
        private static void SyncFields(Call c, Store s)
        {
            ListData output = c.List("LIST_OUT");
            output.Rows.Clear();
            foreach (string[] row in c.List("LIST_IN").Rows)
            {
                string[] f = s.Find("field", row[0]);
                string[] o = new string[output.Columns.Count];
                o[0] = f == null ? "ER" : "OK";
                o[1] = row[0];
                for (int i = 2; i < o.Length; i++) o[i] = f != null && i < f.Length ? f[i] : (i == 3 || i == 4 ? "0" : "");
                // LopnEdit holds the edit code (one character) or else the edit word; the data has no keyboard shift for LopnKeyb
                if (f != null) { o[11] = o[13].Length > 0 ? o[13] : o[11]; o[13] = ""; }
                if (f == null) c.Messages.Add(new Message { Id = "LON0002", Text = "Field " + row[0] + " is not defined." });
                output.Rows.Add(o);
            }
        }

        // LOSY003: LopnName -> LIST_OUT LopnATxt, one row a help line.
        private static void HelpText(Call c, Store s)
        {
            ListData output = c.List("LIST_OUT");
            output.Rows.Clear();
            foreach (string[] h in s.All("help").Where(h => h[1].Equals(c.Get("LopnName"), StringComparison.OrdinalIgnoreCase)))
                output.Rows.Add(new[] { h[2] });
            if (output.Rows.Count == 0) c.Fail("LON0003", "No help text for field " + c.Get("LopnName") + ".");
        }

        // LOSY004: CG/CP char (LIST_CHR LopnDChr, LopnDStP, LopnDLen), NG/NP numeric (LopnDNum); LopnDLck locks.
        private static void DataArea(Call c, Job job)
        {
            Store s = job.Store;
            string action = c.Get("LopnActn").ToUpperInvariant();
            string library = c.Get("LopnLibl");
            string name = c.Get("LopnName");
            string key = s.DataAreas.Keys.FirstOrDefault(k => k.EndsWith("/" + name, StringComparison.OrdinalIgnoreCase)
                && (library.Length == 0 || library.StartsWith("*") || k.StartsWith(library + "/", StringComparison.OrdinalIgnoreCase)));
            bool numeric = action.StartsWith("N");
            if (key == null || (s.DataAreas[key][0] == 'N') != numeric)
            {
                c.Fail("CPF1015", "Data area " + name + " in " + (library.Length == 0 ? "*LIBL" : library) + " not found.");
                return;
            }
            string lockKey = "DTAARA " + key;
            bool lockFlag = c.Get("LopnDLck") == "Y";
            lock (s.Locks)
            {
                int holder;
                if (s.Locks.TryGetValue(lockKey, out holder) && holder != job.Number)
                {
                    c.Fail("CPF1063", "Data area " + name + " is locked by job " + holder.ToString("000000") + ".");
                    return;
                }
                string value = s.DataAreas[key].Substring(1);
                if (action == "NG")
                {
                    c.Set("LopnDNum", value);
                    c.Types["LopnDNum"] = 'P';
                }
                else if (action == "NP")
                {
                    s.DataAreas[key] = "N" + decimal.Parse(c.Get("LopnDNum"), Inv).ToString(Inv);
                }
                else
                {
                    int start = Math.Max(1, (int)decimal.Parse(c.Get("LopnDStP").Length == 0 ? "1" : c.Get("LopnDStP"), Inv)) - 1;
                    int length = (int)decimal.Parse(c.Get("LopnDLen").Length == 0 ? "0" : c.Get("LopnDLen"), Inv);
                    ListData list = c.List("LIST_CHR");
                    if (action == "CG")
                    {
                        string part = start >= value.Length ? "" : value.Substring(start);
                        if (length > 0 && length < part.Length) part = part.Substring(0, length);
                        list.Rows.Clear();
                        list.Rows.Add(new[] { part });
                    }
                    else
                    {
                        string data = list.Rows.Count > 0 ? list.Rows[0][0] : "";
                        if (length > 0) data = data.PadRight(length).Substring(0, length);
                        value = value.PadRight(start + data.Length);
                        s.DataAreas[key] = "C" + value.Substring(0, start) + data + value.Substring(start + data.Length);
                    }
                }
                bool get = action.EndsWith("G");
                if (lockFlag && get) s.Locks[lockKey] = job.Number;
                if (lockFlag && !get) s.Locks.Remove(lockKey);
            }
        }

        // LOSY005: LopnCCmd (LopnCLen long) is logged; a command whose verb the data file lists ends OK.
        private static void Command(Call c, Job job)
        {
            string command = c.Get("LopnCCmd");
            int length;
            if (int.TryParse(c.Get("LopnCLen").Split('.')[0], out length) && length < command.Length) command = command.Substring(0, length);
            string verb = command.Trim().Split(' ')[0];
            bool known = job.Store.Find("command", verb) != null;
            job.Store.Log("commands.log", job.JobNumber + " " + job.User + " " + (known ? "OK " : "ER ") + command.Trim());
            if (known) Rc(c, "OK");
            else Rc(c, c.Fail("CPD0030", "Command " + verb + " not found."));
        }

        // LOSY006: LopnLibl, LopnKType -> OBJ_LIST LopnObj, LopnLibl, LopnKType, LopnKDesc; LopnRqst ends as OK.
        private static void ObjectList(Call c, Store s)
        {
            string library = c.Get("LopnLibl");
            string type = c.Get("LopnKType");
            ListData list = c.List("OBJ_LIST");
            list.Rows.Clear();
            foreach (string[] o in s.All("object").Where(o => o[1].Equals(library, StringComparison.OrdinalIgnoreCase)
                && (type.Length == 0 || type == "*ALL" || o[3].Equals(type, StringComparison.OrdinalIgnoreCase))))
                list.Rows.Add(new[] { o[2], o[1], o[3], o[4] });
            if (!s.All("object").Any(o => o[1].Equals(library, StringComparison.OrdinalIgnoreCase)))
                c.Fail("CPF2110", "Library " + library + " not found.");
            c.Set("LopnRqst", c.ReturnCode == "OK" ? "OK" : "ER");
        }

        /// <summary>Spool files are files spool/QUEUE/NAME.JOB.USER.JOBNUMBER.NUMBER.txt.</summary>
        private static IEnumerable<string[]> Spools(Store s)
        {
            string root = Path.Combine(s.Folder, "spool");
            if (!Directory.Exists(root)) yield break;
            foreach (string file in Directory.GetFiles(root, "*.txt", SearchOption.AllDirectories).OrderBy(f => f))
            {
                string[] p = Path.GetFileNameWithoutExtension(file).Split('.');
                if (p.Length == 5) yield return new[] { p[0], p[1], p[2], p[3], p[4], Path.GetFileName(Path.GetDirectoryName(file)), file };
            }
        }

        // LOSY007: LopnGUsr or LopnGQue/LopnGLib -> DETAILS, one row a spool file.
        private static void SpoolList(Call c, Store s)
        {
            string user = c.Get("LopnGUsr");
            string queue = c.Get("LopnGQue");
            ListData list = c.List("DETAILS");
            list.Rows.Clear();
            foreach (string[] p in Spools(s).Where(p => (user.Length > 0 && p[2].Equals(user, StringComparison.OrdinalIgnoreCase))
                || (user.Length == 0 && p[5].Equals(queue, StringComparison.OrdinalIgnoreCase))))
            {
                int pages = File.ReadAllLines(p[6]).Length / 60 + 1;
                list.Rows.Add(new[] { p[0], p[1], p[2], p[3], p[4], pages.ToString(Inv), "0", "1", p[5],
                    c.Get("LopnGLib").Length > 0 ? c.Get("LopnGLib") : "QGPL", File.GetLastWriteTime(p[6]).ToString("yyyy-MM-dd"), "*READY", "*STD", "5" });
            }
            Rc(c, "OK");
        }

        // LOSY008: GL the last spool file of a name for the job's user (highest job number; then all of them
        // are deleted), GF a given one -> LOPNLIST1 LopnGCon lines.
        private static void SpoolFile(Call c, Job job)
        {
            string name = c.Get("LopnGNme");
            List<string[]> found = Spools(job.Store).Where(p => p[0].Equals(name, StringComparison.OrdinalIgnoreCase)).ToList();
            string[] spool;
            if (c.Get("LopnActn") == "GL")
            {
                spool = found.Where(p => p[2].Equals(job.User, StringComparison.OrdinalIgnoreCase)).OrderBy(p => p[3]).ThenBy(p => int.Parse(p[4])).LastOrDefault();
            }
            else
            {
                int number;
                int.TryParse(c.Get("LopnGSNo"), out number);
                spool = found.FirstOrDefault(p => p[1].Equals(c.Get("LopnJob"), StringComparison.OrdinalIgnoreCase)
                    && p[2].Equals(c.Get("LopnGUsr"), StringComparison.OrdinalIgnoreCase) && p[3] == c.Get("LopnGJNo") && int.Parse(p[4]) == number);
            }
            if (spool == null)
            {
                Rc(c, c.Fail("CPF3309", "No spool file " + name + " found."));
                return;
            }
            ListData list = c.List("LOPNLIST1");
            list.Rows.Clear();
            foreach (string line in File.ReadAllLines(spool[6])) list.Rows.Add(new[] { line });
            if (c.Get("LopnActn") == "GL")
                foreach (string[] p in found.Where(p => p[2].Equals(job.User, StringComparison.OrdinalIgnoreCase))) File.Delete(p[6]);
            Rc(c, "OK");
        }

        // LOSY009: CP/BP store the LOB file that came with LopnClob/LopnBlob under ifs/LopnFile; CG/BG send it back.
        private static void CopyFile(Call c, Store s)
        {
            string action = c.Get("LopnActn");
            string path = s.PathIn("ifs", c.Get("LopnFile"));
            string field = action.StartsWith("C") ? "LopnClob" : "LopnBlob";
            if (path == null) { Rc(c, c.Fail("CPFA0A9", "Path " + c.Get("LopnFile") + " is outside the server folder.")); return; }
            if (action.EndsWith("P"))
            {
                byte[] content;
                if (!c.Files.TryGetValue(field, out content)) { Rc(c, c.Fail("CPFA0A9", "No file came with " + field + ".")); return; }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, content);
            }
            else
            {
                if (!File.Exists(path)) { Rc(c, c.Fail("CPFA0A9", "Object " + c.Get("LopnFile") + " not found.")); return; }
                c.Set(field, Path.GetFileName(path));
                c.Types[field] = action.StartsWith("C") ? '3' : '4';
                c.ReplyFileField = field;
                c.ReplyFile = File.ReadAllBytes(path);
            }
            Rc(c, "OK");
        }

        // LOSY010: LK/UL of LopnBTyp + LopnBId1-4; LopnBLvl PERM keeps the lock past the job.
        private static void Lock(Call c, Job job)
        {
            Store s = job.Store;
            string key = string.Join(" ", new[] { "LopnBTyp", "LopnBId1", "LopnBId2", "LopnBId3", "LopnBId4" }.Select(f => c.Get(f).ToUpperInvariant()));
            lock (s.Locks)
            {
                int holder;
                bool held = s.Locks.TryGetValue(key, out holder);
                if (held && holder != job.Number)
                {
                    c.Set("LopnJob", "STANDIN");
                    c.Set("LopnBJNo", holder.ToString("000000"));
                    c.Set("LopnBUsr", "");
                    Rc(c, "ER"); // the call succeeds: its answer is that another job holds the lock
                    return;
                }
                if (c.Get("LopnActn") == "LK")
                {
                    s.Locks[key] = job.Number;
                    if (c.Get("LopnBLvl") == "PERM") s.PermanentLocks.Add(key);
                    c.Set("LopnJob", job.JobName);
                    c.Set("LopnBUsr", job.User);
                    c.Set("LopnBJNo", job.JobNumber);
                    Rc(c, "OK");
                }
                else if (held)
                {
                    s.Locks.Remove(key);
                    s.PermanentLocks.Remove(key);
                    Rc(c, "OK");
                }
                else
                {
                    Rc(c, c.Fail("LON0011", "Object " + key.Trim() + " is not locked."));
                }
            }
        }

        private static string Terminator(string options)
        {
            string t = options.Split(' ').Where(o => o.StartsWith("LineTerminator=")).Select(o => o.Substring(15)).FirstOrDefault() ?? "LF";
            switch (t)
            {
                case "CR": return "\r";
                case "CRLF": return "\r\n";
                case "LFCR": return "\n\r";
                case "NL": return "\u0085";
                case "NONE": return "";
                default: return "\n";
            }
        }

        // LOSY011: RT/RB/WT/WB/AT/AB on ifs/LopnFile, text in TEXT_DATA LopnETxt, bytes in BINR_DATA LopnEBin.
        private static void ServerFile(Call c, Store s)
        {
            string action = c.Get("LopnActn");
            string path = s.PathIn("ifs", c.Get("LopnFile"));
            string options = c.Get("LopnEOpt");
            if (path == null) { Rc(c, c.Fail("CPFA0A9", "Path " + c.Get("LopnFile") + " is outside the server folder.")); return; }
            ListData text = c.List("TEXT_DATA");
            ListData binary = c.List("BINR_DATA");
            if (action.StartsWith("R"))
            {
                if (!File.Exists(path)) { Rc(c, c.Fail("CPFA0A9", "Object " + c.Get("LopnFile") + " not found.")); return; }
                byte[] content = File.ReadAllBytes(path);
                if (action == "RT")
                {
                    string all = Wire.Latin1.GetString(content);
                    string t = Terminator(options);
                    string[] lines = options.Contains("LineTerminator=ALL") ? all.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                        : t.Length == 0 ? new[] { all } : all.Split(new[] { t }, StringSplitOptions.None);
                    text.Rows = lines.Take(lines.Length > 1 && lines[lines.Length - 1].Length == 0 ? lines.Length - 1 : lines.Length).Select(l => new[] { l }).ToList();
                }
                else
                {
                    for (int p = 0; p < content.Length; p += 4096)
                        binary.Rows.Add(new[] { Wire.Latin1.GetString(content, p, Math.Min(4096, content.Length - p)) });
                }
            }
            else
            {
                byte[] content;
                if (action.EndsWith("T"))
                {
                    bool trim = !options.Contains("NoTrim");
                    string t = Terminator(options);
                    content = Wire.Latin1.GetBytes(string.Concat(text.Rows.Select(r => (trim ? r[0].TrimEnd() : r[0]) + t)));
                }
                else
                {
                    content = Wire.Latin1.GetBytes(string.Concat(binary.Rows.Select(r => r[0])));
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                if (action.StartsWith("W") || !File.Exists(path)) File.WriteAllBytes(path, content);
                else using (FileStream f = new FileStream(path, System.IO.FileMode.Append)) f.Write(content, 0, content.Length);
                text.Rows.Clear();
                binary.Rows.Clear();
            }
            Rc(c, "OK");
        }

        // LOSY012: RT/RB of member LopnFMbr of table LopnFFil in LopnLibl = tables/LIB/TABLE/MEMBER.txt.
        private static void ReadMember(Call c, Store s)
        {
            string folder = s.PathIn("tables", Path.Combine(c.Get("LopnLibl"), c.Get("LopnFFil")));
            string member = c.Get("LopnFMbr");
            string file = folder == null || !Directory.Exists(folder) ? null
                : member.Length == 0 || member == "*FIRST" ? Directory.GetFiles(folder, "*.txt").OrderBy(f => f).FirstOrDefault()
                : Directory.GetFiles(folder, "*.txt").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(member, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                Rc(c, c.Fail("CPF3C4C", "Member " + member + " of " + c.Get("LopnLibl") + "/" + c.Get("LopnFFil") + " not found."));
                return;
            }
            ListData list = c.List(c.Get("LopnActn") == "RT" ? "TEXT_DATA" : "BINR_DATA");
            list.Rows = File.ReadAllLines(file, Wire.Latin1).Select(l => new[] { l }).ToList();
            Rc(c, "OK");
        }

        /// <summary>Value of one operand: a name (parameter number or field) or a literal "=text".</summary>
        private static string Eval(string expression, Func<string, string> get, Call c)
        {
            string[] t = expression.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Func<int, string> a = i => t[i].StartsWith("=") ? t[i].Substring(1) : get(t[i]);
            Func<int, decimal> n = i => { string v = a(i); return v.Length == 0 ? 0 : decimal.Parse(v, Inv); };
            switch (t[0])
            {
                case "upper": return a(1).ToUpperInvariant();
                case "lower": return a(1).ToLowerInvariant();
                case "reverse": return new string(a(1).Reverse().ToArray());
                case "copy": return a(1);
                case "concat": return a(1) + a(2);
                case "length": return a(1).Length.ToString(Inv);
                case "add": return (n(1) + n(2)).ToString(Inv);
                case "sub": return (n(1) - n(2)).ToString(Inv);
                case "mul": return (n(1) * n(2)).ToString(Inv);
                case "sum":
                    ListData list = c.List(t[1]);
                    int col = list.Index(t[2]);
                    return list.Rows.Sum(r => r[col].Length == 0 ? 0 : decimal.Parse(r[col], Inv)).ToString(Inv);
                case "count": return c.List(t[1]).Rows.Count.ToString(Inv);
            }
            throw new InvalidDataException("Unknown operation " + t[0]);
        }

        // LOSY015: LOPNPGM with LOPNPTOT parameters LOPN{n}TYPE + LOPN{n}CHAR / LOPN{n}P309; the data file
        // entry "program|NAME|n=operation ..." gives what the program does with them.
        private static void Program3GL(Call c, Store s)
        {
            string[] program = s.Find("program", c.Get("LOPNPGM"));
            if (program == null)
            {
                Rc(c, c.Fail("CPD0170", "Program " + c.Get("LOPNPGM") + " not found."), "LOPNRETC");
                return;
            }
            int total = (int)decimal.Parse(c.Get("LOPNPTOT").Length == 0 ? "0" : c.Get("LOPNPTOT"), Inv);
            Func<int, string> field = i => string.Format("LOPN{0:X}", i) + (c.Get(string.Format("LOPN{0:X}TYPE", i)).Substring(1, 1) == "A" ? "CHAR" : "P309");
            Dictionary<string, string> values = new Dictionary<string, string>();
            for (int i = 1; i <= total; i++) values[i.ToString(Inv)] = c.Get(field(i));
            foreach (string step in program.Skip(2))
            {
                string[] p = step.Split(new[] { '=' }, 2);
                values[p[0].Trim()] = Eval(p[1], v => values[v], c);
            }
            for (int i = 1; i <= total; i++)
            {
                c.Set(field(i), values[i.ToString(Inv)]);
                c.Types[field(i)] = field(i).EndsWith("CHAR") ? 'A' : 'P';
            }
            Rc(c, "OK", "LOPNRETC");
        }

        // LOSY016: the mail goes as a file into outbox/.
        private static void Email(Call c, Job job)
        {
            List<string[]> recipients = c.List("RCPNT_LST").Rows;
            if (recipients.Count == 0) { Rc(c, c.Fail("LON0016", "The e-mail has no recipient.")); return; }
            StringBuilder m = new StringBuilder();
            m.AppendLine("From: " + c.Get("LopnJSNme") + " <" + c.Get("LopnJSAdd") + ">");
            foreach (string[] r in recipients) m.AppendLine((r[0] == "TO" ? "To" : r[0] == "CC" ? "Cc" : "Bcc") + ": " + (r[2].Length > 0 ? r[1] + " <" + r[2] + ">" : r[1]));
            m.AppendLine("Subject: " + c.Get("LopnJSubj"));
            foreach (string[] o in c.List("OPTIONS").Rows) m.AppendLine("X-" + o[0] + ": " + o[1]);
            foreach (string[] a in c.List("ATACH_LST").Rows) m.AppendLine("X-Attachment: " + a[0] + (a[1].Length > 0 ? " (" + a[1] + ")" : ""));
            m.AppendLine();
            foreach (string[] t in c.List("LIST_TXT").Rows) m.Append(t[0] + (t[1] == "Y" ? "\n" : ""));
            string folder = Path.Combine(job.Store.Folder, "outbox");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, job.JobNumber + "-" + Directory.GetFiles(folder).Length.ToString("0000") + ".eml"), m.ToString());
            Rc(c, "OK");
        }

        // LOSY017: the job is recorded in submitted.log with all its fields.
        private static void Submit(Call c, Job job)
        {
            if (c.Get("LOPNPROC").Length == 0) { Rc(c, c.Fail("LON0017", "No process to submit."), "LOPNRETC"); return; }
            job.Store.Log("submitted.log", job.JobNumber + " " + job.User + " " + string.Join(" ", c.Fields.Where(f => f.Key != "LOPNRETC").Select(f => f.Key.ToUpperInvariant() + "=" + f.Value)));
            Rc(c, "OK", "LOPNRETC");
        }

        // LOSY018: SQ appends LopnHDat to dataqueues/LopnHNme.dtaq, RQ takes the oldest entry (waiting LopnHWat seconds).
        private static void DataQueue(Call c, Store s)
        {
            string path = s.PathIn("dataqueues", c.Get("LopnHNme") + ".dtaq");
            if (path == null || !File.Exists(path)) { Rc(c, c.Fail("CPF9801", "Data queue " + c.Get("LopnHNme") + " not found.")); return; }
            int length = (int)decimal.Parse(c.Get("LopnHLen").Length == 0 ? "256" : c.Get("LopnHLen"), Inv);
            if (c.Get("LopnActn") == "SQ")
            {
                string data = c.Get("LopnHDat");
                lock (s) File.AppendAllText(path, (data.Length > length ? data.Substring(0, length) : data) + "\n", Wire.Latin1);
                Rc(c, "OK");
                return;
            }
            int wait = (int)decimal.Parse(c.Get("LopnHWat").Length == 0 ? "0" : c.Get("LopnHWat"), Inv);
            // On IBM i a negative data queue wait means waiting with no time limit; here a
            // negative wait, like any wait over 30 seconds, ends after 30 seconds.
            DateTime until = DateTime.UtcNow.AddSeconds(Math.Min(wait < 0 ? 30 : wait, 30));
            while (true)
            {
                lock (s)
                {
                    List<string> entries = File.ReadAllLines(path, Wire.Latin1).ToList();
                    if (entries.Count > 0)
                    {
                        c.Set("LopnHDat", entries[0]);
                        File.WriteAllLines(path, entries.Skip(1), Wire.Latin1);
                        Rc(c, "OK");
                        return;
                    }
                }
                if (DateTime.UtcNow >= until) break;
                Thread.Sleep(100);
            }
            c.Set("LopnHDat", "");
            Rc(c, "NR");
        }

        // LOSY060: LIST_IN SYSVAR$NM... -> LIST_OUT1 (name, NUMVAL, STD_FLAG) and LIST_OUT2 (ALPHAVAL).
        private static void SystemVariables(Call c, Job job)
        {
            ListData out1 = c.List("LIST_OUT1");
            ListData out2 = c.List("LIST_OUT2");
            out1.Rows.Clear();
            out2.Rows.Clear();
            foreach (string[] row in c.List("LIST_IN").Rows)
            {
                string name = row[0].ToUpperInvariant();
                string[] e = job.Store.Find("sysvar", name);
                string value = e != null ? e[2] : name == "*USER" ? job.User : name == "*JOBNBR" ? job.JobNumber
                    : name == "*JOB" ? job.JobName : name == "*DATE" ? DateTime.Now.ToString("yyyyMMdd") : null;
                decimal number;
                bool known = value != null && (row[1] != "N" || decimal.TryParse(value, NumberStyles.Any, Inv, out number));
                out1.Rows.Add(new[] { row[0], known && row[1] == "N" ? value : "0", known ? "Y" : "N" });
                out2.Rows.Add(new[] { known && row[1] != "N" ? value : "" });
            }
            c.Set("RETCODE", "OK");
        }

        // Any other function given in the data file: "function|ID|FIELD=operation ..." on its fields and lists.
        private static void Generic(Call c, Store s)
        {
            string[] function = s.Find("function", c.Function);
            if (function == null)
            {
                c.Fail("LON0099", "Function " + c.Function + " not found.");
                return;
            }
            foreach (string step in function.Skip(2))
            {
                string[] p = step.Split(new[] { '=' }, 2);
                c.Set(p[0].Trim(), Eval(p[1], c.Get, c));
            }
        }
    }
}
