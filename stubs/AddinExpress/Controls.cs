// Stand-in for the add-in framework's ribbon, command-bar and application-event components
// (namespace AddinExpress.MSO): each shows itself in the stand-in Excel window, or listens to
// the stand-in Excel application, once the module is connected to the host.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXClick_EventHandler(object sender);
    public delegate void ADXHostActiveObject_EventHandler(object sender, object hostObj);
    public delegate void ADXHostBeforeAction_EventHandler(object sender, ADXHostBeforeActionEventArgs e);
    public delegate void ADXHostWindow_EventHandler(object sender, object hostObj, object window);
    public delegate void ADXExcelProtectedViewWindowActivate_EventHandler(object sender, object protectedViewWindow);

    [Flags]
    public enum ADXRibbons { msrNone = 0, msrExcelWorkbook = 1 }
    public enum ADXRibbonXControlSize { adxRibbonXControlSizeRegular, adxRibbonXControlSizeLarge }
    public enum ADXMsoButtonState { adxMsoButtonUp = 0, adxMsoButtonDown = -1 }
    public enum ADXMsoButtonStyle { adxMsoButtonAutomatic = 0, adxMsoButtonIcon = 1, adxMsoButtonCaption = 2, adxMsoButtonIconAndCaption = 3 }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }

    public class ADXHostBeforeActionEventArgs : EventArgs
    {
        public object HostObject;
        public bool Cancel;
    }

    public class ADXControlCollection : Collection<Component>
    {
    }

    public class ADXComponent : Component
    {
        public ADXComponent(IContainer container)
        {
            if (container != null)
                container.Add(this);
        }
    }

    public class ADXRibbonTab : ADXComponent, IHostConnectable
    {
        private TabPage page;

        public ADXRibbonTab(IContainer container) : base(container)
        {
            Controls = new ADXControlCollection();
        }

        public string Caption { get; set; }
        public string Id { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public bool Shared { get; set; }
        public ADXControlCollection Controls { get; private set; }

        /// <summary>
        /// Ribbons and Shared are not read here, so the tab is added to the window's tab strip
        /// whatever Ribbons holds; the add-in framework shows a tab only in the ribbons its Ribbons
        /// flags name.
        /// </summary>
        void IHostConnectable.Connect(ADXAddinModule module, Excel.ApplicationClass app)
        {
            page = new TabPage(Caption);
            FlowLayoutPanel groups = new FlowLayoutPanel { Dock = DockStyle.Fill };
            foreach (ADXRibbonGroup group in Controls)
            {
                groups.Controls.Add(group.CreateControl());
            }
            page.Controls.Add(groups);
            app.MainWindow.Ribbon.TabPages.Add(page);
        }

        void IHostConnectable.Disconnect()
        {
            if (page != null)
                page.Dispose();
            page = null;
        }
    }

    public class ADXRibbonGroup : ADXComponent
    {
        public ADXRibbonGroup(IContainer container) : base(container)
        {
            Controls = new ADXControlCollection();
        }

        public string Caption { get; set; }
        public string Id { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public bool Shared { get; set; }
        public ADXControlCollection Controls { get; private set; }

        internal Control CreateControl()
        {
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Fill };
            foreach (ADXRibbonButton button in Controls)
            {
                buttons.Controls.Add(button.CreateControl());
            }
            GroupBox box = new GroupBox { Text = Caption, Size = new Size(150, 105) };
            box.Controls.Add(buttons);
            return box;
        }
    }

    public class ADXRibbonButton : ADXComponent, IRibbonControl
    {
        private Button button;
        private bool enabled = true;
        private bool pressed;

        public ADXRibbonButton(IContainer container) : base(container)
        {
        }

        public event ADXRibbonOnAction_EventHandler OnClick;

        public string Caption { get; set; }
        public string Id { get; set; }
        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXRibbons Ribbons { get; set; }
        public string ScreenTip { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public object Context { get { return button == null ? null : button.FindForm(); } }
        public string Tag { get { return string.Empty; } }
        public bool Enabled { get { return enabled; } set { enabled = value; UpdateControl(); } }
        public bool Pressed { get { return pressed; } set { pressed = value; UpdateControl(); } }

        internal Control CreateControl()
        {
            // A null ImageList throws here, unlike the add-in framework, which shows a ribbon
            // button that has no image.
            button = new Button { Text = Caption, Image = ImageList.Images[Image], TextImageRelation = TextImageRelation.ImageAboveText, Size = new System.Drawing.Size(120, 70) };
            new ToolTip().SetToolTip(button, ScreenTip);
            // The click passes the stored Pressed value unchanged, and Pressed changes only when
            // code sets it; a toggle button in the Office ribbon flips its state on a click and
            // reports the new state.
            button.Click += delegate
            {
                if (OnClick != null)
                    OnClick(this, this, pressed);
            };
            UpdateControl();
            return button;
        }

        private void UpdateControl()
        {
            if (button == null)
                return;
            button.Enabled = enabled;
            button.BackColor = pressed ? SystemColors.ControlDark : SystemColors.Control;
        }
    }

    public class ADXCommandBar : ADXComponent, IHostConnectable
    {
        public ADXCommandBar(IContainer container) : base(container)
        {
            Controls = new ADXControlCollection();
        }

        public string CommandBarName { get; set; }
        public string CommandBarTag { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }
        public int UpdateCounter { get; set; }
        public ADXControlCollection Controls { get; private set; }

        void IHostConnectable.Connect(ADXAddinModule module, Excel.ApplicationClass app)
        {
            // "Worksheet Menu Bar" is Excel's own menu; any other name is a toolbar of its own.
            bool menu = CommandBarName == "Worksheet Menu Bar";
            ToolStrip strip = menu ? app.MainWindow.MenuBar : new ToolStrip { Text = CommandBarName };
            foreach (ADXCommandBarControl control in Controls)
            {
                strip.Items.Add(control.CreateItem(menu));
            }
            if (!menu)
                app.MainWindow.CommandBars.Join(strip);
        }

        void IHostConnectable.Disconnect()
        {
            foreach (ADXCommandBarControl control in Controls)
            {
                control.RemoveItem();
            }
        }
    }

    public abstract class ADXCommandBarControl : ADXComponent
    {
        protected ToolStripItem item;
        private bool enabled = true;

        protected ADXCommandBarControl(IContainer container) : base(container)
        {
        }

        public string Caption { get; set; }
        public string ControlTag { get; set; }
        public int UpdateCounter { get; set; }
        public bool Enabled { get { return enabled; } set { enabled = value; UpdateItem(); } }

        internal abstract ToolStripItem CreateItem(bool inMenu);

        internal virtual void RemoveItem()
        {
            if (item != null)
                item.Dispose();
            item = null;
        }

        protected virtual void UpdateItem()
        {
            if (item != null)
                item.Enabled = enabled;
        }
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXCommandBarPopup(IContainer container) : base(container)
        {
            Controls = new ADXControlCollection();
        }

        public ADXControlCollection Controls { get; private set; }

        internal override ToolStripItem CreateItem(bool inMenu)
        {
            ToolStripDropDownItem popup = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem(Caption) : new ToolStripDropDownButton(Caption);
            foreach (ADXCommandBarControl control in Controls)
            {
                popup.DropDownItems.Add(control.CreateItem(true));
            }
            item = popup;
            UpdateItem();
            return item;
        }

        internal override void RemoveItem()
        {
            foreach (ADXCommandBarControl control in Controls)
            {
                control.RemoveItem();
            }
            base.RemoveItem();
        }
    }

    public class ADXCommandBarButton : ADXCommandBarControl
    {
        private ADXMsoButtonState state;

        public ADXCommandBarButton(IContainer container) : base(container)
        {
        }

        public event ADXClick_EventHandler Click;

        public int Image { get; set; }
        public ImageList ImageList { get; set; }
        public Color ImageTransparentColor { get; set; }
        public ADXMsoButtonStyle Style { get; set; }
        public string TooltipText { get; set; }
        public ADXMsoButtonState State { get { return state; } set { state = value; UpdateItem(); } }

        /// <summary>
        /// Style and ImageTransparentColor are not read in this stub, so a toolbar button always
        /// shows the image alone. The add-in framework also draws the caption for the caption
        /// styles and makes ImageTransparentColor transparent in the image.
        /// </summary>
        internal override ToolStripItem CreateItem(bool inMenu)
        {
            // Automatic style: the image alone on a toolbar, image and caption in a menu.
            item = inMenu ? (ToolStripItem)new ToolStripMenuItem(Caption) : new ToolStripButton(Caption) { DisplayStyle = ToolStripItemDisplayStyle.Image };
            item.Image = ImageList.Images[Image];
            item.ToolTipText = TooltipText ?? Caption;
            item.Click += delegate
            {
                if (Click != null)
                    Click(this);
            };
            UpdateItem();
            return item;
        }

        protected override void UpdateItem()
        {
            base.UpdateItem();
            if (item is ToolStripButton)
                ((ToolStripButton)item).Checked = state == ADXMsoButtonState.adxMsoButtonDown;
            else if (item is ToolStripMenuItem)
                ((ToolStripMenuItem)item).Checked = state == ADXMsoButtonState.adxMsoButtonDown;
        }
    }

    // Raises the add-in's handlers from the stand-in Excel application's events.
    public class ADXExcelAppEvents : ADXComponent, IHostConnectable
    {
        private Excel.ApplicationClass app;

        public ADXExcelAppEvents(IContainer container) : base(container)
        {
        }

        public event ADXHostActiveObject_EventHandler SheetDeactivate;
        public event ADXHostBeforeAction_EventHandler WorkbookBeforeClose;
        public event ADXHostWindow_EventHandler WindowResize;
        public event ADXHostWindow_EventHandler WindowActivate;
        public event ADXHostWindow_EventHandler WindowDeactivate;
        public event ADXExcelProtectedViewWindowActivate_EventHandler ProtectedViewWindowActivate;

        void IHostConnectable.Connect(ADXAddinModule module, Excel.ApplicationClass host)
        {
            app = host;
            app.SheetDeactivate += OnSheetDeactivate;
            app.WorkbookBeforeClose += OnWorkbookBeforeClose;
            app.WindowResize += OnWindowResize;
            app.WindowActivate += OnWindowActivate;
            app.WindowDeactivate += OnWindowDeactivate;
            app.ProtectedViewWindowActivate += OnProtectedViewWindowActivate;
        }

        void IHostConnectable.Disconnect()
        {
            app.SheetDeactivate -= OnSheetDeactivate;
            app.WorkbookBeforeClose -= OnWorkbookBeforeClose;
            app.WindowResize -= OnWindowResize;
            app.WindowActivate -= OnWindowActivate;
            app.WindowDeactivate -= OnWindowDeactivate;
            app.ProtectedViewWindowActivate -= OnProtectedViewWindowActivate;
        }

        private void OnSheetDeactivate(object sheet)
        {
            if (SheetDeactivate != null)
                SheetDeactivate(this, sheet);
        }

        private void OnWorkbookBeforeClose(Excel.Workbook workbook, ref bool cancel)
        {
            ADXHostBeforeActionEventArgs e = new ADXHostBeforeActionEventArgs { HostObject = workbook, Cancel = cancel };
            if (WorkbookBeforeClose != null)
                WorkbookBeforeClose(this, e);
            cancel = e.Cancel;
        }

        private void OnWindowResize(Excel.Workbook workbook, Excel.Window window)
        {
            if (WindowResize != null)
                WindowResize(this, workbook, window);
        }

        private void OnWindowActivate(Excel.Workbook workbook, Excel.Window window)
        {
            if (WindowActivate != null)
                WindowActivate(this, workbook, window);
        }

        private void OnWindowDeactivate(Excel.Workbook workbook, Excel.Window window)
        {
            if (WindowDeactivate != null)
                WindowDeactivate(this, workbook, window);
        }

        private void OnProtectedViewWindowActivate(Excel.ProtectedViewWindow window)
        {
            if (ProtectedViewWindowActivate != null)
                ProtectedViewWindowActivate(this, window);
        }
    }
}
