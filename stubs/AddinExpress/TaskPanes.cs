// Stand-in for the add-in framework's Excel task panes (namespace AddinExpress.XL): the panes
// manager and its items, which make the pane class they name, and ADXExcelTaskPane, a form that
// floats over the stand-in Excel window and raises the framework's pane events.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.XL
{
    public delegate void ADXBeforeTaskPaneInstanceCreateEventHandler(object sender, ADXBeforeTaskPaneInstanceCreateEventArgs e);
    public delegate void ADXAfterTaskPaneShowEventHandler(object sender, ADXAfterTaskPaneShowEventArgs e);
    public delegate void ADXAfterTaskPaneHideEventHandler(object sender, ADXAfterTaskPaneHideEventArgs e);
    public delegate void ADXBeforeCellEditEventHandler(object sender, ADXBeforeCellEditEventArgs e);
    public delegate void ADXAfterCellEditEventHandler(object sender, ADXAfterCellEditEventArgs e);
    public delegate void ADXCloseButtonClickEventHandler(object sender, ADXCloseButtonClickEventArgs e);

    [Flags]
    public enum ADXExcelAllowedDropPositions { AllowDropNone = 0, AllowDropTop = 1, AllowDropBottom = 2, AllowDropLeft = 4, AllowDropRight = 8 }
    public enum ADXExcelTaskPanePosition { adxTaskPaneFloating, adxTaskPaneTop, adxTaskPaneBottom, adxTaskPaneLeft, adxTaskPaneRight }
    public enum ADXRegionBorderStyle { adxRegionBorderDefault, adxRegionBorderNone }

    public class ADXBeforeTaskPaneInstanceCreateEventArgs : EventArgs
    {
        public ADXExcelTaskPanesCollectionItem Item;
        public bool Cancel;
    }

    public class ADXAfterTaskPaneShowEventArgs : EventArgs
    {
    }

    public class ADXAfterTaskPaneHideEventArgs : EventArgs
    {
    }

    public class ADXBeforeCellEditEventArgs : EventArgs
    {
    }

    public class ADXAfterCellEditEventArgs : EventArgs
    {
    }

    public class ADXCloseButtonClickEventArgs : EventArgs
    {
    }

    public class ADXExcelTaskPanesManager : ADXComponent, IHostConnectable
    {
        public ADXExcelTaskPanesManager(IContainer container) : base(container)
        {
            Items = new ADXExcelTaskPanesCollection(this);
        }

        public event ADXBeforeTaskPaneInstanceCreateEventHandler ADXBeforeTaskPaneInstanceCreate;

        public ADXExcelTaskPanesCollection Items { get; private set; }
        internal ADXAddinModule Owner { get; private set; }

        public void SetOwner(ADXAddinModule owner)
        {
            Owner = owner;
        }

        // Makes each item's pane automatically, unless the add-in cancels it.
        void IHostConnectable.Connect(ADXAddinModule module, Excel.ApplicationClass app)
        {
            foreach (ADXExcelTaskPanesCollectionItem item in Items)
            {
                ADXBeforeTaskPaneInstanceCreateEventArgs e = new ADXBeforeTaskPaneInstanceCreateEventArgs { Item = item };
                if (ADXBeforeTaskPaneInstanceCreate != null)
                    ADXBeforeTaskPaneInstanceCreate(this, e);
                if (!e.Cancel && item.TaskPaneInstance == null)
                    item.CreateTaskPane();
            }
        }

        void IHostConnectable.Disconnect()
        {
            foreach (ADXExcelTaskPanesCollectionItem item in Items)
            {
                if (item.TaskPaneInstance != null)
                    item.TaskPaneInstance.Dispose();
                item.TaskPaneInstance = null;
            }
        }
    }

    public class ADXExcelTaskPanesCollection : Collection<ADXExcelTaskPanesCollectionItem>
    {
        private readonly ADXExcelTaskPanesManager manager;

        internal ADXExcelTaskPanesCollection(ADXExcelTaskPanesManager manager)
        {
            this.manager = manager;
        }

        protected override void InsertItem(int index, ADXExcelTaskPanesCollectionItem item)
        {
            item.Manager = manager;
            base.InsertItem(index, item);
        }
    }

    public class ADXExcelTaskPanesCollectionItem : ADXComponent
    {
        public ADXExcelTaskPanesCollectionItem(IContainer container) : base(container)
        {
        }

        public ADXExcelAllowedDropPositions AllowedDropPositions { get; set; }
        public bool AlwaysShowHeader { get; set; }
        public bool CloseButton { get; set; }
        public bool IsDragDropAllowed { get; set; }
        public bool IsHiddenStateAllowed { get; set; }
        public ADXExcelTaskPanePosition Position { get; set; }
        public ADXRegionBorderStyle RegionBorder { get; set; }
        public bool RestoreFromMinimizedState { get; set; }
        public string TaskPaneClassName { get; set; }
        public bool UseOfficeThemeForBackground { get; set; }
        public ADXExcelTaskPane TaskPaneInstance { get; internal set; }
        internal ADXExcelTaskPanesManager Manager { get; set; }

        // Makes the pane class named by TaskPaneClassName, floating at the right of Excel's window.
        internal void CreateTaskPane()
        {
            Type type = Manager.Owner.GetType().Assembly.GetType(TaskPaneClassName, true);
            ADXExcelTaskPane pane = (ADXExcelTaskPane)Activator.CreateInstance(type);
            Form excel = ((Excel.ApplicationClass)Manager.Owner.HostApplication).MainWindow;
            pane.Owner = excel;
            // The item's Position, AllowedDropPositions and other layout settings are ignored in
            // this stub. The pane always floats near the right edge of Excel's main window. In
            // Add-in Express, the pane is embedded in the Excel window region that Position names.
            pane.Location = new Point(excel.Right - pane.Width - 20, excel.Top + 160);
            TaskPaneInstance = pane;
        }
    }

    public class ADXExcelTaskPane : Form
    {
        private readonly Panel splitter = new Panel { Dock = DockStyle.Left, Width = 5, Cursor = Cursors.SizeWE };
        private int dragStartX;
        private bool dragging;

        public ADXExcelTaskPane()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Controls.Add(splitter);
            splitter.MouseDown += delegate(object sender, MouseEventArgs e) { dragging = true; dragStartX = e.X; };
            splitter.MouseUp += delegate { dragging = false; };
            splitter.MouseMove += SplitterMouseMove;
            if (ADXAddinModule.CurrentInstance != null)
                ExcelAppObj = ADXAddinModule.CurrentInstance.HostApplication;
            Excel.ApplicationClass app = ExcelAppObj as Excel.ApplicationClass;
            if (app != null)
            {
                app.CellEditBegin += OnCellEditBegin;
                app.CellEditEnd += OnCellEditEnd;
            }
        }

        public delegate void ADXSplitterMoveEventHandler(object sender, ADXSplitterMoveEventArgs e);

        public class ADXSplitterMoveEventArgs : EventArgs
        {
            public Size NewRegionSize;
            public bool Cancel;
        }

        public event ADXAfterTaskPaneShowEventHandler ADXAfterTaskPaneShow;
        public event ADXAfterTaskPaneHideEventHandler ADXAfterTaskPaneHide;
        public event ADXBeforeCellEditEventHandler ADXBeforeCellEdit;
        public event ADXAfterCellEditEventHandler ADXAfterCellEdit;
        public event ADXCloseButtonClickEventHandler ADXCloseButtonClick;
        public event ADXSplitterMoveEventHandler ADXSplitterMove;

        public object ExcelAppObj { get; set; }

        public bool Active
        {
            get { return Form.ActiveForm == this; }
        }

        // A pane is hidden, not destroyed, when it is closed.
        public new void Close()
        {
            Hide();
        }

        protected override void OnLoad(EventArgs e)
        {
            splitter.SendToBack();
            base.OnLoad(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                if (ADXCloseButtonClick != null)
                    ADXCloseButtonClick(this, new ADXCloseButtonClickEventArgs());
                Hide();
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible && ADXAfterTaskPaneShow != null)
                ADXAfterTaskPaneShow(this, new ADXAfterTaskPaneShowEventArgs());
            else if (!Visible && !Disposing && ADXAfterTaskPaneHide != null)
                ADXAfterTaskPaneHide(this, new ADXAfterTaskPaneHideEventArgs());
        }

        protected override void Dispose(bool disposing)
        {
            Excel.ApplicationClass app = ExcelAppObj as Excel.ApplicationClass;
            if (disposing && app != null)
            {
                app.CellEditBegin -= OnCellEditBegin;
                app.CellEditEnd -= OnCellEditEnd;
            }
            base.Dispose(disposing);
        }

        // Dragging the left edge asks the add-in first; a cancel keeps the old width.
        private void SplitterMouseMove(object sender, MouseEventArgs e)
        {
            if (!dragging || e.X == dragStartX)
                return;
            int width = Width - (e.X - dragStartX);
            ADXSplitterMoveEventArgs args = new ADXSplitterMoveEventArgs { NewRegionSize = new Size(width, Height) };
            if (ADXSplitterMove != null)
                ADXSplitterMove(this, args);
            if (!args.Cancel)
                SetBounds(Right - width, Top, width, Height);
        }

        private void OnCellEditBegin()
        {
            if (ADXBeforeCellEdit != null)
                ADXBeforeCellEdit(this, new ADXBeforeCellEditEventArgs());
        }

        private void OnCellEditEnd()
        {
            if (ADXAfterCellEdit != null)
                ADXAfterCellEdit(this, new ADXAfterCellEditEventArgs());
        }
    }
}
