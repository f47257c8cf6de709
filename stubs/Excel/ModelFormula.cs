// Stand-in for Excel's workbook object model: paths, errors and the formula reference parser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    internal static class XlUtil
    {
        internal static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        // Any form (/a/b/c.xlsx, \\a\b\c.xlsx, mixed slashes) to the path on this disk.
        internal static string Disk(string p)
        {
            p = p.Trim().Replace('\\', '/');
            return Path.GetFullPath(p.StartsWith("/") ? "/" + p.TrimStart('/') : p);
        }

        // Excel's form \\a\b\c.xlsx; a bare name (a workbook with no path) stays as it is.
        internal static string Full(string p) => @"\\" + Disk(p).TrimStart('/').Replace('/', '\\');
        /// <summary>
        /// Every key for a name containing a slash goes through Full, so it begins with two
        /// backslashes even for a file on a local drive. Excel, unlike this stub, gives such a
        /// file's FullName starting with its drive letter.
        /// </summary>
        internal static string Key(string p) => p.IndexOfAny(new[] { '/', '\\' }) < 0 ? p.Trim() : Full(p);
        internal static string Name(string k) => k.Substring(k.LastIndexOf('\\') + 1);
        internal static string Dir(string k) => k.Substring(0, Math.Max(0, k.LastIndexOf('\\')));

        internal static COMException NotFound(string p)
        {
            return new COMException("Sorry, we couldn't find " + p + ". Is it possible it was moved, renamed or deleted?", unchecked((int)0x800A03EC));
        }

        internal static COMException Failed(string m) => new COMException("Method '" + m + "' of object '_Workbook' failed", unchecked((int)0x800A03EC));

        internal static T Pick<T>(IList<T> list, object index, Func<T, string> name)
        {
            string s = index as string;
            if (s != null)
            {
                foreach (T x in list) if (Eq(name(x), s)) return x;
            }
            else if (index is IConvertible && !(index is bool))
            {
                int i = Convert.ToInt32(index);
                if (i >= 1 && i <= list.Count) return list[i - 1];
            }
            throw new COMException("Invalid index.", unchecked((int)0x8002000B));
        }

        internal static string[] SheetNames(string key)
        {
            try
            {
                using (var d = SpreadsheetDocument.Open(Disk(key), false))
                    return d.WorkbookPart.Workbook.Sheets.Elements<X.Sheet>().Select(s => s.Name.Value).ToArray();
            }
            catch (Exception) { return null; }
        }
    }

    // Internal form of a formula: "=" + the text with each external reference prefix replaced by
    // \u0001<index into the workbook's sources>\u0002<sheet>\u0003 (the "!A1" after it is kept as written).
    internal static class XlFormula
    {
        internal static readonly Regex Tok = new Regex("\u0001(\\d+)\u0002([^\u0003]*)\u0003");
        static readonly Regex CellLike = new Regex(@"^([A-Za-z]{1,3}\d+|[Rr]\d*[Cc]\d*|[RrCc])$");

        static bool Word(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '.';

        static bool NeedsQuote(string s)
        {
            return s.Length > 0 && (char.IsDigit(s[0]) || s.Any(c => !Word(c)) || CellLike.IsMatch(s));
        }

        internal static string Quote(string s) => NeedsQuote(s) ? "'" + s.Replace("'", "''") + "'" : s;

        // Excel's display of a reference prefix (without the "!").
        internal static string Ref(string dir, string name, string sheet, bool open)
        {
            string s = "[" + name + "]" + sheet;
            if (!open && dir != "") s = dir + "\\" + s;
            else if (!NeedsQuote(name) && !NeedsQuote(sheet)) return s;
            return "'" + s.Replace("'", "''") + "'";
        }

        // Index just past the quoted run that starts at i.
        static int Skip(string f, int i)
        {
            char q = f[i];
            for (i++; i < f.Length; i++)
            {
                if (f[i] != q) continue;
                if (i + 1 < f.Length && f[i + 1] == q) i++;
                else return i + 1;
            }
            return f.Length;
        }

        // Formula text (no "=") to the internal form; book(path, name) gives the source index, or -1 for this workbook.
        internal static string Parse(string f, Func<string, string, int> book)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < f.Length; )
            {
                char c = f[i];
                int e = i + 1, o, k;
                string q = null;
                if (c == '"') e = Skip(f, i);
                else if (c == '\'')
                {
                    e = Skip(f, i);
                    q = f.Substring(i + 1, Math.Max(0, e - i - 2)).Replace("''", "'");
                }
                else if ((c == '[' || c == '\\') && (i == 0 || !Word(f[i - 1])) && (k = f.IndexOf(']', i)) > 0)
                {
                    for (e = k + 1; e < f.Length && (Word(f[e]) || f[e] == ':'); e++) { }
                    q = f.Substring(i, e - i);
                }
                else if (Word(c)) while (e < f.Length && Word(f[e])) e++;
                if (q != null && e < f.Length && f[e] == '!' && (k = q.LastIndexOf(']')) > 0 && (o = q.LastIndexOf('[', k)) >= 0)
                {
                    int n = book(q.Substring(0, o), q.Substring(o + 1, k - o - 1));
                    string sheet = q.Substring(k + 1);
                    sb.Append(n < 0 ? Quote(sheet) : "\u0001" + n + "\u0002" + sheet + "\u0003");
                }
                else sb.Append(f, i, e - i);
                i = e;
            }
            return sb.ToString();
        }
    }
}
