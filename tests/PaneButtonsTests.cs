/*
 * Drives the task pane's Help, Support, logo, About and Activate buttons through one Excel session
 * per test and checks what each one opens or shows. Support and the logo open addresses out of
 * process, so the test reads them back from a temporary log file named in an environment variable,
 * one opened address per line and in press order. Each test calls Ui.ResetRegistry(false) first,
 * so no first-start dialogs appear. The pane must already be open through the ribbon before any
 * press, since Press searches inside it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Xunit;

namespace Tests
{
    // The pane's Help, Support, logo, About and Activate.
    public class PaneButtonsTests
    {
        /// <summary>
        /// Finds the first visible control anywhere under the pane whose text matches and calls its
        /// protected OnClick through reflection, so any control type can be pressed, not only
        /// buttons. The text must exist, or First throws on the UI thread and Ui.Run rethrows it.
        /// The given button captions answer, in order, the modal dialogs that the press opens.
        /// </summary>
        private static void Press(ExcelSession s, string text, params string[] buttons)
        {
            Ui.Run(delegate
            {
                Control control = Ui.All(s.Pane).First(c => c.Text == text && c.Visible);
                Ui.Call(control, "OnClick", EventArgs.Empty);
            }, buttons);
        }

        [Fact]
        public void TheTemplateButtonsDoTheirWork()
        {
            Ui.ResetRegistry(false);
            string log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                s.Click("ribbon");
                Press(s, "Help");
                // The help window is a visible form titled "HTML Help", and its first control
                // holds the text that names the help file.
                Assert.Contains("Help file: xlFindBrokenLinks.chm", Ui.Get(() => Ui.OpenForm("HTML Help").Controls[0].Text));
                Ui.Run(() => Ui.OpenForm("HTML Help").Close());
                Press(s, "Support");
                // The address may be written after Press returns, so this waits up to 50 × 100 ms
                // = 5 s for the first line before the logo press adds the second.
                for (int i = 0; i < 50 && File.ReadAllLines(log).Length < 1; i++)
                    Thread.Sleep(100);
                Press(s, "IxneNex.com");
                for (int i = 0; i < 50 && File.ReadAllLines(log).Length < 2; i++)
                    Thread.Sleep(100);
                string[] opened = File.ReadAllLines(log);
                Assert.StartsWith("mailto:support@toolbox-vendor.example?subject=Find%20Broken%20Links%20for%20Microsoft%20Excel%201.0.0.0&body=", opened[0]);
                Assert.Equal("http://www.vendor.example/find-broken-links-excel/index.php?r1=visitsite&r2=xl-find-broken-links&r3=about", opened[1]);
                // The toolbar button is put down first, so the final assert can show that closing
                // the pane through About also raises the button again.
                Ui.Run(() => s.Addin.adxCommandBarButton1.State = ADXMsoButtonState.adxMsoButtonDown);
                // The About dialog is answered with its "Close pane" button, which must leave the
                // pane hidden.
                Press(s, "About", "Close pane");
                Assert.False(s.PaneVisible);
                Assert.Equal(ADXMsoButtonState.adxMsoButtonUp, s.Addin.adxCommandBarButton1.State);
            }
        }

        [Fact]
        public void ActivationIsRefusedAndTheButtonStays()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                s.Click("ribbon");
                Press(s, "Activate", "OK");
                // Dialogs is read before the Ui.Get below, because every Ui.Run or Ui.Get clears
                // that list.
                Assert.Contains("Activation failed", Assert.Single(Ui.Dialogs));
                Assert.True(Ui.Get(() => Ui.All(s.Pane).First(c => c.Text == "Activate").Visible));
            }
        }
    }
}
