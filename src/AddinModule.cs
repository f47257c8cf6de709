/*
 * Hosts the Excel add-in: a ribbon button, a toolbar button and a menu entry all lead to DoClick.
 * DoClick checks the Excel version, Protected View and the trial licence, then toggles the
 * broken-links task pane. Excel window and sheet events, plus a hook that watches EXCEL7 windows
 * being created and destroyed, keep those buttons enabled only while a worksheet is in view. The
 * hook does not act itself: it sends a registered message back to the module, and
 * OnAddinSendMessage decides what to do from the code it carries. At start-up the thread culture
 * follows Excel's UI language, and the DevExpress skin follows the Office version and colour
 * scheme, being reapplied whenever the scheme changes.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using AddinExpress.AddIns.Common.Windows;
using AddinExpress.MSO;
using AddinExpress.XL;

using DevExpress.UserSkins;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.XtraEditors;

using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace AddinExpress.AddIns.xlFindBrokenLinks {
    /// <summary>
    ///   Add-in Express XL Add-in Module
    /// </summary>
    [ProgId("xlFindBrokenLinks.AddinModule")]
    [Guid("7C95DCFB-6C74-4197-8584-92320B2CC440")]
    public class AddinModule : ADXAddinModule
    {
        private const int WM_USER = 0x400;
        private const int WM_DESTROY = 0x0002;
        private const int WM_CREATE = 0x0001;
    
        private adxRegistry Reg;
		/// <summary>
		/// RegisterWindowMessage returns the same identifier for the same string anywhere in the
		/// session, so this is the value OnHookMessage sends and OnAddinSendMessage compares
		/// against.
		/// </summary>
		uint userMsg = WinAPI.RegisterWindowMessage("WM_ADDIN_FINDBROKENLINKCOMMAND");

        public bool pressed;
        public CultureInfo newCulture;
        private CultureInfo OldCulture;

        /// <summary>
        /// Created in AddinInitialize and disposed in AddinBeginShutdown; its OnMessage events feed
        /// OnHookMessage.
        /// </summary>
        private WinAPI_FBL.CallWndProcHook messageHook;

        private ADXRibbonTab adxRibbonTab1;
        private ADXExcelTaskPanesManager adxExcelTaskPanesManager1;
        /// <summary>
        /// Public so that handlers here can reach the pane instance; TaskPaneInstance stays null
        /// until ShowFindPanel creates it.
        /// </summary>
        public ADXExcelTaskPanesCollectionItem adxExcelTaskPanesCollectionItem1;

        private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel1;
        private ADXRibbonGroup adxRibbonGroup1;
        private ADXRibbonButton adxRibbonButton1;
        private ADXCommandBar adxCmdBar;
        private ADXCommandBar adxCmdBarPopup;
        private ADXCommandBarPopup adxCommandBarPopup1;
        private ADXExcelAppEvents adxExcelEvents;
        public ADXCommandBarButton adxCommandBarButton1;
        public ADXCommandBarButton adxCommandBarButton2;
        private ImageList imageList1;
        private ImageList imageList2;
        private System.ComponentModel.IContainer components;
        private ADXCommandBarPopup adxCommandBarPopup2;
        
        /// <summary>
        ///   AddinModule class constructor
        /// </summary>
        public AddinModule()
        {
            Application.EnableVisualStyles();
            // The skin assembly must be registered before InitializeComponent, because
            // InitializeComponent assigns a skin name that this assembly provides.
            SkinManager.Default.RegisterAssembly(typeof(DevExpress.UserSkins.IxnenexSP).Assembly);
            InitializeComponent();

            // Registers the add-in for the current user only.
            RegisterForAllUsers = false;
        }

        /// <summary>
        /// Designer-built setup: both command-bar buttons share one Click handler, and that handler
        /// and the ribbon button both end in DoClick. The pane floats and can be docked only at the
        /// top or bottom.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxRibbonTab1 = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.adxExcelTaskPanesManager1 = new AddinExpress.XL.ADXExcelTaskPanesManager(this.components);
            this.adxExcelTaskPanesCollectionItem1 = new AddinExpress.XL.ADXExcelTaskPanesCollectionItem(this.components);
            this.defaultLookAndFeel1 = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
            this.adxCmdBar = new AddinExpress.MSO.ADXCommandBar(this.components);
            this.adxCommandBarButton1 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.adxCmdBarPopup = new AddinExpress.MSO.ADXCommandBar(this.components);
            this.adxCommandBarPopup1 = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.adxCommandBarPopup2 = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.adxCommandBarButton2 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxExcelEvents = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
            // 
            // adxRibbonTab1
            // 
            this.adxRibbonTab1.Caption = "IxneNex.com Toolbox";
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup1);
            this.adxRibbonTab1.Id = "IXNENEX-TOOLBOX.TAB";
            this.adxRibbonTab1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonTab1.Shared = true;
            // 
            // adxRibbonGroup1
            // 
            this.adxRibbonGroup1.Caption = "Finding Links";
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton1);
            this.adxRibbonGroup1.Id = "IXNENEX-TOOLBOX.TAB.GROUPS.FINDLINKS";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonGroup1.Shared = true;
            // 
            // adxRibbonButton1
            // 
            this.adxRibbonButton1.Caption = "Find Broken Links";
            this.adxRibbonButton1.Id = "IXNENEX-TOOLBOX.TAB.GROUPS.BUTTON.FBL";
            this.adxRibbonButton1.Image = 0;
            this.adxRibbonButton1.ImageList = this.imageList1;
            this.adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.adxRibbonButton1.ScreenTip = "Find Broken Links for Microsoft Excel";
            this.adxRibbonButton1.Size = AddinExpress.MSO.ADXRibbonXControlSize.adxRibbonXControlSizeLarge;
            this.adxRibbonButton1.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButton1_OnClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Find-Broken-Links-E-32.png");
            // 
            // adxExcelTaskPanesManager1
            // 
            this.adxExcelTaskPanesManager1.Items.Add(this.adxExcelTaskPanesCollectionItem1);
            this.adxExcelTaskPanesManager1.ADXBeforeTaskPaneInstanceCreate += new AddinExpress.XL.ADXBeforeTaskPaneInstanceCreateEventHandler(this.adxExcelTaskPanesManager1_ADXBeforeTaskPaneInstanceCreate);
            this.adxExcelTaskPanesManager1.SetOwner(this);
            // 
            // adxExcelTaskPanesCollectionItem1
            // 
            this.adxExcelTaskPanesCollectionItem1.AllowedDropPositions = ((AddinExpress.XL.ADXExcelAllowedDropPositions)((AddinExpress.XL.ADXExcelAllowedDropPositions.AllowDropTop | AddinExpress.XL.ADXExcelAllowedDropPositions.AllowDropBottom)));
            this.adxExcelTaskPanesCollectionItem1.AlwaysShowHeader = true;
            this.adxExcelTaskPanesCollectionItem1.CloseButton = true;
            this.adxExcelTaskPanesCollectionItem1.IsDragDropAllowed = true;
            this.adxExcelTaskPanesCollectionItem1.IsHiddenStateAllowed = false;
            this.adxExcelTaskPanesCollectionItem1.Position = AddinExpress.XL.ADXExcelTaskPanePosition.adxTaskPaneFloating;
            this.adxExcelTaskPanesCollectionItem1.RegionBorder = AddinExpress.XL.ADXRegionBorderStyle.adxRegionBorderDefault;
            this.adxExcelTaskPanesCollectionItem1.RestoreFromMinimizedState = true;
            this.adxExcelTaskPanesCollectionItem1.TaskPaneClassName = "AddinExpress.AddIns.xlFindBrokenLinks.ADXExcelTaskPane1";
            this.adxExcelTaskPanesCollectionItem1.UseOfficeThemeForBackground = true;
            // 
            // defaultLookAndFeel1
            // 
            this.defaultLookAndFeel1.LookAndFeel.SkinName = "Ixnenex_Blue1";
            // 
            // adxCmdBar
            // 
            this.adxCmdBar.CommandBarName = "IxneNex.com Toolbox";
            this.adxCmdBar.CommandBarTag = "db39145e-726f-4733-9256-4c285551767e";
            this.adxCmdBar.Controls.Add(this.adxCommandBarButton1);
            this.adxCmdBar.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.adxCmdBar.UpdateCounter = 15;
            // 
            // adxCommandBarButton1
            // 
            this.adxCommandBarButton1.Caption = "Find Broken Links for Excel";
            this.adxCommandBarButton1.ControlTag = "fc441b10-5ad6-461f-8641-733a1f5fdcea";
            this.adxCommandBarButton1.Image = 0;
            this.adxCommandBarButton1.ImageList = this.imageList2;
            this.adxCommandBarButton1.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.adxCommandBarButton1.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonAutomatic;
            this.adxCommandBarButton1.TooltipText = "Find Broken Links for Excel";
            this.adxCommandBarButton1.UpdateCounter = 8;
            this.adxCommandBarButton1.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton1_Click);
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "Find-Broken-Links-E-16.bmp");
            // 
            // adxCmdBarPopup
            // 
            this.adxCmdBarPopup.CommandBarName = "Worksheet Menu Bar";
            this.adxCmdBarPopup.CommandBarTag = "98fff689-f374-48fc-af4d-2e9a9ffcb24b";
            this.adxCmdBarPopup.Controls.Add(this.adxCommandBarPopup1);
            this.adxCmdBarPopup.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.adxCmdBarPopup.UpdateCounter = 13;
            // 
            // adxCommandBarPopup1
            // 
            this.adxCommandBarPopup1.Caption = "IxneNex.com";
            this.adxCommandBarPopup1.Controls.Add(this.adxCommandBarPopup2);
            this.adxCommandBarPopup1.ControlTag = "IXNENEX.ADDINS.TOOLBAR";
            this.adxCommandBarPopup1.UpdateCounter = 2;
            // 
            // adxCommandBarPopup2
            // 
            this.adxCommandBarPopup2.Caption = "IxneNex.com Toolbox";
            this.adxCommandBarPopup2.Controls.Add(this.adxCommandBarButton2);
            this.adxCommandBarPopup2.ControlTag = "G=5/OG=10";
            this.adxCommandBarPopup2.UpdateCounter = 2;
            // 
            // adxCommandBarButton2
            // 
            this.adxCommandBarButton2.Caption = "Find Broken Links for Excel";
            this.adxCommandBarButton2.ControlTag = "87ee4b95-28db-402e-8648-83cfca2aadd7";
            this.adxCommandBarButton2.Image = 0;
            this.adxCommandBarButton2.ImageList = this.imageList2;
            this.adxCommandBarButton2.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            this.adxCommandBarButton2.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonAutomatic;
            this.adxCommandBarButton2.UpdateCounter = 7;
            this.adxCommandBarButton2.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButton1_Click);
            // 
            // adxExcelEvents
            // 
            this.adxExcelEvents.SheetDeactivate += new AddinExpress.MSO.ADXHostActiveObject_EventHandler(this.adxExcelEvents_SheetDeactivate);
            this.adxExcelEvents.WorkbookBeforeClose += new AddinExpress.MSO.ADXHostBeforeAction_EventHandler(this.adxExcelEvents_WorkbookBeforeClose);
            this.adxExcelEvents.WindowResize += new AddinExpress.MSO.ADXHostWindow_EventHandler(this.adxExcelEvents_WindowResize);
            this.adxExcelEvents.WindowActivate += new AddinExpress.MSO.ADXHostWindow_EventHandler(this.adxExcelEvents_WindowActivate);
            this.adxExcelEvents.WindowDeactivate += new AddinExpress.MSO.ADXHostWindow_EventHandler(this.adxExcelEvents_WindowDeactivate);
            this.adxExcelEvents.ProtectedViewWindowActivate += new ADXExcelProtectedViewWindowActivate_EventHandler(this.adxExcelEvents_ProtectedViewWindowActivate);
            // 
            // AddinModule
            // 
            this.AddinName = "Find Broken Links for Microsoft Excel";
            this.Description = "Find Broken Links for Microsoft Excel";
            this.Namespace = "http://schemas.add-in-express.com/excel/customui";
            this.SupportedApps = ((AddinExpress.MSO.ADXOfficeHostApp)((AddinExpress.MSO.ADXOfficeHostApp.ohaExcel | AddinExpress.MSO.ADXOfficeHostApp.ohaExcel)));
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinFinalize);
            this.AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
            this.OnSendMessage += new AddinExpress.MSO.ADXSendMessage_EventHandler(this.OnAddinSendMessage);
            this.OfficeColorSchemeChanged += new AddinExpress.MSO.OfficeColorSchemeChanged_EventHandler(this.AddinModule_OfficeColorSchemeChanged);

        }

        /// <summary>
        ///   Required by Add-in Express
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            // Creates the container lazily if the host asks for it before InitializeComponent has
            // run.
            if (components == null)
            {
                components = new System.ComponentModel.Container();
            }
            return components;
        }
        /// <summary>
        ///   Required by Add-in Express - do not modify
        ///   the methods within this region
        /// </summary>
        #region COM Registration
        [ComRegisterFunctionAttribute]
        public static void AddinRegister(Type t)
        {
            ADXAddinModule.ADXRegister(t);
        }
        [ComUnregisterFunctionAttribute]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }
        #endregion

        public static AddinModule CurrentInstance
        {
            get
            {
                // Yields null when the running module is not an AddinModule.
                return AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinModule;
            }
        }

        public Excel._Application ExcelApp
        {
            get
            {
                // Null when the host is not Excel; the event handlers below test for this before
                // doing any work.
                return this.HostApplication as Excel._Application;
            }
        }

        private void AddinModule_AddinInitialize(object sender, EventArgs e)
        {
            // The previous culture is kept in OldCulture before the thread switches to a culture
            // built from Excel's UI language ID.
            OldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            this.newCulture = new CultureInfo(this.ExcelApp.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI));
            System.Threading.Thread.CurrentThread.CurrentCulture = this.newCulture;
            this.messageHook = new WinAPI_FBL.CallWndProcHook();
            this.messageHook.OnMessage += new WinAPI_FBL.MessageHandler(this.OnHookMessage);
			// The Excel utilities must be initialised before ChangeSkinStyle, which reads the
			// Excel version from them.
			AddinExpress.AddIns.Common.XL.adxExcelUtils.Initialize(this.ExcelApp);
            ChangeSkinStyle(OfficeColorScheme);
        }

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            // Skips all start-up UI when Excel was not started by a user, for example under
            // automation.
            if (!ExcelApp.UserControl)
                return;
            Reg = new adxRegistry(AddinExpress.AddIns.xlFindBrokenLinks.AddinModule.CurrentInstance.RegistryKey);
			// exvNone means the utilities did not recognise the Excel version, so the add-in warns
			// and stops before showing first-start help.
			if(AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.appVersion == AddinExpress.AddIns.Common.XL.ExcelVersion.exvNone)
			{
                Assembly a = Assembly.GetExecutingAssembly();
                String s = a.GetName().Version.ToString();
				XtraMessageBox.Show(String.Format(" Sorry, {0} version {1} does not support your Microsoft Office version.\n\r\n\rPlease go to toolbox-vendor.example website to check for updates or email to support@toolbox-vendor.example.", "Find Broken Links for Microsoft Excel", s), "Find Broken Links for Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
			}
            ShowHelpAbout();
        }

        private void AddinModule_AddinFinalize(object sender, EventArgs e)
        {
            // Leaves every button enabled, whatever state the window events left them in.
            EnableButtons(true);
        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            if (this.messageHook != null)
            {
                // The handler is unhooked before Dispose, and the field is nulled so that a second
                // shutdown call does nothing.
                messageHook.OnMessage -= new WinAPI_FBL.MessageHandler(this.OnHookMessage);
                messageHook.Dispose();
                messageHook = null;
            }
        }

        private void AddinModule_OfficeColorSchemeChanged(object sender, OfficeColorScheme theme)
        {
            ChangeSkinStyle(theme);
        }

        public void ChangeSkinStyle(OfficeColorScheme theme)
        {
			// Any Excel newer than 2010 gets one fixed skin. Older versions get a skin that
			// matches the Office colour scheme, and an existing pane is re-skinned because it does
			// not follow the default change itself.
			if(AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.appVersion > AddinExpress.AddIns.Common.XL.ExcelVersion.exvExcel2010)
            {
                UserLookAndFeel.Default.SetSkinStyle("Ixnenex_MetroXL");
            }
            else
            {
                UserLookAndFeel.Default.SetSkinStyle(AddinExpress.AddIns.Common.adxSkinUtils.GetSkinName(theme));
                if (adxExcelTaskPanesCollectionItem1.TaskPaneInstance != null)
                    (adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).ApplyDefaultSkinStyle();
            }
        }
        private void adxExcelTaskPanesManager1_ADXBeforeTaskPaneInstanceCreate(object sender, ADXBeforeTaskPaneInstanceCreateEventArgs e)
        {
            // Every instance creation the manager announces is cancelled. ShowFindPanel instead
            // calls the item's non-public CreateTaskPane through reflection when no instance
            // exists.
            e.Cancel = true;
        }

        private void adxCommandBarButton1_Click(object sender)
        {
            DoClick();
        }

        private void adxRibbonButton1_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            DoClick();
        }

        private void DoClick()
        {
            if (AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.appVersion == AddinExpress.AddIns.Common.XL.ExcelVersion.exvNone)
            {
                Assembly a = Assembly.GetExecutingAssembly();
                String s = a.GetName().Version.ToString();
                XtraMessageBox.Show(String.Format(" Sorry, {0} version {1} does not support your Microsoft Office version.\n\r\n\rPlease go to toolbox-vendor.example website to check for updates or email to support@toolbox-vendor.example.", "Find Broken Links for Microsoft Excel", s), "Find Broken Links for Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (IsProtectedView())
            {
                XtraMessageBox.Show(Consts.msgProtectViewMode, "Find Broken Links for Microsoft Excel", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // startup is true when there is no pane or it is hidden. A click on a visible pane
            // therefore makes ActivateTaskPane return false, and the pane is hidden, which makes
            // the button a toggle.
            bool startup = false;
            if (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance == null ||
                !(this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).Visible)
            {
                startup = true;
            }

            if (ActivateTaskPane(startup))
            {
                ShowFindPanel();
            }
            else
            {
                if(this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance != null)
                    (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).Hide();
            }
        }

        internal bool IsProtectedView()
        {
            bool bRes = false;

            try
            {
                // Late-bound read of ActiveProtectedViewWindow. A non-null window means Protected
                // View is active, and the COM reference is released at once. Any failure of the
                // call, such as a host without that property, leaves the result false.
                object protectedViewWindow = this.ExcelApp.GetType().InvokeMember("ActiveProtectedViewWindow", BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.Public, null, this.ExcelApp, null);
                if (protectedViewWindow != null)
                {
                    bRes = true;
                    Marshal.ReleaseComObject(protectedViewWindow);
                }
                return bRes;
            }
            catch
            {
                return bRes;
            }
        }

        private bool ActivateTaskPane(bool Activate)
        {
            // Returns true only when activation is asked for and at least one workbook is open.
            // With no workbooks, a click never opens the pane.
            if (Activate == true && ExcelApp.Workbooks.Count > 0)
            {
                using (AdxThreadInfo thInfo = new AdxThreadInfo())
                {
                    if (thInfo != null)
                    {
                        // Activated copies, or copies with more than five trial days left, pass
                        // straight through. For example, with 3 trial days left and no activation
                        // the trial form is shown, and only OK lets the pane open.
                        if (!thInfo.ActivatedVersion && thInfo.TrialDays <= 5)
                        {
                            DialogResult r = thInfo.ShowTrialForm();
                            if (r == DialogResult.OK)
                                return true;
                            return false;
                        }
                        return true;
                    }
                    else
                        return false;


                }
            }
            return false;
        }

        private void ShowFindPanel()
        {
            if (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance == null)
            {
                object o = this.adxExcelTaskPanesCollectionItem1;
                o.GetType().InvokeMember("CreateTaskPane", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, o, null);
            }
            // Toggles the pane: an active and visible pane is hidden; otherwise it is shown and
            // given focus.
            if ((this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).Active &&
                (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).Visible)
                (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).Hide();
            else
            {
                (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).Show();
                (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).Activate();
            }
        }

        private void ShowHelpAbout()
        {
            // FirstStart is cleared before the About form and help page are shown, so they appear
            // only on the first run recorded in the registry.
            if (Reg.FirstStart)
            {
                Reg.FirstStart = false;
                using (AdxThreadInfo thInfo = new AdxThreadInfo())
                {
                    thInfo.ShowAboutForm(false);
                }
                adxHtmlHelp.ShowHelp(Consts.HelpFilename, "/first-start.html");
            }
        }

        public void EnableButtons(bool AEnabled)
        {
            // Disabling also releases the pressed and down states on the buttons and hides the
            // pane, so no pane stays open over a window where the buttons are off.
            if (AEnabled == false)
            {
                this.adxRibbonButton1.Pressed = false;
                this.adxCommandBarButton1.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonUp;
                if(this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance != null)
                    (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).Hide();
            }
            this.adxRibbonButton1.Enabled = AEnabled;
            // The null checks guard the command-bar buttons; the ribbon button above is used
            // without one.
            if (this.adxCommandBarButton1 != null)
                this.adxCommandBarButton1.Enabled = AEnabled;
            if (this.adxCommandBarButton2 != null)
                this.adxCommandBarButton2.Enabled = AEnabled;
        }

        private void OnAddinSendMessage(Object sender, AddinExpress.MSO.ADXSendMessageEventArgs e)
        {
            if (e.Message == this.userMsg)
            {
                // LParam carries the code that OnHookMessage sent: 240 after an EXCEL7 window is
                // destroyed, 15 after one is created.
                switch (e.LParam.ToInt32())
                {
                   
                    case 240:
                        {
                            // Buttons are disabled only if no sheet is active once the window has
                            // gone; otherwise the sheet reference is just released.
                            object o = this.ExcelApp.ActiveSheet;
                            if (o == null)
                                EnableButtons(false);
                            else
                                AddinExpress.AddIns.Common.adxUtils.ReleaseComObject(o);
                            break;
                        }
                    case 15:
                        {
                            EnableButtons(true);
                            break;
                        }
                }
            }
        }
        private IntPtr OnHookMessage(System.Windows.Forms.Message msg)
        {
            // Only windows of class EXCEL7 matter here. The hook passes the event on through the
            // module's SendMessage instead of changing the buttons inside the hook callback.
            if (msg.Msg == WM_DESTROY)
            {
                if (WinAPI_FBL.GetWindowClassName(msg.HWnd) == "EXCEL7")
                {
                    try
                    {
                        SendMessage((int)userMsg, IntPtr.Zero, new IntPtr(240));
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            else if (msg.Msg == WM_CREATE)
            {
                if (WinAPI_FBL.GetWindowClassName(msg.HWnd) == "EXCEL7")
                {
                    SendMessage((int)userMsg, IntPtr.Zero, new IntPtr(15));
                }
            }
            // Returns zero for every message.
            return IntPtr.Zero;
        }

        private void adxExcelEvents_WorkbookBeforeClose(object sender, ADXHostBeforeActionEventArgs e)
        {
            if (ExcelApp == null)
                return;
            // Workbooks are matched by name. When the workbook being closed is the one the pane
            // last searched, its results, its stored name and the column caption are reset.
            if (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance != null &&
                (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).currentWorkbookName == (e.HostObject as Excel._Workbook).Name) // закрытие выделенного документа
            {
                (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).currentWorkbookName = string.Empty;
                (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).trFindLinks.ClearNodes();
                (this.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1).treeListColumn4.Caption = "Search results for ...";
            }
        }

        private void adxExcelEvents_WindowResize(object sender, object hostObj, object window)
        {
            if (ExcelApp == null)
                return;
            object xsheet = null;
            try
            {
                // WindowState is read by late binding with Excel's culture; the active sheet is
                // read next so that both conditions can be checked.
                Excel.XlWindowState state = (Excel.XlWindowState)window.GetType().InvokeMember("WindowState",
                           BindingFlags.GetProperty,
                           null, window, (object[])null, AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.excelCulture);

                xsheet = (window as Excel.Window).ActiveSheet;
                // Enabled only when the window is not minimized and its active sheet is a
                // worksheet. A chart sheet or a minimized window therefore disables the buttons.
                EnableButtons(state != Excel.XlWindowState.xlMinimized
                    && AddinExpress.AddIns.Common.XL.adxWorksheetUtils.IsWorksheet(xsheet));
            }
            finally
            {
                // Runs even when the state read throws, so the sheet reference obtained above is
                // always released.
                AddinExpress.AddIns.Common.adxUtils.ReleaseComObject(xsheet);
            }
        }

        private void adxExcelEvents_SheetDeactivate(object sender, object hostObj)
        {
            if (ExcelApp == null)
                return;
            // Re-evaluates the buttons from the application's active sheet after any sheet loses
            // focus.
            EnableButtons(AddinExpress.AddIns.Common.XL.adxWorksheetUtils.IsWorksheet(ExcelApp.ActiveSheet));
        }

        private void adxExcelEvents_ProtectedViewWindowActivate(object sender, object protectedViewWindow)
        {
            if (ExcelApp == null)
                return;
        }

        private void adxExcelEvents_WindowActivate(object sender, object hostObj, object window)
        {
            if (ExcelApp == null)
                return;
            object xsheet = null;
            try
            {
                // Same test as in WindowResize: the buttons are on only for a non-minimized window
                // showing a worksheet.
                Excel.XlWindowState state = (Excel.XlWindowState)window.GetType().InvokeMember("WindowState",
                           BindingFlags.GetProperty,
                           null, window, (object[])null, AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.excelCulture);

                xsheet = (window as Excel.Window).ActiveSheet;
                EnableButtons(state != Excel.XlWindowState.xlMinimized
                    && AddinExpress.AddIns.Common.XL.adxWorksheetUtils.IsWorksheet(xsheet));
            }
            finally
            {
                AddinExpress.AddIns.Common.adxUtils.ReleaseComObject(xsheet);
            }
        }

        private void adxExcelEvents_WindowDeactivate(object sender, object hostObj, object window)
        {
            if (ExcelApp == null)
                return;
            Excel.Workbooks excelWorkbooks = null;
            try
            {
                excelWorkbooks = ExcelApp.Workbooks;
                // With one workbook or none left, the buttons are disabled. With two or more, the
                // handler for the window that gets focus sets them.
                if (excelWorkbooks.Count <= 1)
                    EnableButtons(false);
            }
            finally
            {
                // Releases the Workbooks collection even if reading Count throws.
                AddinExpress.AddIns.Common.adxUtils.ReleaseComObject(excelWorkbooks);
            }
        }

    }
}
