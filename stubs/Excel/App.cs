// Stand-in for Excel's application object (Microsoft.Office.Interop.Excel, Microsoft.Office.Core):
// the members the add-in reads, the options the start passes in (version, UI language, colour
// scheme, user control, default file path, Protected View), the application events, and the
// Excel window that shows it all.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDInstall = 1, msoLanguageIDUI = 2, msoLanguageIDHelp = 3, msoLanguageIDExeMode = 4, msoLanguageIDUIPrevious = 5 }

    public interface LanguageSettings
    {
        int get_LanguageID(MsoAppLanguageID Id);
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWindowState { xlMaximized = -4137, xlMinimized = -4140, xlNormal = -4143 }
    public enum XlMousePointer { xlDefault = -4143, xlIBeam = 3, xlNorthwestArrow = 1, xlWait = 2 }

    public delegate void AppEvents_SheetDeactivateEventHandler(object Sh);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WindowDeactivateEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_WindowResizeEventHandler(Workbook Wb, Window Wn);
    public delegate void AppEvents_ProtectedViewWindowActivateEventHandler(ProtectedViewWindow Pvw);

    public interface _Application
    {
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        object ActiveSheet { get; }
        string DefaultFilePath { get; set; }
        XlMousePointer Cursor { get; set; }
        bool UserControl { get; set; }
        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
        string Version { get; }
    }

    public interface Window
    {
        object ActiveSheet { get; }
        XlWindowState WindowState { get; set; }
    }

    public interface ProtectedViewWindow
    {
        string Caption { get; }
    }

    public class ApplicationClass : _Application, Microsoft.Office.Core.LanguageSettings
    {
        private delegate void EnableProc(IntPtr hwnd, bool enable);

        // EnableWindow of the Windows stand-in enables or disables the control with that handle.
        private static readonly EnableProc enableProc = delegate(IntPtr hwnd, bool enable)
        {
            Control control = Control.FromHandle(hwnd);
            if (control != null)
                control.Enabled = enable;
        };

        [DllImport("user32.dll")]
        private static extern void win32stub_set_enable_handler(EnableProc proc);

        private readonly WorkbooksClass workbooks = new WorkbooksClass();
        private XlMousePointer cursor = XlMousePointer.xlDefault;
        private int colorScheme = 1;

        /// <summary>
        /// Excel's ApplicationClass is created with no arguments and starts Excel. This one instead
        /// takes the version, language, user control and default path from the caller, and it
        /// passes the default path through XlUtil.Full.
        /// </summary>
        public ApplicationClass(string version, int languageId, bool userControl, string defaultFilePath)
        {
            win32stub_set_enable_handler(enableProc);
            Version = version;
            LanguageId = languageId;
            UserControl = userControl;
            DefaultFilePath = XlUtil.Full(defaultFilePath);
            MainWindow = new ExcelWindow(this);
            workbooks.Opened += MainWindow.ShowWorkbook;
        }

        public event AppEvents_SheetDeactivateEventHandler SheetDeactivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WindowActivateEventHandler WindowActivate;
        public event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
        public event AppEvents_WindowResizeEventHandler WindowResize;
        public event AppEvents_ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;
        // Not Excel's own: what the add-in framework learns from Excel's windows.
        public event Action CellEditBegin;
        public event Action CellEditEnd;
        public event Action ColorSchemeChanged;

        public ExcelWindow MainWindow { get; private set; }
        public Workbooks Workbooks { get { return workbooks; } }
        public string Version { get; private set; }
        public int LanguageId { get; private set; }
        public bool UserControl { get; set; }
        public string DefaultFilePath { get; set; }
        public Microsoft.Office.Core.LanguageSettings LanguageSettings { get { return this; } }

        public Workbook ActiveWorkbook
        {
            get { return MainWindow.ActiveWorkbookWindow == null ? null : MainWindow.ActiveWorkbookWindow.Workbook; }
        }

        public object ActiveSheet
        {
            get { return MainWindow.ActiveWorkbookWindow == null ? null : MainWindow.ActiveWorkbookWindow.ActiveSheet; }
        }

        // Read late-bound by the add-in: the active window when it shows a workbook in Protected View.
        public ProtectedViewWindow ActiveProtectedViewWindow
        {
            get { return MainWindow.ActiveMdiChild as ProtectedViewWindow; }
        }

        public XlMousePointer Cursor
        {
            get { return cursor; }
            set
            {
                cursor = value;
                // Only xlWait changes the pointer here. xlIBeam and xlNorthwestArrow show the
                // default pointer in this stub, unlike Excel, which shows an I-beam or a northwest
                // arrow.
                MainWindow.Cursor = value == XlMousePointer.xlWait ? Cursors.WaitCursor : Cursors.Default;
            }
        }

        // 1 blue, 2 silver, 3 black.
        public int ColorScheme
        {
            get { return colorScheme; }
            set
            {
                colorScheme = value;
                if (ColorSchemeChanged != null)
                    ColorSchemeChanged();
            }
        }

        /// <summary>
        /// Id is ignored, so install, UI and help language all give the same LanguageId in this
        /// stub, whereas Office reports each of them separately.
        /// </summary>
        public int get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID Id)
        {
            return LanguageId;
        }

        internal void CloseWorkbook(WorkbookClass workbook, ref bool cancel)
        {
            if (WorkbookBeforeClose != null)
                WorkbookBeforeClose(workbook, ref cancel);
        }

        internal void RaiseSheetDeactivate(object sheet)
        {
            if (SheetDeactivate != null)
                SheetDeactivate(sheet);
        }

        // kind 0 activate, 1 deactivate, 2 resize.
        internal void RaiseWindowEvent(WorkbookWindow form, int kind)
        {
            Workbook workbook = form.Workbook;
            Window window = form.Window;
            if (kind == 0 && WindowActivate != null)
                WindowActivate(workbook, window);
            else if (kind == 1 && WindowDeactivate != null)
                WindowDeactivate(workbook, window);
            else if (kind == 2 && WindowResize != null)
                WindowResize(workbook, window);
        }

        internal void RaiseProtectedViewWindowActivate(ProtectedViewWindow window)
        {
            if (ProtectedViewWindowActivate != null)
                ProtectedViewWindowActivate(window);
        }

        internal void RaiseCellEdit(bool begin)
        {
            Action handler = begin ? CellEditBegin : CellEditEnd;
            if (handler != null)
                handler();
        }
    }
}
