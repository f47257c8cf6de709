/*
 * Each test opens sample workbooks in an ExcelSession, runs the add-in's link search and reads the
 * results as the text of the pane's tree. In that text each level is indented one space more:
 * group, disk, folder, workbook, sheet, then one line per link. The second session of the last
 * test shows that the Broken only box, chEdit1, is kept in the registry under Ui.AddinKey from one
 * session to the next.
 */
using System.Linq;
using AddinExpress.AddIns.xlFindBrokenLinks;
using DevExpress.XtraEditors;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    // Finding links; "Broken only" in the registry.
    public class FindLinksTests
    {
        private static void CheckBrokenOnly(ExcelSession s, bool value)
        {
            // Changes the Broken only box through Ui.Run, like every other access to the pane's
            // controls here.
            Ui.Run(() => ((CheckEdit)Ui.Field(s.Pane, "chEdit1")).Checked = value);
        }

        [Fact]
        public void FindLinksListsBrokenAndValidLinks()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                s.FindLinks();
                Assert.Empty(Ui.Dialogs);
                Assert.Equal("Search results for Links.xlsx", Ui.Get(() => s.Pane.treeListColumn4.Caption));
                string tree = s.TreeText();
                // A1 appears several times because each link into Book2.xlsx's Sheet1 gets its own
                // line. StartsWith also requires Valid Links to come before Broken Links.
                Assert.StartsWith("Valid Links\n " + Ui.Disk + "\n  " + Ui.Dir + "\n   Book2.xlsx\n    Sheet1\n     A1\n     A1\n     B2\n     A1:A3\n     A1\n", tree);
                Assert.Contains("Broken Links\n " + Ui.Disk + "\n  " + Ui.Dir + "\n", tree);
                // The broken workbooks are sorted before the comparison, so their order in the
                // tree does not matter; under Book3.xlsx the first child is the sheet Gone.
                Assert.Equal(new[] { "Book3.xlsx", "Missing.xlsx" }, Ui.Get(() => s.Node("Broken Links", Ui.Disk, Ui.Dir).Nodes.Select(n => (string)n.GetValue(0)).OrderBy(n => n).ToArray()));
                Assert.Equal("Gone", (string)s.Node("Broken Links", Ui.Disk, Ui.Dir, "Book3.xlsx").Nodes[0].GetValue(0));
            }
        }

        [Fact]
        public void BrokenOnlyAndTheTwoMessages()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                s.Click("ribbon");
                CheckBrokenOnly(s, true);
                s.FindLinks();
                Assert.StartsWith("Broken Links\n", s.TreeText());
                Assert.DoesNotContain("Valid Links", s.TreeText());
                s.Open("AllValid.xlsx");
                // FindLinks("OK") answers the one dialog each of these searches shows. With Broken
                // only checked, AllValid.xlsx gives no broken links, and NoLinks.xlsx has no links
                // at all.
                s.FindLinks("OK");
                Assert.Contains("There are no broken links in your table.", Assert.Single(Ui.Dialogs));
                s.Open("NoLinks.xlsx");
                s.FindLinks("OK");
                Assert.Contains("The add-in cannot find the links you are searching for.", Assert.Single(Ui.Dialogs));
            }
        }

        [Fact]
        public void AnOpenSourceIsFoundWithoutItsPath()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Book2.xlsx"), Ui.Sample("AllValid.xlsx")))
            {
                // Book2.xlsx is open, so AllValid.xlsx's formula names it with no path before
                // [Book2.xlsx]; the search must still place it under the disk.
                Assert.DoesNotContain(@"\[Book2.xlsx]", s.Formula("AllValid.xlsx", "Sheet1", "B1"));
                s.FindLinks();
                Assert.StartsWith("Valid Links\n " + Ui.Disk + "\n", s.TreeText());
                Assert.Contains("Book2.xlsx\n    Sheet1\n", s.TreeText());
            }
        }

        [Fact]
        public void BrokenOnlyIsKeptInTheRegistryAndHidingClearsThePane()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                s.FindLinks();
                CheckBrokenOnly(s, true);
                s.Click("ribbon");
                // GetValue returns object, so Assert.Equal compares a boxed 1. The value must be
                // stored as a number, and a string "1" would fail.
                Assert.Equal(1, Registry.CurrentUser.OpenSubKey(Ui.AddinKey).GetValue("chEdit1"));
                Assert.Equal("", s.TreeText());
                Assert.Equal("Search results for ...", Ui.Get(() => s.Pane.treeListColumn4.Caption));
            }
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                s.Click("ribbon");
                Assert.True(Ui.Get(() => ((CheckEdit)Ui.Field(s.Pane, "chEdit1")).Checked));
            }
        }
    }
}
