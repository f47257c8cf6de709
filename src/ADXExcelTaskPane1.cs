/*
 * Builds an Excel task pane that lists the active workbook's references to other workbooks as a
 * tree and lets the user repair them. A click on Find links runs DoClick, which reads the
 * workbook's link sources and runs ShowLinks in a progress dialog. ShowLinks scans every formula
 * on every worksheet, FindReferences turns each match into a SearchResult in the shared references
 * list, and FillTreeListFindLinks groups the results under a Broken Links or Valid Links root by
 * disk, folder, workbook, sheet and cell. Edits made in the tree editor or through the per-row
 * action button go through SetNewNodeValue, which calls ChangeLink or UpdateLink, or rewrites
 * single formulas. Disk, folder, workbook and sheet changes that reach Excel end in a rescan
 * through DoClick, which rebuilds the tree, and every cell node keeps its index into references as
 * its Tag.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using AddinExpress.AddIns;
using AddinExpress.AddIns.Common;
using AddinExpress.AddIns.Common.XL;
using AddinExpress.AddIns.Templates;
using AddinExpress.MSO;
using AddinExpress.XL;
using DevExpress.Skins;
using DevExpress.UserSkins;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Handler;
using DevExpress.XtraTreeList.Nodes;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.xlFindBrokenLinks
{
    public partial class ADXExcelTaskPane1 : ADXExcelTaskPane
    {
        /// <summary>
        /// Holds the value assigned through the AddIn setter; the AddIn getter returns
        /// AddinModule.CurrentInstance and does not read this field.
        /// </summary>
        private AddinModule FAddin = null;

        /// <summary>
        /// Reads always return AddinModule.CurrentInstance, so the registry, skin and command-bar
        /// calls in this pane work even if nothing was assigned to the setter.
        /// </summary>
        public AddinModule AddIn
        {
            get
            {
                return AddinModule.CurrentInstance;
            }
            set
            {
                FAddin = value;
            }
        }

        #region Struct, Structs

        /// <summary>
        /// Output slot of FindCellAddress. Address is the cell text read after a '!', and
        /// PositionEnd is the index of the first character past it, or the formula length when the
        /// address runs to the end. The only instance is the cellAddress field, so callers read it
        /// right after each call.
        /// </summary>
        public struct CellAddress  //структура для записи найденых ссылок на ячейки
        {
            public string Address;
            public int PositionEnd;

            public CellAddress(string Address, int PositionEnd)
            {
                this.Address = Address;
                this.PositionEnd = PositionEnd;
            }
        }

        /// <summary>
        /// One open workbook other than the scanned one, filled by GetWorkbookNames from
        /// Workbook.Path and Workbook.Name. WbPath has no trailing separator, so IsWorkbookOpen
        /// appends one before it uses the path.
        /// </summary>
        public struct WorkbookName //структура для записи названий открытых книг
        {
            public string WbPath;   // путь к открытой книге
            public string WbName;   // имя к открытой книги

            public WorkbookName(string WbPath, string WbName)
            {
                this.WbPath = WbPath;
                this.WbName = WbName;
            }

        }

        // ReSharper disable once MemberCanBePrivate.Global
        public class WorkbookNames : ArrayList
        {
            /// <summary>
            /// The cast unboxes a copy of the stored struct, so setting a field on the returned
            /// value leaves the list unchanged; assign a whole element instead.
            /// </summary>
            public new WorkbookName this[int index]
            {
                get
                {
                    return ((WorkbookName)base[index]);
                }
                set
                {
                    base[index] = value;
                }
            }

            /// <summary>
            /// Same as Add; GetWorkbookNames calls Add directly with the same struct.
            /// </summary>
            public void AddResult(WorkbookName value)
            {
                Add(value);
            }
        }
  
        // ReSharper disable once MemberCanBePrivate.Global
        public struct SearchResult  // Структура для результатов поиска
        {
            /// <summary>
            /// The disk and folder fields are either split from the source path by GetDiskAndDir,
            /// e.g. C: and \Data\, or the placeholders [No Location] and [No Folder] when the
            /// source path is empty.
            /// </summary>
            public string ReferenseDisk;  // Расположение диска файла
            public string ReferenseDir;   // Расположение директории файла
            public string ReferenseWorkBook;  // книга, на которую ссылаемся
            public string ReferenseSheet;     // лист, на который ссылаемся
            public string ReferenseCell;      // ячейка, на которую ссылаемся

            /// <summary>
            /// Relative A1 address such as B7, as returned by get_Address(false, false);
            /// ChangeReference passes it to get_Range to find the cell again.
            /// </summary>
            public string AddressCell; // ячейка, в которой найдена ссылка
            public string SheetName;   // лист, в котором найдена ссылка
            /// <summary>
            /// 1-based number of this match among the source's matches in the cell's formula.
            /// ChangeReference counts again from the start of the formula to reach the same match.
            /// </summary>
            public int Occurrence;
            /// <summary>
            /// LinkInfo result for the source, compared with XlLinkStatus values, or -1 on Excel
            /// versions before 2003. FillTreeListFindLinks chooses the Broken Links or Valid Links
            /// root from it.
            /// </summary>
            public int LinkStatus;

            public SearchResult(string ReferenseDisk,
                                string ReferenseDir, 
                                string ReferenseWorkBook,
                                string ReferenseSheet,  
                                string ReferenseCell,
                                string AddressCell, 
                                string SheetName, 
                                int Occurrence,
                                int LinkStatus)
            {
                this.ReferenseDisk = ReferenseDisk;
                this.ReferenseDir = ReferenseDir;
                this.ReferenseWorkBook = ReferenseWorkBook;
                this.ReferenseSheet = ReferenseSheet;
                this.ReferenseCell = ReferenseCell;
                this.AddressCell = AddressCell;
                this.SheetName = SheetName;
                this.Occurrence = Occurrence;
                this.LinkStatus = LinkStatus;
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public class SearchResults : ArrayList
        {
            /// <summary>
            /// Returns a copy of the stored struct. This is why SetNewNodeValue and
            /// ChangeSheetValue build a new SearchResult and swap it in with RemoveAt and Insert at
            /// the same index, which keeps the cell nodes' Tag indexes valid.
            /// </summary>
            public new SearchResult this[int index]
            {
                get
                {
                    return (SearchResult)base[index];
                }
                set
                {
                    base[index] = value;
                }
            }

            public void AddResult(SearchResult value)
            {
                Add(value);
            }
        }
        #endregion

        #region Structures for external links

        /// <summary>
        /// One entry from the workbook's LinkSources list. LinkPath keeps everything up to and
        /// including the last backslash, LinkName keeps the rest, and LinkInfoStatus holds the
        /// LinkInfo result or -1.
        /// </summary>
        public struct LinkSource
        {
            public string LinkPath;
            public string LinkName;
            public int LinkInfoStatus;

            public LinkSource(string LinkPath, string LinkName, int LinkInfoStatus)
            {
                this.LinkPath = LinkPath;
                this.LinkName = LinkName;
                this.LinkInfoStatus = LinkInfoStatus;
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public class LinkSources : ArrayList
        {
            /// <summary>
            /// As with the other list wrappers, the getter returns a copy of the stored struct.
            /// </summary>
            public new LinkSource this[int index]
            {
                get
                {
                    return (LinkSource)base[index];
                }
                set
                {
                    base[index] = value;
                }
            }

            public void AddResult(LinkSource value)
            {
                Add(value);
            }
        }

        #endregion Structures for external links

        #region ProgressDataObject
        /// <summary>
        /// Pairs an arbitrary tag object with a maximum value.
        /// </summary>
        public class ProgressDataObject
        {
            // ReSharper disable once NotAccessedField.Global
            public object ATag;
            public int MaxValue;

            public ProgressDataObject(object ATag, int MaxValue)
            {
                this.ATag = ATag;
                this.MaxValue = MaxValue;
            }
        }

        #endregion ProgressDataObject

        /// <summary>
        /// Filled in scan order by FindReferences and read by FillTreeListFindLinks. Each cell
        /// node's Tag is an index into this list, so entries are replaced in place and never
        /// reordered while the tree is shown. ShowLinks clears it before every scan.
        /// </summary>
        private SearchResults references = new SearchResults();     // массив найденых ссылок
        /// <summary>
        /// Set by DoClick before the scan. ChangeWorkbookValue, ChangeSheetValue and
        /// ChangeReference look the workbook up by this name in Workbooks, so their changes go to
        /// the scanned workbook and not to whichever one is active.
        /// </summary>
        public string currentWorkbookName = string.Empty;    // имя книги для которой запущен процесс

        /// <summary>
        /// Milliseconds since system start; tickStart and tickStop are public fields that hold two
        /// such readings.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetTickCount", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern Int32 GetTickCount();
        public int tickStop;
        public int tickStart;

        /// <summary>
        /// Used by EnableControl to switch input on or off for a window at the Win32 level, without
        /// changing the control's Enabled property.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "EnableWindow")]
        internal static extern Boolean EnableWindow(IntPtr hWnd, bool bEnable);

        /// <summary>
        /// Returns -1 (INVALID_FILE_ATTRIBUTES) when the path cannot be queried. CustomDrawNodeCell
        /// treats that as a missing path, even after Directory.Exists or File.Exists returned true.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetFileAttributes", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int GetFileAttributes(string lpFileName);

        /// <summary>
        /// GetDC, ReleaseDC and GetDeviceCaps together read the screen's logical DPI in
        /// PixelsPerInch.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetDC")]
        internal static extern IntPtr GetDC(IntPtr ptr);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        internal static extern int GetDeviceCaps(IntPtr hdc, int DeviceCapIndex);

        [DllImport("user32.dll", EntryPoint = "FindWindowA")]
        public static extern IntPtr FindWindowA(string sClassName, long sAppName);

        [DllImport("user32", EntryPoint = "SetForegroundWindow", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool SetForegroundWindow(IntPtr hwnd);

        // ReSharper disable once InconsistentNaming
        public enum DeviceCap
        {
            /// <summary>
            /// Index values for GetDeviceCaps as defined by GDI; the code shown reads only
            /// LOGPIXELSY.
            /// </summary>
            DRIVERVERSION = 0,
            TECHNOLOGY = 2,
            HORZSIZE = 4,
            VERTSIZE = 6,
            HORZRES = 8,
            VERTRES = 10,
            BITSPIXEL = 12,
            PLANES = 14,
            NUMBRUSHES = 16,
            NUMPENS = 18,
            NUMMARKERS = 20,
            NUMFONTS = 22,
            NUMCOLORS = 24,
            PDEVICESIZE = 26,
            CURVECAPS = 28,
            LINECAPS = 30,
            POLYGONALCAPS = 32,
            TEXTCAPS = 34,
            CLIPCAPS = 36,
            RASTERCAPS = 38,
            ASPECTX = 40,
            ASPECTY = 42,
            ASPECTXY = 44,
            SHADEBLENDCAPS = 45,
            LOGPIXELSX = 88,
            LOGPIXELSY = 90,
            SIZEPALETTE = 104,
            NUMRESERVED = 106,
            COLORRES = 108,
            PHYSICALWIDTH = 110,
            PHYSICALHEIGHT = 111,
            PHYSICALOFFSETX = 112,
            PHYSICALOFFSETY = 113,
            SCALINGFACTORX = 114,
            SCALINGFACTORY = 115,
            VREFRESH = 116,
            DESKTOPVERTRES = 117,
            DESKTOPHORZRES = 118,
            BLTALIGNMENT = 119
        }

        /// <summary>
        /// Vertical logical pixels per inch of the pane's device context. It is read once and
        /// cached in fPixelsPerInch, where 0 means not read yet. 96 is the standard value, so the
        /// Load handler changes the layout only above it.
        /// </summary>
        internal int PixelsPerInch
        {
            get
            {
                if (fPixelsPerInch == 0)
                {
                    // The device context is released right after the single GetDeviceCaps call, so
                    // every GetDC has a matching ReleaseDC.
                    IntPtr hdc = GetDC(Handle);
                    fPixelsPerInch = GetDeviceCaps(hdc, (int)DeviceCap.LOGPIXELSY);
                    ReleaseDC(Handle, hdc);
                }
                return fPixelsPerInch;
            }
        }

        /// <summary>
        /// WM_MOUSEWHEEL (0x020A) sent to the pane window gets a zero result and returns early, so
        /// the base class never handles wheel messages addressed to the pane; all other messages go
        /// to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x020A)
            {
                m.Result = IntPtr.Zero;
                return;
            }
            base.WndProc(ref m);
        }
        #region Registry Save Load
        /// <summary>
        /// Hands the Broken only check box state to an adxRegistry bound to the add-in's registry
        /// key. This runs when the pane hides, and RegistryLoad reads the value back in the
        /// constructor.
        /// </summary>
        private void RegistrySave()
        {
            adxRegistry aReg = new adxRegistry(AddIn.RegistryKey);
            aReg.chEdit1 = chEdit1.Checked;
        }
        private void RegistryLoad()
        {
            adxRegistry aReg = new adxRegistry(AddIn.RegistryKey);
            chEdit1.Checked = aReg.chEdit1;
        }
        #endregion

        /// <summary>
        /// Walks the control tree recursively. Each control that already has a window handle is
        /// switched with EnableWindow; a control without a handle is skipped, but its children are
        /// still visited. simpleButton1.Enabled is set again on every recursive call. The cell-edit
        /// handlers use this to block the pane while Excel is editing a cell.
        /// </summary>
        internal void EnableControl(Control control, bool enabled)
        {
            simpleButton1.Enabled = enabled;
            if (control.IsHandleCreated)
            {
                EnableWindow(control.Handle, enabled);
            }
            if (control.Controls.Count > 0)
            {
                foreach (Control childControl in control.Controls)
                {
                    EnableControl(childControl, enabled);
                }
            }
        }

        #region ToolTips
        /// <summary>
        /// The three tool tips are created in the ADXAfterTaskPaneShow handler, so these toggles
        /// need the pane to have been shown once; before that the fields are null.
        /// </summary>
        internal void ToolTipActivate1(bool active) 
        {
            toolTip1.Active = active;
        }
        internal void ToolTipActivate2(bool active) 
        {
            toolTip2.Active = active;
        }
        internal void ToolTipActivate3(bool active) 
        {
            toolTip3.Active = active;
        }
        #endregion ToolTips

        #region main funct and TreeList methods

        /// <summary>
        /// Hit test for a point in trFindLinks client coordinates, done by a new TreeListHandler on
        /// each call.
        /// </summary>
        public TreeListHitTest GetTreeListHitTest(Point mPos)
        {
            return new TreeListHandler(trFindLinks).GetHitTest(mPos);
        }
        #endregion

        #region ImageList Propertys
        /// <summary>
        /// Loads the button image strip from the embedded resources on first use and caches it.
        /// Excel 2013 exactly gets the alternative image, and every other version gets the standard
        /// one. The resource stream is left open, which GDI+ needs for the whole life of a Bitmap
        /// built from a stream.
        /// </summary>
        public Bitmap TreeImages
        {
            get
            {
                if (treeImages == null)
                {
                    Assembly me = System.Reflection.Assembly.GetExecutingAssembly();
                    Stream myStramTree;
                    if (adxExcelUtils.Application.appVersion == ExcelVersion.exvExcel2013)
                    {
                        myStramTree = me.GetManifestResourceStream("AddinExpress.AddIns.xlFindBrokenLinks.Resource.mFindBrokenLinksEbtn.png");
                    }
                    else
                    {
                        myStramTree = me.GetManifestResourceStream("AddinExpress.AddIns.xlFindBrokenLinks.Resource.FindBrokenLinksbtn.png");
                    }

                    treeImages = new Bitmap(myStramTree);
                }
                return treeImages;
            }
        }

        /// <summary>
        /// Disk image that PaintStateImage draws for level-1 nodes. StateImages2 and StateImages3
        /// do the same for folder (level 2) and workbook (level 3) nodes, and each is loaded once
        /// and then cached.
        /// </summary>
        public Bitmap StateImages1
        {
            get
            {
                if (stateImages1 == null)
                {
                    Assembly me = System.Reflection.Assembly.GetExecutingAssembly();
                    Stream myStram = me.GetManifestResourceStream("AddinExpress.AddIns.xlFindBrokenLinks.Resource.local.png");
                    stateImages1 = new Bitmap(myStram);
                }
                return stateImages1;
            }
        }
        public Bitmap StateImages2
        {
            get
            {
                if (stateImages2 == null)
                {
                    Assembly me = System.Reflection.Assembly.GetExecutingAssembly();
                    Stream myStram = me.GetManifestResourceStream("AddinExpress.AddIns.xlFindBrokenLinks.Resource.folderclose.png");
                    stateImages2 = new Bitmap(myStram);
                }
                return stateImages2;
            }
        }
        public Bitmap StateImages3
        {
            get
            {
                if (stateImages3 == null)
                {
                    Assembly me = System.Reflection.Assembly.GetExecutingAssembly();
                    Stream myStram = me.GetManifestResourceStream("AddinExpress.AddIns.xlFindBrokenLinks.Resource.workbook.png");
                    stateImages3 = new Bitmap(myStram);
                }
                return stateImages3;
            }
        }
        #endregion

        /// <summary>
        /// Handles the row action button. It finds the row under the mouse and opens a dialog
        /// chosen by the node level to pick a replacement disk, folder or workbook. It then fills
        /// editName and newName (plus newNameDisk and newNameDir for folders and files) and calls
        /// SetNewNodeValue(true). Levels 0, 4 and 5 match no case and do nothing.
        /// </summary>
        void OnTreeListButtonClick(object sender, EventArgs e)
        {
            Point prntPt = trFindLinks.PointToClient(Control.MousePosition);
            TreeListHitInfo hit = trFindLinks.CalcHitInfo(prntPt);
            // EditNode is shared state that SetNewNodeValue reads, so it must be set before that
            // call.
            EditNode = hit.Node;
            switch (EditNode.Level)
            {
                case 1: //disk
                    {
                        DialogSelectDisk DialogSelectDisks = new DialogSelectDisk();
                        if (DialogSelectDisks.ShowDialog() == DialogResult.OK)
                        {
                            editName = GetNodeValueToString(EditNode);
                            // The disk dialog's focused node carries the disk text in its Tag;
                            // SetNewNodeValue case 1 normalizes it further, for example adding the
                            // colon after a single letter.
                            newName = DialogSelectDisks.treeList1.FocusedNode.Tag.ToString();
                            SetNewNodeValue(true);
                        }
                        DialogSelectDisks.Dispose();
                        break;
                    }
                case 2: //dir
                    {
                        FolderBrowserDialog fbd = new FolderBrowserDialog();
                        fbd.ShowNewFolderButton = false;
                        fbd.Description = 
                              "Select the folder with the linked files";
                        // Disk text plus folder text, e.g. C: + \Data\ = C:\Data\, becomes the
                        // starting folder when that folder still exists.
                        if (Directory.Exists(GetNodeValueToString(EditNode.ParentNode) + GetNodeValueToString(EditNode)))
                        {
                            fbd.SelectedPath = GetNodeValueToString(EditNode.ParentNode) + GetNodeValueToString(EditNode);
                        }
                        if (fbd.ShowDialog() == DialogResult.OK)
                        {
                            string pathDisk = string.Empty;
                            string pathDir = string.Empty;
                            // FolderBrowserDialog paths have no trailing separator. C:\Data splits
                            // into disk C: and folder \Data, and the separator added below gives
                            // \Data\, the format the tree uses for folders.
                            GetDiskAndDir(ref pathDisk, ref pathDir, fbd.SelectedPath);

                            editName = GetNodeValueToString(EditNode);
                            newName = pathDir + Path.DirectorySeparatorChar;
                            newNameDisk = pathDisk;

                            SetNewNodeValue(true);
                        }
                        break;
                    }

                case 3: //file
                    {
                        // Only .xls and .xlsx files can be picked; SetNewNodeValue case 3 checks
                        // the extension again.
                        OpenFileDialog dlgWorkbook = new OpenFileDialog();
                        dlgWorkbook.AutoUpgradeEnabled = false;
                        dlgWorkbook.Multiselect = false;
                        dlgWorkbook.Filter = "Excel Files (*.xls;*.xlsx)|*.xls;*.xlsx";
                        dlgWorkbook.Title = "Change Source: " + GetNodeValueToString(EditNode);
                        if (Directory.Exists(GetNodeValueToString(EditNode.ParentNode.ParentNode) + GetNodeValueToString(EditNode.ParentNode)))
                        {
                            dlgWorkbook.InitialDirectory = GetNodeValueToString(EditNode.ParentNode.ParentNode) + GetNodeValueToString(EditNode.ParentNode);
                        }
                        if (dlgWorkbook.ShowDialog() == DialogResult.OK)
                        {
                            string pathDisk = string.Empty;
                            string pathDir = string.Empty;
                            FileInfo fileInfo = new FileInfo(dlgWorkbook.FileName);
                            // DirectoryName is the folder without the file. D:\New\Book1.xlsx
                            // gives disk D: and folder \New, so newNameDir becomes \New\ and
                            // newName becomes Book1.xlsx.
                            GetDiskAndDir(ref pathDisk, ref pathDir, fileInfo.DirectoryName);

                            editName = GetNodeValueToString(EditNode);                         
                            newName = fileInfo.Name;                         
                            newNameDir = pathDir + Path.DirectorySeparatorChar;                         
                            newNameDisk = pathDisk;                           

                            SetNewNodeValue(true);
                        }
                        break;
                    }
            }
        }
        #region Find Broken Links Trees' methods and events
        /// <summary>
        /// Writes the clicked bar item's caption into the first column of the focused node. Only
        /// the tree text changes; no link in the workbook is touched.
        /// </summary>
        private void CommonOpenItemClick(object sender, ItemClickEventArgs e)
        {
            trFindLinks.FocusedNode.SetValue(0, e.Item.Caption);
        }

        /// <summary>
        /// Sets the check box text colour for the current default skin name: dark grey with a
        /// bordered result tree and a 19-pixel header for Ixnenex_MetroXL, black for Ixnenex_Gray1,
        /// and white for every other skin. Refresh repaints the check box with the new colour.
        /// </summary>
        public void ApplyDefaultSkinStyle()
        {
            switch (DevExpress.LookAndFeel.UserLookAndFeel.Default.SkinName)
            {
                case "Ixnenex_MetroXL":
                    chEdit1.ForeColor = Color.FromArgb(55, 58, 61);
                    trFindLinks.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
                    trListHeader.Size = new Size(trListHeader.Size.Width, 19);
                    break;
                case "Ixnenex_Gray1":
                    chEdit1.ForeColor = Color.Black;
                    break;
                default:
                    chEdit1.ForeColor = Color.White;
                    break;
            }
            chEdit1.Refresh();
        }

        /// <summary>
        /// Each node gets its state image through PaintStateImage.
        /// </summary>
        private void trFindLinks_CustomDrawNodeImages(object sender, DevExpress.XtraTreeList.CustomDrawNodeImagesEventArgs e)
        {
            PaintStateImage(e.Node, e.StateRect, e.Graphics);
        }
        /// <summary>
        /// Draws the _bounds region of the level's image, centred in the state-image rectangle;
        /// nodes at levels 0, 4 and 5 get no image. Example: a 20x18 rectangle at (100,40) gives a
        /// target at (102,41), because (20-16)/2 = 2 and (18-16)/2 = 1.
        /// </summary>
        public void PaintStateImage(TreeListNode node, Rectangle rect, Graphics dc)
        {
            // _bounds serves both as the source region inside the bitmap and as the size of the
            // target rectangle.
            Rectangle _imageLocation = _bounds;
            Rectangle r = _imageLocation;
            // ReSharper disable once PossibleLossOfFraction
            r.X = rect.X + (rect.Width - _imageLocation.Width) / 2;
            // ReSharper disable once PossibleLossOfFraction
            r.Y = rect.Y + (rect.Height - _imageLocation.Height) / 2;
            if (node.Level == 1)
            {
                dc.DrawImage(StateImages1, r, _imageLocation, GraphicsUnit.Pixel);
            }
            if (node.Level == 2)
            {
                dc.DrawImage(StateImages2, r, _imageLocation, GraphicsUnit.Pixel);
            }
            if (node.Level == 3)
            {
                dc.DrawImage(StateImages3, r, _imageLocation, GraphicsUnit.Pixel);
            }
        }

        /// <summary>
        /// Source region inside the state bitmaps, starting as the top-left 16x16 pixels.
        /// </summary>
        private Rectangle _bounds = new Rectangle(0, 0, 16, 16);
        /// <summary>
        /// Centres the source region in paintRect when paintRect is larger than it. A 24x20
        /// paintRect gives X = (24-16)/2 = 4 and Y = (20-16)/2 = 2; smaller sides leave the offset
        /// unchanged.
        /// </summary>
        private void UpdateBounds1(Rectangle paintRect)
        {
            if (paintRect.Width > _bounds.Width)
            {
                _bounds.X = (paintRect.Width - _bounds.Width) / 2;
            }
            if (paintRect.Height > _bounds.Height)
            {
                _bounds.Y = (paintRect.Height - _bounds.Height) / 2;
            }
        }


        // ReSharper disable once UnusedParameter.Local
        private void trFindLinks_CustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
        {
            // Colours node text by level. Green marks a disk, folder or workbook listed as broken
            // whose path exists now, and red marks one that is missing. On Excel 2010 and earlier
            // the focused row gets a lighter shade (light green or pink). Levels 0 to 3 are also
            // drawn bold.
            switch (e.Node.Level)
            {
                case 0:
                    // One bold font is built from the first appearance font seen and reused for
                    // every later cell.
                    e.Appearance.Font = boldFont ?? (boldFont = new Font(e.Appearance.Font, FontStyle.Bold));
                    break;
                case 1:
                    // A disk is tested together with its first folder child, e.g. C: + \Data\; a
                    // disk node without children keeps the default colour.
                    if (e.Node.GetValue(0) != null)
                    {
                        if (e.Node.Nodes.Count > 0)
                        {
                            if (Directory.Exists(GetNodeValueToString(e.Node) + GetNodeValueToString(e.Node.Nodes[0])))
                            {
                                // GetFileAttributes is asked as well after Directory.Exists; -1
                                // from it paints the node red.
                                int result = GetFileAttributes(GetNodeValueToString(e.Node) + GetNodeValueToString(e.Node.Nodes[0]));
                                if (result != -1)
                                {
                                    // Green applies only under the Broken Links root; an existing
                                    // disk under Valid Links keeps the default colour.
                                    if (GetNodeValueToString(e.Node.ParentNode) == "Broken Links")
                                    {
                                        if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                                        {
                                            e.Appearance.ForeColor = e.Node.Focused ? Color.LightGreen : Color.Green;
                                        }
                                        else
                                        {
                                            e.Appearance.ForeColor = Color.Green;
                                        }
                                    }
                                }
                                else
                                {
                                  if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                                  {
                                      e.Appearance.ForeColor = e.Node.Focused ? Color.Pink : Color.Red;
                                  }
                                  else
                                  {
                                      e.Appearance.ForeColor = Color.Red;
                                  }
                                }
                            }
                            else
                            {
                                if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                                {
                                    e.Appearance.ForeColor = e.Node.Focused ? Color.Pink : Color.Red;
                                }
                                else
                                {
                                      e.Appearance.ForeColor = Color.Red;
                                }
                            }
                        }
                    }
                    e.Appearance.Font = boldFont ?? (boldFont = new Font(e.Appearance.Font, FontStyle.Bold));
                    break;

                case 2:
                    if (e.Node.GetValue(0) != null)
                    {
                        // A folder is tested with its disk text in front, e.g. C: + \Data\ =
                        // C:\Data\.
                        if (Directory.Exists(GetNodeValueToString(e.Node.ParentNode) + GetNodeValueToString(e.Node)))
                        {
                            int result = GetFileAttributes(GetNodeValueToString(e.Node.ParentNode) + GetNodeValueToString(e.Node));
                            if (result != -1)
                            {
                                if (GetNodeValueToString(e.Node.ParentNode.ParentNode) == "Broken Links")
                                {
                                    if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                                    {
                                         e.Appearance.ForeColor = e.Node.Focused ? Color.LightGreen : Color.Green;
                                    }
                                    else
                                    {
                                       e.Appearance.ForeColor = Color.Green;
                                 }
                                }
                            }
                            else
                            {
                                if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                                {
                                    e.Appearance.ForeColor = e.Node.Focused ? Color.Pink : Color.Red;
                                }
                                else
                                {
                                      e.Appearance.ForeColor = Color.Red;
                                }
                            }
                        }
                        else
                        {
                            if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                            {
                                e.Appearance.ForeColor = e.Node.Focused ? Color.Pink : Color.Red;
                            }
                            else
                            {
                                      e.Appearance.ForeColor = Color.Red;
                            }
                        }
                    }
                    e.Appearance.Font = boldFont ?? (boldFont = new Font(e.Appearance.Font, FontStyle.Bold));
                    break;

                case 3:
                    if (e.Node.GetValue(0) != null)
                    {
                        // The workbook path is disk + folder + file text, e.g. C: + \Data\ +
                        // Book1.xlsx.
                        if (File.Exists(GetNodeValueToString(e.Node.ParentNode.ParentNode) + GetNodeValueToString(e.Node.ParentNode) + GetNodeValueToString(e.Node)))
                        {
                            int result = GetFileAttributes(GetNodeValueToString(e.Node.ParentNode.ParentNode) + GetNodeValueToString(e.Node.ParentNode) + GetNodeValueToString(e.Node));
                            if (result != -1)
                            {
                                // Tag holds the LinkStatus of the reference that created this
                                // node. A file that exists now but was reported as MissingFile or
                                // MissingSheet turns green; other statuses are drawn black, on
                                // Excel 2010 and earlier only.
                                if (e.Node.Tag != null)
                                {
                                    if ((int)e.Node.Tag == (int)Excel.XlLinkStatus.xlLinkStatusMissingFile || (int)e.Node.Tag == (int)Excel.XlLinkStatus.xlLinkStatusMissingSheet)
                                    {
                                        if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                                        {
                                            e.Appearance.ForeColor = e.Node.Focused ? Color.LightGreen : Color.Green;
                                        }
                                        else
                                        {
                                            e.Appearance.ForeColor = Color.Green;
                                        }
                                    }
                                    else
                                    {
                                        if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                                        {
                                            e.Appearance.ForeColor = e.Node.Focused ? Color.White : Color.Black;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                                {
                                    e.Appearance.ForeColor = e.Node.Focused ? Color.Pink : Color.Red;
                                }
                                else
                                {
                                      e.Appearance.ForeColor = Color.Red;
                                }
                            }
                        }
                        else
                        {
                            if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                            {
                                e.Appearance.ForeColor = e.Node.Focused ? Color.Pink : Color.Red;
                            }
                            else
                            {
                                      e.Appearance.ForeColor = Color.Red;
                            }
                        }
                    }
                    else
                    {
                        if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                        {
                            e.Appearance.ForeColor = e.Node.Focused ? Color.White : Color.Black;
                        }
                    }
                    e.Appearance.Font = boldFont ?? (boldFont = new Font(e.Appearance.Font, FontStyle.Bold));
                    break;

                case 4:
                    // Sheets and cells are judged only by their root, without touching the file
                    // system: everything under Broken Links is drawn red.
                    if (e.Node.RootNode.GetValue(0) != null)
                    {
                        if (GetNodeValueToString(e.Node.RootNode) == "Broken Links")
                        {
                            if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                            {
                                e.Appearance.ForeColor = e.Node.Focused ? Color.Pink : Color.Red;
                            }
                            else
                            {
                                e.Appearance.ForeColor = Color.Red;
                            }
                        }
                    }
                    break;

                case 5:
                    // Cell rows are coloured only while references holds results.
                    if (references.Count > 0)
                    {
                        if (e.Node.RootNode.GetValue(0) != null)
                        {
                            if (GetNodeValueToString(e.Node.RootNode) == "Broken Links")
                            {
                                if (adxExcelUtils.Application.appVersion <= ExcelVersion.exvExcel2010)
                                {
                                    e.Appearance.ForeColor = e.Node.Focused ? Color.Pink : Color.Red;
                                }
                                else
                                {
                                    e.Appearance.ForeColor = Color.Red;
                                }
                            }
                        }
                    }
                    break;

            }

            // In the Action column, TreeListButton paints its own button into the cell.
            if (e.Column.FieldName == "Action")
            {
                treeButton.Paint(e.Node, e.Bounds, e.Graphics);
            }

            // The border colour follows the Office colour scheme, but the test for Excel versions
            // after 2010 runs last and overrides it with one grey.
            Color borderLine = Color.FromArgb(210, 225, 242);//Blue
            if (AddinExpress.MSO.ADXAddinModule.CurrentInstance.OfficeColorScheme == OfficeColorScheme.msoSchemeSilver)
                borderLine = Color.FromArgb(234, 233, 225);
            if (AddinExpress.MSO.ADXAddinModule.CurrentInstance.OfficeColorScheme == OfficeColorScheme.msoSchemeBlack)
                borderLine = Color.FromArgb(208, 215, 229);
            if (adxExcelUtils.Application.appVersion > ExcelVersion.exvExcel2010)
                borderLine = Color.FromArgb(239, 238, 240);

            using (Pen borderPen = new Pen(borderLine))
            {
                // Vertical lines are drawn only at the left edge of the first visible column and
                // at the right edge of the last one, so rows look boxed without inner lines.
                if (e.Column.VisibleIndex == 0)
                    e.Graphics.DrawLine(borderPen, new Point(e.Bounds.X, e.Bounds.Y), new Point(e.Bounds.X, e.Bounds.Y + e.Bounds.Height));

                else if (e.Column.VisibleIndex == ((sender as TreeList).VisibleColumns.Count - 1))
                    e.Graphics.DrawLine(borderPen, new Point(e.Bounds.X + e.Bounds.Width - 1, e.Bounds.Y), new Point(e.Bounds.X + e.Bounds.Width - 1, e.Bounds.Y + e.Bounds.Height));
            }
        }

        // ReSharper disable once UnusedParameter.Local
        private void EditLink_Click(object sender, ItemClickEventArgs e)
        {
            // Starts in-place editing. trFindLinks_ShowingEditor cancels it on a root node, and
            // trFindLinks_HiddenEditor applies the typed text through SetNewNodeValue.
            trFindLinks.ShowEditor();

        }

        // ReSharper disable once UnusedParameter.Local
        private void OpenSource_Click(object sender, ItemClickEventArgs e)
        {
            // Opens in Excel the workbook that the focused node belongs to: the workbook node
            // itself at level 3, its parent at level 4, and its grandparent at level 5. Disk and
            // folder come from that workbook's ancestors through GetFullFilePath.
            string refWbPath;
            Excel._Workbook wbLink = null;

            Excel.Workbooks wbs = ((Excel._Application)ExcelAppObj).Workbooks;
            if (wbs != null)
            {
                try
                {
                    // EnablePopupMenuButton enables Open Source only for levels 3 to 5, and no
                    // case here handles the other levels.
                    TreeListNode node = trFindLinks.FocusedNode;
                    switch (node.Level)
                    {
                        case 3: //the file
                            try
                            {
                                TreeListNode nodeDisk = node.ParentNode.ParentNode;
                                TreeListNode nodeDir = node.ParentNode;    
                                refWbPath = GetFullFilePath(nodeDisk, nodeDir);
                                // The thirteen Type.Missing arguments leave every optional
                                // parameter of Workbooks.Open at Excel's default.
                                wbLink = wbs.Open(refWbPath + GetNodeValueToString(node), Type.Missing, Type.Missing
                                                   , Type.Missing, Type.Missing, Type.Missing, Type.Missing
                                                   , Type.Missing, Type.Missing, Type.Missing, Type.Missing
                                                   , Type.Missing, Type.Missing);
                            }
                            catch (COMException ex)
                            {
                                // Excel reports a file it cannot open as a COMException; its
                                // message is shown and nothing else happens.
                                XtraMessageBox.Show(
                                    ex.Message, "Find Broken Links for Microsoft Excel",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            break;
                        case 4: //the file
                            try
                            {
                                TreeListNode nodeDisk = node.ParentNode.ParentNode.ParentNode;
                                TreeListNode nodeDir = node.ParentNode.ParentNode;    
                                refWbPath = GetFullFilePath(nodeDisk, nodeDir);
                                wbLink = wbs.Open(refWbPath + GetNodeValueToString(node.ParentNode)
                                                   , Type.Missing, Type.Missing
                                                   , Type.Missing, Type.Missing, Type.Missing, Type.Missing
                                                   , Type.Missing, Type.Missing, Type.Missing, Type.Missing
                                                   , Type.Missing, Type.Missing);
                            }
                            catch (COMException ex)
                            {
                                XtraMessageBox.Show(
                                    ex.Message, "Find Broken Links for Microsoft Excel",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            break;
                        case 5: //the file
                            try
                            {
                                TreeListNode nodeDisk = node.ParentNode.ParentNode.ParentNode.ParentNode;
                                TreeListNode nodeDir = node.ParentNode.ParentNode.ParentNode;
                                refWbPath = GetFullFilePath(nodeDisk, nodeDir);
                                wbLink = wbs.Open(refWbPath + GetNodeValueToString(node.ParentNode.ParentNode), Type.Missing
                                                   , Type.Missing
                                                   , Type.Missing, Type.Missing, Type.Missing, Type.Missing
                                                   , Type.Missing, Type.Missing, Type.Missing, Type.Missing
                                                   , Type.Missing, Type.Missing);
                            }
                            catch (COMException ex)
                            {
                                XtraMessageBox.Show(
                                    ex.Message, "Find Broken Links for Microsoft Excel",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            break;
                    }

                }
                finally
                {
                    // Both COM references are released whether Open succeeded or not; releasing
                    // the reference does not close the workbook in Excel.
                    adxUtils.ReleaseComObject(wbs);
                    if (wbLink != null) adxUtils.ReleaseComObject(wbLink);
                }

            }
        }

        /// <summary>
        /// The placeholder disk and folder mean the source had no path, so Excel's DefaultFilePath
        /// plus a separator is used instead, e.g. D:\Docs becomes D:\Docs\. Any other pair is
        /// joined as shown in the tree, e.g. C: + \Data\.
        /// </summary>
        private string GetFullFilePath(TreeListNode nodeDisk, TreeListNode nodeDir)
        {
            string fullPath;
            if (GetNodeValueToString(nodeDisk) == "[No Location]" && GetNodeValueToString(nodeDir) == "[No Folder]")
            {
                fullPath = ((Excel._Application)ExcelAppObj).DefaultFilePath + Path.DirectorySeparatorChar;
            }
            else
            {
                fullPath = GetNodeValueToString(nodeDisk) + GetNodeValueToString(nodeDir);
            }
            return fullPath;
        }

        /// <summary>
        /// If focus moved while the menu was open, it goes back to the node the menu was opened
        /// for.
        /// </summary>
        private void mnuPopup_CloseUp(object sender, EventArgs e)
        {
            if (NeedRestoreFocused)
            {
                trFindLinks.FocusedNode = SavedFocused;
            }
        }

        private void trFindLinks_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            // A focus move away from the node the popup menu was opened for is undone when the
            // menu closes.
            NeedRestoreFocused = SavedFocused != null && e.Node != SavedFocused;
        }

        /// <summary>
        /// Edit is offered for disk, folder, workbook, sheet and cell rows, Open Source only from
        /// the workbook level down, and neither on the two roots or at deeper levels.
        /// </summary>
        private void EnablePopupMenuButton()
        {
            switch (trFindLinks.FocusedNode.Level)
            {
                case 0:
                    barBtEditLink.Enabled = false;
                    barBtOpenSource.Enabled = false;
                    break;
                case 1:
                case 2:
                    barBtEditLink.Enabled = true;
                    barBtOpenSource.Enabled = false;
                    break;
                case 3:
                case 4:
                case 5:
                    barBtEditLink.Enabled = true;
                    barBtOpenSource.Enabled = true;
                    break;
                default:
                    barBtEditLink.Enabled = false;
                    barBtOpenSource.Enabled = false;
                    break;
            }

        }
        /// <summary>
        /// These menu items are created in code by MyInitializeComponent, not by the designer code.
        /// </summary>
        public BarButtonItem barBtEditLink;
        public BarButtonItem barBtOpenSource;
        private PopupMenu mnuPopup;

        /// <summary>
        /// Tree mouse events are forwarded to the pane's own overrides, which let the
        /// TreeListButton handle them first.
        /// </summary>
        private void trFindLinks_MouseMove(object sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        /// <summary>
        /// A plain right-click in the tree's normal state, over the name column, empty space or a
        /// column header, remembers the focused node, updates the menu items for its level and
        /// shows the popup at the cursor.
        /// </summary>
        private void trFindLinks_MouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);

            Point prntPt = trFindLinks.PointToClient(Control.MousePosition);
            TreeListHitInfo hit = trFindLinks.CalcHitInfo(prntPt);

            if (e.Button == MouseButtons.Right && (Control.ModifierKeys == Keys.None) && (trFindLinks.State == TreeListState.Regular))
            {
                if ((hit.Column == treeListColumn1 && hit.HitInfoType == HitInfoType.Cell) ||
                    (hit.HitInfoType == HitInfoType.Empty || hit.HitInfoType == HitInfoType.Column))
                {
                    // SavedFocused is the node the menu acts on; trFindLinks_FocusedNodeChanged
                    // compares new focus against it.
                    SavedFocused = trFindLinks.FocusedNode;
                    NeedRestoreFocused = false;
                    EnablePopupMenuButton();
                    mnuPopup.ShowPopup(Control.MousePosition);
                }
            }
            // The tree takes keyboard focus back after every mouse up.
            if (!trFindLinks.Focused) trFindLinks.Focus();
        }

        /// <summary>
        /// Right-clicking a row that is not focused focuses it first, so the menu shown on mouse up
        /// refers to the clicked row.
        /// </summary>
        private void trFindLinks_MouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
            Point prntPt = trFindLinks.PointToClient(Control.MousePosition);
            TreeListHitInfo hit = trFindLinks.CalcHitInfo(prntPt);

            if (hit.Node != null)
                if (e.Button == MouseButtons.Right && (Control.ModifierKeys == Keys.None) && (trFindLinks.State == TreeListState.Regular) && !hit.Node.Focused)
                {
                    trFindLinks.FocusedNode = hit.Node;
                }
            if (!trFindLinks.Focused) trFindLinks.Focus();
        }
        #endregion
        #region Find Broken Links & TreeListButton

        /// <summary>
        /// Created in the constructor. The mouse overrides below use it without a null check, so it
        /// has to exist before any mouse input.
        /// </summary>
        private TreeListButton treeButton; 
        /// <summary>
        /// Each override lets treeButton claim the event first; the base handler runs only when the
        /// matching DoMouse call returns false.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
           if (!treeButton.DoMouseMove(e))
              base.OnMouseMove(e);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (!treeButton.DoMouseDown(e))
              base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (!treeButton.DoMouseUp(e))
               base.OnMouseUp(e);
        }

        /// <summary>
        /// The button's Tag is converted to an int and passed to DoClick; a null Tag gives 0
        /// through Convert.ToInt32.
        /// </summary>
        private void simpleButton1_Click(object sender, EventArgs e)
        {
            int atag = Convert.ToInt32((sender as SimpleButton).Tag);
            DoClick(atag);
        }

        /// <summary>
        /// Starts a full scan of the active workbook. It remembers the workbook's name, reads its
        /// Excel link sources, runs ShowLinks inside the progress dialog and reports when nothing
        /// was found. The change methods call it with 0 after a link change to rebuild the tree.
        /// </summary>
        private void DoClick(int ATag)
        {
            Excel.Workbook ActiveWorkbookObj = ((Excel._Application)ExcelAppObj).ActiveWorkbook;
            if (ActiveWorkbookObj != null)
            {
                try
                {

                    currentWorkbookName = ActiveWorkbookObj.Name; //запоминаем обрабатываемую книгу
                    // The LinkSources result is kept in a field because ShowLinks, which runs
                    // through the progress dialog, reads it from there. A null result leads to the
                    // cannot-find message below.
                    LinkSourcesObj = (Array)ActiveWorkbookObj.LinkSources(Excel.XlLink.xlExcelLinks);
                    if (LinkSourcesObj != null)
                    {
                        // LinkSourcesObj must be set before this call, since ShowLinks hands it to
                        // FillLinkSources.
                        ProgressForm.DialogExecuteThread(new ProgressMethod(ShowLinks), true, null);

                        // With Broken only checked, an empty tree means no reference had a broken
                        // status, so the no-broken-links message is shown.
                        if ((chEdit1.Checked) && (trFindLinks.Nodes.Count < 1))
                        {
                            XtraMessageBox.Show("There are no broken links in your table.", "Find Broken Links for Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                    else
                        XtraMessageBox.Show("The add-in cannot find the links you are searching for.", "Find Broken Links for Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                finally
                {
                    // Released in every case, including when LinkSources or the scan throws.
                    adxUtils.ReleaseComObject(ActiveWorkbookObj);
                }
            }
        }
        #endregion

        #region Search and Result

        /// <summary>
        /// The ProgressMethod that DoClick runs: collects every reference of the active workbook's
        /// formulas to another workbook, sets the header caption and fills the tree.
        /// </summary>
        private void ShowLinks(ProgressForm AForm, object AData)
        {
            // ShowLinks takes its own ActiveWorkbook reference instead of using DoClick's and
            // releases it in finally.
            Excel._Workbook ActiveWorkbookObj = ((Excel._Application)ExcelAppObj).ActiveWorkbook;
            Excel.Sheets worksheets = null;
            try
            {
                // The three lists and the tree are reset first, so a rescan after a link change
                // starts from nothing and the new cell Tags index the new list.
                references.Clear();
                linkSources.Clear();
                workbookNames.Clear();
                trFindLinks.ClearNodes();
                // The link sources must be known before any formula is searched, and the list of
                // other open workbooks supplies the paths of sources that are open.
                FillLinkSources(ActiveWorkbookObj, LinkSourcesObj);
                GetWorkbookNames(ActiveWorkbookObj.Name);

                worksheets = ActiveWorkbookObj.Worksheets;
                for (int j = 1; j <= worksheets.Count; j++)
                {
                    // Progress counts whole sheets: with 4 sheets the positions are 0, 1, 2 and 3
                    // out of 4.
                    AForm.SetPosition(j - 1, worksheets.Count);
                    Excel.Worksheet worksheet = (Excel.Worksheet)worksheets[j];
                    // Every cell of UsedRange is visited, including empty ones, and each cell COM
                    // object is released right after use.
                    foreach (Excel.Range cell in worksheet.UsedRange.Cells)
                    {
                        if ((bool)cell.HasFormula)
                        {
                            // Quoted text is removed from the formula first, so strings inside
                            // quotes that look like links are not counted.
                            FindReferences(ActiveWorkbookObj, worksheet.Name,
                                cell.get_Address(false, false, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing),
                                RemoveTextFromFormula(cell.Formula.ToString()));
                        }
                        adxUtils.ReleaseComObject(cell);
                    }
                    adxUtils.ReleaseComObject(worksheet);
                }
                treeListColumn4.Caption = "Search results for " + ActiveWorkbookObj.Name;
                FillTreeListFindLinks();
            }
            finally
            {
                adxUtils.ReleaseComObject(worksheets);
                adxUtils.ReleaseComObject(ActiveWorkbookObj);
            }
        }

        /// <summary>
        /// Adds a search result for each reference to a link source in the formula of one cell.
        /// A closed source is written with its path before the [workbook]; an open one without.
        /// </summary>
        private void FindReferences(Excel._Workbook ActiveWorkbookObj, string SheetName, string AddressCell, string formula)
        {
            // Each link source is searched on its own, so a formula that points at two sources
            // gives results for both, each with its own occurrence count.
            for (int i = 0; i < linkSources.Count; i++)
            {
                string wbPath = linkSources[i].LinkPath;
                string wbName = "[" + linkSources[i].LinkName + "]";
                string searchName = wbPath + wbName;
                // For an open source, the path comes from the list of open workbooks built by
                // GetWorkbookNames instead of from the link source entry.
                if (IsLinkSourcesWorkbookOpen(ActiveWorkbookObj, linkSources[i].LinkPath + linkSources[i].LinkName))
                {
                    searchName = wbName;
                    // The return value is not read. If no open workbook has that name, wbPath
                    // keeps the link source's path.
                    IsWorkbookOpen(ref wbPath, linkSources[i].LinkName);
                }

                string refDisk = "[No Location]";
                string refDir = "[No Folder]";
                // An empty path, or one made only of backslashes, keeps the placeholders. C:\Data\
                // becomes disk C: and folder \Data\.
                if (wbPath.Trim('\\', Path.DirectorySeparatorChar) != string.Empty)
                {
                    GetDiskAndDir(ref refDisk, ref refDir, wbPath);
                }

                int occurrence = 0;
                // Example: formula ='C:\Data\[Book1.xlsx]Sheet1'!$A$1+1 with source
                // C:\Data\Book1.xlsx gives a match at index 2, sheetStart 22 and '!' at 29. The
                // sheet text Sheet1' is trimmed to Sheet1. FindCellAddress from 30 returns $A$1
                // ending at 34, and the next search starts there.
                int position = formula.IndexOf(searchName, StringComparison.OrdinalIgnoreCase);
                while (position > -1)
                {
                    occurrence++;
                    int sheetStart = position + searchName.Length;
                    int sheetEnd = formula.IndexOf('!', sheetStart);
                    // Without a '!' after the match there is no sheet or cell part, so the search
                    // for this source stops for this formula.
                    if (sheetEnd < 0)
                        break;
                    FindCellAddress(formula, sheetEnd + 1);
                    // The text between ']' and '!' loses a trailing apostrophe; the opening
                    // apostrophe stands before the path and is not part of it.
                    references.AddResult(new SearchResult(refDisk, refDir, linkSources[i].LinkName,
                        formula.Substring(sheetStart, sheetEnd - sheetStart).TrimEnd('\''), cellAddress.Address,
                        AddressCell, SheetName, occurrence, linkSources[i].LinkInfoStatus));
                    // Resuming at the end of the cell address keeps one reference from being
                    // counted twice.
                    position = formula.IndexOf(searchName, cellAddress.PositionEnd, StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        // Fill data opitions for tree
        private void FillTreeListFindLinks()
        {
            // Builds the tree from references: a root by status, then disk, folder, workbook,
            // sheet and cell. An existing node is reused when its parent already has a child with
            // the same text; otherwise the rest of the branch is created. Every reference gets its
            // own new cell node.
            TreeListNode _disk = null;
            TreeListNode _dir = null;
            TreeListNode _workbook = null;
            TreeListNode _sheet = null;
            TreeListNode _cell = null;
            TreeListNode _mainNode = null;

            // BeginUnboundLoad and EndUnboundLoad bracket all the appends, so the tree updates
            // once at the end.
            trFindLinks.BeginUnboundLoad();
            for (int i = 0; i < references.Count; i++)
            {
                // MissingFile and MissingSheet are the two statuses treated as broken; any other
                // value, including -1 from old Excel versions, goes to Valid Links.
                if (references[i].LinkStatus == (int)Excel.XlLinkStatus.xlLinkStatusMissingFile || references[i].LinkStatus == (int)Excel.XlLinkStatus.xlLinkStatusMissingSheet)
                {
                    _mainNode = trFindLinks.FindNodeByFieldValue("treeListColumn1", "Broken Links");
                    // FindNodeByFieldValue searches the whole tree, so a deeper node with the same
                    // text fails the level check and a new root is appended.
                    if (_mainNode == null || _mainNode.Level != 0)
                    {
                        _mainNode = trFindLinks.AppendNode(new object[] { "Broken Links" }, null);
                    }

                }
                else
                {
                    _mainNode = null;
                    // With Broken only checked, valid references get no root and are skipped.
                    if (!chEdit1.Checked)
                    {
                        _mainNode = trFindLinks.FindNodeByFieldValue("treeListColumn1", "Valid Links");
                        if (_mainNode == null || _mainNode.Level != 0)
                        {
                            _mainNode = trFindLinks.AppendNode(new object[] { "Valid Links" }, null);
                        }
                    }
                }
                if (_mainNode != null) // проверка - Чекбокс "только ошибки" нажат и найденые ссылки не прошли проверку или чекбокс не нажат, соответственно - записать в лист
                {
                    _disk = FindNode(_mainNode, references[i].ReferenseDisk);
                    if (_disk != null && _disk.Level == 1)
                    {
                        _dir = FindNode(_disk, references[i].ReferenseDir);
                        if (_dir != null && _dir.Level == 2)
                        {
                            _workbook = FindNode(_dir, references[i].ReferenseWorkBook);
                            if (_workbook != null && _workbook.Level == 3)
                            {
                                _sheet = FindNode(_workbook, references[i].ReferenseSheet);
                                if (_sheet != null && _sheet.Level == 4)
                                {
                                    _cell = trFindLinks.AppendNode(new object[] { references[i].ReferenseCell }, _sheet);
                                }
                                else
                                {
                                    _sheet = trFindLinks.AppendNode(new object[] { references[i].ReferenseSheet }, _workbook);
                                    _cell = trFindLinks.AppendNode(new object[] { references[i].ReferenseCell }, _sheet);
                                    // New nodes take the LinkStatus of the reference that created
                                    // them; later references under the same node do not change it.
                                    _sheet.Tag = references[i].LinkStatus;
                                }
                            }
                            else
                            {
                                _workbook = trFindLinks.AppendNode(new object[] { references[i].ReferenseWorkBook }, _dir);
                                _sheet = trFindLinks.AppendNode(new object[] { references[i].ReferenseSheet }, _workbook);
                                _cell = trFindLinks.AppendNode(new object[] { references[i].ReferenseCell }, _sheet);
                                _workbook.Tag = references[i].LinkStatus;
                                _sheet.Tag = references[i].LinkStatus;
                            }
                        }
                        else
                        {
                            _dir = trFindLinks.AppendNode(new object[] { references[i].ReferenseDir }, _disk);
                            _workbook = trFindLinks.AppendNode(new object[] { references[i].ReferenseWorkBook }, _dir);
                            _sheet = trFindLinks.AppendNode(new object[] { references[i].ReferenseSheet }, _workbook);
                            _cell = trFindLinks.AppendNode(new object[] { references[i].ReferenseCell }, _sheet);
                            _dir.Tag = references[i].LinkStatus;
                            _workbook.Tag = references[i].LinkStatus;
                            _sheet.Tag = references[i].LinkStatus;
                        }

                    }
                    else
                    {
                        _disk = trFindLinks.AppendNode(new object[] { references[i].ReferenseDisk }, _mainNode);
                        _dir = trFindLinks.AppendNode(new object[] { references[i].ReferenseDir }, _disk);
                        _workbook = trFindLinks.AppendNode(new object[] { references[i].ReferenseWorkBook }, _dir);
                        _sheet = trFindLinks.AppendNode(new object[] { references[i].ReferenseSheet }, _workbook);
                        _cell = trFindLinks.AppendNode(new object[] { references[i].ReferenseCell }, _sheet);
                        _disk.Tag = references[i].LinkStatus;
                        _dir.Tag = references[i].LinkStatus;
                        _workbook.Tag = references[i].LinkStatus;
                        _sheet.Tag = references[i].LinkStatus;
                    }
                    // The cell node's Tag is the index into references; SetNewNodeValue case 5 and
                    // ChangeSheetValue read it back.
                    _cell.Tag = i; 
                }
            }
            trFindLinks.EndUnboundLoad();
        }

        /// <summary>
        /// Linear search by first-column text among the children of node, or among the root nodes
        /// when node is null. The comparison is exact and case-sensitive, and the first match wins.
        /// </summary>
        private TreeListNode FindNode(TreeListNode node, string value)
        {
            if (node != null)
            {
                for (int i = 0; i < node.Nodes.Count; i++)
                {
                    if (GetNodeValueToString(node.Nodes[i]) == value)
                    {
                        return node.Nodes[i];
                    }
                }
            }
            else
            {
                if (trFindLinks.Nodes != null)
                {
                    for (int i = 0; i < trFindLinks.Nodes.Count; i++)
                    {
                        if (GetNodeValueToString(trFindLinks.Nodes[i]) == value)
                        {
                            return trFindLinks.Nodes[i];
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Removes each pair of double quotes together with everything between them, working left
        /// to right; an unmatched last quote stays. Example: =IF(A1="[x]",[B.xlsx]S!A1,0) becomes
        /// =IF(A1=,[B.xlsx]S!A1,0).
        /// </summary>
        private string RemoveTextFromFormula(string formula)
        {
            string strFormula = formula;
            while (strFormula.IndexOf("\"") > -1 && strFormula.IndexOf("\"", strFormula.IndexOf("\"") + 1) > -1)
            {
                int firstPosition = strFormula.IndexOf("\"");
                int length = strFormula.IndexOf("\"", firstPosition + 1) - firstPosition + 1;
                strFormula = strFormula.Remove(firstPosition, length);
            }
            return strFormula;
        }
        #endregion
        #region LinkSource
        /// <summary>
        ///  Filling array of the have external links
        /// </summary>
        private void FillLinkSources(Excel._Workbook ActiveWorkbookObj, Array LinkSourcesObj)
        {
            // The loop starts at 1 to match the lower bound of the array Excel returns.
            // C:\Data\Book1.xlsx splits into path C:\Data\ and file Book1.xlsx. A name without a
            // backslash gives an empty path and the whole name as the file.
            for (int j = 1; j <= LinkSourcesObj.Length; j++)
            {     
                string name = (string)LinkSourcesObj.GetValue(j); //full path link
                string path = name.Substring(0, name.LastIndexOf(@"\") + 1); //path link
                string file = name.Substring(name.LastIndexOf(@"\") + 1); //name file

                int linkInfo;
                // LinkInfo is called late-bound through InvokeMember with the selector 3. On Excel
                // before 2003 the status is -1, which FillTreeListFindLinks files under Valid
                // Links.
                if (adxExcelUtils.Application.appVersion >= ExcelVersion.exvExcel2003)
                {
                    linkInfo = (int)ActiveWorkbookObj.GetType().InvokeMember("LinkInfo", BindingFlags.InvokeMethod, null, ActiveWorkbookObj,
                                                                        new object[] { name, 3, Type.Missing, Type.Missing }
                    );
                }
                else
                {
                    linkInfo = -1;
                }
                LinkSource linkSource = new LinkSource(path, file, linkInfo);
                linkSources.AddResult(linkSource);
            }

        }

        /// <summary>
        /// Returns true only when LinkInfo reports xlLinkStatusSourceOpen for the full name; it
        /// always returns false before Excel 2003.
        /// </summary>
        private bool IsLinkSourcesWorkbookOpen(Excel._Workbook ActiveWorkbookObj, string FullFileName)
        {
            if (adxExcelUtils.Application.appVersion >= ExcelVersion.exvExcel2003)
            {
                int linkInfo = (int)ActiveWorkbookObj.GetType().InvokeMember("LinkInfo", BindingFlags.InvokeMethod, null, ActiveWorkbookObj,
                                                                    new object[] { FullFileName, 3, Type.Missing, Type.Missing }
                );
                if (linkInfo == (int)Excel.XlLinkStatus.xlLinkStatusSourceOpen)
                {
                    return true;
                }               
            }
            return false;
        }

        /// <summary>
        /// The same late-bound LinkInfo call, returning the raw status, or -1 before Excel 2003.
        /// </summary>
        private int GetLinkInfo(Excel._Workbook ActiveWorkbookObj, string FullFileName)
        {
            if (adxExcelUtils.Application.appVersion >= ExcelVersion.exvExcel2003)
            {
                return (int)ActiveWorkbookObj.GetType().InvokeMember("LinkInfo", BindingFlags.InvokeMethod, null, ActiveWorkbookObj,
                                                                    new object[] { FullFileName, 3, Type.Missing, Type.Missing }
                );              
            }
            else
            {
                return -1;
            }
        }

        #endregion
        #region Work with Disk & Path
        /// <summary>
        /// Get Diks and Dir from path
        /// </summary>
        /// <param name="refDiskName"> Диск найденного документа</param>
        /// <param name="refDirectory"> Директория найденного документа</param>
        /// <param name="xlWorkbookPath"> Путь найденного документа </param>
        /// <returns> xlWorkbookPath = disk + dir</returns>
        private static void GetDiskAndDir(ref string refDiskName, ref string refDirectory, string xlWorkbookPath)  
        {
            // Splits at the first backslash; a UNC path is split at the first backslash after the
            // leading two. C:\Data\ gives C: and \Data\. \\srv\share\x\ gives \\srv and \share\x\.
            // C: with no backslash gives C: and \.
            int PositionSeparator = 0;
            if (xlWorkbookPath.StartsWith("\\\\"))
            {
                PositionSeparator = xlWorkbookPath.IndexOf("\\", 2);
            }
            else
            {
                PositionSeparator = xlWorkbookPath.IndexOf("\\");
            }
            if (PositionSeparator < 0)
            {                                           
                refDiskName = xlWorkbookPath;
                refDirectory = "\\";
                return;
            }
            refDiskName = xlWorkbookPath.Substring(0, PositionSeparator);
            refDirectory = xlWorkbookPath.Substring(PositionSeparator);
        }

        public bool IsWorkbookOpen(ref string WorkbookPath, string RefWorkbookName) //проверка является ли книга ActiveWorkbook открытой другими книгами и возврат пути к этой книге
        {
            // Exact, case-sensitive name match against workbookNames. On a match WorkbookPath
            // becomes the open workbook's folder plus a separator, e.g. D:\Work becomes D:\Work\;
            // without a match it stays as passed in.
            for (int i=0; i < workbookNames.Count; i++)
            {
                if (RefWorkbookName == workbookNames[i].WbName)
                {
                    WorkbookPath = workbookNames[i].WbPath + Path.DirectorySeparatorChar;
                    return true;
                }     
            }
            return false;
        }

        public void GetWorkbookNames(string ActiveWorkbookName)  //получить список имен открытых книг
        {
            // Collects the name and path of every open workbook except the one named
            // ActiveWorkbookName. The previous workbook reference is released at the top of each
            // pass, and the last one in finally.
            Excel._Workbook excelWorkbook = null;
            Excel.Workbooks excelWorkbooks = null;
            try
            {
                excelWorkbooks = ((Excel._Application)ExcelAppObj).Workbooks;
                for (int j = 1; j <= excelWorkbooks.Count; j++)
                {
                    adxUtils.ReleaseComObject(excelWorkbook);
                    excelWorkbook = excelWorkbooks[j];
                    if (excelWorkbook.Name != ActiveWorkbookName)
                    {
                        WorkbookName name = new WorkbookName(excelWorkbook.Path, excelWorkbook.Name);
                        workbookNames.Add(name);
                    }
                }
            }
            finally
            {
                if (excelWorkbooks != null)
                    adxUtils.ReleaseComObject(excelWorkbooks);
                if (excelWorkbook != null)
                    adxUtils.ReleaseComObject(excelWorkbook);
            }
        }

        #endregion

        #region Find Cell Address from reference
        public void FindCellAddress(string SourceSearch, int PositionStart)
        {
            // Copies characters from PositionStart while they are letters, digits, '$', '[', ']'
            // or ':', then stores the text and the index of the first other character in
            // cellAddress. Example: from $A$1:$B$2)*2 it yields $A$1:$B$2 ending at the ')'. When
            // the address runs to the end, PositionEnd is the formula length.
            StringBuilder CellAddress = new StringBuilder();

            for (int i = PositionStart; i < SourceSearch.Length; i++)
            {
                char c = SourceSearch[i];
                if ((!char.IsLetterOrDigit(c)) && (((c.ToString()).IndexOf("$") <= -1) && ((c.ToString()).IndexOf("[")) <= -1 && ((c.ToString()).IndexOf("]")) <= -1 && ((c.ToString()).IndexOf(":")) <= -1))
                {
                    this.cellAddress.Address = CellAddress.ToString();
                    this.cellAddress.PositionEnd = i;
                    return;
                }
                CellAddress.Append(c);
            }
            this.cellAddress.Address = CellAddress.ToString();
            this.cellAddress.PositionEnd = SourceSearch.Length;
        }
        #endregion
        #region Draw effects
        /// <summary>
        /// Fills bounds with a vertical yellow-to-gold gradient and draws a raised inner 3D border
        /// on top.
        /// </summary>
        private void paintRaisedBackground(Graphics g, Rectangle bounds)
        {
            LinearGradientBrush backBrush = new LinearGradientBrush(bounds, Color.Yellow, Color.Gold, LinearGradientMode.Vertical);
            g.FillRectangle(backBrush, bounds);
            ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner);
        }

        /// <summary>
        /// Fills bounds with a vertical cornflower-blue-to-light-grey gradient and draws a sunken
        /// outer 3D border on top.
        /// </summary>
        private void paintSunkenBackground(Graphics g, Rectangle bounds)
        {
            LinearGradientBrush backBrush = new LinearGradientBrush(bounds, Color.CornflowerBlue, Color.LightGray, LinearGradientMode.Vertical);
            g.FillRectangle(backBrush, bounds);
            ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.SunkenOuter);
        }

        /// <summary>
        /// Draws text in black 8-point Verdana on a single line, centred vertically and aligned
        /// horizontally by align, and cut off with an ellipsis when it does not fit.
        /// </summary>
        private void paintHAlignedText(Graphics g, Rectangle bounds, string text, StringAlignment align)
        {
            SolidBrush textBrush = new SolidBrush(Color.Black);
            StringFormat format = new StringFormat();
            format.Alignment = align;
            format.LineAlignment = StringAlignment.Center;
            format.FormatFlags = StringFormatFlags.NoWrap;
            format.Trimming = StringTrimming.EllipsisCharacter;
            g.DrawString(text, new Font("Verdana", 8), textBrush,
                bounds, format);
        }
        #endregion
        #region ResultTree ListView's methods and events
        /// <summary>
        /// Keeps the editor's current text in newName while the user types; valueChanged tells the
        /// hide handler that something was typed.
        /// </summary>
        private void repositoryItemTextEdit1_EditValueChanged(object sender, EventArgs e)
        {
            newName = (trFindLinks.EditingValue).ToString();
            valueChanged = true;
        }

        // ReSharper disable once UnusedParameter.Local
        private void trFindLinks_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Remembers the node being edited for SetNewNodeValue and blocks editing of the Broken
            // Links and Valid Links roots.
            EditNode = trFindLinks.FocusedNode;
            if (EditNode.Level == 0) //main node
            {
                e.Cancel = true;
            }
        }

        // ReSharper disable once UnusedParameter.Local
        private void trFindLinks_ShownEditor(object sender, EventArgs e)
        {
            // Saves the text before editing. It is used to restore the node and, through
            // GetOldFullPath and case 3, to name the old link.
            editName = GetNodeValueToString(EditNode);
        }

        // ReSharper disable once UnusedParameter.Local
        private void trFindLinks_HiddenEditor(object sender, EventArgs e)
        {
            // A change is applied only when something was typed, the result differs from the old
            // text and it is not blank; otherwise the old text is put back. Typing and then
            // restoring the same text counts as no change.
            if (valueChanged && newName != editName && newName != null && newName.Trim() != string.Empty)
            {
                SetNewNodeValue(false);
            }
            else
            {
                EditNode.SetValue(0, editName);
            }
            // Reset so that the next edit does not start with the flag already set.
            valueChanged = false;
        }

        /// <summary>
        /// First-column text of the node, or an empty string when that cell is null; every path in
        /// the pane is built from these strings.
        /// </summary>
        private string GetNodeValueToString(TreeListNode node)
        {
            if (node.GetValue(0) != null)
                return node.GetValue(0).ToString();
            else
                return string.Empty;
        }

        /// <summary>
        /// Rebuilds the link path as it was before the change. Column 2, when set, overrides the
        /// shown text; otherwise editName replaces the text of the node being edited (level 1 disk,
        /// level 2 folder), since an in-place edit has already overwritten it. A disk edited from
        /// C: to D: with folder \Data\ gives C:\Data\, and a [No Location] disk gives an empty
        /// string.
        /// </summary>
        private string GetOldFullPath(TreeListNode nodeDisk, TreeListNode nodeDir, int level)
        {
            string nodeDiskString;
            string nodeDirString;
            string oldFullPath = "";

            if (nodeDisk.GetValue(2) != null)
            {
                nodeDiskString = (nodeDisk.GetValue(2)).ToString();
            }
            else
            {
                if (level == 1)
                    nodeDiskString = editName;
                else
                    nodeDiskString = GetNodeValueToString(nodeDisk);
            }

            if (nodeDir.GetValue(2) != null)
            {
                nodeDirString = (nodeDir.GetValue(2)).ToString();
            }
            else
            {
                if (level == 2)
                    nodeDirString = editName;
                else
                    nodeDirString = GetNodeValueToString(nodeDir);
            }

            if (nodeDiskString == "[No Location]")
            {
                oldFullPath = "";
            }
            else
            {
                oldFullPath = nodeDiskString + nodeDirString;
            }
            return oldFullPath;
        }
        
        /// <summary>
        /// Column 2 of the workbook node when it is set, otherwise the node's shown text.
        /// </summary>
        private string GetOldFileName(TreeListNode nodeWorkbook)
        {
            if (nodeWorkbook.GetValue(2) != null)
            {
                return (nodeWorkbook.GetValue(2)).ToString();
            }
            else
            {
                return GetNodeValueToString(nodeWorkbook);
            }
        }

        /// <summary>
        /// Applies newName to EditNode according to its level. Disk, folder and workbook changes go
        /// to ChangeWorkbookValue for each affected source; a sheet goes to ChangeSheetValue and a
        /// cell to ChangeCellValue. pressButton is true when the action-button dialogs supplied the
        /// values in newNameDisk and newNameDir. It is false for in-place edits, and in most cases
        /// only that kind of failed change puts the old text back.
        /// </summary>
        private void SetNewNodeValue(bool pressButton)
        {
            TreeListNode nodeDisk = null;
            TreeListNode nodeDir = null;
            TreeListNode nodeWorkbook = null;
            TreeListNode nodeSheet = null;
            TreeListNode nodeCell = null;

            string nodeDiskString;
            string nodeDirString;
            string nodeWorkbookString;
            string newFullPath;
            string oldFullPath;
            string oldFileName;
            string newFileName = null;

            // realizedChange turns false on any missing folder or file, haveOpenFile turns true
            // once any source has been changed, and permanentError limits the error box to one per
            // call.
            bool realizedChange = true;
            bool haveOpenFile = false;
            bool permanentError = false;

            try
            {
                //Устанавливаем индикатор процесса.
                if (pressButton)
                    ((Excel._Application)ExcelAppObj).Cursor = Excel.XlMousePointer.xlWait;
                else
                    Cursor = Cursors.WaitCursor;

                // Excel shows the wait cursor for button actions and the pane for edits; finally
                // resets both.
                switch (EditNode.Level)
                {
                    case 1: //change Disk

                        nodeDisk = EditNode;
                        // Normalization examples: d or d:/ becomes d:, \srv or \\\srv becomes
                        // \\srv, and srv becomes \\srv.
                        newName = newName.Trim();
                        newName = newName.Replace('/', Path.DirectorySeparatorChar);
                        newName = newName.TrimEnd(Path.DirectorySeparatorChar);
                        if (newName.Length == 1 && Char.IsLetter(newName,0))
                        {
                            newName = newName + Path.VolumeSeparatorChar;
                        }
                        else
                        {
                            if (newName.StartsWith(@"\"))
                            {
                                newName = newName.TrimStart('\\');
                                newName = @"\\" + newName;
                            }
                            else
                            {
                                if (!newName.EndsWith(Path.VolumeSeparatorChar.ToString()))
                                {
                                    newName = @"\\" + newName;
                                }
                            }
                        }
                        // Every folder under the disk is tried on the new disk. Each workbook
                        // under it is looked up by its exact text, then with .xlsx and then .xls
                        // appended, so Book1 finds D:\Data\Book1.xlsx before D:\Data\Book1.xls.
                        for (int i = 0; i < nodeDisk.Nodes.Count; i++)
                        {
                            nodeDir = nodeDisk.Nodes[i];
                            oldFullPath = GetOldFullPath(nodeDisk, nodeDir, 1);
                            newFullPath = newName + GetNodeValueToString(nodeDir);

                            if (Directory.Exists(newFullPath))
                            {
                                for (int j = 0; j < nodeDir.Nodes.Count; j++)
                                {
                                    nodeWorkbook = nodeDir.Nodes[j];
                                    newFileName = "";
                                    oldFileName = GetOldFileName(nodeWorkbook);

                                    if (File.Exists(newFullPath + GetNodeValueToString(nodeWorkbook)))
                                    {
                                        haveOpenFile = true;
                                        newFileName = newFullPath + GetNodeValueToString(nodeWorkbook);
                                        // ChangeWorkbookValue also rescans through DoClick, and
                                        // the rescan rebuilds the whole tree.
                                        ChangeWorkbookValue(oldFullPath + oldFileName, newFileName);
                                    }
                                    else
                                    {
                                        bool fileExist = false;

                                        if (File.Exists(newFullPath + GetNodeValueToString(nodeWorkbook) + ".xlsx"))
                                        {
                                            newFileName = newFullPath + GetNodeValueToString(nodeWorkbook) + ".xlsx";
                                            fileExist = true;
                                        }  
                                        if (File.Exists(newFullPath + GetNodeValueToString(nodeWorkbook) + ".xls") && !fileExist)
                                        {
                                            newFileName = newFullPath + GetNodeValueToString(nodeWorkbook) + ".xls";
                                            fileExist = true;
                                        }
                                        if (fileExist)
                                        {
                                            haveOpenFile = true;
                                            ChangeWorkbookValue(oldFullPath + oldFileName, newFileName);
                                        }
                                        else
                                        {
                                            realizedChange = false;
                                            if (!permanentError)
                                            {
                                                permanentError = true;
                                                XtraMessageBox.Show(
                                                   "The specified path and file name don't exist." +
                                                   "\n\nPlease select the correct workbook first." +
                                                   "\nYou can do this if you click the Select workbook button.",
                                                   "Find Broken Links for Microsoft Excel",
                                                   MessageBoxButtons.OK,
                                                   MessageBoxIcon.Exclamation);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                realizedChange = false;
                                if (!permanentError)
                                {
                                    permanentError = true;
                                    XtraMessageBox.Show(
                                       string.Format("The path \"{0}\" doesn't exist." +
                                       "\n\nPlease select the correct folder first." +
                                       "\nYou can do this if you click the Select folder button.", newFullPath),
                                       "Find Broken Links for Microsoft Excel",
                                       MessageBoxButtons.OK,
                                       MessageBoxIcon.Exclamation);
                                }
                            }
                        }
                        // If some sources were changed and others failed, a rescan shows the
                        // current links; if none was changed, the old disk text is put back.
                        if (!realizedChange)
                        {
                            if (haveOpenFile)
                            {
                                DoClick(0);
                            }
                            else
                            {
                                EditNode.SetValue(0, editName);
                            }
                        }
                        break;

                    case 2: // change Directory
                        nodeDir = EditNode;
                        nodeDisk = nodeDir.ParentNode;
                        newName = newName.Replace('/', Path.DirectorySeparatorChar);
                        oldFullPath = GetOldFullPath(nodeDisk, nodeDir, 2);
                        // A dialog supplies disk and folder separately. An in-place edit keeps the
                        // current disk and uses only the typed folder, e.g. C: + \New\ = C:\New\.
                        if (pressButton)
                            newFullPath = newNameDisk + newName;
                        else
                            newFullPath = GetNodeValueToString(nodeDisk) + newName;
                        if (Directory.Exists(newFullPath))
                        {
                            for (int j = 0; j < nodeDir.Nodes.Count; j++)
                            {
                                nodeWorkbook = nodeDir.Nodes[j];
                                newFileName = "";
                                oldFileName = GetOldFileName(nodeWorkbook);

                                if (File.Exists(newFullPath + GetNodeValueToString(nodeWorkbook)))
                                {
                                    haveOpenFile = true;
                                    newFileName = newFullPath + GetNodeValueToString(nodeWorkbook);
                                    ChangeWorkbookValue(oldFullPath + oldFileName, newFileName);
                                }
                                else
                                {
                                    bool fileExist = false;

                                    if (File.Exists(newFullPath + GetNodeValueToString(nodeWorkbook) + ".xlsx"))
                                    {
                                        newFileName = newFullPath + GetNodeValueToString(nodeWorkbook) + ".xlsx";
                                        fileExist = true;
                                    }
                                    if (File.Exists(newFullPath + GetNodeValueToString(nodeWorkbook) + ".xls") && !fileExist)
                                    {
                                        newFileName = newFullPath + GetNodeValueToString(nodeWorkbook) + ".xls";
                                        fileExist = true;
                                    }
                                    if (fileExist)
                                    {
                                        haveOpenFile = true;
                                        ChangeWorkbookValue(oldFullPath + oldFileName, newFileName);
                                    }
                                    else
                                    {
                                        realizedChange = false;
                                        if (!permanentError)
                                        {
                                            permanentError = true;
                                            XtraMessageBox.Show(
                                               "The specified path and file name don't exist." +
                                               "\n\nPlease select the correct workbook first." +
                                               "\nYou can do this if you click the Select workbook button.",
                                               "Find Broken Links for Microsoft Excel",
                                               MessageBoxButtons.OK,
                                               MessageBoxIcon.Exclamation);
                                        }
                                    }
                                }
                            }
                            if (!realizedChange)
                            {
                                if (haveOpenFile)
                                {
                                    DoClick(0);
                                }
                                else
                                {
                                    // A dialog never changes the node text, so only an in-place
                                    // edit needs restoring.
                                    if (!pressButton)
                                        EditNode.SetValue(0, editName);
                                }
                            }
                        }
                        else
                        {
                            if (!permanentError)
                            {
                                permanentError = true;
                                XtraMessageBox.Show(
                                   string.Format("The path \"{0}\" doesn't exist." +
                                   "\n\nPlease select the correct folder first." +
                                   "\nYou can do this if you click the Select folder button.", newFullPath),
                                   "Find Broken Links for Microsoft Excel",
                                   MessageBoxButtons.OK,
                                   MessageBoxIcon.Exclamation);
                            }
                            if (!pressButton)
                                EditNode.SetValue(0, editName);
                        }
                        break;

                    case 3: // change Workbook
                        nodeWorkbook = EditNode;
                        nodeDir = nodeWorkbook.ParentNode;
                        nodeDisk = nodeDir.ParentNode;
                        // The level -1 makes GetOldFullPath use the nodes' own disk and folder
                        // text, because neither of them is being edited here.
                        oldFullPath = GetOldFullPath(nodeDisk, nodeDir, -1);

                        if (pressButton)
                            nodeDiskString = newNameDisk;
                        else
                            nodeDiskString = GetNodeValueToString(nodeDisk);

                        if (pressButton)
                            nodeDirString = newNameDir;
                        else
                            nodeDirString = GetNodeValueToString(nodeDir);
                        newFullPath = nodeDiskString + nodeDirString;

                        // Only .xlsx, .xls or no extension pass the comparisons below. With no
                        // extension, Book2 under C:\Data\ is tried as C:\Data\Book2.xlsx and then
                        // as C:\Data\Book2.xls.
                        FileInfo fileInfo = new FileInfo(newName);
                        string fileExtention = fileInfo.Extension;

                        if (fileExtention == ".xlsx" || fileExtention == ".xls" || fileExtention == "")
                        {
                            if (fileExtention == "")
                            {
                                bool fileExist = false;

                                if (File.Exists(newFullPath + newName + ".xlsx"))
                                {
                                    newName = newName + ".xlsx";
                                    fileExist = true;
                                }
                                if (File.Exists(newFullPath + newName + ".xls") && !fileExist)
                                {
                                    newName = newName + ".xls";
                                    fileExist = true;
                                }
                                if (fileExist)
                                {
                                    nodeWorkbookString = newFullPath + newName;
                                    // The old link name is column 2 of the node when it is set,
                                    // otherwise the text saved before editing.
                                    if (nodeWorkbook.GetValue(2) != null)
                                    {
                                        ChangeWorkbookValue(oldFullPath + (nodeWorkbook.GetValue(2)).ToString(), nodeWorkbookString);
                                    }
                                    else
                                    {
                                        ChangeWorkbookValue(oldFullPath + editName, nodeWorkbookString);
                                    }
                                }
                                else
                                {
                                    if (!permanentError)
                                    {
                                        permanentError = true;
                                        XtraMessageBox.Show(
                                           "The specified path and file name don't exist." +
                                           "\n\nPlease select the correct workbook first." +
                                           "\nYou can do this if you click the Select workbook button.",
                                           "Find Broken Links for Microsoft Excel",
                                           MessageBoxButtons.OK,
                                           MessageBoxIcon.Exclamation);
                                    }
                                    if (!pressButton)
                                        EditNode.SetValue(0, editName);
                                }
                            }
                            else
                            {
                                if (File.Exists(newFullPath + newName))
                                {
                                    nodeWorkbookString = newFullPath + newName;
                                    if (nodeWorkbook.GetValue(2) != null)
                                    {
                                        ChangeWorkbookValue(oldFullPath + (nodeWorkbook.GetValue(2)).ToString(), nodeWorkbookString);
                                    }
                                    else
                                    {
                                        ChangeWorkbookValue(oldFullPath + editName, nodeWorkbookString);
                                    }
                                }
                                else
                                {
                                    if (!permanentError)
                                    {
                                        permanentError = true;
                                        XtraMessageBox.Show(
                                           "The specified path and file name don't exist." +
                                           "\n\nPlease select the correct workbook first." +
                                           "\nYou can do this if you click the Select workbook button.",
                                           "Find Broken Links for Microsoft Excel",
                                           MessageBoxButtons.OK,
                                           MessageBoxIcon.Exclamation);
                                    }
                                    if (!pressButton)
                                        EditNode.SetValue(0, editName);
                                }
                            }
                        }
                        else
                        {
                            XtraMessageBox.Show(
                               "Sorry, this is not an Excel file.",
                               "Find Broken Links for Microsoft Excel",
                               MessageBoxButtons.OK,
                               MessageBoxIcon.Exclamation);
                            if (!pressButton)
                                EditNode.SetValue(0, editName);
                        }
                        break;

                    case 4: //Change sheet
                        nodeSheet = EditNode;
                        nodeWorkbook = nodeSheet.ParentNode;
                        nodeDir = nodeWorkbook.ParentNode;
                        nodeDisk = nodeDir.ParentNode;
                        oldFullPath = GetOldFullPath(nodeDisk, nodeDir, -1);
                        oldFileName = GetOldFileName(nodeWorkbook);

                        // A sheet change needs the workbook file to exist at the path shown in the
                        // tree; ChangeSheetValue then does the UpdateLink and the formula
                        // rewrites.
                        if (File.Exists(GetNodeValueToString(nodeDisk) + GetNodeValueToString(nodeDir) + GetNodeValueToString(nodeWorkbook)))
                        {
                            ChangeSheetValue(oldFullPath + oldFileName);
                        }
                        else
                        {
                            XtraMessageBox.Show(
                                  string.Format("The specified path and file name don't exist." +
                                  "\n\nPlease select the correct workbook first." +
                                  "\nYou can do this if you click the Select workbook button."),
                                  "Find Broken Links for Microsoft Excel",
                                  MessageBoxButtons.OK,
                                  MessageBoxIcon.Exclamation);
                            EditNode.SetValue(0, editName);
                        }
                        break;

                    case 5: //Change Cell
                        nodeCell = EditNode;
                        nodeSheet = nodeCell.ParentNode;
                        nodeWorkbook = nodeSheet.ParentNode;
                        nodeDir = nodeWorkbook.ParentNode;
                        nodeDisk = nodeDir.ParentNode;
                        oldFullPath = GetOldFullPath(nodeDisk, nodeDir, -1);

                        if (File.Exists(GetNodeValueToString(nodeDisk) + GetNodeValueToString(nodeDir) + GetNodeValueToString(nodeWorkbook)))
                        {
                            // The cell node's Tag indexes references. After a successful rewrite
                            // the entry is replaced at the same index with ReferenseCell set to
                            // newName, because the list hands out copies of the struct.
                            int IndexArray = (int)nodeCell.Tag;
                            SearchResult result = references[IndexArray];
                            if (ChangeCellValue(IndexArray, result))
                            {
                                SearchResult resultNew = new SearchResult(
                                   this.references[IndexArray].ReferenseDisk, 
                                   this.references[IndexArray].ReferenseDir, 
                                   this.references[IndexArray].ReferenseWorkBook,
                                   this.references[IndexArray].ReferenseSheet, 
                                   this.newName, 
                                   this.references[IndexArray].AddressCell, 
                                   this.references[IndexArray].SheetName, 
                                   this.references[IndexArray].Occurrence, 
                                   this.references[IndexArray].LinkStatus);
                                this.references.RemoveAt(IndexArray);
                                this.references.Insert(IndexArray, resultNew);
                            }

                        }
                        else
                        {
                            XtraMessageBox.Show(
                                  string.Format("The specified path and file name don't exist." +
                                  "\n\nPlease select the correct workbook first." +
                                  "\nYou can do this if you click the Select workbook button."),
                                  "Find Broken Links for Microsoft Excel",
                                  MessageBoxButtons.OK,
                                  MessageBoxIcon.Exclamation);
                            EditNode.SetValue(0, editName);
                        }
                        break;
                }
            }
            finally
            {
                ((Excel._Application)ExcelAppObj).Cursor = Excel.XlMousePointer.xlDefault;
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Refreshes the link to fileName with UpdateLink, then rewrites the sheet name in the
        /// formula of every cell node under EditNode through ChangeSheetCellsValue. Errors from
        /// either step are shown in a message box. The workbook found by currentWorkbookName is
        /// passed on, so ChangeReference does not release it.
        /// </summary>
        private void ChangeSheetValue(string fileName)
        {
            Excel._Workbook workBook = null;
            TreeListNode cellNodes;

            Excel.Workbooks wbs = ((Excel._Application)ExcelAppObj).Workbooks;
            if (wbs != null)
            {
                try
                {
                    workBook = wbs[currentWorkbookName];
                    try
                    {
                        // UpdateLink rereads the values of the source named fileName before any
                        // formula is rewritten.
                        workBook.UpdateLink(fileName, Excel.XlLink.xlExcelLinks);
                        try
                        {
                            for (int k = 0; k < EditNode.Nodes.Count; k++)
                            {
                                cellNodes = EditNode.Nodes[k];
                                int IndexArray = (int)cellNodes.Tag;
                                SearchResult result = references[IndexArray];
                                if (ChangeSheetCellsValue(workBook, IndexArray, result))
                                {
                                    SearchResult resultNew = new SearchResult(
                                       this.references[IndexArray].ReferenseDisk, 
                                       this.references[IndexArray].ReferenseDir, 
                                       this.references[IndexArray].ReferenseWorkBook,
                                       this.references[IndexArray].ReferenseSheet,
                                       this.newName, 
                                       this.references[IndexArray].AddressCell, 
                                       this.references[IndexArray].SheetName, 
                                       this.references[IndexArray].Occurrence, 
                                       this.references[IndexArray].LinkStatus);
                                    this.references.RemoveAt(IndexArray);
                                    this.references.Insert(IndexArray, resultNew);
                                }
                               
                            }
                        }
                        catch (Exception ex)
                        {
                            XtraMessageBox.Show(
                                ex.Message, "Find Broken Links for Microsoft Excel",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        // The rescan runs even when rewriting a cell failed, so the tree shows the
                        // workbook as it is now.
                        DoClick(0);

                    }
                    catch (Exception ex)
                    {
                        XtraMessageBox.Show(
                            ex.Message, "Find Broken Links for Microsoft Excel",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        DoClick(0);
                    }
                }
                finally
                {
                    adxUtils.ReleaseComObject(wbs);
                    if (workBook != null) adxUtils.ReleaseComObject(workBook);
                }

            }
        }

        /// <summary>
        /// Redirects every formula link from fileName to newfileName with Workbook.ChangeLink on
        /// the scanned workbook, then rescans with DoClick. A COM error is shown, and the rescan
        /// still runs so the tree matches the workbook.
        /// </summary>
        private void ChangeWorkbookValue(string fileName, string newfileName)
        {
            Excel._Workbook workBook = null;

            Excel.Workbooks wbs = ((Excel._Application)ExcelAppObj).Workbooks;
            if (wbs != null)
            {
                try
                {
                    workBook = wbs[currentWorkbookName];
                    try
                    {
                        workBook.ChangeLink(fileName, newfileName, Excel.XlLinkType.xlLinkTypeExcelLinks);
                        DoClick(0);
                    }
                    catch (Exception ex)
                    {
                        XtraMessageBox.Show(
                            ex.Message, "Find Broken Links for Microsoft Excel",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        DoClick(0);
                    }
                }
                finally
                {
                    adxUtils.ReleaseComObject(wbs);
                    if (workBook != null) adxUtils.ReleaseComObject(workBook);
                }
            }
        }

        /// <summary>
        /// Points the Occurrence-th reference to the result's workbook in the formula of cell
        /// AddressCell on sheet SheetName at the cell newName. True when the formula changed.
        /// </summary>
        private bool ChangeCellValue(int IndexArray, SearchResult result)
        {
            // Passing null makes ChangeReference fetch the workbook by currentWorkbookName and
            // release it afterwards.
            return ChangeReference(null, result, false);
        }

        /// <summary>
        /// Points the Occurrence-th reference to the result's workbook in the formula of cell
        /// AddressCell on sheet SheetName at the sheet newName. True when the formula changed.
        /// </summary>
        private bool ChangeSheetCellsValue(Excel._Workbook workBook, int IndexArray, SearchResult result)
        {
            // The caller owns workBook, so ChangeReference leaves it unreleased.
            return ChangeReference(workBook, result, true);
        }

        /// <summary>
        /// Finds the Occurrence-th [file] outside quoted text in the cell's current formula. It
        /// replaces either the sheet name after that match or the cell address after its '!' with
        /// newName. With ='C:\Data\[Book1.xlsx]Sheet1'!$A$1, newName Sheet2 gives ...Sheet2'!$A$1
        /// and newName B5 gives ...Sheet1'!B5. It returns false when that occurrence is absent, no
        /// '!' follows, or the text would not change.
        /// </summary>
        private bool ChangeReference(Excel._Workbook workBook, SearchResult result, bool changeSheet)
        {
            Excel.Workbooks wbs = null;
            Excel.Sheets sheets = null;
            Excel.Worksheet sheet = null;
            Excel.Range cell = null;
            try
            {
                // Only a workbook fetched here is released in finally; a non-null wbs marks that
                // case.
                if (workBook == null)
                {
                    wbs = ((Excel._Application)ExcelAppObj).Workbooks;
                    workBook = wbs[currentWorkbookName];
                }
                sheets = workBook.Worksheets;
                sheet = (Excel.Worksheet)sheets[result.SheetName];
                cell = sheet.get_Range(result.AddressCell, Type.Missing);
                string formula = cell.Formula.ToString();
                string wbName = "[" + result.ReferenseWorkBook + "]";
                int occurrence = 0;
                bool inText = false;
                // Text in quotes is no link, as in RemoveTextFromFormula.
                for (int i = 0; i < formula.Length; i++)
                {
                    if (formula[i] == '"')
                    {
                        // A doubled quote inside text toggles twice and leaves the state
                        // unchanged, so escaped quotes do not end the text.
                        inText = !inText;
                    }
                    else if (!inText && string.Compare(formula, i, wbName, 0, wbName.Length, StringComparison.OrdinalIgnoreCase) == 0
                        && ++occurrence == result.Occurrence)
                    {
                        // Reached only for the wanted match: the && order increments occurrence
                        // only on real matches outside text, so the first match counts 1 and the
                        // second 2.
                        int sheetStart = i + wbName.Length;
                        int sheetEnd = formula.IndexOf('!', sheetStart);
                        if (sheetEnd < 0)
                            return false;
                        string newFormula;
                        if (changeSheet)
                        {
                            // A closing apostrophe before '!' is kept in place, so a quoted sheet
                            // name keeps its quotes around the new name.
                            int nameEnd = formula[sheetEnd - 1] == '\'' ? sheetEnd - 1 : sheetEnd;
                            newFormula = formula.Substring(0, sheetStart) + newName + formula.Substring(nameEnd);
                        }
                        else
                        {
                            FindCellAddress(formula, sheetEnd + 1);
                            // FindCellAddress sets cellAddress.PositionEnd, and the rest of the
                            // formula resumes from there.
                            newFormula = formula.Substring(0, sheetEnd + 1) + newName + formula.Substring(cellAddress.PositionEnd);
                        }
                        if (newFormula == formula)
                            return false;
                        // Only a changed formula is written back to the cell.
                        cell.Formula = newFormula;
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                adxUtils.ReleaseComObject(cell);
                adxUtils.ReleaseComObject(sheet);
                adxUtils.ReleaseComObject(sheets);
                if (wbs != null)
                {
                    adxUtils.ReleaseComObject(workBook);
                    adxUtils.ReleaseComObject(wbs);
                }
            }
        }

        #endregion

        #region variables

        private PanelControl Header;
        private PanelControl Panel;
        private TaskPaneTemplate taskPaneTemplate1;
        private IContainer components;
        private SimpleButton simpleButton1;
        public CustomDXTreeList trFindLinks;
        private TreeListColumn treeListColumn1;
        private TreeListColumn treeListColumn2;
        private ImageList imageList1;
        private TreeListColumn treeListColumn3;
        private RepositoryItemTextEdit repositoryItemTextEdit1;
        public TreeList trListHeader;
        public TreeListColumn treeListColumn4;
        private ToolTip toolTip1;
        private ToolTip toolTip2;
        private ToolTip toolTip3;

        /// <summary>
        /// Shared output of FindCellAddress, read by FindReferences and ChangeReference right after
        /// each call.
        /// </summary>
        private CellAddress cellAddress = new CellAddress(); //ячейка, в которой найдена ссылка
        /// <summary>
        /// Rebuilt by GetWorkbookNames at every scan and searched by IsWorkbookOpen.
        /// </summary>
        private WorkbookNames workbookNames = new WorkbookNames();   //массив открытых книг
        /// <summary>
        /// One entry for each Excel link source of the scanned workbook, in LinkSources order;
        /// FindReferences searches every formula for each entry.
        /// </summary>
        private LinkSources linkSources = new LinkSources();
        /// <summary>
        /// Node text before the current change, set by ShownEditor or by the action-button handler;
        /// it is used to restore the node and to name the old link.
        /// </summary>
        private string editName;
        /// <summary>
        /// Replacement text, either typed in the editor or returned by a dialog; SetNewNodeValue
        /// trims and normalizes it for disks.
        /// </summary>
        private string newName;
        /// <summary>
        /// Disk and folder picked in the dialogs; SetNewNodeValue reads them only when pressButton
        /// is true.
        /// </summary>
        private string newNameDisk;
        private string newNameDir;

        /// <summary>
        /// Node being changed, set by ShowingEditor or OnTreeListButtonClick before SetNewNodeValue
        /// runs; ChangeSheetValue also reads its cell children.
        /// </summary>
        private TreeListNode EditNode;
        /// <summary>
        /// Node the popup menu was opened for; NeedRestoreFocused records that focus moved away
        /// from it while the menu was open.
        /// </summary>
        private TreeListNode SavedFocused;
        private bool NeedRestoreFocused;

        /// <summary>
        /// Set when the editor text changes and cleared when the editor hides.
        /// </summary>
        private bool valueChanged;
        private CheckEdit chEdit1;

        /// <summary>
        /// Cached bold variant of the tree font, built on first use by CustomDrawNodeCell.
        /// </summary>
        private Font boldFont;
        private Bitmap treeImages;
        private Bitmap stateImages1;
        private Bitmap stateImages2;
        private Bitmap stateImages3;
        /// <summary>
        /// Cached DPI for PixelsPerInch; 0 means not read yet.
        /// </summary>
        private int fPixelsPerInch;

        /// <summary>
        /// LinkSources result of the last DoClick, which ShowLinks hands to FillLinkSources.
        /// </summary>
        private Array LinkSourcesObj;

        #endregion;

        /// <summary>
        /// The construction order matters. The skin assembly is registered before the designer code
        /// builds skinned controls, and the template's bar manager gets its non-public Activate
        /// call through reflection before MyInitializeComponent attaches the popup menu to it.
        /// treeButton exists before any mouse event, and the designer's sample nodes are cleared
        /// before the saved check box state is restored.
        /// </summary>
        public ADXExcelTaskPane1()
        {
            SkinManager.Default.RegisterAssembly(typeof(AblebitsSP).Assembly);
            InitializeComponent();
            AddIn.ChangeSkinStyle(AddIn.OfficeColorScheme);
              
            taskPaneTemplate1.addinBarManager.GetType().InvokeMember("Activate", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, null, taskPaneTemplate1.addinBarManager, null);

            treeButton = new TreeListButton(this, trFindLinks);
            treeButton.OnClick += new EventHandler(OnTreeListButtonClick);

            // Removes the sample nodes appended by the designer code.
            trFindLinks.ClearNodes();
            RegistryLoad();
            MyInitializeComponent();
            ApplyDefaultSkinStyle();
            if (DevExpress.LookAndFeel.UserLookAndFeel.Default.SkinName == "Ixnenex_MetroXL")
                simpleButton1.Location = new Point(simpleButton1.Location.X - 4, simpleButton1.Location.Y);
        }

        /// <summary>
        /// Builds the right-click menu with Edit and Open Source and wires their click handlers.
        /// The menu is attached to the template's bar manager, and its CloseUp handler hooked, only
        /// when that manager exists.
        /// </summary>
        private void MyInitializeComponent()
        {
            this.barBtEditLink = new DevExpress.XtraBars.BarButtonItem();
            this.barBtOpenSource = new DevExpress.XtraBars.BarButtonItem();
            this.mnuPopup = new DevExpress.XtraBars.PopupMenu(this.components);

            this.barBtEditLink.Caption = "Edit";
            this.barBtEditLink.ShortcutKeyDisplayString = "F2";
            this.barBtEditLink.Hint = "Open Source";
            this.barBtEditLink.Id = 1;
            this.barBtEditLink.Name = "barBtEditLink";
            this.barBtEditLink.Tag = "100";
            this.barBtEditLink.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.EditLink_Click);

            this.barBtOpenSource.Caption = "Open Source";
            this.barBtOpenSource.Hint = "Open Source";
            this.barBtOpenSource.Id = 2;
            this.barBtOpenSource.Name = "barBtOpenSource";
            this.barBtOpenSource.Tag = "110";
            this.barBtOpenSource.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.OpenSource_Click);

            BarManager barManager = taskPaneTemplate1.AddinBarManager;
            if (barManager != null)
            {
                this.mnuPopup.LinksPersistInfo.AddRange(new LinkPersistInfo[] {
                new LinkPersistInfo(this.barBtEditLink),
                new LinkPersistInfo(this.barBtOpenSource)});

                this.mnuPopup.Manager = barManager;
                this.mnuPopup.Name = "mnuPopup";
                this.mnuPopup.CloseUp += mnuPopup_CloseUp;
            }

        }

        #region Task pane template buttons

        /// <summary>
        /// When the about form returns Abort, the pane closes and both of the add-in's command-bar
        /// buttons go back to the up state.
        /// </summary>
        private void taskPaneTemplate1_AdxAboutClick(object sender, EventArgs e)
        {
            using (AdxThreadInfo adxTh = new AdxThreadInfo())
            {
                if (adxTh.ShowAboutForm(false) == DialogResult.Abort)
                {
                    Close();
                    AddIn.adxCommandBarButton1.State = ADXMsoButtonState.adxMsoButtonUp;
                    AddIn.adxCommandBarButton2.State = ADXMsoButtonState.adxMsoButtonUp;
                }
            }
        }

        /// <summary>
        /// The activate button is hidden once Method2 returns true for this product title, help
        /// file and host name.
        /// </summary>
        private void taskPaneTemplate1_AdxActivateClick(object sender, EventArgs e)
        {
            using (AdxThreadInfo adxTh = new AdxThreadInfo())
            {
                if (adxTh.AppObject.Method2("Find Broken Links for Microsoft Excel", Consts.HelpFilename, "Excel"))
                {
                    taskPaneTemplate1.ShowActivateButton = BarItemVisibility.Never;
                }
            }
        }

        /// <summary>
        /// Opens the help file named in Consts.HelpFilename.
        /// </summary>
        private void taskPaneTemplate1_AdxHelpClick(object sender, EventArgs e)
        {
            adxHtmlHelp.ShowHelp(Consts.HelpFilename);
        }

        /// <summary>
        /// Passes the string from GenerateSupportMail to the shell.
        /// </summary>
        private void taskPaneTemplate1_AdxSupportClick(object sender, EventArgs e)
        {
            using (AdxThreadInfo adxTh = new AdxThreadInfo())
            {
                Process.Start(adxTh.GenerateSupportMail());
            }
        }

        /// <summary>
        /// Opens a fixed web address with the default handler.
        /// </summary>
        private void taskPaneTemplate1_AdxLogoClick(object sender, EventArgs e)
        {
            Process.Start("http://www.vendor.example/find-broken-links-excel/index.php?r1=visitsite&r2=xl-find-broken-links&r3=about");
        }

        #endregion

        /// <summary>
        /// Windows default Form Load event handler.
        /// </summary>
        private void ADXExcelTaskPane1_Load(object sender, EventArgs e)
        {
            // On screens above 96 DPI the result header grows by 3 pixels and the Find links
            // button moves 2 pixels left.
            if (PixelsPerInch > 96)
            {
                trListHeader.Size = new Size(trListHeader.Size.Width, trListHeader.Size.Height + 3);
                simpleButton1.Location = new Point(simpleButton1.Location.X - 2, simpleButton1.Location.Y);
            }
        }

        /// <summary>
        /// If you define and register a Before ADXTaskPaneHide event handler in the designer and return true in the 'cancel' method parameter, this method will be skipped.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">An AddinExpress.XL.ADXAfterTaskPaneHideEventArgs that contains the event data</param>
        private void ADXExcelTaskPane1_ADXAfterTaskPaneHide(object sender, AddinExpress.XL.ADXAfterTaskPaneHideEventArgs e)
        {
            // The check box state is saved and the results are dropped on hide, so the next show
            // starts with an empty tree and the default caption.
            RegistrySave();
            trFindLinks.ClearNodes();
            treeListColumn4.Caption = "Search results for ...";
        }


        /// <summary>
        /// If you define and register a Before ADXTaskPaneShow event handler in the designer and return true in the 'cancel' method parameter, this method will be skipped.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">An AddinExpress.XL.ADXAfterTaskPaneShowEventArgs that contains the event data</param>
        private void ADXExcelTaskPane1_ADXAfterTaskPaneShow(object sender, AddinExpress.XL.ADXAfterTaskPaneShowEventArgs e)
        {
            // Hides the activate button for an activated copy, creates the three tool tips only on
            // the first show, and leaves all three inactive; ToolTipActivate1 to 3 switch them on
            // later.
            using (AdxThreadInfo adxTh = new AdxThreadInfo())
            {
                if (adxTh.ActivatedVersion)
                {
                    taskPaneTemplate1.ShowActivateButton = BarItemVisibility.Never;
                }
            }

            if (toolTip1 == null)
            {
                toolTip1 = new ToolTip();
                toolTip2 = new ToolTip();
                toolTip3 = new ToolTip();

                toolTip1.SetToolTip(this.trFindLinks, Consts.btnSetAsRightValue1);
                toolTip2.SetToolTip(this.trFindLinks, Consts.btnSetAsRightValue2);
                toolTip3.SetToolTip(this.trFindLinks, Consts.btnSetAsRightValue3);
            }

            toolTip1.Active = false;
            toolTip2.Active = false;
            toolTip3.Active = false;
        }


        /// <summary>
        /// If you define and register a Before ADXSplitterMove event handler in the designer and return true in the 'cancel' method parameter, this method will be skipped.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">An AddinExpress.XL.ADXAfterSplitterMoveEventArgs that contains the event data</param>
        private void ADXExcelTaskPane1_ADXSplitterMove(object sender, ADXExcelTaskPane.ADXSplitterMoveEventArgs e)
        {
            // Refuses to shrink the pane below 300 pixels. With Width 320, a move to 280 is
            // cancelled; a move from 250 to 280 is allowed, because it widens the pane.
            if (e.NewRegionSize.Width < 300)
            {
                if (Width - e.NewRegionSize.Width > 0)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// If you define and register a Before ADXCloseButtonClick event handler in the designer and return true in the 'cancel' method parameter, this method will be skipped.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">An AddinExpress.XL.ADXCloseButtonClickEventArgs that contains the event data</param>
        private void ADXExcelTaskPane1_ADXCloseButtonClick(object sender, AddinExpress.XL.ADXCloseButtonClickEventArgs e)
        {
        }

        /// <summary>
        /// If you define and register a Before ADXBeforeCellEdit event handler in the designer and return true in the 'cancel' method parameter, this method will be skipped.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">An AddinExpress.XL.ADXBeforeCellEditEventArgs that contains the event data</param>
        private void ADXExcelTaskPane1_ADXBeforeCellEdit(object sender, AddinExpress.XL.ADXBeforeCellEditEventArgs e)
        {
            // Excel has entered cell edit mode, so the whole pane is disabled until
            // ADXAfterCellEdit enables it again.
            EnableControl(this, false);
        }

        /// <summary>
        /// If you define and register a Before ADXAfterCellEdit event handler in the designer and return true in the 'cancel' method parameter, this method will be skipped.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">Contains the event data</param>
        private void ADXExcelTaskPane1_ADXAfterCellEdit(object sender, AddinExpress.XL.ADXAfterCellEditEventArgs e)
        {
            EnableControl(this, true);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns the designer's image list and the popup menu built in
            // MyInitializeComponent, so disposing it frees both.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Control Designer generated code

        /// <summary>
        /// Designer layout: a task-pane template holds the Broken only check box and the Find links
        /// button in its header, with a one-column header tree and the result tree below. The
        /// result tree gets a name column, an Action button column and a hidden third column, plus
        /// six sample nodes. All tree, editor and pane events are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ADXExcelTaskPane1));
            this.Header = new DevExpress.XtraEditors.PanelControl();
            this.Panel = new DevExpress.XtraEditors.PanelControl();
            this.taskPaneTemplate1 = new AddinExpress.AddIns.Templates.TaskPaneTemplate();
            this.chEdit1 = new DevExpress.XtraEditors.CheckEdit();
            this.simpleButton1 = new DevExpress.XtraEditors.SimpleButton();
            this.trFindLinks = new AddinExpress.AddIns.xlFindBrokenLinks.CustomDXTreeList();
            this.treeListColumn1 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.treeListColumn2 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeListColumn3 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.trListHeader = new DevExpress.XtraTreeList.TreeList();
            this.treeListColumn4 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            ((System.ComponentModel.ISupportInitialize)(this.Header)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Panel)).BeginInit();
            this.taskPaneTemplate1.HeaderPanel.SuspendLayout();
            this.taskPaneTemplate1.InnerPanel.SuspendLayout();
            this.taskPaneTemplate1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chEdit1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trFindLinks)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trListHeader)).BeginInit();
            this.SuspendLayout();
            // 
            // Header
            // 
            this.Header.Appearance.BackColor = System.Drawing.Color.White;
            this.Header.Appearance.Options.UseBackColor = true;
            this.Header.Appearance.Options.UseImage = true;
            this.Header.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.Header.Dock = System.Windows.Forms.DockStyle.Top;
            this.Header.Location = new System.Drawing.Point(0, 0);
            this.Header.LookAndFeel.SkinName = "Ablebits_Blue1";
            this.Header.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Skin;
            this.Header.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Header.Name = "Header";
            this.Header.Size = new System.Drawing.Size(382, 40);
            this.Header.TabIndex = 7;
            // 
            // Panel
            // 
            this.Panel.Appearance.BackColor = System.Drawing.Color.White;
            this.Panel.Appearance.BackColor2 = System.Drawing.Color.White;
            this.Panel.Appearance.BorderColor = System.Drawing.Color.White;
            this.Panel.Appearance.Options.UseBackColor = true;
            this.Panel.Appearance.Options.UseBorderColor = true;
            this.Panel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Panel.Location = new System.Drawing.Point(6, 40);
            this.Panel.LookAndFeel.SkinName = "Ablebits_Blue1";
            this.Panel.Margin = new System.Windows.Forms.Padding(0);
            this.Panel.Name = "Panel";
            this.Panel.Size = new System.Drawing.Size(370, 415);
            this.Panel.TabIndex = 11;
            // 
            // taskPaneTemplate1
            // 
            this.taskPaneTemplate1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.taskPaneTemplate1.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // taskPaneTemplate1.Header
            // 
            this.taskPaneTemplate1.HeaderPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("taskPaneTemplate1.Header.BackgroundImage")));
            this.taskPaneTemplate1.HeaderPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.taskPaneTemplate1.HeaderPanel.Controls.Add(this.chEdit1);
            this.taskPaneTemplate1.HeaderPanel.Controls.Add(this.simpleButton1);
            this.taskPaneTemplate1.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.taskPaneTemplate1.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.taskPaneTemplate1.HeaderPanel.Name = "Header";
            this.taskPaneTemplate1.HeaderPanel.Size = new System.Drawing.Size(300, 34);
            this.taskPaneTemplate1.HeaderPanel.TabIndex = 7;
            // 
            // taskPaneTemplate1.Panel
            // 
            this.taskPaneTemplate1.InnerPanel.Appearance.BackColor = System.Drawing.Color.White;
            this.taskPaneTemplate1.InnerPanel.Appearance.BackColor2 = System.Drawing.Color.White;
            this.taskPaneTemplate1.InnerPanel.Appearance.BorderColor = System.Drawing.Color.White;
            this.taskPaneTemplate1.InnerPanel.Appearance.Options.UseBackColor = true;
            this.taskPaneTemplate1.InnerPanel.Appearance.Options.UseBorderColor = true;
            this.taskPaneTemplate1.InnerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.taskPaneTemplate1.InnerPanel.Controls.Add(this.trFindLinks);
            this.taskPaneTemplate1.InnerPanel.Controls.Add(this.trListHeader);
            this.taskPaneTemplate1.InnerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.taskPaneTemplate1.InnerPanel.Location = new System.Drawing.Point(6, 34);
            this.taskPaneTemplate1.InnerPanel.LookAndFeel.SkinName = "The Asphalt World";
            this.taskPaneTemplate1.InnerPanel.LookAndFeel.UseDefaultLookAndFeel = false;
            this.taskPaneTemplate1.InnerPanel.LookAndFeel.UseWindowsXPTheme = true;
            this.taskPaneTemplate1.InnerPanel.Margin = new System.Windows.Forms.Padding(0);
            this.taskPaneTemplate1.InnerPanel.Name = "Panel";
            this.taskPaneTemplate1.InnerPanel.Padding = new System.Windows.Forms.Padding(2);
            this.taskPaneTemplate1.InnerPanel.Size = new System.Drawing.Size(288, 366);
            this.taskPaneTemplate1.InnerPanel.TabIndex = 11;
            this.taskPaneTemplate1.Location = new System.Drawing.Point(0, 0);
            this.taskPaneTemplate1.LookAndFeel.SkinName = "Ablebits_Blue1";
            this.taskPaneTemplate1.MinimumSize = new System.Drawing.Size(125, 125);
            this.taskPaneTemplate1.Name = "taskPaneTemplate1";
            this.taskPaneTemplate1.ShowActivateButton = DevExpress.XtraBars.BarItemVisibility.Never;
            this.taskPaneTemplate1.ShowOptionsButton = DevExpress.XtraBars.BarItemVisibility.Always;
            this.taskPaneTemplate1.Size = new System.Drawing.Size(300, 432);
            this.taskPaneTemplate1.TabIndex = 2;
            this.taskPaneTemplate1.AdxAboutClick += new AddinExpress.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_AdxAboutClick);
            this.taskPaneTemplate1.AdxHelpClick += new AddinExpress.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_AdxHelpClick);
            this.taskPaneTemplate1.AdxSupportClick += new AddinExpress.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_AdxSupportClick);
            this.taskPaneTemplate1.AdxLogoClick += new AddinExpress.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_AdxLogoClick);
            this.taskPaneTemplate1.AdxActivateClick += new AddinExpress.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_AdxActivateClick);
            // 
            // chEdit1
            // 
            this.chEdit1.Location = new System.Drawing.Point(6, 7);
            this.chEdit1.Name = "chEdit1";
            this.chEdit1.Properties.Appearance.ForeColor = System.Drawing.Color.White;
            this.chEdit1.Properties.Appearance.Options.UseForeColor = true;
            this.chEdit1.Properties.AutoWidth = true;
            this.chEdit1.Properties.Caption = "Broken only";
            this.chEdit1.Size = new System.Drawing.Size(79, 19);
            this.chEdit1.TabIndex = 0;
            // 
            // simpleButton1
            // 
            this.simpleButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.simpleButton1.Location = new System.Drawing.Point(206, 4);
            this.simpleButton1.Name = "simpleButton1";
            this.simpleButton1.Size = new System.Drawing.Size(90, 26);
            this.simpleButton1.TabIndex = 1;
            this.simpleButton1.Text = "Find links";
            this.simpleButton1.Click += new System.EventHandler(this.simpleButton1_Click);
            // 
            // trFindLinks
            // 
            this.trFindLinks.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.trFindLinks.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn1,
            this.treeListColumn2,
            this.treeListColumn3});
            this.trFindLinks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trFindLinks.Location = new System.Drawing.Point(2, 22);
            this.trFindLinks.Name = "trFindLinks";
            this.trFindLinks.BeginUnboundLoad();
            this.trFindLinks.AppendNode(new object[] {
            "C:"}, -1);
            this.trFindLinks.AppendNode(new object[] {
            "\\Dir1\\Dir2\\"}, 0);
            this.trFindLinks.AppendNode(new object[] {
            "Book1"}, 1);
            this.trFindLinks.AppendNode(new object[] {
            "Sheet1ffdf dfdsff  dsfsdfdsfsdf sdfsdf ereregdgsdfgsdgsdg "}, 2);
            this.trFindLinks.AppendNode(new object[] {
            "Sheet2"}, 2);
            this.trFindLinks.AppendNode(new object[] {
            "WWWWWWWWWWWWWWWWWWWWWWWWWWWWWWW"}, 2);
            this.trFindLinks.EndUnboundLoad();
            this.trFindLinks.OptionsBehavior.AllowExpandOnDblClick = false;
            this.trFindLinks.OptionsBehavior.ImmediateEditor = false;
            this.trFindLinks.OptionsMenu.EnableColumnMenu = false;
            this.trFindLinks.OptionsMenu.EnableFooterMenu = false;
            this.trFindLinks.OptionsPrint.UsePrintStyles = true;
            this.trFindLinks.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.trFindLinks.OptionsSelection.MultiSelect = true;
            this.trFindLinks.OptionsSelection.UseIndicatorForSelection = true;
            this.trFindLinks.OptionsView.ShowColumns = false;
            this.trFindLinks.OptionsView.ShowFocusedFrame = false;
            this.trFindLinks.OptionsView.ShowIndentAsRowStyle = true;
            this.trFindLinks.OptionsView.ShowIndicator = false;
            this.trFindLinks.OptionsView.ShowVertLines = false;
            this.trFindLinks.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit1});
            this.trFindLinks.Size = new System.Drawing.Size(284, 342);
            this.trFindLinks.StateImageList = this.imageList1;
            this.trFindLinks.TabIndex = 2;
            this.trFindLinks.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.trFindLinks_FocusedNodeChanged);
            this.trFindLinks.ShownEditor += new System.EventHandler(this.trFindLinks_ShownEditor);
            this.trFindLinks.HiddenEditor += new System.EventHandler(this.trFindLinks_HiddenEditor);
            this.trFindLinks.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.trFindLinks_CustomDrawNodeCell);
            this.trFindLinks.CustomDrawNodeImages += new DevExpress.XtraTreeList.CustomDrawNodeImagesEventHandler(this.trFindLinks_CustomDrawNodeImages);
            this.trFindLinks.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.trFindLinks_ShowingEditor);
            this.trFindLinks.MouseDown += new System.Windows.Forms.MouseEventHandler(this.trFindLinks_MouseDown);
            this.trFindLinks.MouseMove += new System.Windows.Forms.MouseEventHandler(this.trFindLinks_MouseMove);
            this.trFindLinks.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trFindLinks_MouseUp);
            // 
            // treeListColumn1
            // 
            this.treeListColumn1.Caption = "treeList";
            this.treeListColumn1.ColumnEdit = this.repositoryItemTextEdit1;
            this.treeListColumn1.FieldName = "treeListColumn1";
            this.treeListColumn1.MinWidth = 107;
            this.treeListColumn1.Name = "treeListColumn1";
            this.treeListColumn1.OptionsColumn.AllowMove = false;
            this.treeListColumn1.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumn1.OptionsColumn.AllowSize = false;
            this.treeListColumn1.OptionsColumn.AllowSort = false;
            this.treeListColumn1.OptionsColumn.ShowInCustomizationForm = false;
            this.treeListColumn1.Visible = true;
            this.treeListColumn1.VisibleIndex = 0;
            this.treeListColumn1.Width = 214;
            // 
            // repositoryItemTextEdit1
            // 
            this.repositoryItemTextEdit1.AutoHeight = false;
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            this.repositoryItemTextEdit1.EditValueChanged += new System.EventHandler(this.repositoryItemTextEdit1_EditValueChanged);
            // 
            // treeListColumn2
            // 
            this.treeListColumn2.AllowIncrementalSearch = false;
            this.treeListColumn2.Caption = "Action";
            this.treeListColumn2.FieldName = "Action";
            this.treeListColumn2.Name = "treeListColumn2";
            this.treeListColumn2.OptionsColumn.AllowEdit = false;
            this.treeListColumn2.OptionsColumn.AllowFocus = false;
            this.treeListColumn2.OptionsColumn.AllowMove = false;
            this.treeListColumn2.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumn2.OptionsColumn.AllowSize = false;
            this.treeListColumn2.OptionsColumn.AllowSort = false;
            this.treeListColumn2.OptionsColumn.FixedWidth = true;
            this.treeListColumn2.OptionsColumn.ReadOnly = true;
            this.treeListColumn2.OptionsColumn.ShowInCustomizationForm = false;
            this.treeListColumn2.Visible = true;
            this.treeListColumn2.VisibleIndex = 1;
            this.treeListColumn2.Width = 20;
            // 
            // treeListColumn3
            // 
            this.treeListColumn3.Caption = "treeListColumn3";
            this.treeListColumn3.FieldName = "treeListColumn3";
            this.treeListColumn3.Name = "treeListColumn3";
            this.treeListColumn3.SortOrder = System.Windows.Forms.SortOrder.Ascending;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "folder16.ico");
            this.imageList1.Images.SetKeyName(1, "excel16.ico");
            this.imageList1.Images.SetKeyName(2, "workbook16.ico");
            this.imageList1.Images.SetKeyName(3, "network16.ico");
            this.imageList1.Images.SetKeyName(4, "networkdisk16.ico");
            this.imageList1.Images.SetKeyName(5, "disk.ico");
            // 
            // trListHeader
            // 
            this.trListHeader.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.trListHeader.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn4});
            this.trListHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.trListHeader.Location = new System.Drawing.Point(2, 2);
            this.trListHeader.Name = "trListHeader";
            this.trListHeader.OptionsMenu.EnableColumnMenu = false;
            this.trListHeader.OptionsMenu.EnableFooterMenu = false;
            this.trListHeader.OptionsPrint.UsePrintStyles = true;
            this.trListHeader.OptionsView.ShowIndicator = false;
            this.trListHeader.Size = new System.Drawing.Size(284, 20);
            this.trListHeader.TabIndex = 1;
            this.trListHeader.TabStop = false;
            // 
            // treeListColumn4
            // 
            this.treeListColumn4.Caption = "Search results for …";
            this.treeListColumn4.FieldName = "Search results for …";
            this.treeListColumn4.Name = "treeListColumn4";
            this.treeListColumn4.OptionsColumn.AllowEdit = false;
            this.treeListColumn4.OptionsColumn.AllowFocus = false;
            this.treeListColumn4.OptionsColumn.AllowMove = false;
            this.treeListColumn4.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumn4.OptionsColumn.AllowSize = false;
            this.treeListColumn4.OptionsColumn.AllowSort = false;
            this.treeListColumn4.OptionsColumn.ShowInCustomizationForm = false;
            this.treeListColumn4.Visible = true;
            this.treeListColumn4.VisibleIndex = 0;
            // 
            // ADXExcelTaskPane1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScrollMinSize = new System.Drawing.Size(0, 250);
            this.ClientSize = new System.Drawing.Size(300, 432);
            this.Controls.Add(this.taskPaneTemplate1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "ADXExcelTaskPane1";
            this.Text = "Find Broken Links for Microsoft Excel";
            this.ADXAfterTaskPaneShow += new AddinExpress.XL.ADXAfterTaskPaneShowEventHandler(this.ADXExcelTaskPane1_ADXAfterTaskPaneShow);
            this.ADXAfterTaskPaneHide += new AddinExpress.XL.ADXAfterTaskPaneHideEventHandler(this.ADXExcelTaskPane1_ADXAfterTaskPaneHide);
            this.ADXBeforeCellEdit += new AddinExpress.XL.ADXBeforeCellEditEventHandler(this.ADXExcelTaskPane1_ADXBeforeCellEdit);
            this.ADXAfterCellEdit += new AddinExpress.XL.ADXAfterCellEditEventHandler(this.ADXExcelTaskPane1_ADXAfterCellEdit);
            this.ADXCloseButtonClick += new AddinExpress.XL.ADXCloseButtonClickEventHandler(this.ADXExcelTaskPane1_ADXCloseButtonClick);
            this.ADXSplitterMove += new AddinExpress.XL.ADXExcelTaskPane.ADXSplitterMoveEventHandler(this.ADXExcelTaskPane1_ADXSplitterMove);
            this.Load += new System.EventHandler(this.ADXExcelTaskPane1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.Header)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Panel)).EndInit();
            this.taskPaneTemplate1.HeaderPanel.ResumeLayout(false);
            this.taskPaneTemplate1.InnerPanel.ResumeLayout(false);
            this.taskPaneTemplate1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chEdit1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trFindLinks)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trListHeader)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
