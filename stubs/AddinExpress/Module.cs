// Stand-in for the add-in framework that loads the add-in module into Excel (namespace
// AddinExpress.MSO): the module's lifecycle as the host drives it, its registry key, the Office
// colour scheme and the posted SendMessage. Written from how the add-in calls it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);
    public delegate void OfficeColorSchemeChanged_EventHandler(object sender, OfficeColorScheme theme);

    public enum OfficeColorScheme { msoSchemeUnknown = 0, msoSchemeBlue = 1, msoSchemeSilver = 2, msoSchemeBlack = 3 }

    [Flags]
    public enum ADXOfficeHostApp { ohaNone = 0, ohaExcel = 1 }

    public class ADXSendMessageEventArgs : EventArgs
    {
        public int Message;
        public IntPtr WParam;
        public IntPtr LParam;
    }

    // A component of the module that the host shows or that listens to the host.
    internal interface IHostConnectable
    {
        void Connect(ADXAddinModule module, Excel.ApplicationClass app);
        void Disconnect();
    }

    public class ADXAddinModule : Component
    {
        private static ADXAddinModule currentInstance;
        private Control messageWindow;

        public ADXAddinModule()
        {
            currentInstance = this;
        }

        public static ADXAddinModule CurrentInstance { get { return currentInstance; } }
        public object HostApplication { get; private set; }
        public bool RegisterForAllUsers { get; set; }
        public string AddinName { get; set; }
        public string Description { get; set; }
        public string Namespace { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinBeginShutdown;
        public event ADXEvents_EventHandler AddinFinalize;
        public event ADXSendMessage_EventHandler OnSendMessage;
        public event OfficeColorSchemeChanged_EventHandler OfficeColorSchemeChanged;

        // HKCU key of the add-in, named after its ProgId.
        public string RegistryKey
        {
            get { return @"Software\Add-ins\" + ProgId(GetType()); }
        }

        public OfficeColorScheme OfficeColorScheme
        {
            get
            {
                Excel.ApplicationClass app = HostApplication as Excel.ApplicationClass;
                return app == null ? OfficeColorScheme.msoSchemeUnknown : (OfficeColorScheme)app.ColorScheme;
            }
        }

        public virtual IContainer GetContainer()
        {
            return null;
        }

        public static void ADXRegister(Type t)
        {
            // Only LoadBehavior 3 is written, always under HKEY_CURRENT_USER, and
            // RegisterForAllUsers is not read. The add-in framework also registers the add-in's
            // COM class, and it writes under HKEY_LOCAL_MACHINE when RegisterForAllUsers is true.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\Excel\Addins\" + ProgId(t)))
            {
                key.SetValue("LoadBehavior", 3);
            }
        }

        public static void ADXUnregister(Type t)
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\Excel\Addins\" + ProgId(t), false);
        }

        // The ProgId the add-in is registered under.
        private static string ProgId(Type t)
        {
            object[] ids = t.GetCustomAttributes(typeof(ProgIdAttribute), false);
            return ids.Length > 0 ? ((ProgIdAttribute)ids[0]).Value : t.FullName;
        }

        public virtual void UninstallControls()
        {
            foreach (IHostConnectable c in HostComponents())
            {
                c.Disconnect();
            }
        }

        // Posts the message: OnSendMessage runs on the UI thread after the caller has returned.
        public void SendMessage(int message, IntPtr wParam, IntPtr lParam)
        {
            ADXSendMessageEventArgs e = new ADXSendMessageEventArgs { Message = message, WParam = wParam, LParam = lParam };
            messageWindow.BeginInvoke(new MethodInvoker(delegate
            {
                if (OnSendMessage != null)
                    OnSendMessage(this, e);
            }));
        }

        private List<IHostConnectable> HostComponents()
        {
            List<IHostConnectable> list = new List<IHostConnectable>();
            if (GetContainer() != null)
            {
                foreach (IComponent c in GetContainer().Components)
                {
                    if (c is IHostConnectable)
                        list.Add((IHostConnectable)c);
                }
            }
            return list;
        }

        // The host's calls, in the order Excel makes them for a COM add-in.
        public void OnConnection(object application)
        {
            HostApplication = application;
            messageWindow = new Control();
            messageWindow.CreateControl();
            Excel.ApplicationClass app = (Excel.ApplicationClass)application;
            app.ColorSchemeChanged += HostColorSchemeChanged;
            Raise(AddinInitialize);
            foreach (IHostConnectable c in HostComponents())
            {
                c.Connect(this, app);
            }
        }

        public void OnStartupComplete()
        {
            Raise(AddinStartupComplete);
        }

        public void OnBeginShutdown()
        {
            Raise(AddinBeginShutdown);
        }

        public void OnDisconnection()
        {
            Raise(AddinFinalize);
            UninstallControls();
            ((Excel.ApplicationClass)HostApplication).ColorSchemeChanged -= HostColorSchemeChanged;
            messageWindow.Dispose();
        }

        private void HostColorSchemeChanged()
        {
            if (OfficeColorSchemeChanged != null)
                OfficeColorSchemeChanged(this, OfficeColorScheme);
        }

        private void Raise(ADXEvents_EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
