// Stand-in for the DevExpress control suite: appearances, repository items and the simple editors.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.Utils
{
    public class AppearanceOptions
    {
        public bool UseBackColor, UseBorderColor, UseImage, UseForeColor;
    }

    public class AppearanceObject
    {
        public Color BackColor, BackColor2, BorderColor, ForeColor;
        public Font Font;
        public readonly AppearanceOptions Options = new AppearanceOptions();
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003, Default }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name;

        /// <summary>
        /// BeginInit and EndInit do nothing in this stub. In DevExpress, they bracket a batch of
        /// changes to the repository item.
        /// </summary>
        public virtual void BeginInit()
        {
        }

        public virtual void EndInit()
        {
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        public bool AutoHeight;
        public event EventHandler EditValueChanged;

        internal void RaiseEditValueChanged() => EditValueChanged?.Invoke(this, EventArgs.Empty);
    }

    // The settings of a CheckEdit, applied to it directly.
    public class RepositoryItemCheckEdit : RepositoryItem
    {
        readonly CheckEdit owner;

        internal RepositoryItemCheckEdit(CheckEdit owner)
        {
            this.owner = owner;
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public string Caption { get => owner.Text; set => owner.Text = value; }
        public bool AutoWidth { get => owner.AutoSize; set => owner.AutoSize = value; }

        public override void EndInit()
        {
            // Only ForeColor is taken from Appearance, and only once at EndInit, so later changes
            // to Appearance never reach the check box in this stub. In DevExpress, the editor uses
            // its Appearance settings as it paints.
            if (Appearance.Options.UseForeColor)
                owner.ForeColor = Appearance.ForeColor;
        }
    }
}

namespace DevExpress.XtraEditors
{
    public class PanelControl : Panel, ISupportInitialize
    {
        BorderStyles borderStyle = BorderStyles.Default;

        public PanelControl()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            UserLookAndFeel.Track(this, LookAndFeel);
        }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public new BorderStyles BorderStyle { get => borderStyle; set { borderStyle = value; Invalidate(); } }

        // From the appearance if asked for, else the skin; base painting adds BackgroundImage.
        public override Color BackColor
        {
            get => Appearance.Options.UseBackColor ? Appearance.BackColor : SkinManager.For(LookAndFeel).BackColor;
            set { Appearance.BackColor = value; Appearance.Options.UseBackColor = !value.IsEmpty; OnBackColorChanged(EventArgs.Empty); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (borderStyle == BorderStyles.NoBorder)
                return;
            using (Pen pen = new Pen(Appearance.Options.UseBorderColor ? Appearance.BorderColor : SkinManager.For(LookAndFeel).BorderColor))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }

        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout();
    }

    public class XtraUserControl : UserControl
    {
        Color backColor;

        public XtraUserControl()
        {
            UserLookAndFeel.Track(this, LookAndFeel);
        }

        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();

        public override Color BackColor
        {
            get => backColor.IsEmpty ? SkinManager.For(LookAndFeel).BackColor : backColor;
            set { backColor = value; OnBackColorChanged(EventArgs.Empty); }
        }
    }

    // A flat button in the default skin's header colours unless given others.
    public class SimpleButton : Button
    {
        Color backColor, foreColor;

        public SimpleButton()
        {
            FlatStyle = FlatStyle.Flat;
            // Passing null ties the button to the default skin. In DevExpress, a SimpleButton has
            // its own LookAndFeel, which this stub lacks.
            UserLookAndFeel.Track(this, null);
        }

        public override Color BackColor { get => backColor.IsEmpty ? SkinManager.For(null).HeaderBackColor : backColor; set { backColor = value; Invalidate(); } }
        public override Color ForeColor { get => foreColor.IsEmpty ? SkinManager.For(null).HeaderForeColor : foreColor; set { foreColor = value; Invalidate(); } }
    }

    // The caption is Properties.Caption, drawn in ForeColor over the parent's background.
    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit(this);
            BackColor = Color.Transparent;
        }

        public RepositoryItemCheckEdit Properties { get; }
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // "YesNoCancel" gives Yes, No and Cancel.
            var results = Regex.Matches(buttons.ToString(), "OK|[A-Z][a-z]+").Cast<Match>()
                .Select(m => (DialogResult)Enum.Parse(typeof(DialogResult), m.Value)).ToArray();
            using (Form form = new Form { Text = caption, StartPosition = FormStartPosition.CenterScreen, TopMost = true, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
                // Sized from the wrapped text: Mono's PreferredSize is too small once the text wraps.
                var label = new Label { Text = text, Location = new Point(12, 14) };
                label.Size = TextRenderer.MeasureText(text, label.Font, new Size(400, 0), TextFormatFlags.WordBreak) + new Size(4, 4);
                form.Controls.Add(label);
                int top = label.Height + 28, width = Math.Max(label.Width + 12, results.Length * 81) + 12;
                for (int i = 0; i < results.Length; i++)
                {
                    var b = new Button { Text = results[i].ToString(), DialogResult = results[i], Bounds = new Rectangle(width - (results.Length - i) * 81, top, 75, 25) };
                    form.Controls.Add(b);
                    if (i == 0)
                        form.AcceptButton = b;
                    if (results[i] == DialogResult.Cancel || results.Length == 1)
                        form.CancelButton = b;
                }
                form.ClientSize = new Size(width, top + 37);
                return form.ShowDialog();
            }
        }
    }
}
