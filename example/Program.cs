// The start: it does Excel's part and no more. It makes the Excel stand-in with the workbooks
// and options of its command line, loads the add-in module the way Excel's add-in loader does,
// and runs Excel's window; on exit it shuts the add-in down.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AddinExpress.AddIns.xlFindBrokenLinks;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelStart
{
    public static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            AddinModule addin;
            Excel.ApplicationClass excel = Start(args, out addin);
            Application.Run(excel.MainWindow);
            Stop(addin);
        }

        // Options: --version 16.0, --language 1033 (UI language ID), --scheme blue|silver|black,
        // --protected FILE (opened in Protected View), --automation (UserControl false),
        // --default-path DIR; the other arguments are workbooks to open.
        public static Excel.ApplicationClass Start(string[] args, out AddinModule addin)
        {
            string version = "16.0";
            string defaultPath = Environment.CurrentDirectory;
            string protectedFile = null;
            int language = 1033;
            int scheme = 1;
            bool userControl = true;
            List<string> files = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--version": version = args[++i]; break;
                    case "--language": language = int.Parse(args[++i]); break;
                    case "--scheme": scheme = Array.IndexOf(new[] { "blue", "silver", "black" }, args[++i].ToLowerInvariant()) + 1; break;
                    case "--protected": protectedFile = Path.GetFullPath(args[++i]); break;
                    case "--automation": userControl = false; break;
                    case "--default-path": defaultPath = Path.GetFullPath(args[++i]); break;
                    default: files.Add(Path.GetFullPath(args[i])); break;
                }
            }
            Application.EnableVisualStyles();
            Excel.ApplicationClass excel = new Excel.ApplicationClass(version, language, userControl, defaultPath);
            excel.ColorScheme = scheme;
            AddinModule module = new AddinModule();
            module.OnConnection(excel);
            excel.MainWindow.Shown += delegate
            {
                foreach (string file in files)
                {
                    excel.Workbooks.Open(file, null, null, null, null, null, null, null, null, null, null, null, null);
                }
                if (protectedFile != null)
                    excel.MainWindow.ShowProtected(protectedFile);
                module.OnStartupComplete();
            };
            addin = module;
            return excel;
        }

        public static void Stop(AddinModule addin)
        {
            addin.OnBeginShutdown();
            addin.OnDisconnection();
        }
    }
}
