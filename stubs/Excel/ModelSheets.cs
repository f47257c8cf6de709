// Stand-in for Excel's workbook object model: sheets, worksheets, chart sheets and cell ranges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public class SheetsClass : Sheets
    {
        readonly List<object> items;

        internal SheetsClass(IEnumerable<object> items) { this.items = items.ToList(); }
        public int Count => items.Count;
        public object this[object Index] => XlUtil.Pick(items, Index, o => o is Chart ? ((Chart)o).Name : ((Worksheet)o).Name);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ChartClass : Chart
    {
        internal ChartClass(string name) { Name = name; }
        public string Name { get; }
    }

    public class WorksheetClass : Worksheet
    {
        readonly Dictionary<long, string> cells = new Dictionary<long, string>(); // (row << 16 | column) -> constant, or "=" + internal formula

        internal WorksheetClass(WorkbookClass wb, string name)
        {
            Workbook = wb;
            Name = name;
        }

        public WorkbookClass Workbook { get; }
        public string Name { get; set; }
        public int MaxRow => cells.Count == 0 ? 0 : (int)(cells.Keys.Max() >> 16);
        public int MaxColumn => cells.Count == 0 ? 0 : cells.Keys.Max(k => (int)(k & 0xFFFF));
        internal IEnumerable<string> Raw => cells.Values.Where(s => s.StartsWith("="));

        static long K(int row, int column) => (long)row << 16 | (uint)column;

        internal void Put(int row, int column, string text)
        {
            if (string.IsNullOrEmpty(text)) cells.Remove(K(row, column));
            else cells[K(row, column)] = text;
        }

        public string GetFormula(int row, int column)
        {
            string s;
            if (!cells.TryGetValue(K(row, column), out s)) return "";
            return s.StartsWith("=") ? Workbook.Show(s) : s;
        }

        public void SetFormula(int row, int column, string text)
        {
            text = text ?? "";
            Put(row, column, text.StartsWith("=") ? "=" + Workbook.Parse(text.Substring(1), null) : text);
        }

        public Range UsedRange
        {
            get
            {
                if (cells.Count == 0) return new RangeClass(this, 1, 1, 1, 1);
                return new RangeClass(this, (int)(cells.Keys.Min() >> 16), cells.Keys.Min(k => (int)(k & 0xFFFF)), MaxRow, MaxColumn);
            }
        }

        public Range get_Range(object Cell1, object Cell2)
        {
            var v = RangeClass.Parse(Cell1).Concat(Cell2 == null || Cell2 is Missing ? new int[0] : RangeClass.Parse(Cell2)).ToArray();
            Func<int, IEnumerable<int>> at = k => v.Where((x, i) => i % 2 == k); // rows, columns
            return new RangeClass(this, at(0).Min(), at(1).Min(), at(0).Max(), at(1).Max());
        }
    }

    public class RangeClass : Range
    {
        static readonly Regex Addr = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)$");
        readonly WorksheetClass ws;
        readonly int r1, c1, r2, c2;

        internal RangeClass(WorksheetClass ws, int r1, int c1, int r2, int c2)
        {
            this.ws = ws;
            this.r1 = r1; this.c1 = c1; this.r2 = r2; this.c2 = c2;
        }

        public Range Cells => this;
        public int Row => r1;
        public int Column => c1;
        bool Single => r1 == r2 && c1 == c2;

        // One cell: its text; several: a 1-based [rows, columns] array, as Excel gives.
        public object Formula
        {
            get
            {
                if (Single) return ws.GetFormula(r1, c1);
                var a = Array.CreateInstance(typeof(object), new[] { r2 - r1 + 1, c2 - c1 + 1 }, new[] { 1, 1 });
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++) a.SetValue(ws.GetFormula(r, c), r - r1 + 1, c - c1 + 1);
                return a;
            }
            set
            {
                var a = value as Array;
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                    {
                        // A one-dimensional array is not spread across the row here; it is written
                        // to every cell as its converted text. A two-dimensional array smaller
                        // than the range throws. Excel instead fills a row from a 1-D array and
                        // puts #N/A in the extra cells.
                        object v = a != null && a.Rank == 2 ? a.GetValue(a.GetLowerBound(0) + r - r1, a.GetLowerBound(1) + c - c1) : value;
                        ws.SetFormula(r, c, v is bool ? ((bool)v ? "TRUE" : "FALSE") : Convert.ToString(v, CultureInfo.InvariantCulture));
                    }
            }
        }

        // true, false, or DBNull when the cells are mixed.
        public object HasFormula
        {
            get
            {
                int n = 0, t = 0;
                foreach (RangeClass x in this) { t++; if (ws.GetFormula(x.r1, x.c1).StartsWith("=")) n++; }
                return n == t ? true : n == 0 ? (object)false : DBNull.Value;
            }
        }

        public IEnumerator GetEnumerator()
        {
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++) yield return new RangeClass(ws, r, c, r, c);
        }

        public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo)
        {
            // RelativeTo is ignored, and R1C1 output is always absolute (R3C2) whatever
            // RowAbsolute and ColumnAbsolute say, unlike Excel, which gives R[1]C[1]-style offsets
            // from RelativeTo.
            bool ra = Flag(RowAbsolute, true), ca = Flag(ColumnAbsolute, true), r1c1 = ReferenceStyle == XlReferenceStyle.xlR1C1;
            Func<int, int, string> cell = (r, c) => r1c1 ? "R" + r + "C" + c : (ca ? "$" : "") + ColumnName(c) + (ra ? "$" : "") + r;
            string s = cell(r1, c1) + (Single ? "" : ":" + cell(r2, c2));
            return Flag(External, false) ? XlFormula.Ref("", ws.Workbook.Name, ws.Name, true) + "!" + s : s;
        }

        static bool Flag(object o, bool missing) => o == null || o is Missing ? missing : Convert.ToBoolean(o);

        internal static int ColumnOf(string letters) => letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);

        internal static string ColumnName(int c)
        {
            string s = "";
            for (; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s;
            return s;
        }

        // "B3", "$B$3", "A1:C4" or a RangeClass to { row, column[, row, column] }.
        internal static int[] Parse(object cell)
        {
            var rg = cell as RangeClass;
            if (rg != null) return new[] { rg.r1, rg.c1, rg.r2, rg.c2 };
            var p = Convert.ToString(cell).Split(':').Select(s => Addr.Match(s.Trim())).ToArray();
            // Only A1-style addresses, with optional $ and at most one colon, are accepted. Names,
            // whole rows or columns such as "A:A", and unions such as "A1,B2" throw here, though
            // Excel's Range accepts them.
            if (p.Length > 2 || p.Any(m => !m.Success)) throw new COMException("Exception from HRESULT: 0x800A03EC", unchecked((int)0x800A03EC));
            return p.SelectMany(m => new[] { int.Parse(m.Groups[2].Value), ColumnOf(m.Groups[1].Value) }).ToArray();
        }
    }
}
