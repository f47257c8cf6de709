// Stand-in for the maker's shared library (AddinExpress.AddIns.Common*): COM release, skin names,
// the Excel version and culture, the worksheet test, RegisterWindowMessage, the HTML Help viewer
// and the modal progress dialog. Written from how the add-in calls it.
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Excel = Microsoft.Office.Interop.Excel;

namespace AddinExpress.AddIns.Common
{
    public delegate void ProgressMethod(ProgressForm AForm, object AData);

    public static class adxUtils
    {
        // Releases only real COM objects; null and plain objects are left alone.
        public static void ReleaseComObject(object o)
        {
            if (o != null && Marshal.IsComObject(o))
                Marshal.ReleaseComObject(o);
        }
    }

    public static class adxSkinUtils
    {
        public static string GetSkinName(OfficeColorScheme scheme)
        {
            switch (scheme)
            {
                case OfficeColorScheme.msoSchemeSilver:
                    return "Ixnenex_Gray1";
                case OfficeColorScheme.msoSchemeBlack:
                    return "Ixnenex_Black1";
                default:
                    return "Ixnenex_Blue1";
            }
        }
    }

    // A modal dialog with a progress bar, shown while the method runs on the UI thread.
    public class ProgressForm : Form
    {
        private readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Bottom, Style = ProgressBarStyle.Continuous };

        private ProgressForm(string text)
        {
            Text = text;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(320, 60);
            Controls.Add(new Label { Text = "Searching, please wait...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            Controls.Add(bar);
        }

        public void SetPosition(int position, int maximum)
        {
            bar.Maximum = Math.Max(maximum, 1);
            bar.Value = Math.Min(Math.Max(position, 0), bar.Maximum);
            bar.Update();
        }

        public static void DialogExecuteThread(ProgressMethod AMethod, bool AModal, object AData)
        {
            using (ProgressForm form = new ProgressForm(ADXAddinModule.CurrentInstance.AddinName))
            {
                Exception error = null;
                form.Shown += delegate
                {
                    form.Update();
                    try
                    {
                        AMethod(form, AData);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    form.Close();
                };
                if (AModal)
                    form.ShowDialog();
                else
                    form.Show();
                if (error != null)
                    throw error;
            }
        }
    }
}

namespace AddinExpress.AddIns.Common.XL
{
    public enum ExcelVersion { exvNone = 0, exvExcel2003 = 11, exvExcel2007 = 12, exvExcel2010 = 14, exvExcel2013 = 15, exvExcel2016 = 16 }

    public class adxExcelUtils
    {
        private static adxExcelUtils application = new adxExcelUtils();

        public ExcelVersion appVersion;
        public CultureInfo excelCulture = new CultureInfo(1033);

        public static adxExcelUtils Application { get { return application; } }

        // Reads Excel's major version; a version this library does not know is exvNone.
        public static void Initialize(object excelApp)
        {
            adxExcelUtils utils = new adxExcelUtils();
            string version = ((Excel._Application)excelApp).Version;
            int major;
            if (int.TryParse(version.Split('.')[0], out major) && Enum.IsDefined(typeof(ExcelVersion), major))
                utils.appVersion = (ExcelVersion)major;
            application = utils;
        }
    }

    public static class adxWorksheetUtils
    {
        public static bool IsWorksheet(object sheet)
        {
            return sheet is Excel.Worksheet;
        }
    }
}

namespace AddinExpress.AddIns.Common.Windows
{
    public static class WinAPI
    {
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern uint RegisterWindowMessage(string lpString);
    }
}

namespace AddinExpress.AddIns
{
    // The HTML Help viewer: a window that says which help file and topic it was asked for.
    public static class adxHtmlHelp
    {
        public static void ShowHelp(string fileName)
        {
            ShowHelp(fileName, string.Empty);
        }

        public static void ShowHelp(string fileName, string topic)
        {
            string text = "Help file: " + fileName + Environment.NewLine + "Topic: " + (topic.Length > 0 ? topic : "(contents)");
            Console.WriteLine("HTML Help: " + fileName + " " + topic);
            Form viewer = new Form { Text = "HTML Help", ClientSize = new Size(360, 90), StartPosition = FormStartPosition.CenterScreen };
            viewer.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(10) });
            viewer.Show();
        }
    }
}
