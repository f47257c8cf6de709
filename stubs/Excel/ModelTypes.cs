// Stand-in for Excel's workbook object model: the enums and interfaces the add-in programs against.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Declares the workbook, link, sheet and range enums and interfaces that the add-in calls;
    /// since interfaces hold no code, nothing here opens files, follows links or reads cells the
    /// way Excel does.
    /// </summary>
    public enum XlLink { xlExcelLinks = 1, xlOLELinks = 2, xlPublishers = 5, xlSubscribers = 6 }
    public enum XlLinkType { xlLinkTypeExcelLinks = 1, xlLinkTypeOLELinks = 2 }
    public enum XlLinkStatus
    {
        xlLinkStatusOK = 0, xlLinkStatusMissingFile = 1, xlLinkStatusMissingSheet = 2, xlLinkStatusOld = 3,
        xlLinkStatusSourceNotCalculated = 4, xlLinkStatusIndeterminate = 5, xlLinkStatusNotStarted = 6,
        xlLinkStatusInvalidName = 7, xlLinkStatusSourceNotOpen = 8, xlLinkStatusSourceOpen = 9, xlLinkStatusCopiedValues = 10
    }
    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }

    public interface _Workbook
    {
        string Name { get; }
        string Path { get; }
        string FullName { get; }
        object LinkSources(object Type);
        void ChangeLink(string Name, string NewName, XlLinkType Type);
        void UpdateLink(object Name, object Type);
        Sheets Worksheets { get; }
        Sheets Sheets { get; }
    }

    public interface Workbook : _Workbook { }

    public interface Workbooks : IEnumerable
    {
        int Count { get; }
        Workbook this[object Index] { get; }
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
            object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru);
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
    }

    public interface Worksheet
    {
        string Name { get; set; }
        Range UsedRange { get; }
        Range get_Range(object Cell1, object Cell2);
    }

    public interface Chart
    {
        string Name { get; }
    }

    public interface Range : IEnumerable
    {
        Range Cells { get; }
        object Formula { get; set; }
        object HasFormula { get; }
        int Row { get; }
        int Column { get; }
        string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo);
    }
}
