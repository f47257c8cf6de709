// Stand-in for the maker's shared library's task pane template (AddinExpress.AddIns.Templates)
// and its skin classes (DevExpress.UserSkins): a header panel, an inner panel and a footer with
// the logo and the Help, Support, About, Options and Activate buttons, each raising its event.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Skins;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace AddinExpress.AddIns.Templates
{
    public class TaskPaneTemplate : XtraUserControl
    {
        public BarManager addinBarManager = new BarManager();
        private readonly FlowLayoutPanel footer = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(2) };
        private readonly Button activateButton;
        private readonly Button optionsButton;

        public TaskPaneTemplate()
        {
            HeaderPanel = new HeaderPanelControl();
            InnerPanel = new PanelControl();
            Label logo = new Label { Text = "IxneNex.com", AutoSize = true, Cursor = Cursors.Hand, Margin = new Padding(3, 7, 12, 3) };
            logo.Click += delegate { Raise(AdxLogoClick); };
            footer.Controls.Add(logo);
            AddButton("Help", delegate { Raise(AdxHelpClick); });
            AddButton("Support", delegate { Raise(AdxSupportClick); });
            AddButton("About", delegate { Raise(AdxAboutClick); });
            optionsButton = AddButton("Options", delegate { Raise(AdxOptionsClick); });
            activateButton = AddButton("Activate", delegate { Raise(AdxActivateClick); });
            Controls.Add(InnerPanel);
            Controls.Add(footer);
            Controls.Add(HeaderPanel);
        }

        public delegate void ClickEventHandler(object sender, EventArgs e);

        public event ClickEventHandler AdxAboutClick;
        public event ClickEventHandler AdxHelpClick;
        public event ClickEventHandler AdxSupportClick;
        public event ClickEventHandler AdxLogoClick;
        public event ClickEventHandler AdxActivateClick;
        public event ClickEventHandler AdxOptionsClick;

        public PanelControl HeaderPanel { get; private set; }
        public PanelControl InnerPanel { get; private set; }
        public BarManager AddinBarManager { get { return addinBarManager; } }

        public BarItemVisibility ShowActivateButton
        {
            get { return activateButton.Visible ? BarItemVisibility.Always : BarItemVisibility.Never; }
            set { activateButton.Visible = value != BarItemVisibility.Never; }
        }

        public BarItemVisibility ShowOptionsButton
        {
            get { return optionsButton.Visible ? BarItemVisibility.Always : BarItemVisibility.Never; }
            set { optionsButton.Visible = value != BarItemVisibility.Never; }
        }

        // A copy that is not activated gets the Activate button, whatever the designer set.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            using (AdxThreadInfo licence = new AdxThreadInfo())
            {
                if (!licence.ActivatedVersion)
                    ShowActivateButton = BarItemVisibility.Always;
            }
        }

        private Button AddButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true, FlatStyle = FlatStyle.Flat, Margin = new Padding(1) };
            button.Click += click;
            footer.Controls.Add(button);
            return button;
        }

        private void Raise(ClickEventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        // The header shows the skin's header colour under its background image.
        private sealed class HeaderPanelControl : PanelControl
        {
            public override Color BackColor
            {
                get { return Appearance.Options.UseBackColor ? Appearance.BackColor : SkinManager.For(LookAndFeel).HeaderBackColor; }
                set { base.BackColor = value; }
            }
        }
    }
}

namespace DevExpress.UserSkins
{
    // Colours: back, text, header back, header text, selection back, selection text, border.
    public class IxnenexSP : SkinProvider
    {
        public override Skin[] GetSkins()
        {
            return new[]
            {
                new Skin("Ixnenex_Blue1", Color.FromArgb(227, 239, 255), Color.Black, Color.FromArgb(70, 110, 160), Color.White, Color.FromArgb(51, 94, 168), Color.White, Color.FromArgb(141, 178, 227)),
                new Skin("Ixnenex_Gray1", Color.FromArgb(240, 241, 242), Color.Black, Color.FromArgb(160, 165, 170), Color.Black, Color.FromArgb(120, 125, 130), Color.White, Color.FromArgb(190, 190, 190)),
                new Skin("Ixnenex_Black1", Color.FromArgb(83, 83, 83), Color.White, Color.FromArgb(40, 40, 40), Color.White, Color.FromArgb(255, 213, 77), Color.Black, Color.FromArgb(30, 30, 30)),
                new Skin("Ixnenex_MetroXL", Color.White, Color.FromArgb(55, 58, 61), Color.FromArgb(240, 240, 240), Color.FromArgb(55, 58, 61), Color.FromArgb(210, 230, 218), Color.Black, Color.FromArgb(212, 212, 212))
            };
        }
    }

    // The same palettes under the other prefix.
    public class AblebitsSP : SkinProvider
    {
        public override Skin[] GetSkins()
        {
            return Array.ConvertAll(new IxnenexSP().GetSkins(), s => new Skin(s.Name.Replace("Ixnenex_", "Ablebits_"), s.BackColor, s.ForeColor,
                s.HeaderBackColor, s.HeaderForeColor, s.SelectionBackColor, s.SelectionForeColor, s.BorderColor));
        }
    }
}
