// Stand-in for Excel's workbook object model: the open workbooks and one workbook read from .xlsx.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    public class WorkbooksClass : Workbooks
    {
        readonly List<WorkbookClass> list = new List<WorkbookClass>();

        public event Action<WorkbookClass> Opened;
        public int Count => list.Count;
        public Workbook this[object Index] => XlUtil.Pick(list, Index, w => w.Name);
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
        public void Remove(WorkbookClass wb) { list.Remove(wb); }

        internal WorkbookClass Find(string s, bool byName) => list.FirstOrDefault(w => XlUtil.Eq(byName ? w.Name : w.FullName, s));

        /// <summary>
        /// Only Filename is used; UpdateLinks, ReadOnly, Password and the other arguments are
        /// ignored here, while Excel honours them.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru)
        {
            WorkbookClass wb;
            try
            {
                wb = Find(XlUtil.Full(Filename), false);
                if (wb != null) return wb;
                wb = new WorkbookClass(this, XlUtil.Full(Filename));
            }
            catch (Exception) { throw XlUtil.NotFound(Filename); }
            list.Add(wb);
            if (Opened != null) Opened(wb);
            return wb;
        }
    }

    public class WorkbookClass : Workbook
    {
        readonly List<string> src = new List<string>(); // link sources (Excel form or bare name); formulas hold indices into it
        readonly Dictionary<string, string[]> sheetsOf = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        internal WorkbookClass(WorkbooksClass owner, string fullName)
        {
            Owner = owner;
            FullName = fullName;
            Load();
        }

        public WorkbooksClass Owner { get; }
        public List<object> SheetList { get; } = new List<object>();
        public string Name => XlUtil.Name(FullName);
        public string Path => XlUtil.Dir(FullName);
        public string FullName { get; }
        public Sheets Worksheets => new SheetsClass(SheetList.OfType<WorksheetClass>());
        public Sheets Sheets => new SheetsClass(SheetList);

        void Load()
        {
            string dir = System.IO.Path.GetDirectoryName(XlUtil.Disk(FullName));
            using (var doc = SpreadsheetDocument.Open(XlUtil.Disk(FullName), false))
            {
                var wp = doc.WorkbookPart;
                var links = new List<string>();
                foreach (var er in wp.Workbook.Descendants<X.ExternalReference>())
                {
                    var rel = wp.GetPartById(er.Id).ExternalRelationships.FirstOrDefault();
                    string t = Uri.UnescapeDataString(rel?.Uri.OriginalString ?? "").Replace('\\', '/');
                    if (t.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) t = "/" + t.Substring(5).TrimStart('/');
                    links.Add(XlUtil.Full(t.StartsWith("/") ? t : dir + "/" + t));
                }
                var sst = wp.SharedStringTablePart?.SharedStringTable.Elements<X.SharedStringItem>().Select(x => x.InnerText).ToList();
                foreach (var sh in wp.Workbook.Sheets.Elements<X.Sheet>())
                {
                    var part = wp.GetPartById(sh.Id);
                    if (part is ChartsheetPart) SheetList.Add(new ChartClass(sh.Name));
                    if (!(part is WorksheetPart)) continue;
                    var ws = new WorksheetClass(this, sh.Name);
                    SheetList.Add(ws);
                    int r = 0;
                    foreach (var row in ((WorksheetPart)part).Worksheet.Descendants<X.Row>())
                    {
                        r = row.RowIndex != null ? (int)row.RowIndex.Value : r + 1;
                        int c = 0;
                        foreach (var cell in row.Elements<X.Cell>())
                        {
                            var m = Regex.Match(cell.CellReference?.Value ?? "", "^[A-Z]+");
                            c = m.Success ? RangeClass.ColumnOf(m.Value) : c + 1;
                            string v = cell.CellValue?.Text ?? cell.InlineString?.InnerText ?? "";
                            var t = cell.DataType?.Value;
                            if (t == X.CellValues.SharedString) v = sst[int.Parse(v)];
                            else if (t == X.CellValues.Boolean) v = v == "1" ? "TRUE" : "FALSE";
                            string f = cell.CellFormula?.Text ?? "";
                            ws.Put(r, c, f == "" ? v : "=" + Parse(f, links));
                        }
                    }
                }
            }
        }

        // Formula text (no "="); links: the file's externalLink targets while loading, else null (Excel's own forms).
        internal string Parse(string f, List<string> links)
        {
            return XlFormula.Parse(f, (path, name) =>
            {
                int n;
                string key;
                if (links != null && path == "" && int.TryParse(name, out n) && n >= 0 && n <= links.Count) key = n == 0 ? FullName : links[n - 1];
                else if (path != "") key = XlUtil.Key(path.TrimEnd('\\', '/') + "\\" + name);
                else
                {
                    var w = Owner.Find(name, true);
                    key = w != null ? w.FullName : name;
                }
                if (XlUtil.Eq(key, FullName)) return -1;
                int i = src.FindIndex(s => XlUtil.Eq(s, key));
                if (i >= 0) return i;
                src.Add(key);
                return src.Count - 1;
            });
        }

        internal string Show(string f)
        {
            return XlFormula.Tok.Replace(f, m =>
            {
                string key = src[int.Parse(m.Groups[1].Value)];
                return XlFormula.Ref(XlUtil.Dir(key), XlUtil.Name(key), m.Groups[2].Value, Owner.Find(key, false) != null);
            });
        }

        // (source, sheet) of every external reference in the formulas now in the workbook.
        IEnumerable<KeyValuePair<string, string>> Refs()
        {
            return SheetList.OfType<WorksheetClass>().SelectMany(w => w.Raw).SelectMany(s => XlFormula.Tok.Matches(s).Cast<Match>())
                .Select(m => new KeyValuePair<string, string>(src[int.Parse(m.Groups[1].Value)], m.Groups[2].Value));
        }

        public object LinkSources(object Type)
        {
            // Only Excel links are listed; xlOLELinks and the other kinds give null in this stub
            // rather than Excel's list of those links.
            if (Type != null && !(Type is Missing) && Convert.ToInt32(Type) != (int)XlLink.xlExcelLinks) return null;
            var used = Refs().Select(p => p.Key).ToList();
            var names = src.Where(s => used.Contains(s)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (names.Count == 0) return null;
            var a = Array.CreateInstance(typeof(object), new[] { names.Count }, new[] { 1 });
            for (int i = 0; i < names.Count; i++) a.SetValue(names[i], i + 1);
            return a;
        }

        // Called late-bound by the add-in with Type.Missing for the last two (hence [Optional]); LinkInfo 3 = xlLinkInfoStatus.
        public object LinkInfo(string Name, int LinkInfo, [Optional] object Type, [Optional] object EditionRef)
        {
            string key = XlUtil.Key(Name);
            if (Owner.Find(key, false) != null) return 9; // xlLinkStatusSourceOpen
            if (XlUtil.Dir(key) == "" || !File.Exists(XlUtil.Disk(key))) return 1; // xlLinkStatusMissingFile
            string[] have = Have(key);
            return have != null && Refs().Any(p => XlUtil.Eq(p.Key, key) && p.Value != "" && !have.Contains(p.Value, StringComparer.OrdinalIgnoreCase))
                ? 2 : 0; // xlLinkStatusMissingSheet, xlLinkStatusOK
        }

        // Sheet names of a source file, read once (UpdateLink and ChangeLink read again).
        string[] Have(string key)
        {
            string[] have;
            if (!sheetsOf.TryGetValue(key, out have) && (have = XlUtil.SheetNames(key)) != null) sheetsOf[key] = have;
            return have;
        }

        /// <summary>
        /// Type is ignored, and only the stored source path changes. Cell values stay as loaded
        /// rather than being recalculated from the new source as in Excel.
        /// </summary>
        public void ChangeLink(string Name, string NewName, XlLinkType Type)
        {
            string a = XlUtil.Key(Name), b = XlUtil.Key(NewName);
            if (!src.Any(s => XlUtil.Eq(s, a))) throw XlUtil.Failed("ChangeLink");
            if (!File.Exists(XlUtil.Disk(NewName))) throw XlUtil.NotFound(NewName);
            for (int i = 0; i < src.Count; i++) if (XlUtil.Eq(src[i], a)) src[i] = b;
            sheetsOf.Remove(b);
        }

        // Re-reads the sheet names of the source(s); Name is a path, an array of paths, or missing for all.
        public void UpdateLink(object Name, object Type)
        {
            var names = new List<string>();
            if (Name is string) names.Add((string)Name);
            else foreach (object o in Name as Array ?? (Array)LinkSources(XlLink.xlExcelLinks) ?? new object[0]) names.Add((string)o); // no LINQ: Mono aborts on Cast<> over object[*]
            foreach (string n in names)
            {
                string k = XlUtil.Key(n);
                if (k.IndexOf('\\') < 0 || !File.Exists(XlUtil.Disk(n))) throw XlUtil.NotFound(n);
                sheetsOf.Remove(k);
                Have(k);
            }
        }
    }
}
