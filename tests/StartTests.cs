/*
 * Covers how the add-in starts under the command-line options that the start program passes to
 * Excel (automation, language, Office version, protected view), how the ribbon, toolbar and menu
 * buttons toggle the pane, and how the trial period decides whether the pane opens. Trial state is
 * written straight to the add-in's registry key through FirstRun before a session starts, with
 * DaysAgo giving dates relative to today. The last test counts messages the add-in reports through
 * OnSendMessage, to show that shutdown stops them.
 */
using System;
using System.Globalization;
using AddinExpress.AddIns.Common.XL;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    // Add-in start, the buttons toggle the pane, shutdown.
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsAboutAndHelpOnce()
        {
            // Passing true leaves out the FirstStart value, so the first session shows the trial
            // dialog and the first-start help topic. The second session runs on the same registry
            // and shows neither.
            Ui.ResetRegistry(true);
            using (new ExcelSession(new[] { "OK" }, Ui.Sample("Links.xlsx")))
            {
                Assert.Contains(Ui.Dialogs, d => d.Contains("Trial version"));
                Assert.Contains("Topic: /first-start.html", Ui.Get(() => Ui.OpenForm("HTML Help").Controls[0].Text));
                Ui.Run(() => Ui.OpenForm("HTML Help").Close());
            }
            using (new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                Assert.Empty(Ui.Dialogs);
                Assert.Null(Ui.Get(() => Ui.OpenForm("HTML Help")));
            }
        }

        [Fact]
        public void StartFollowsExcelsLanguageVersionAndUserControl()
        {
            Ui.ResetRegistry(true);
            // With --automation, a first start shows no dialog. Locale 1031 gives the add-in the
            // de-DE culture, and the version it reads is Excel 2016.
            using (ExcelSession s = new ExcelSession("--automation", "--language", "1031", Ui.Sample("Links.xlsx")))
            {
                Assert.Empty(Ui.Dialogs);
                Assert.Equal("de-DE", s.Addin.newCulture.Name);
                Assert.Equal(ExcelVersion.exvExcel2016, adxExcelUtils.Application.appVersion);
            }
            // Version 10.0 shows the unsupported-version message at start, and it fits its label
            // because TextCut stays false. The ribbon click only shows the same message again and
            // never creates the pane.
            using (ExcelSession s = new ExcelSession(new[] { "OK" }, "--version", "10.0", Ui.Sample("Links.xlsx")))
            {
                Assert.Contains("does not support your Microsoft Office version", Assert.Single(Ui.Dialogs));
                Assert.False(Ui.TextCut);
                s.Click("ribbon", "OK");
                Assert.Contains("does not support your Microsoft Office version", Assert.Single(Ui.Dialogs));
                Assert.Null(s.Pane);
            }
        }

        [Theory]
        [InlineData("ribbon")]
        [InlineData("toolbar")]
        [InlineData("menu")]
        public void EachButtonTogglesThePane(string control)
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                // Each of the three buttons alternates the pane: open, closed, open again.
                s.Click(control);
                Assert.True(s.PaneVisible);
                s.Click(control);
                Assert.False(s.PaneVisible);
                s.Click(control);
                Assert.True(s.PaneVisible);
            }
        }

        [Fact]
        public void ProtectedViewAndNoWorkbookKeepThePaneClosed()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession("--protected", Ui.Sample("Links.xlsx")))
            {
                s.Click("ribbon", "OK");
                Assert.Contains("Protected View", Assert.Single(Ui.Dialogs));
                Assert.Null(s.Pane);
                Ui.Run(() => s.Excel.MainWindow.ActiveMdiChild.Close());
                s.Click("ribbon");
                Assert.Empty(Ui.Dialogs);
                Assert.Null(s.Pane);
            }
        }

        private static void FirstRun(string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Ui.AddinKey))
                key.SetValue("FirstRun", value);
        }

        private static string DaysAgo(int days)
        {
            // The date is written as yyyy-MM-dd in the invariant culture, so it does not depend on
            // the machine's date settings.
            return DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void TrialWithFiveDaysOrFewerOpensOnlyOnOK()
        {
            Ui.ResetRegistry(false);
            // A first run 27 days ago gives the message "ends in 3 day(s)". Answering Close keeps
            // the pane shut, while the next click answered with OK opens it.
            FirstRun(DaysAgo(27));
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                s.Click("ribbon", "Close");
                Assert.Contains("ends in 3 day(s)", Assert.Single(Ui.Dialogs));
                Assert.False(s.PaneVisible);
                s.Click("ribbon", "OK");
                Assert.True(s.PaneVisible);
            }
            // A first run in the future or one that is no date ends the trial too.
            foreach (string firstRun in new[] { DaysAgo(40), "2099-01-01", "yesterday" })
            {
                FirstRun(firstRun);
                using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
                {
                    s.Click("ribbon", "OK");
                    // Each of these first-run values shows an "expired" message, and the pane
                    // stays closed even after OK.
                    Assert.Contains("has expired", Assert.Single(Ui.Dialogs));
                    Assert.False(s.PaneVisible);
                }
            }
        }

        [Fact]
        public void ShutdownRemovesTheHook()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                int created = 0;
                // Counts only messages whose LParam is 15. Opening Book2 yields one, and after
                // OnBeginShutdown opening Book3 adds none.
                s.Addin.OnSendMessage += (sender, e) => created += e.LParam.ToInt32() == 15 ? 1 : 0;
                s.Open("Book2.xlsx");
                Assert.Equal(1, created);
                Ui.Run(() => s.Addin.OnBeginShutdown());
                s.Open("Book3.xlsx");
                Assert.Equal(1, created);
            }
        }
    }
}
