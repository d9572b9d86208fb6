// Stand-in for the IBM i application server (not the real host): its data, read at start from the
// plain data file standin.dat in the data folder, plus the folders beside it (ifs, tables, spool,
// outbox, dataqueues, db) and its log files. One entry a line, fields separated by '|', '#' starts a comment.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StandInServer
{
    internal class Store
    {
        public readonly string Folder;
        /// <summary>Entries by kind (field, name, help, list, dataarea, program, sysvar, object, command, function).</summary>
        private readonly List<string[]> entries = new List<string[]>();
        public readonly Dictionary<string, string> DataAreas = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, int> Locks = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        public readonly HashSet<string> PermanentLocks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Store(string folder)
        {
            Folder = Path.GetFullPath(folder);
            foreach (string line in File.ReadAllLines(Path.Combine(Folder, "standin.dat")))
            {
                string l = line.Trim();
                if (l.Length == 0 || l.StartsWith("#")) continue;
                string[] e = l.Split('|').Select(s => s.Trim()).ToArray();
                entries.Add(e);
                if (e[0] == "dataarea") DataAreas[e[1] + "/" + e[2]] = e[3] + (e.Length > 4 ? e[4] : "");
            }
        }

        public IEnumerable<string[]> All(string kind)
        {
            return entries.Where(e => e[0] == kind);
        }

        public string[] Find(string kind, string key)
        {
            return entries.FirstOrDefault(e => e[0] == kind && e.Length > 1 && string.Equals(e[1], key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A fresh copy of the layout of list number index of a function, or null.</summary>
        public ListData Layout(string function, int index)
        {
            string[] e = entries.Where(x => x[0] == "list" && string.Equals(x[1], function, StringComparison.OrdinalIgnoreCase)).ElementAtOrDefault(index);
            if (e == null) return null;
            ListData list = new ListData { Name = e[2] };
            for (int i = 3; i < e.Length; i++)
            {
                string[] p = e[i].Split(':');
                list.Columns.Add(new Column
                {
                    Name = p[0],
                    Type = p[1][0],
                    Length = int.Parse(p[2]),
                    Decimals = p.Length > 3 ? int.Parse(p[3]) : 0,
                });
            }
            return list;
        }

        /// <summary>A path under a folder of the data folder; null if it would leave that folder.</summary>
        public string PathIn(string folder, string relative)
        {
            string root = Path.Combine(Folder, folder);
            string full = Path.GetFullPath(Path.Combine(root, relative.Trim().TrimStart('/', '\\')));
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }

        public void Log(string file, string line)
        {
            lock (this) File.AppendAllText(Path.Combine(Folder, file), line + Environment.NewLine);
        }
    }
}
