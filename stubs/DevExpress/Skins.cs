// Stand-in for the DevExpress control suite: look-and-feel settings and skins (named colour palettes).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.LookAndFeel;

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, WindowsXP, Skin }

    public class UserLookAndFeel
    {
        string skinName = "Default";
        LookAndFeelStyle style = LookAndFeelStyle.Skin;
        bool useDefault = true, useXPTheme;

        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();
        public event EventHandler StyleChanged;
        public string SkinName { get => skinName; set => Set(ref skinName, value); }
        public LookAndFeelStyle Style { get => style; set => Set(ref style, value); }
        public bool UseDefaultLookAndFeel { get => useDefault; set => Set(ref useDefault, value); }
        public bool UseWindowsXPTheme { get => useXPTheme; set => Set(ref useXPTheme, value); }
        public string ActiveSkinName => useDefault ? Default.skinName : skinName;

        public void SetSkinStyle(string skinName)
        {
            this.skinName = skinName;
            style = LookAndFeelStyle.Skin;
            StyleChanged?.Invoke(this, EventArgs.Empty);
        }

        void Set<T>(ref T field, T value)
        {
            if (!Equals(field, value))
            {
                field = value;
                StyleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // Repaints control when own changes, or the default while own follows it.
        internal static void Track(Control control, UserLookAndFeel own)
        {
            EventHandler h = (s, e) =>
            {
                if (s != Default || own == null || own.useDefault)
                    Repaint(control);
            };
            Default.StyleChanged += h;
            if (own != null)
                own.StyleChanged += h;
            control.Disposed += (s, e) => Default.StyleChanged -= h;
        }

        // The control and all it holds: Mono's Invalidate(true) reaches only the direct children.
        static void Repaint(Control control)
        {
            control.Invalidate();
            foreach (Control child in control.Controls)
                Repaint(child);
        }
    }

    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel()
        {
        }

        public DefaultLookAndFeel(IContainer container)
        {
            container?.Add(this);
        }

        public UserLookAndFeel LookAndFeel => UserLookAndFeel.Default;
    }
}

namespace DevExpress.Skins
{
    public class Skin
    {
        public Skin(string name, Color back, Color fore, Color headerBack, Color headerFore, Color selectionBack, Color selectionFore, Color border)
        {
            Name = name;
            BackColor = back;
            ForeColor = fore;
            HeaderBackColor = headerBack;
            HeaderForeColor = headerFore;
            SelectionBackColor = selectionBack;
            SelectionForeColor = selectionFore;
            BorderColor = border;
        }

        public readonly string Name;
        public readonly Color BackColor, ForeColor, HeaderBackColor, HeaderForeColor, SelectionBackColor, SelectionForeColor, BorderColor;
    }

    public abstract class SkinProvider
    {
        public abstract Skin[] GetSkins();
    }

    public class SkinManager
    {
        static readonly Skin BuiltIn = new Skin("Default", Color.White, Color.Black, Color.FromArgb(240, 240, 240), Color.Black,
            Color.FromArgb(51, 153, 255), Color.White, Color.FromArgb(160, 160, 160));
        readonly Dictionary<string, Skin> skins = new Dictionary<string, Skin>();
        readonly HashSet<Assembly> assemblies = new HashSet<Assembly>();

        public static SkinManager Default { get; } = new SkinManager();

        public void RegisterAssembly(Assembly assembly)
        {
            if (assembly == null || !assemblies.Add(assembly))
                return;
            foreach (Type t in assembly.GetExportedTypes().Where(t => !t.IsAbstract && typeof(SkinProvider).IsAssignableFrom(t)))
            {
                foreach (Skin skin in ((SkinProvider)Activator.CreateInstance(t)).GetSkins())
                    skins[skin.Name] = skin;
            }
        }

        public Skin GetSkin(string name) => name != null && skins.TryGetValue(name, out Skin skin) ? skin : BuiltIn;

        // The palette to paint with; null means the default look-and-feel.
        internal static Skin For(UserLookAndFeel lookAndFeel) => Default.GetSkin((lookAndFeel ?? UserLookAndFeel.Default).ActiveSkinName);
    }
}
