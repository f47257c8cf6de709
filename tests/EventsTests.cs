/*
 * Each test resets the add-in's registry state, opens an ExcelSession on sample workbooks and
 * disposes it at the end of its using block. It then drives the Excel windows on the UI thread
 * through Ui.Run and Ui.Get, and asserts what the add-in shows. Ui.Call and Ui.Field reach private
 * members by name, such as WorkbookWindow's SelectSheet, grid and excel7. Renaming those members
 * therefore still compiles but breaks these tests.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using DevExpress.LookAndFeel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Tests
{
    // The buttons follow the view; closing the searched workbook, cell editing, the colour
    // scheme and the pane's width.
    public class EventsTests
    {
        [Fact]
        public void ButtonsAreEnabledOnlyWhileAWorksheetIsInView()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                s.Click("ribbon");
                // Setting WindowState minimizes the WorkbookWindow, whose OnResize sees a changed
                // state and reports it to the add-in. The add-in must then turn the buttons off
                // and hide the pane.
                Ui.Run(() => s.Excel.MainWindow.ActiveWorkbookWindow.Window.WindowState = Excel.XlWindowState.xlMinimized);
                Assert.False(s.ButtonsEnabled);
                Assert.False(s.PaneVisible);
                Ui.Run(() => s.Excel.MainWindow.ActiveWorkbookWindow.Window.WindowState = Excel.XlWindowState.xlNormal);
                Assert.True(s.ButtonsEnabled);
                s.Open("Chart.xlsx");
                // Sheets[2] of Chart.xlsx is a chart sheet here, as the assertion after it
                // requires. SelectSheet shows it and then raises SheetDeactivate for the worksheet
                // it left.
                Ui.Run(() => Ui.Call(s.Excel.MainWindow.ActiveWorkbookWindow, "SelectSheet", s.Excel.Workbooks["Chart.xlsx"].Sheets[2]));
                Assert.False(s.ButtonsEnabled);
                Ui.Run(() => Ui.Call(s.Excel.MainWindow.ActiveWorkbookWindow, "SelectSheet", s.Excel.Workbooks["Chart.xlsx"].Sheets[1]));
                Assert.True(s.ButtonsEnabled);
                Ui.Run(delegate
                {
                    // Closing every MDI child leaves no workbook, so the buttons must go off;
                    // opening another workbook must turn them on again.
                    foreach (Form window in s.Excel.MainWindow.MdiChildren)
                        window.Close();
                });
                Assert.False(s.ButtonsEnabled);
                s.Open("Book2.xlsx");
                Assert.True(s.ButtonsEnabled);
            }
        }

        [Fact]
        public void ClickingAnotherWindowFollowsItsSheet()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx"), Ui.Sample("Chart.xlsx")))
            {
                // Chart.xlsx, the active window, is left on its chart sheet, so that clicking back
                // to it later lands where the buttons are off.
                Ui.Run(() => Ui.Call(s.Excel.MainWindow.ActiveWorkbookWindow, "SelectSheet", s.Excel.Workbooks["Chart.xlsx"].Sheets[2]));
                // A click on the window's title bar, as Mono's MDI client receives it.
                Action<string> click = name => Ui.Run(delegate
                {
                    Form window = s.Excel.MainWindow.MdiChildren.First(w => w.Text == name);
                    // (60, -10) in client coordinates lies just above the client area, on the
                    // title bar. The screen point is packed with Y in the high 16 bits and X in
                    // the low 16 bits, so a point at (300, 200) gives 200 << 16 | 300 =
                    // 0x00C8012C.
                    Point title = window.PointToScreen(new Point(60, -10));
                    IntPtr at = (IntPtr)((title.Y << 16) | title.X);
                    // 0xA1 and 0xA2 are WM_NCLBUTTONDOWN and WM_NCLBUTTONUP, and wParam 2 is
                    // HTCAPTION, the hit-test code of the title bar.
                    Ui.Call(window, "WndProc", Message.Create(window.Handle, 0xA1, (IntPtr)2, at));
                    Ui.Call(window, "WndProc", Message.Create(window.Handle, 0xA2, (IntPtr)2, at));
                });
                click("Links.xlsx");
                Assert.True(s.ButtonsEnabled);
                click("Chart.xlsx");
                Assert.False(s.ButtonsEnabled);
            }
        }

        [Fact]
        public void ClosingOneOfTwoWorkbooksKeepsThePaneOpen()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx"), Ui.Sample("AllValid.xlsx")))
            {
                // With the pane shown, closing the active one of two workbooks must leave the
                // other in view with the buttons and the pane still on.
                s.Click("ribbon");
                Ui.Run(() => s.Excel.MainWindow.ActiveMdiChild.Close());
                Assert.True(s.ButtonsEnabled);
                Assert.True(s.PaneVisible);
            }
        }

        [Fact]
        public void TheHookMessagesReachOnAddinSendMessage()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                // userMsg holds a boxed uint, so it is unboxed as uint before the int conversion;
                // casting the object straight to int would throw InvalidCastException.
                int message = (int)(uint)Ui.Field(s.Addin, "userMsg");
                // send hands the add-in's private OnAddinSendMessage its own message number, with
                // the code in LParam.
                Action<int> send = code => Ui.Run(() => Ui.Call(s.Addin, "OnAddinSendMessage", s.Addin,
                    new ADXSendMessageEventArgs { Message = message, LParam = new IntPtr(code) }));
                // With a workbook open, code 240 must turn the buttons on, and after
                // EnableButtons(false), code 15 must do the same.
                send(240);
                Assert.True(s.ButtonsEnabled);
                Ui.Run(() => s.Addin.EnableButtons(false));
                send(15);
                Assert.True(s.ButtonsEnabled);
                // Only windows of class EXCEL7 count: the pane's own window is none.
                Ui.Run(() => s.Addin.EnableButtons(false));
                // The main window's handle is not the EXCEL7 window, so this hook message must
                // leave the buttons off. The excel7 handle read next is the one
                // WorkbookWindow.OnLoad creates.
                Ui.Run(() => Ui.Call(s.Addin, "OnHookMessage", Message.Create(s.Excel.MainWindow.Handle, 1, IntPtr.Zero, IntPtr.Zero)));
                Assert.False(s.ButtonsEnabled);
                IntPtr excel7 = Ui.Get(() => (IntPtr)Ui.Field(s.Excel.MainWindow.ActiveWorkbookWindow, "excel7"));
                Ui.Run(() => Ui.Call(s.Addin, "OnHookMessage", Message.Create(excel7, 1, IntPtr.Zero, IntPtr.Zero)));
                Assert.True(s.ButtonsEnabled);
                // With the only workbook closed, code 240 must leave the buttons off.
                Ui.Run(() => s.Excel.MainWindow.ActiveMdiChild.Close());
                send(240);
                Assert.False(s.ButtonsEnabled);
            }
        }

        [Fact]
        public void ClosingTheSearchedWorkbookClearsThePane()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("AllValid.xlsx"), Ui.Sample("NoLinks.xlsx"), Ui.Sample("Book2.xlsx"), Ui.Sample("Links.xlsx")))
            {
                s.FindLinks();
                // Closing a workbook that was not searched keeps the results. Closing the searched
                // one, which is then the active window, must empty the tree, reset the column
                // caption and clear currentWorkbookName.
                Ui.Run(() => s.Excel.MainWindow.MdiChildren.First(w => w.Text == "AllValid.xlsx").Close());
                Assert.NotEqual("", s.TreeText());
                Ui.Run(() => s.Excel.MainWindow.ActiveMdiChild.Close());
                Assert.Equal("", s.TreeText());
                Assert.Equal("Search results for ...", Ui.Get(() => s.Pane.treeListColumn4.Caption));
                Assert.Equal("", s.Pane.currentWorkbookName);
            }
        }

        [Fact]
        public void EditingACellDisablesThePane()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                s.Click("ribbon");
                DataGridView grid = Ui.Get(() => (DataGridView)Ui.Field(s.Excel.MainWindow.ActiveWorkbookWindow, "grid"));
                Ui.Run(delegate
                {
                    // grid[2, 0] is column index 2 and row index 0, cell C1. BeginEdit raises
                    // CellBeginEdit, whose report of an edit must disable the pane's button and
                    // its tree.
                    grid.CurrentCell = grid[2, 0];
                    grid.BeginEdit(true);
                });
                Assert.False(Ui.Get(() => ((Control)Ui.Field(s.Pane, "simpleButton1")).Enabled || s.Tree.Enabled));
                // EndEdit raises CellEndEdit, which writes the formula back to the sheet and
                // reports the end of the edit.
                Ui.Run(() => grid.EndEdit());
                Assert.True(Ui.Get(() => ((Control)Ui.Field(s.Pane, "simpleButton1")).Enabled && s.Tree.Enabled));
                // Esc cancels the edit: the pane is enabled again all the same.
                Ui.Run(delegate
                {
                    grid.BeginEdit(true);
                    // 0x100 is WM_KEYDOWN. PreProcessMessage lets the form's ProcessCmdKey see
                    // Escape while the cell is still in edit mode, and the check it posts reports
                    // the end of the edit once the grid has left that mode.
                    Message esc = Message.Create(grid.EditingControl.Handle, 0x100, (IntPtr)Keys.Escape, IntPtr.Zero);
                    grid.EditingControl.PreProcessMessage(ref esc);
                });
                Assert.True(Ui.Get(() => ((Control)Ui.Field(s.Pane, "simpleButton1")).Enabled && s.Tree.Enabled && !grid.IsCurrentCellInEditMode));
            }
        }

        [Fact]
        public void AColourSchemeChangeReskinsTheAddin()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession("--version", "14.0", Ui.Sample("Links.xlsx")))
            {
                // A session started with --version 14.0 begins on the Blue1 skin. ColorScheme 3 is
                // the value the Black menu item sets, since ExcelWindow numbers Blue, Silver and
                // Black from 1.
                Assert.Equal("Ixnenex_Blue1", UserLookAndFeel.Default.SkinName);
                s.Click("ribbon");
                Ui.Run(() => s.Excel.ColorScheme = 3);
                Assert.Equal("Ixnenex_Black1", UserLookAndFeel.Default.SkinName);
                Ui.Run(() => s.Excel.ColorScheme = 2);
                // After scheme 2, Silver, the text of chEdit1 must be black.
                Assert.Equal(Color.Black, Ui.Get(() => ((Control)Ui.Field(s.Pane, "chEdit1")).ForeColor));
            }
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                // Without --version, scheme 2 must give the MetroXL skin, and the pane opened
                // afterwards must have a 19-pixel list header.
                Ui.Run(() => s.Excel.ColorScheme = 2);
                Assert.Equal("Ixnenex_MetroXL", UserLookAndFeel.Default.SkinName);
                s.Click("ribbon");
                Assert.Equal(19, Ui.Get(() => s.Pane.trListHeader.Height));
            }
        }

        [Fact]
        public void ThePaneIsNotMadeNarrowerThan300()
        {
            Ui.ResetRegistry(false);
            using (ExcelSession s = new ExcelSession(Ui.Sample("Links.xlsx")))
            {
                s.Click("ribbon");
                // drag presses the splitter at x 2, moves it by dx, releases it there and returns
                // the pane's width. A negative dx moves the splitter left and widens the pane.
                Func<int, int> drag = dx => Ui.Get(delegate
                {
                    Control splitter = (Control)Ui.Field(s.Pane, "splitter");
                    Ui.Call(splitter, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 2, 10, 0));
                    Ui.Call(splitter, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 2 + dx, 10, 0));
                    Ui.Call(splitter, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 2 + dx, 10, 0));
                    return s.Pane.Width;
                });
                int width = Ui.Get(() => s.Pane.Width);
                Assert.Equal(width + 50, drag(-50));
                // From width + 50, a drag of width - 200 would leave 250 pixels, under 300. The
                // pane must then keep width + 50 instead of stopping at 300, and the drag of 40
                // that follows leaves width + 10.
                Assert.Equal(width + 50, drag(width - 200));
                Assert.Equal(width + 10, drag(40));
            }
        }
    }
}
