// Stand-in for the IBM i application server (not the real host): the repository functions that the
// designer's repository explorer calls, each computed from the data file's repository entries
// (table, column, view, relation, process, mtext, sysvardef, language) and its field, fieldtext and
// name entries. LOSY51A tables, LOSY052 columns, LOSY053 relationships, LOSY54A logical tables,
// LOSY55A functions, LOSY56A fields, LOSY057 multilingual texts, LOSY058 physical table of a logical
// one, LOSY059 languages, LOSY061 system variables; and the texts that the entity model loads when a
// model makes them Dynamic: LOSY056 field texts, LOSY107 multilingual texts. LOSY56A, LOSY056, LOSY057
// and LOSY107 answer in the language of the session. Every answer fits one reply, so none is paged ("OV").
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandInServer
{
    internal static class Repository
    {
        /// <summary>Runs a repository function; false when the id is not one of them.</summary>
        public static bool Run(Call c, Store s, string language)
        {
            switch (c.Function.ToUpperInvariant())
            {
                case "LOSY51A": Tables(c, s); break;
                case "LOSY052": Columns(c, s); break;
                case "LOSY053": Relationships(c, s); break;
                case "LOSY54A": LogicalTables(c, s); break;
                case "LOSY55A": ProcessFunctions(c, s); break;
                case "LOSY56A": Fields(c, s, language); break;
                case "LOSY056": FieldTexts(c, s, language); break;
                case "LOSY057": MultilingualTexts(c, s, language); break;
                case "LOSY058": PhysicalOfLogical(c, s); break;
                case "LOSY059": Languages(c, s); break;
                case "LOSY061": SystemVariables(c, s); break;
                case "LOSY107": VariableTexts(c, s, language); break;
                default: return false;
            }
            return true;
        }

        private static bool Is(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static string At(string[] e, int i)
        {
            return i < e.Length ? e[i] : "";
        }

        /// <summary>A blank library or *LIBL, *FIRST... matches any library.</summary>
        private static bool InLibrary(string library, string wanted)
        {
            return wanted.Trim().Length == 0 || wanted.Trim().StartsWith("*") || Is(library, wanted);
        }

        /// <summary>The long name of an identifier: the first name entry of that kind mapped to it.</summary>
        private static string LongName(Store s, string kind, string identifier)
        {
            string[] n = s.All("name").FirstOrDefault(e => Is(e[2], kind) && Is(e[3], identifier) && !Is(e[1], identifier));
            return n != null ? n[1] : identifier.Trim();
        }

        private static string Value(ListData list, string[] row, string column)
        {
            return row[list.Index(column)].Trim();
        }

        /// <summary>A row with each column's value by name, blank where none is given.</summary>
        private static string[] Row(ListData list, Dictionary<string, string> values)
        {
            return list.Columns.Select(col => { string v; return values.TryGetValue(col.Name, out v) ? v ?? "" : ""; }).ToArray();
        }

        private static Dictionary<string, string> Values(params string[] pairs)
        {
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < pairs.Length; i += 2) d[pairs[i]] = pairs[i + 1];
            return d;
        }

        private static string[] Table(Store s, string file, string library)
        {
            return s.All("table").FirstOrDefault(t => Is(t[1], file) && InLibrary(t[2], library));
        }

        /// <summary>A function's own failure: its return code field says ER and a message tells why.</summary>
        private static void NoTable(Call c, string field, string file)
        {
            c.Set(field, c.Fail("CPF9812", "File " + file + " not found in the repository."));
        }

        // LOSY51A: LOSY051A_ReturnAll Y lists every table in LIST_OUT; N fills the LIST_OUT rows sent
        // (identifier, library) in place, LOSY051A_Found OK or ER.
        private static void Tables(Call c, Store s)
        {
            ListData list = c.List("LIST_OUT");
            Func<string[], string, Dictionary<string, string>> table = (t, found) => Values("LOSY051A_FileIdentifier", t[1], "LOSY051A_FileLibrary", t[2],
                "LOSY051A_FileDescription", At(t, 3), "LOSY051A_FileLongName", LongName(s, "FD", t[1]), "LOSY051A_Found", found);
            if (c.Get("LOSY051A_ReturnAll") == "N")
            {
                list.Rows = list.Rows.Select(r =>
                {
                    string[] t = Table(s, Value(list, r, "LOSY051A_FileIdentifier"), Value(list, r, "LOSY051A_FileLibrary"));
                    return t != null ? Row(list, table(t, "OK"))
                        : Row(list, Values("LOSY051A_FileIdentifier", Value(list, r, "LOSY051A_FileIdentifier"), "LOSY051A_FileLibrary", Value(list, r, "LOSY051A_FileLibrary"), "LOSY051A_Found", "ER"));
                }).ToList();
            }
            else
            {
                list.Rows = s.All("table").Select(t => Row(list, table(t, "OK"))).ToList();
            }
            c.Set("LOSY051A_Last", "");
            c.Set("LOSY051A_ReturnCode", "OK");
        }

        // LOSY052: FILNAM, FILLIB -> LIST_OUT FLDNAME, FLDTYPE (K key, R real, V/W/B virtual), RETCODE.
        private static void Columns(Call c, Store s)
        {
            string[] t = Table(s, c.Get("FILNAM"), c.Get("FILLIB"));
            ListData list = c.List("LIST_OUT");
            list.Rows.Clear();
            if (t == null) { NoTable(c, "RETCODE", c.Get("FILNAM")); return; }
            foreach (string[] col in s.All("column").Where(e => Is(e[1], t[1])))
                list.Rows.Add(Row(list, Values("FLDNAME", col[2], "FLDTYPE", At(col, 3))));
            c.Set("RETCODE", "OK");
        }

        // LOSY053: FILNAM, FILLIB -> OUT_HDR one row a relationship of the file (ACCSTART..ACCEND the
        // 1-based rows of its key expressions in OUT_DET, 0 for none; MAXREC N many, else one), RETCODE.
        private static void Relationships(Call c, Store s)
        {
            string[] t = Table(s, c.Get("FILNAM"), c.Get("FILLIB"));
            ListData header = c.List("OUT_HDR");
            ListData detail = c.List("OUT_DET");
            header.Rows.Clear();
            detail.Rows.Clear();
            if (t == null) { NoTable(c, "RETCODE", c.Get("FILNAM")); return; }
            foreach (string[] r in s.All("relation").Where(e => Is(e[2], t[1])))
            {
                string[] keys = r.Skip(6).Where(k => k.Length > 0).ToArray();
                int start = keys.Length == 0 ? 0 : detail.Rows.Count + 1;
                foreach (string k in keys) detail.Rows.Add(Row(detail, Values("ACCRFLD", k)));
                string[] target = Table(s, r[3], "");
                header.Rows.Add(Row(header, Values("ACCNAME", r[1], "FILNAM", r[3], "FILLIB", target != null ? target[2] : "", "ACCDESC", At(r, 4),
                    "MAXREC", At(r, 5), "ACCSTART", start.ToString(), "ACCEND", (start == 0 ? 0 : detail.Rows.Count).ToString())));
            }
            c.Set("RETCODE", "OK");
        }

        // LOSY54A: LOSY054A_FileIdentifier/_FileLibrary -> LIST_LV one row a logical table over the file
        // (TempStart..TempEnd the 1-based rows of its key fields in LIST_LVDT), LOSY054A_ReturnCode.
        private static void LogicalTables(Call c, Store s)
        {
            string[] t = Table(s, c.Get("LOSY054A_FileIdentifier"), c.Get("LOSY054A_FileLibrary"));
            ListData views = c.List("LIST_LV");
            ListData keys = c.List("LIST_LVDT");
            views.Rows.Clear();
            keys.Rows.Clear();
            if (t == null) { NoTable(c, "LOSY054A_ReturnCode", c.Get("LOSY054A_FileIdentifier")); return; }
            foreach (string[] v in s.All("view").Where(e => Is(e[2], t[1])))
            {
                string[] fields = v.Skip(4).Where(k => k.Length > 0).ToArray();
                int start = fields.Length == 0 ? 0 : keys.Rows.Count + 1;
                foreach (string f in fields) keys.Rows.Add(Row(keys, Values("LOSY054A_TempName", f)));
                views.Rows.Add(Row(views, Values("LOSY054A_TempName", v[1], "LOSY054A_TempLongName", LongName(s, "FD", v[1]), "LOSY054A_TempDescription", At(v, 3),
                    "LOSY054A_TempStart", start.ToString(), "LOSY054A_TempEnd", (start == 0 ? 0 : keys.Rows.Count).ToString())));
            }
            c.Set("LOSY054A_ReturnCode", "OK");
        }

        // LOSY55A: LOSY055A_GetAllFunctions Y lists every function of every process in LST_OUT_1; N
        // looks up the (process, function) rows of LIST_IN, LOSY055A_Found OK or ER.
        private static void ProcessFunctions(Call c, Store s)
        {
            ListData output = c.List("LST_OUT_1");
            ListData input = c.List("LIST_IN");
            IEnumerable<string[]> all = s.All("process");
            IEnumerable<string[]> wanted = c.Get("LOSY055A_GetAllFunctions") == "N"
                ? input.Rows.Select(r => all.FirstOrDefault(p => Is(p[1], Value(input, r, "LOSY055A_ProcessIdentifier")) && Is(p[3], Value(input, r, "LOSY055A_FunctionIdentifier")))
                    ?? new[] { "process", Value(input, r, "LOSY055A_ProcessIdentifier"), "", Value(input, r, "LOSY055A_FunctionIdentifier"), "", "", "ER" })
                : all;
            foreach (ListData l in c.Lists.Where(l => l.Name.StartsWith("LST_OUT_", StringComparison.OrdinalIgnoreCase))) l.Rows.Clear();
            foreach (string[] p in wanted.ToList())
                output.Rows.Add(Row(output, Values("LOSY055A_ProcessIdentifier", p[1], "LOSY055A_ProcessLongName", p[2], "LOSY055A_FunctionIdentifier", p[3],
                    "LOSY055A_FunctionLongName", LongName(s, "PF", p[3]), "STD_DESCL", At(p, 4), "LOSY055A_FunctionIsRdmlx", At(p, 5),
                    "LOSY055A_Found", At(p, 6) == "ER" ? "ER" : "OK")));
            c.Set("LOSY055A_LastProcess", "");
            c.Set("LOSY055A_LastFunction", "");
            c.Set("LOSY055A_ReturnCode", "OK");
        }

        // LOSY56A: LOSY056A_GetAllFields Y every field, N the names of LIST_IN; LOSY056A_TypeOfFieldInfo
        // C core (LIST_OUT1), E extended (LIST_OUT2) or A all (LIST_OUT3); a row's ReturnCode OK or ER.
        // Fields are the field entries (IDENT|TYPE|LENGTH|DECIMALS|DESCRIPTION|LABEL|COLHDG1-3|FLAGS|
        // EDITWORD|DEFAULT|EDITCODE), their long names the DF name entries; their texts as LOSY056's.
        private static void Fields(Call c, Store s, string language)
        {
            string kind = c.Get("LOSY056A_TypeOfFieldInfo");
            ListData output = c.List(kind == "E" ? "LIST_OUT2" : kind == "A" ? "LIST_OUT3" : "LIST_OUT1");
            ListData input = c.List("LIST_IN");
            IEnumerable<string> names = c.Get("LOSY056A_GetAllFields") == "N"
                ? input.Rows.Select(r => r[0].Trim()) : s.All("field").Select(f => f[1]);
            foreach (string l in new[] { "LIST_OUT1", "LIST_OUT2", "LIST_OUT3" }) c.List(l).Rows.Clear();
            foreach (string name in names.ToList())
            {
                string[] f = s.Find("field", name);
                string[] texts = f == null ? null : Texts(s, f, language);
                output.Rows.Add(Row(output, f == null ? Values("LOSY056A_ReturnCode", "ER", "LOSY056A_FieldIdentifier", name) : Values(
                    "LOSY056A_ReturnCode", "OK", "LOSY056A_FieldIdentifier", f[1], "LOSY056A_FieldLongName", LongName(s, "DF", f[1]),
                    "LOSY056A_FieldType", f[2], "LOSY056A_FieldLength", f[3], "LOSY056A_FieldDecimalPlaces", f[4],
                    "LOSY056A_FieldDescription", texts[0], "LOSY056A_FieldLabel", texts[1], "LOSY056A_FieldColumnHeading1", texts[2],
                    "LOSY056A_FieldColumnHeading2", texts[3], "LOSY056A_FieldColumnHeading3", texts[4], "LOSY056A_FieldInputAttributes", At(f, 10),
                    "LOSY056A_FieldEditCode", At(f, 11).Length > 0 ? At(f, 11) : At(f, 13), "LOSY056A_FieldDefaultValue", At(f, 12))));
            }
            c.Set("LOSY056A_LastField", "");
            c.Set("LOSY056A_ReturnCode", "OK");
        }

        // LOSY056: ALL_FLD Y every field, N the names of LIST_IN; DET_FLD C core (LIST_OUT1), E extended
        // (LIST_OUT2) or A all (LIST_OUT3), one row a name in the order asked, RETC_FLD OK or ER; RETCODE,
        // LASTFIELD.
        private static void FieldTexts(Call c, Store s, string language)
        {
            string kind = c.Get("DET_FLD");
            ListData output = c.List(kind == "E" ? "LIST_OUT2" : kind == "A" ? "LIST_OUT3" : "LIST_OUT1");
            foreach (string l in new[] { "LIST_OUT1", "LIST_OUT2", "LIST_OUT3" }) c.List(l).Rows.Clear();
            foreach (string name in Names(c, s.All("field").Select(f => f[1])))
            {
                string[] f = s.Find("field", name);
                string[] texts = f == null ? null : Texts(s, f, language);
                output.Rows.Add(Row(output, f == null ? Values("RETC_FLD", "ER", "NAME_FLD", name) : Values(
                    "RETC_FLD", "OK", "NAME_FLD", f[1], "TYPE_FLD", f[2], "LENG_FLD", f[3], "DECP_FLD", f[4], "DESC_FLD", texts[0],
                    "EDIT_FLD", At(f, 11).Length > 0 ? At(f, 11) : At(f, 13), "DEFL_FLD", At(f, 12), "LABL_FLD", texts[1],
                    "COL1_FLD", texts[2], "COL2_FLD", texts[3], "COL3_FLD", texts[4], "INPA_FLD", At(f, 10))));
            }
            c.Set("LASTFIELD", "");
            c.Set("RETCODE", "OK");
        }

        /// <summary>
        /// A field's description, label and three column headings: the fieldtext entry's in the language
        /// (IDENT|LANGUAGE|DESCRIPTION|LABEL|COLHDG1-3), else the field entry's.
        /// </summary>
        private static string[] Texts(Store s, string[] f, string language)
        {
            string[] t = s.All("fieldtext").FirstOrDefault(e => Is(e[1], f[1]) && Is(e[2], language));
            return Enumerable.Range(t != null ? 3 : 5, 5).Select(i => At(t ?? f, i)).ToArray();
        }

        /// <summary>ALL_FLD N: the names of LIST_IN; else all the given names.</summary>
        private static List<string> Names(Call c, IEnumerable<string> all)
        {
            return (c.Get("ALL_FLD") == "N" ? c.List("LIST_IN").Rows.Select(r => r[0].Trim()) : all).ToList();
        }

        private static IEnumerable<string> MTextNames(Store s)
        {
            return s.All("mtext").Select(t => t[1]).Distinct(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The mtext entry of a name in the language, else in the default language, else any; null if none.</summary>
        private static string[] MText(Store s, string name, string language)
        {
            string[] fallback = s.All("language").FirstOrDefault(l => At(l, 3) == "Y") ?? s.All("language").FirstOrDefault();
            List<string[]> texts = s.All("mtext").Where(e => Is(e[1], name)).ToList();
            return texts.FirstOrDefault(e => Is(e[2], language)) ?? texts.FirstOrDefault(e => fallback != null && Is(e[2], fallback[1])) ?? texts.FirstOrDefault();
        }

        // LOSY057: ALL_FLD Y every multilingual text, N the *MTXT names of LIST_IN -> LIST_OUT NAME_FLD,
        // VALUE_FLD (in the session's language), RETC_FLD; a name not found gives no row.
        private static void MultilingualTexts(Call c, Store s, string language)
        {
            ListData output = c.List("LIST_OUT");
            output.Rows.Clear();
            foreach (string name in Names(c, MTextNames(s)))
            {
                string[] t = MText(s, name, language);
                if (t != null) output.Rows.Add(Row(output, Values("NAME_FLD", t[1], "VALUE_FLD", At(t, 3), "RETC_FLD", "OK")));
            }
            c.Set("LASTVAR", "");
            c.Set("RETCODE", "OK");
        }

        // LOSY058: LIST rows FILEIN: a logical table's row becomes its physical table (FILEIN, FILELIB)
        // with FILETYPE Y; any other row gets FILETYPE N.
        private static void PhysicalOfLogical(Call c, Store s)
        {
            ListData list = c.List("LIST");
            list.Rows = list.Rows.Select(r =>
            {
                string[] v = s.Find("view", Value(list, r, "FILEIN"));
                string[] t = v == null ? null : Table(s, v[2], "");
                return t == null ? Row(list, Values("FILEIN", Value(list, r, "FILEIN"), "FILETYPE", "N"))
                    : Row(list, Values("FILEIN", t[1], "FILELIB", t[2], "FILETYPE", "Y"));
            }).ToList();
        }

        // LOSY059: LANGS one row a language entry, RETCODE.
        private static void Languages(Call c, Store s)
        {
            ListData list = c.List("LANGS");
            list.Rows = s.All("language").Select(l => Row(list, Values("LANGUAGE", l[1], "LANGDESC", At(l, 2), "DFTLANG", At(l, 3), "ISDBCS", At(l, 4),
                "RLTB", "N", "WINCODEP", At(l, 5), "CCSID", At(l, 6)))).ToList();
            c.Set("RETCODE", "OK");
        }

        // LOSY061: ALL_FLD Y every system variable definition, N the names of LIST_IN -> LIST_OUT
        // (NAME_FLD, DESC_FLD, DERV_FLD, DTTP_FLD, LENG_FLD, DEC_FLD, EVAL_FLD, EVTP_FLD), RETC_FLD OK or ER.
        private static void SystemVariables(Call c, Store s)
        {
            ListData output = c.List("LIST_OUT");
            output.Rows.Clear();
            foreach (string name in Names(c, s.All("sysvardef").Select(v => v[1])))
            {
                string[] v = s.Find("sysvardef", name);
                output.Rows.Add(Row(output, v == null ? Values("NAME_FLD", name, "RETC_FLD", "ER") : Values("NAME_FLD", v[1], "DESC_FLD", At(v, 2),
                    "DTTP_FLD", At(v, 3), "LENG_FLD", At(v, 4), "DEC_FLD", At(v, 5), "DERV_FLD", At(v, 6), "EVAL_FLD", At(v, 7), "EVTP_FLD", At(v, 8), "RETC_FLD", "OK")));
            }
            c.Set("LASTVAR", "");
            c.Set("RETCODE", "OK");
        }

        // LOSY107: ALL_FLD Y every multilingual text, N the *MTXT names of LIST_IN -> LIST_OUT NAME_FLD,
        // VALUE_FLD (in the session's language), one row a name in the order asked, blank if not found.
        private static void VariableTexts(Call c, Store s, string language)
        {
            ListData output = c.List("LIST_OUT");
            output.Rows = Names(c, MTextNames(s)).Select(n => Row(output, Values("NAME_FLD", n, "VALUE_FLD", At(MText(s, n, language) ?? new string[0], 3)))).ToList();
        }
    }
}
