// Stand-in for the maker's shared library's licence part (namespace AddinExpress.AddIns): a
// 30-day trial counted from the first run recorded in the add-in's registry key, the trial and
// About forms, the support mail address, and activation against a licence server stand-in that
// always refuses. No key exists, so a copy is never activated.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using AddinExpress.AddIns.Common.XL;
using AddinExpress.MSO;
using DevExpress.XtraEditors;
using Microsoft.Win32;

namespace AddinExpress.AddIns
{
    public class AdxThreadInfo : IDisposable
    {
        private const int TrialLength = 30;
        private readonly AppObjectClass appObject = new AppObjectClass();

        public AdxThreadInfo()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Module.RegistryKey))
            {
                if (key.GetValue("FirstRun") == null)
                    key.SetValue("FirstRun", DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                // A first run that is no date, or later than today, counts as an expired trial.
                DateTime firstRun;
                if (!DateTime.TryParseExact(key.GetValue("FirstRun") as string, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out firstRun)
                    || firstRun > DateTime.Today)
                    firstRun = DateTime.MinValue;
                FirstRun = firstRun;
            }
        }

        private static ADXAddinModule Module { get { return ADXAddinModule.CurrentInstance; } }
        private DateTime FirstRun { get; set; }

        public bool ActivatedVersion { get { return appObject.Activated; } }
        public AppObjectClass AppObject { get { return appObject; } }

        public int TrialDays
        {
            get { return Math.Max(0, TrialLength - (DateTime.Today - FirstRun).Days); }
        }

        public DialogResult ShowTrialForm()
        {
            string text = TrialDays > 0
                ? string.Format("Your trial period ends in {0} day(s).", TrialDays)
                : "Your trial period has expired.";
            return ShowForm(text + "\nPlease activate your copy to keep using it.", new[] { "OK", "Close" },
                new[] { DialogResult.OK, DialogResult.Cancel }, TrialDays > 0, false);
        }

        public DialogResult ShowAboutForm(bool AModeless)
        {
            string text = string.Format("{0}\nVersion {1}\n{2}", Module.AddinName, Module.GetType().Assembly.GetName().Version,
                ActivatedVersion ? "Activated" : string.Format("Trial version, {0} day(s) left", TrialDays));
            return ShowForm(text, new[] { "OK", "Close pane" }, new[] { DialogResult.OK, DialogResult.Abort }, true, AModeless);
        }

        public string GenerateSupportMail()
        {
            string subject = Module.AddinName + " " + Module.GetType().Assembly.GetName().Version;
            string body = "Microsoft Excel version: " + (int)adxExcelUtils.Application.appVersion;
            return "mailto:support@toolbox-vendor.example?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body);
        }

        public void Dispose()
        {
        }

        private static DialogResult ShowForm(string text, string[] captions, DialogResult[] results, bool firstEnabled, bool modeless)
        {
            Form form = new Form
            {
                Text = Module.AddinName, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(360, 130), TopMost = true
            };
            form.Controls.Add(new Label { Text = text, Location = new Point(12, 12), Size = new Size(336, 70) });
            for (int i = 0; i < captions.Length; i++)
            {
                Button button = new Button { Text = captions[i], DialogResult = results[i], Location = new Point(180 + i * 90, 92), Size = new Size(80, 26), Enabled = i > 0 || firstEnabled };
                form.Controls.Add(button);
            }
            if (modeless)
            {
                form.Show();
                return DialogResult.None;
            }
            using (form)
            {
                return form.ShowDialog();
            }
        }
    }

    public class AppObjectClass
    {
        internal bool Activated { get; private set; }

        // Activation asks the licence server, which refuses every request.
        public bool Method2(string product, string helpFile, string host)
        {
            Activated = new LicenceServer().Activate(product, host);
            if (!Activated)
                XtraMessageBox.Show("Activation failed: the licence server refused to activate " + product + ".", product, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return Activated;
        }
    }

    // The licence server stand-in: it always refuses.
    internal class LicenceServer
    {
        public bool Activate(string product, string host)
        {
            return false;
        }
    }
}
