// Test helpers: one UI thread for every test, an answerer for the modal dialogs the program
// shows, and an Excel session started the way the start (example/) joins Excel and the add-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.AddIns.xlFindBrokenLinks;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Win32;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Owns the single STA thread that runs Excel, the add-in and every control, and answers their
    /// modal dialogs from a timer on that thread. It also holds the record of dialogs for each
    /// call, which Run and Get clear at every start. Tests must run one at a time, because the
    /// queue of answers and the Dialogs list are shared.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// The registry key under HKCU where the add-in's settings live; ResetRegistry and
        /// StartTests.FirstRun write here.
        /// </summary>
        public const string AddinKey = @"Software\Add-ins\xlFindBrokenLinks.AddinModule";
        public static readonly string Samples;
        /// <summary>
        /// The dialogs shown during the latest Run, each as "title: label texts", in the order the
        /// timer found them.
        /// </summary>
        public static readonly List<string> Dialogs = new List<string>();
        // Set when a dialog's label was too small for its text.
        public static bool TextCut;
        // The samples folder as the add-in splits it: \\work and \main\stubs\samples\ for /work/main/stubs/samples.
        public static readonly string Disk;
        public static readonly string Dir;
        /// <summary>
        /// Button captions waiting to answer dialogs. The lock on this queue is also the one that
        /// guards the lazy start of the UI thread.
        /// </summary>
        private static readonly Queue<string> answers = new Queue<string>();
        private static Form host;

        /// <summary>
        /// Walks up from the test binaries until a folder holds stubs/samples, then splits that
        /// path into Disk and Dir. The stubs folder is put at the front of PATH, with the ':'
        /// separator, so programs started by name are found there first.
        /// </summary>
        static Ui()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "samples")))
                dir = Path.GetDirectoryName(dir);
            Samples = Path.Combine(dir, "stubs", "samples");
            string[] parts = Samples.Trim('/').Split('/');
            Disk = @"\\" + parts[0];
            Dir = @"\" + string.Join(@"\", parts.Skip(1)) + @"\";
            Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        // The UI thread, started on first use.
        private static Form Host
        {
            get
            {
                // The lock keeps two callers from starting two UI threads. The event blocks the
                // caller until the form exists, so Invoke can be used as soon as this returns.
                lock (answers)
                {
                    if (host == null)
                    {
                        ManualResetEvent ready = new ManualResetEvent(false);
                        Thread thread = new Thread(delegate()
                        {
                            Form form = new Form();
                            // Reading Handle creates the window handle, which Invoke needs to
                            // marshal calls onto this thread.
                            IntPtr handle = form.Handle;
                            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                            // The timer belongs to this thread, so its Tick also fires inside a
                            // dialog's own modal loop. That lets AnswerDialogs close a dialog
                            // while the action that opened it is still blocked waiting on it.
                            timer.Tick += AnswerDialogs;
                            timer.Start();
                            host = form;
                            ready.Set();
                            // A message loop with no main form: it runs until the process ends,
                            // and the thread, being a background thread, does not keep the process
                            // alive.
                            Application.Run();
                        });
                        thread.SetApartmentState(ApartmentState.STA);
                        thread.IsBackground = true;
                        thread.Start();
                        ready.WaitOne();
                    }
                    return host;
                }
            }
        }

        public static string Sample(string name)
        {
            return Path.Combine(Samples, name);
        }

        // Runs the action on the UI thread; the dialogs it opens are answered in order.
        public static void Run(Action action, params string[] buttons)
        {
            // Answers and dialog records are reset for each call, so what a test reads afterwards
            // comes only from this action.
            lock (answers)
            {
                answers.Clear();
                foreach (string button in buttons)
                    answers.Enqueue(button);
                Dialogs.Clear();
                TextCut = false;
            }
            Exception error = null;
            Host.Invoke(new MethodInvoker(delegate
            {
                try
                {
                    action();
                    // Pumps pending messages before returning, so work the action posted runs
                    // within this call.
                    Application.DoEvents();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }));
            // A second pass runs messages posted during the first one, such as a dialog's closing.
            Host.Invoke(new MethodInvoker(Application.DoEvents));
            // An exception thrown on the UI thread is rethrown here on the test thread, wrapped so
            // that its original stack is kept as the inner exception.
            if (error != null)
                throw new TargetInvocationException(error);
        }

        public static T Get<T>(Func<T> func)
        {
            // Runs the function through Run, so Dialogs and the answer queue are cleared here as
            // well.
            T result = default(T);
            Run(delegate { result = func(); });
            return result;
        }

        public static void ResetRegistry(bool firstStart)
        {
            // The whole key is removed, without an error if it is missing, and recreated empty.
            // FirstStart = 0 is written only when a first start is not wanted.
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddinKey))
            {
                if (!firstStart)
                    key.SetValue("FirstStart", 0);
            }
        }

        // A member of the object's class or of a base class, public or not.
        public static object Field(object target, string name)
        {
            // Searches each class from the object's own type down to its bases, declared members
            // only, and returns the first field with the name. The name must exist somewhere in
            // that chain.
            for (Type t = target.GetType(); ; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(target);
            }
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Picks the first method with the name and the same number of parameters, searching
            // the most derived class first. This reaches protected handlers such as OnMouseDown,
            // and when same-count overloads exist the choice follows reflection's order.
            for (Type t = target.GetType(); ; t = t.BaseType)
            {
                MethodInfo method = t.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                if (method != null)
                    return method.Invoke(target, args);
            }
        }

        public static IEnumerable<Control> All(Control parent)
        {
            // Depth first: each child comes before its own descendants, and then its next sibling.
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control c in All(child))
                    yield return c;
            }
        }

        public static Form OpenForm(string text)
        {
            // Returns the first visible open form with exactly this title, or null, which tests
            // use to check that no help window opened.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Text == text);
        }

        private static void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Hidden forms, non-modal forms and the progress form are skipped, so only dialogs
                // that block the program take an answer.
                if (!form.Modal || !form.Visible || form is AddinExpress.AddIns.Common.ProgressForm)
                    continue;
                string answer;
                lock (answers)
                    answer = answers.Count > 0 ? answers.Dequeue() : null;
                Dialogs.Add(form.Text + ": " + string.Join(" ", All(form).OfType<Label>().Select(l => l.Text)));
                // A label is counted as cut when its text, wrapped at the label's width, needs
                // more height than the label has.
                TextCut |= All(form).OfType<Label>().Any(l => TextRenderer.MeasureText(l.Text, l.Font, new Size(l.Width, 0), TextFormatFlags.WordBreak).Height > l.Height);
                // "node>button" first focuses that node of the dialog's tree.
                if (answer != null && answer.Contains(">"))
                {
                    TreeList tree = All(form).OfType<TreeList>().First();
                    tree.FocusedNode = tree.Nodes.Cast<TreeListNode>().First(n => (string)n.GetValue(0) == answer.Split('>')[0]);
                    answer = answer.Split('>')[1];
                }
                // With no enabled button carrying that caption, the dialog is closed as cancelled,
                // so an unexpected dialog never blocks the test.
                Button button = All(form).OfType<Button>().FirstOrDefault(b => b.Text == answer && b.Enabled);
                if (button != null)
                    button.PerformClick();
                else
                    form.DialogResult = DialogResult.Cancel;
            }
        }
    }

    // Excel and the add-in, joined by the start's own code.
    internal sealed class ExcelSession : IDisposable
    {
        public Excel.ApplicationClass Excel;
        public AddinModule Addin;

        /// <summary>
        /// Starts a session without answers, so any dialog shown at startup is cancelled.
        /// </summary>
        public ExcelSession(params string[] args) : this(new string[0], args)
        {
        }

        public ExcelSession(string[] buttons, params string[] args)
        {
            Ui.Run(delegate
            {
                // Builds Excel and the add-in through the start program on the UI thread. The
                // startup dialogs are answered by buttons, and Addin is filled through the out
                // parameter.
                Excel = ExcelStart.Program.Start(args, out Addin);
                // In the screen's corner: the pane floats at the window's right edge, and a
                // pointer moved onto a pane partly off the screen would stop at the screen's edge.
                Excel.MainWindow.StartPosition = FormStartPosition.Manual;
                Excel.MainWindow.Location = Point.Empty;
                Excel.MainWindow.Show();
            }, buttons);
        }

        public ADXExcelTaskPane1 Pane
        {
            // The `as` cast gives null while no pane instance exists, which tests check after a
            // refused start or in protected view.
            get { return Addin.adxExcelTaskPanesCollectionItem1.TaskPaneInstance as ADXExcelTaskPane1; }
        }

        public TreeList Tree { get { return Pane.trFindLinks; } }

        // The ribbon button, the toolbar button or the menu entry.
        public void Click(string control, params string[] buttons)
        {
            Ui.Run(delegate
            {
                if (control == "ribbon")
                {
                    // Selects the ribbon's second tab, then clicks the private WinForms button
                    // that sits inside the add-in's ribbon button.
                    Excel.MainWindow.Ribbon.SelectedIndex = 1;
                    ((Button)Ui.Field(Ui.Field(Addin, "adxRibbonButton1"), "button")).PerformClick();
                }
                else
                {
                    ((ToolStripItem)Ui.Field(control == "toolbar" ? Addin.adxCommandBarButton1 : Addin.adxCommandBarButton2, "item")).PerformClick();
                }
            }, buttons);
        }

        /// <summary>
        /// True only when the ribbon button, the toolbar button and the menu entry are all enabled.
        /// </summary>
        public bool ButtonsEnabled
        {
            get
            {
                return Ui.Get(() => ((Button)Ui.Field(Ui.Field(Addin, "adxRibbonButton1"), "button")).Enabled
                    && ((ToolStripItem)Ui.Field(Addin.adxCommandBarButton1, "item")).Enabled
                    && ((ToolStripItem)Ui.Field(Addin.adxCommandBarButton2, "item")).Enabled);
            }
        }

        public bool PaneVisible
        {
            // Reads Visible only when a pane exists; otherwise false.
            get { return Ui.Get(() => Pane != null && Pane.Visible); }
        }

        // Opens the pane and presses "Find links".
        public void FindLinks(params string[] buttons)
        {
            // A ribbon click toggles the pane, so it is clicked only while the pane is hidden.
            // Dialogs from that click get no answer and are cancelled.
            if (!PaneVisible)
                Click("ribbon");
            Ui.Run(() => ((Button)Ui.Field(Pane, "simpleButton1")).PerformClick(), buttons);
        }

        // The tree as lines of node values, indented by level.
        public string TreeText()
        {
            return Ui.Get(delegate
            {
                StringBuilder text = new StringBuilder();
                AddNodes(text, Tree.Nodes);
                return text.ToString();
            });
        }

        private static void AddNodes(StringBuilder text, TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                // One space per level, then the first column. A sample gives "Valid Links\n
                // \\work\n  \main\stubs\samples\\n   Report.xlsx\n".
                text.Append(new string(' ', node.Level)).Append(node.GetValue(0)).Append('\n');
                AddNodes(text, node.Nodes);
            }
        }

        // The node with these values from the root down.
        public TreeListNode Node(params string[] path)
        {
            return Ui.Get(delegate
            {
                // Each value must match a child at its level, or First throws; an empty path
                // returns null.
                TreeListNodes nodes = Tree.Nodes;
                TreeListNode node = null;
                foreach (string value in path)
                {
                    node = nodes.First(n => (string)n.GetValue(0) == value);
                    nodes = node.Nodes;
                }
                return node;
            });
        }

        // The cell node of the Occurrence-th reference found in a cell's formula.
        public TreeListNode CellNode(string address, int occurrence)
        {
            // Cell nodes sit at level 5. Their Tag indexes the pane's private references list,
            // whose entry gives the cell's address and the 1-based position of the reference
            // within the formula.
            ArrayList references = (ArrayList)Ui.Field(Pane, "references");
            return Ui.Get(() => All(Tree.Nodes).First(n => n.Level == 5
                && ((ADXExcelTaskPane1.SearchResult)references[(int)n.Tag]).AddressCell == address
                && ((ADXExcelTaskPane1.SearchResult)references[(int)n.Tag]).Occurrence == occurrence));
        }

        private static IEnumerable<TreeListNode> All(TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                yield return node;
                foreach (TreeListNode child in All(node.Nodes))
                    yield return child;
            }
        }

        // Edits the node in place, as F2, typing and Enter do.
        public void Edit(TreeListNode node, string text, params string[] buttons)
        {
            Edit(node, text, Keys.Enter, buttons);
        }

        public void Edit(TreeListNode node, string text, Keys key, params string[] buttons)
        {
            Ui.Run(delegate
            {
                // Expanding every ancestor and focusing the node lets ShowEditor open on it. The
                // first TextBox inside the tree is taken as the open editor.
                Expand(node);
                Tree.FocusedNode = node;
                Tree.ShowEditor();
                TextBox box = Ui.All(Tree).OfType<TextBox>().First();
                box.Text = text;
                // A key-down message (0x100) for the key is sent through PreProcessMessage, so
                // Enter commits and Escape cancels the way a typed key does.
                Message press = Message.Create(box.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
                box.PreProcessMessage(ref press);
            }, buttons);
        }

        // A mouse click on a node's cell, with the pointer there, as the user makes it.
        public void Mouse(TreeListNode node, int column, MouseButtons button, params string[] buttons)
        {
            Ui.Run(delegate
            {
                Expand(node);
                Rectangle cell = (Rectangle)Ui.Call(Tree, "CellBounds", node, Tree.Columns[column]);
                // The middle of the cell. The real cursor is moved there too, so code that reads
                // Cursor.Position, such as hover tooltips, sees the pointer on the node.
                Point point = new Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2);
                Cursor.Position = Tree.PointToScreen(point);
                MouseEventArgs e = new MouseEventArgs(button, 1, point.X, point.Y, 0);
                // A move with no button comes first, as a real pointer arrives before it clicks;
                // then down and up with the chosen button.
                Ui.Call(Tree, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0));
                Ui.Call(Tree, "OnMouseDown", e);
                Ui.Call(Tree, "OnMouseUp", e);
            }, buttons);
        }

        private static void Expand(TreeListNode node)
        {
            for (TreeListNode parent = node.ParentNode; parent != null; parent = parent.ParentNode)
                parent.Expanded = true;
            // Lets the tree lay out the newly expanded nodes before their bounds are read.
            Application.DoEvents();
        }

        public void Open(string workbook)
        {
            // Every optional argument of Workbooks.Open is passed as null.
            Ui.Run(() => Excel.Workbooks.Open(Ui.Sample(workbook), null, null, null, null, null, null, null, null, null, null, null, null));
        }

        public string Formula(string workbook, string sheet, string cell)
        {
            // Returns the cell's formula as text from the named workbook and sheet, read on the UI
            // thread.
            return Ui.Get(() => ((Excel.Worksheet)Excel.Workbooks[workbook].Worksheets[sheet]).get_Range(cell, Type.Missing).Formula.ToString());
        }

        public void Dispose()
        {
            // Closes Excel's window, stops the add-in, then disposes the window. No answers are
            // given, so a dialog raised on close is cancelled.
            Ui.Run(delegate
            {
                Excel.MainWindow.Close();
                ExcelStart.Program.Stop(Addin);
                Excel.MainWindow.Dispose();
            });
        }
    }
}
