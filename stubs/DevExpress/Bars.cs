// Stand-in for the DevExpress control suite: bar items and popup menus shown as context menu strips.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    public class BarManager : Component
    {
        internal ContextMenuStrip Host;

        public BarManager()
        {
        }

        public BarManager(IContainer container)
        {
            container?.Add(this);
        }

        /// <summary>
        /// This stub only stores Form, draws no bars, and opens popup menus in a plain context menu
        /// strip. In DevExpress, the manager places its bars on this control.
        /// </summary>
        public Control Form;

        // Creates the drop-down the manager's popup menus are shown in.
        internal void Activate()
        {
            if (Host == null)
                Host = new ContextMenuStrip();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Host?.Dispose();
            base.Dispose(disposing);
        }
    }

    public class BarItem : Component
    {
        public string Caption, Hint, Name, ShortcutKeyDisplayString;
        public int Id;
        public object Tag;
        public bool Enabled = true;
        public event ItemClickEventHandler ItemClick;

        internal void PerformClick() => ItemClick?.Invoke(this, new ItemClickEventArgs(this));
    }

    public class BarButtonItem : BarItem
    {
    }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item)
        {
            Item = item;
        }

        public BarItem Item { get; }
    }

    public class PopupMenu : Component
    {
        readonly BarManager ownManager = new BarManager();

        public PopupMenu()
        {
        }

        public PopupMenu(IContainer container)
        {
            container?.Add(this);
        }

        public List<LinkPersistInfo> LinksPersistInfo { get; } = new List<LinkPersistInfo>();
        public BarManager Manager;
        public string Name;
        public event EventHandler CloseUp;

        public void ShowPopup(Point screenPoint)
        {
            var manager = Manager ?? ownManager;
            manager.Activate();
            var strip = manager.Host;
            strip.Items.Clear();
            foreach (LinkPersistInfo link in LinksPersistInfo)
            {
                var item = link.Item;
                // Only the caption, enabled state, shortcut text and hint reach the menu. The
                // item's Id, Name and Tag play no part in it.
                var mi = new ToolStripMenuItem(item.Caption) { Enabled = item.Enabled, ShortcutKeyDisplayString = item.ShortcutKeyDisplayString, ToolTipText = item.Hint };
                // Raised after the menu has closed, so its focus changes spare what the handler opens.
                mi.Click += (s, e) => strip.BeginInvoke((MethodInvoker)item.PerformClick);
                strip.Items.Add(mi);
            }
            ToolStripDropDownClosedEventHandler closed = null;
            closed = (s, e) =>
            {
                strip.Closed -= closed;
                // A click outside closes the menu before the control under it has the click.
                if (e.CloseReason == ToolStripDropDownCloseReason.AppClicked)
                    strip.BeginInvoke((MethodInvoker)delegate { CloseUp?.Invoke(this, EventArgs.Empty); });
                else
                    CloseUp?.Invoke(this, EventArgs.Empty);
            };
            strip.Closed += closed;
            strip.Show(screenPoint);
        }
    }
}
