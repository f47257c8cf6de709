// Stand-in for Excel's window: the menu, the ribbon and the toolbars where add-ins put their
// controls, and an MDI window per workbook (an EXCEL7 window of the Windows stand-in) with sheet
// tabs and a grid of the active sheet's formulas, which the user can edit.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Excel
{
    public class ExcelWindow : Form
    {
        private readonly ApplicationClass app;
        private WorkbookWindow lastActive;

        public ExcelWindow(ApplicationClass app)
        {
            this.app = app;
            Text = "Microsoft Excel";
            IsMdiContainer = true;
            Size = new Size(1100, 720);
            Ribbon = new TabControl { Dock = DockStyle.Top, Height = 140 };
            // The ribbon here has a Home tab only, where Excel's also has Insert, Page Layout,
            // Formulas, Data, Review and View tabs.
            Ribbon.TabPages.Add(new TabPage("Home"));
            CommandBars = new ToolStripPanel { Dock = DockStyle.Top };
            MenuBar = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open...", null, delegate { OpenWorkbook(); });
            file.DropDownItems.Add("Close", null, delegate { if (ActiveMdiChild != null) ActiveMdiChild.Close(); });
            file.DropDownItems.Add("Exit", null, delegate { Close(); });
            ToolStripMenuItem scheme = new ToolStripMenuItem("Colour scheme");
            string[] schemes = { "Blue", "Silver", "Black" };
            for (int i = 0; i < schemes.Length; i++)
            {
                int value = i + 1;
                scheme.DropDownItems.Add(schemes[i], null, delegate { app.ColorScheme = value; });
            }
            MenuBar.Items.Add(file);
            MenuBar.Items.Add(scheme);
            Controls.Add(CommandBars);
            Controls.Add(Ribbon);
            Controls.Add(MenuBar);
            MainMenuStrip = MenuBar;
            MdiChildActivate += OnMdiChildActivate;
        }

        public TabControl Ribbon { get; private set; }
        public MenuStrip MenuBar { get; private set; }
        public ToolStripPanel CommandBars { get; private set; }
        public WorkbookWindow ActiveWorkbookWindow
        {
            get
            {
                WorkbookWindow window = ActiveMdiChild as WorkbookWindow;
                return window == null || window.Closed ? null : window;
            }
        }

        internal void ShowWorkbook(WorkbookClass workbook)
        {
            WorkbookWindow window = new WorkbookWindow(app, workbook);
            window.MdiParent = this;
            window.FormClosed += delegate
            {
                if (lastActive == window)
                    app.RaiseWindowEvent(window, 1);
            };
            // Mono raises MdiChildActivate when a window is shown, but only the child's Activated
            // when the user clicks another window.
            window.Activated += OnMdiChildActivate;
            window.Show();
        }

        // Opens a workbook in Protected View: it is not in Workbooks until editing is enabled.
        public void ShowProtected(string fileName)
        {
            ProtectedWindow window = new ProtectedWindow(app, fileName);
            window.MdiParent = this;
            window.Show();
        }

        private void OpenWorkbook()
        {
            // Only .xlsx files are offered, while Excel's Open dialog also lists .xls, .xlsm, .csv
            // and other formats.
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Excel Files (*.xlsx)|*.xlsx" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    try
                    {
                        app.Workbooks.Open(dialog.FileName, null, null, null, null, null, null, null, null, null, null, null, null);
                    }
                    catch (COMException ex)
                    {
                        MessageBox.Show(this, ex.Message, Text);
                    }
                }
            }
        }

        private void OnMdiChildActivate(object sender, EventArgs e)
        {
            if (lastActive != null && lastActive == ActiveWorkbookWindow)
                return;
            if (lastActive != null && !lastActive.Closed)
                app.RaiseWindowEvent(lastActive, 1);
            lastActive = ActiveWorkbookWindow;
            if (lastActive != null)
                app.RaiseWindowEvent(lastActive, 0);
            else if (ActiveMdiChild is ProtectedViewWindow)
                app.RaiseProtectedViewWindowActivate((ProtectedViewWindow)ActiveMdiChild);
        }
    }

    public class WorkbookWindow : Form
    {
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int x, int y,
            int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);

        private readonly ApplicationClass app;
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersWidth = 50 };
        private readonly Label chart = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, BackColor = Color.White };
        private readonly ToolStrip tabs = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
        private readonly Timer refresh = new Timer { Interval = 500 };
        private IntPtr excel7;
        private FormWindowState lastState;

        public WorkbookWindow(ApplicationClass app, WorkbookClass workbook)
        {
            this.app = app;
            Workbook = workbook;
            Window = new WindowClass(this);
            Text = workbook.Name;
            Size = new Size(740, 440);
            Controls.Add(grid);
            Controls.Add(chart);
            Controls.Add(tabs);
            for (int i = 1; i <= workbook.Sheets.Count; i++)
            {
                object sheet = workbook.Sheets[i];
                ToolStripButton tab = new ToolStripButton(sheet is Worksheet ? ((Worksheet)sheet).Name : ((Chart)sheet).Name) { Tag = sheet };
                tab.Click += delegate { SelectSheet(tab.Tag); };
                tabs.Items.Add(tab);
            }
            grid.CellBeginEdit += delegate { app.RaiseCellEdit(true); };
            grid.CellEndEdit += OnCellEndEdit;
            refresh.Tick += delegate { FillGrid(); };
            refresh.Start();
            ShowSheet(workbook.Sheets[1]);
        }

        public WorkbookClass Workbook { get; private set; }
        public object ActiveSheet { get; private set; }
        public Window Window { get; private set; }
        public bool Closed { get; private set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            excel7 = CreateWindowEx(0, "EXCEL7", Text, 0, 0, 0, Width, Height, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (excel7 != IntPtr.Zero && WindowState != lastState)
            {
                lastState = WindowState;
                app.RaiseWindowEvent(this, 2);
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            bool cancel = e.Cancel;
            app.CloseWorkbook(Workbook, ref cancel);
            e.Cancel = cancel;
        }

        // The workbook leaves Workbooks after its window's WindowDeactivate, as in Excel.
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            refresh.Dispose();
            base.OnFormClosed(e);
            Closed = true;
            ((WorkbooksClass)app.Workbooks).Remove(Workbook);
            DestroyWindow(excel7);
        }

        // Mono's grid ends an edit that Esc cancels without CellEndEdit; Excel leaves its edit mode either way.
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape && grid.IsCurrentCellInEditMode)
                BeginInvoke((MethodInvoker)delegate
                {
                    if (!grid.IsCurrentCellInEditMode)
                        app.RaiseCellEdit(false);
                });
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void SelectSheet(object sheet)
        {
            if (sheet == ActiveSheet)
                return;
            object old = ActiveSheet;
            ShowSheet(sheet);
            app.RaiseSheetDeactivate(old);
        }

        private void ShowSheet(object sheet)
        {
            ActiveSheet = sheet;
            foreach (ToolStripButton tab in tabs.Items)
            {
                tab.Checked = tab.Tag == sheet;
            }
            bool worksheet = sheet is WorksheetClass;
            grid.Visible = worksheet;
            chart.Visible = !worksheet;
            chart.Text = worksheet ? string.Empty : "Chart sheet " + ((Chart)sheet).Name;
            FillGrid();
        }

        // Shows the formulas of the active sheet as they are now (links, open workbooks and
        // the add-in's repairs change them).
        private void FillGrid()
        {
            WorksheetClass sheet = ActiveSheet as WorksheetClass;
            if (sheet == null || grid.IsCurrentCellInEditMode)
                return;
            int columns = Math.Max(sheet.MaxColumn, 8) + 2;
            int rows = Math.Max(sheet.MaxRow, 20) + 5;
            while (grid.Columns.Count < columns)
            {
                int n = grid.Columns.Count;
                grid.Columns.Add("c" + n, RangeClass.ColumnName(n + 1));
                grid.Columns[n].SortMode = DataGridViewColumnSortMode.NotSortable;
                grid.Columns[n].Width = 240;
            }
            if (grid.Rows.Count < rows)
                grid.Rows.Add(rows - grid.Rows.Count);
            for (int r = 0; r < grid.Rows.Count; r++)
            {
                grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
                for (int c = 0; c < grid.Columns.Count; c++)
                {
                    string text = sheet.GetFormula(r + 1, c + 1);
                    if (!text.Equals(grid.Rows[r].Cells[c].Value ?? string.Empty))
                        grid.Rows[r].Cells[c].Value = text;
                }
            }
        }

        private void OnCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            object value = grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            ((WorksheetClass)ActiveSheet).SetFormula(e.RowIndex + 1, e.ColumnIndex + 1, value == null ? string.Empty : value.ToString());
            FillGrid();
            app.RaiseCellEdit(false);
        }
    }

    // Excel's Window object of a workbook window.
    public class WindowClass : Window
    {
        private readonly WorkbookWindow form;

        public WindowClass(WorkbookWindow form)
        {
            this.form = form;
        }

        public object ActiveSheet { get { return form.ActiveSheet; } }

        public XlWindowState WindowState
        {
            get
            {
                return form.WindowState == FormWindowState.Minimized ? XlWindowState.xlMinimized
                    : form.WindowState == FormWindowState.Maximized ? XlWindowState.xlMaximized : XlWindowState.xlNormal;
            }
            set
            {
                form.WindowState = value == XlWindowState.xlMinimized ? FormWindowState.Minimized
                    : value == XlWindowState.xlMaximized ? FormWindowState.Maximized : FormWindowState.Normal;
            }
        }
    }

    /// <summary>
    /// The window shows only the warning bar and no cells, where Excel's Protected View shows the
    /// workbook's content read-only.
    /// </summary>
    public class ProtectedWindow : Form, ProtectedViewWindow
    {
        public ProtectedWindow(ApplicationClass app, string fileName)
        {
            Text = System.IO.Path.GetFileName(fileName) + " [Protected View]";
            Size = new Size(700, 420);
            Label bar = new Label { Text = "PROTECTED VIEW: files from the Internet can contain viruses.", Dock = DockStyle.Top, Height = 32, BackColor = Color.FromArgb(255, 242, 157), TextAlign = ContentAlignment.MiddleLeft };
            Button enable = new Button { Text = "Enable Editing", Dock = DockStyle.Right, Width = 110 };
            enable.Click += delegate
            {
                Close();
                app.Workbooks.Open(fileName, null, null, null, null, null, null, null, null, null, null, null, null);
            };
            bar.Controls.Add(enable);
            Controls.Add(bar);
        }

        public string Caption { get { return Text; } }
    }
}
