/*
 * Repairs broken links in sample workbooks by editing tree nodes in place, by clicking a node's
 * disk button and through the right-click menu's Edit and Open Source. Each check then reads the
 * formula Excel now holds, the tree's text, or the dialogs that a refused value raises. A session
 * comes from Find, which opens the pane and runs the search, so the tree is filled before any node
 * is looked up. Node paths run from a root group ("Broken Links" or "Valid Links") through disk,
 * folder, workbook, sheet and cell, which is why the cell nodes sit at level 5.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraTreeList.Nodes;
using Xunit;

namespace Tests
{
    // Repair by editing a node, the node's button, Open Source, the right-click menu.
    public class RepairTests
    {
        /// <summary>
        /// Resets the registry without a first start, opens the sample, presses Find links and
        /// returns the session, which the caller must dispose.
        /// </summary>
        private static ExcelSession Find(string workbook)
        {
            Ui.ResetRegistry(false);
            ExcelSession s = new ExcelSession(Ui.Sample(workbook));
            s.FindLinks();
            return s;
        }

        [Fact]
        public void EditingTheFolderRepairsTheLink()
        {
            using (ExcelSession s = Find("Moved.xlsx"))
            {
                // The folder node is renamed from old\ to moved\. Once repaired, the link appears
                // under Valid Links and the cell's formula points into moved\.
                s.Edit(s.Node("Broken Links", Ui.Disk, Ui.Dir + @"old\"), Ui.Dir + @"moved\");
                Assert.Empty(Ui.Dialogs);
                Assert.StartsWith("Valid Links\n " + Ui.Disk + "\n  " + Ui.Dir + "moved\\\n   Report.xlsx\n", s.TreeText());
                Assert.Contains(@"moved\[Report.xlsx]", s.Formula("Moved.xlsx", "Sheet1", "B1"));
            }
        }

        [Fact]
        public void EditingAWorkbookFollowsTheExtensionRules()
        {
            using (ExcelSession s = Find("Renamed.xlsx"))
            {
                s.Edit(s.Node("Broken Links", Ui.Disk, Ui.Dir, "Budget.xlsx"), "Budget.txt", "OK");
                Assert.Contains("Sorry, this is not an Excel file.", Assert.Single(Ui.Dialogs));
                s.Edit(s.Node("Broken Links", Ui.Disk, Ui.Dir, "Budget.xlsx"), "Nothing.xlsx", "OK");
                Assert.Contains("The specified path and file name don't exist.", Assert.Single(Ui.Dialogs));
                Assert.NotNull(s.Node("Broken Links", Ui.Disk, Ui.Dir, "Budget.xlsx"));
                // Escape cancels the edit, so the formula keeps Budget.xlsx.
                s.Edit(s.Node("Broken Links", Ui.Disk, Ui.Dir, "Budget.xlsx"), "Budget2019", Keys.Escape);
                Assert.Contains("[Budget.xlsx]", s.Formula("Renamed.xlsx", "Sheet1", "B1"));
                Assert.NotNull(s.Node("Broken Links", Ui.Disk, Ui.Dir, "Budget.xlsx"));
                // A name typed without an extension is accepted, and the tree then shows it with
                // .xlsx added.
                s.Edit(s.Node("Broken Links", Ui.Disk, Ui.Dir, "Budget.xlsx"), "Budget2019");
                Assert.Empty(Ui.Dialogs);
                Assert.StartsWith("Valid Links\n " + Ui.Disk + "\n  " + Ui.Dir + "\n   Budget2019.xlsx\n", s.TreeText());
            }
        }

        [Fact]
        public void EditingADiskOrFolderThatDoesNotExistKeepsTheOldValue()
        {
            using (ExcelSession s = Find("Links.xlsx"))
            {
                s.Edit(s.Node("Broken Links", Ui.Disk), "nodisk", "OK");
                Assert.Contains(@"The path ""\\nodisk" + Ui.Dir + @""" doesn't exist.", Assert.Single(Ui.Dialogs));
                s.Edit(s.Node("Broken Links", Ui.Disk, Ui.Dir), @"\nofolder\", "OK");
                Assert.Contains(@"The path """ + Ui.Disk + @"\nofolder\"" doesn't exist.", Assert.Single(Ui.Dialogs));
                Assert.NotNull(s.Node("Broken Links", Ui.Disk, Ui.Dir));
                // A disk typed without its leading backslashes is the same disk: the folder is
                // found, only Missing.xlsx is not.
                s.Edit(s.Node("Broken Links", Ui.Disk), Ui.Disk.TrimStart('\\'), "OK");
                Assert.Contains("The specified path and file name don't exist.", Assert.Single(Ui.Dialogs));
            }
        }

        [Fact]
        public void EditingASheetOrACellRewritesTheFormulas()
        {
            using (ExcelSession s = Find("SheetRenamed.xlsx"))
            {
                // Renaming the sheet Totals to Sheet2 rewrites the quoted reference in B1, and
                // Valid Links is now the first root of the tree.
                s.Edit(s.Node("Broken Links", Ui.Disk, Ui.Dir, "Book2.xlsx", "Totals"), "Sheet2");
                Assert.Contains("Book2.xlsx]Sheet2'!", s.Formula("SheetRenamed.xlsx", "Sheet1", "B1"));
                Assert.StartsWith("Valid Links\n", s.TreeText());
            }
            using (ExcelSession s = Find("Links.xlsx"))
            {
                // The second reference of =Book2!A1+Book2!B2, the reference after a quoted
                // text that looks like one, and a range.
                s.Edit(s.CellNode("B2", 2), "C5");
                // Only the second reference changes to C5; the first reference to A1 is kept.
                Assert.EndsWith("Sheet1'!A1+'" + Ui.Disk + Ui.Dir + "[Book2.xlsx]Sheet1'!C5", s.Formula("Links.xlsx", "Sheet1", "B2"));
                s.Edit(s.CellNode("B4", 1), "D4");
                // The quoted text at the front of B4 stays as typed, while the real reference
                // after it becomes D4.
                Assert.StartsWith("=\"[Book2.xlsx]Sheet1!A1\"", s.Formula("Links.xlsx", "Sheet1", "B4"));
                Assert.EndsWith("Sheet1'!D4", s.Formula("Links.xlsx", "Sheet1", "B4"));
                s.Edit(s.CellNode("B3", 1), "B1:B3");
                Assert.Contains("Sheet1'!B1:B3)", s.Formula("Links.xlsx", "Sheet1", "B3"));
            }
        }

        [Fact]
        public void TheDiskButtonRepairsTheLinkWithTheChosenDisk()
        {
            // Moved.xlsx in /var/tmp/fbl links to \\var\tmp\fbl\old\Report.xlsx; the disk \\tmp has that folder.
            Directory.CreateDirectory("/var/tmp/fbl");
            // The workbook's own disk is \\var, so the link resolves to \\var\tmp\fbl\old\. The
            // copy below places Report.xlsx at \\tmp\tmp\fbl\old\, the only disk among those tried
            // here that holds that folder.
            File.Copy(Ui.Sample("Moved.xlsx"), "/var/tmp/fbl/Moved.xlsx", true);
            Directory.CreateDirectory("/tmp/tmp/fbl/old");
            File.Copy(Ui.Sample("moved/Report.xlsx"), "/tmp/tmp/fbl/old/Report.xlsx", true);
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession("/var/tmp/fbl/Moved.xlsx"))
            {
                s.FindLinks();
                // Hovering column 1 of the disk node activates the pane's tooltip before any
                // click.
                s.Mouse(s.Node("Broken Links", @"\\var"), 1, MouseButtons.None);
                Assert.True(Ui.Get(() => ((ToolTip)Ui.Field(s.Pane, "toolTip1")).Active));
                s.Mouse(s.Node("Broken Links", @"\\var"), 1, MouseButtons.Left, @"\\usr>OK", "OK");
                Assert.StartsWith("Select disk", Ui.Dialogs[0]);
                Assert.Contains(@"The path ""\\usr\tmp\fbl\old\"" doesn't exist.", Ui.Dialogs[1]);
                // Choosing \\tmp makes the path \\tmp\tmp\fbl\old\, which exists, so the link
                // moves under Valid Links and the formula is rewritten.
                s.Mouse(s.Node("Broken Links", @"\\var"), 1, MouseButtons.Left, @"\\tmp>OK");
                Assert.StartsWith("Valid Links\n \\\\tmp\n  \\tmp\\fbl\\old\\\n", s.TreeText());
                Assert.Contains(@"\\tmp\tmp\fbl\old\[Report.xlsx]", s.Formula("Moved.xlsx", "Sheet1", "B1"));
            }
        }

        /// <summary>
        /// Right-clicks the node's first column to open the popup, then reaches the WinForms
        /// ContextMenuStrip held in the private Host field of the popup menu's manager. The named
        /// item is clicked only if it is enabled, and the menu is always closed afterwards, so a
        /// disabled item just leaves its state for the caller to check.
        /// </summary>
        private static void Menu(ExcelSession s, string[] path, string item, params string[] buttons)
        {
            s.Mouse(s.Node(path), 0, MouseButtons.Right);
            Ui.Run(delegate
            {
                ContextMenuStrip menu = (ContextMenuStrip)Ui.Field(((PopupMenu)Ui.Field(s.Pane, "mnuPopup")).Manager, "Host");
                ToolStripItem entry = menu.Items.Cast<ToolStripItem>().First(i => i.Text == item);
                if (entry.Enabled)
                    entry.PerformClick();
                menu.Close();
            }, buttons);
        }

        [Fact]
        public void OpenSourceOpensTheLinkedWorkbook()
        {
            using (ExcelSession s = Find("Links.xlsx"))
            {
                Menu(s, new[] { "Valid Links", Ui.Disk, Ui.Dir, "Book2.xlsx", "Sheet1" }, "Open Source");
                // Open Source on a valid sheet node opens the linked workbook next to the first
                // one and makes it active.
                Assert.Equal(2, Ui.Get(() => s.Excel.Workbooks.Count));
                Assert.Equal("Book2.xlsx", Ui.Get(() => s.Excel.ActiveWorkbook.Name));
                s.FindLinks();
                // Open Source on a missing workbook opens nothing and shows a single "couldn't
                // find" dialog, answered with OK.
                Menu(s, new[] { "Broken Links", Ui.Disk, Ui.Dir, "Missing.xlsx" }, "Open Source", "OK");
                Assert.Contains("Sorry, we couldn't find", Assert.Single(Ui.Dialogs));
            }
        }

        [Fact]
        public void AClickThatClosesTheMenuPutsTheFocusBack()
        {
            using (ExcelSession s = Find("Links.xlsx"))
            {
                TreeListNode folder = s.Node("Broken Links", Ui.Disk, Ui.Dir);
                s.Mouse(folder, 0, MouseButtons.Right);
                // The disk node's cell bounds are taken while the menu is still open, so the click
                // below lands 5 pixels inside that cell.
                Rectangle disk = Ui.Get(() => (Rectangle)Ui.Call(s.Tree, "CellBounds", folder.ParentNode, s.Tree.Columns[0]));
                // A click on another node closes the menu first, then reaches the tree.
                Ui.Run(delegate
                {
                    ((ContextMenuStrip)Ui.Field(((PopupMenu)Ui.Field(s.Pane, "mnuPopup")).Manager, "Host")).Close(ToolStripDropDownCloseReason.AppClicked);
                    Ui.Call(s.Tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, disk.X + 5, disk.Y + 5, 0));
                });
                // After the closing click reaches the tree, the focused node is still the folder
                // that was right-clicked, not the disk that was clicked.
                Assert.Same(folder, Ui.Get(() => s.Tree.FocusedNode));
            }
        }

        [Fact]
        public void TheMenuIsEnabledByLevelAndEditOpensTheEditor()
        {
            using (ExcelSession s = Find("Links.xlsx"))
            {
                // The bar items are kept so their Enabled state can be read after each Menu call,
                // which sets that state for the right-clicked level.
                BarItem edit = Ui.Get(() => s.Pane.barBtEditLink);
                BarItem open = Ui.Get(() => s.Pane.barBtOpenSource);
                Menu(s, new[] { "Broken Links" }, "Edit");
                Assert.False(edit.Enabled || open.Enabled);
                Menu(s, new[] { "Broken Links", Ui.Disk }, "Open Source");
                Assert.True(edit.Enabled && !open.Enabled);
                Menu(s, new[] { "Broken Links", Ui.Disk, Ui.Dir, "Missing.xlsx" }, "Edit");
                Assert.True(edit.Enabled && open.Enabled);
                // Clicking Edit on the workbook node leaves the tree in its Editing state, with
                // the in-place editor open.
                Assert.Equal(DevExpress.XtraTreeList.TreeListState.Editing, Ui.Get(() => s.Tree.State));
            }
        }
    }
}
