// Stand-in for the DevExpress Windows Forms controls (DevExpress.Utils, .XtraBars, .XtraBars.Ribbon,
// .XtraBars.Docking, .XtraSplashScreen, .XtraNavBar.ViewInfo), which no package registry serves.
// Written from the module's callers and drawn with plain Windows Forms: every place a bar item is
// added to gets a link, shown as a ToolStrip item with the item's caption, hint, glyph and state.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.UIElements;

namespace DevExpress.Utils
{
    public class ToolTipItem
    {
        public string Text { get; set; }
    }

    public class SuperToolTipSetupArgs
    {
        public SuperToolTipSetupArgs() { Contents = new ToolTipItem(); }
        public ToolTipItem Contents { get; private set; }
    }

    public class SuperToolTip
    {
        public string Text { get; private set; }
        public void Setup(SuperToolTipSetupArgs args) { Text = args.Contents.Text; }
    }
}

namespace DevExpress.XtraBars
{
    using DevExpress.Utils;

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; }
        public BarItem Item { get; private set; }
        public BarItemLink Link { get; private set; }
    }

    /// <summary>A key, or a chord of two keys pressed one after the other.</summary>
    public class BarShortcut
    {
        public BarShortcut(Keys key) : this(key, Keys.None) { }
        public BarShortcut(Keys key1, Keys key2) { Key1 = key1; Key2 = key2; }
        public Keys Key1 { get; private set; }
        public Keys Key2 { get; private set; }
    }

    /// <summary>One appearance of an item in one place.</summary>
    public class BarItemLink
    {
        private bool _beginGroup;
        private ToolStripSeparator _separator;

        internal BarItemLink(BarItem item, ToolStrip owner, ToolStripItem view)
        {
            Item = item;
            Owner = owner;
            View = view;
        }

        public BarItem Item { get; private set; }
        internal ToolStrip Owner { get; private set; }
        internal ToolStripItem View { get; private set; }

        /// <summary>A separator stands before a link that begins a group.</summary>
        public bool BeginGroup
        {
            get { return _beginGroup; }
            set
            {
                _beginGroup = value;
                if (value && _separator == null)
                    Owner.Items.Insert(Owner.Items.IndexOf(View), _separator = new ToolStripSeparator());
                else if (!value && _separator != null)
                {
                    Owner.Items.Remove(_separator);
                    _separator = null;
                }
            }
        }

        internal void Remove()
        {
            BeginGroup = false;
            Owner.Items.Remove(View);
        }
    }

    public class BarItemLinkCollection : List<BarItemLink>
    {
        /// <summary>Takes every link off the place that shows it.</summary>
        public new void Clear()
        {
            foreach (BarItemLink link in this)
                link.Remove();
            base.Clear();
        }
    }

    public abstract class BarItem : IDisposable
    {
        private string _caption;
        private string _hint;
        private Image _glyph;
        private bool _enabled = true;

        protected BarItem() { Links = new BarItemLinkCollection(); }

        public string Caption { get { return _caption; } set { _caption = value; Refresh(); } }
        public string Hint { get { return _hint; } set { _hint = value; Refresh(); } }
        public Image Glyph { get { return _glyph; } set { _glyph = value; Refresh(); } }
        public Image LargeGlyph { get; set; }
        public bool Enabled { get { return _enabled; } set { _enabled = value; Refresh(); } }
        public BarShortcut ItemShortcut { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public BarItemLinkCollection Links { get; private set; }

        public event ItemClickEventHandler ItemClick;

        /// <summary>What a click does; raises ItemClick when the item is enabled.</summary>
        public void PerformClick()
        {
            if (!_enabled) return;
            OnClick();
            if (ItemClick != null)
                ItemClick(this, new ItemClickEventArgs(this, Links.FirstOrDefault()));
        }

        public void Dispose()
        {
            Links.Clear();
            BarManager.Items.Remove(this);
        }

        protected virtual void OnClick() { }

        /// <summary>The view of one link: a menu entry in a drop-down, a button on a bar.</summary>
        protected virtual ToolStripItem CreateView(bool inMenu)
        {
            ToolStripItem view = inMenu ? new ToolStripMenuItem() : (ToolStripItem)new ToolStripButton();
            view.Click += (sender, e) => PerformClick();
            return view;
        }

        protected virtual void Show(ToolStripItem view)
        {
            view.Text = _caption;
            view.ToolTipText = SuperTip != null ? SuperTip.Text : _hint;
            view.Image = _glyph;
            view.Enabled = _enabled;
        }

        internal BarItemLink AddLink(ToolStrip owner)
        {
            ToolStripItem view = CreateView(owner is ToolStripDropDown);
            Show(view);
            owner.Items.Add(view);
            var link = new BarItemLink(this, owner, view);
            Links.Add(link);
            if (!BarManager.Items.Contains(this))
                BarManager.Items.Add(this);
            return link;
        }

        protected void Refresh()
        {
            foreach (BarItemLink link in Links)
                Show(link.View);
        }
    }

    public class BarButtonItem : BarItem { }

    public class BarCheckItem : BarItem
    {
        private bool _checked;

        public bool Checked { get { return _checked; } set { _checked = value; Refresh(); } }

        protected override void OnClick() { Checked = !Checked; }

        protected override void Show(ToolStripItem view)
        {
            base.Show(view);
            var button = view as ToolStripButton;
            if (button != null) button.Checked = _checked;
            var menuItem = view as ToolStripMenuItem;
            if (menuItem != null) menuItem.Checked = _checked;
        }
    }

    /// <summary>A drop-down: what is added to it shows in its menu.</summary>
    public class BarSubItem : BarItem, IUIElementAdapter
    {
        private readonly BarLinksHolder _menu = new BarLinksHolder(new ToolStripDropDownMenu());

        public object Add(object uiElement) { return _menu.Add(uiElement); }

        protected override ToolStripItem CreateView(bool inMenu)
        {
            ToolStripDropDownItem view = inMenu ? new ToolStripMenuItem() : (ToolStripDropDownItem)new ToolStripDropDownButton();
            view.DropDown = (ToolStripDropDown)_menu.Strip;
            return view;
        }
    }

    /// <summary>A bar or menu that bar items are added to, each as a new link.</summary>
    public class BarLinksHolder : IUIElementAdapter
    {
        public BarLinksHolder(ToolStrip strip) { Strip = strip; }

        public ToolStrip Strip { get; private set; }

        public object Add(object uiElement)
        {
            return ((BarItem)uiElement).AddLink(Strip);
        }
    }

    /// <summary>Runs the item whose shortcut the keys make; a two-key chord waits for its second key.</summary>
    public static class BarManager
    {
        internal static readonly List<BarItem> Items = new List<BarItem>();
        private static Keys _pendingKey = Keys.None;

        public static bool ProcessShortcut(Keys keyData)
        {
            Keys code = keyData & Keys.KeyCode;
            if (code == Keys.ControlKey || code == Keys.ShiftKey || code == Keys.Menu)
                return false;
            Keys first = _pendingKey;
            _pendingKey = Keys.None;
            BarItem[] items = Items.Where(i => i.ItemShortcut != null && i.Enabled).ToArray();
            BarItem match = first != Keys.None
                ? items.FirstOrDefault(i => i.ItemShortcut.Key1 == first && i.ItemShortcut.Key2 == keyData)
                : items.FirstOrDefault(i => i.ItemShortcut.Key1 == keyData && i.ItemShortcut.Key2 == Keys.None);
            if (match != null)
            {
                match.PerformClick();
                return true;
            }
            if (first == Keys.None && items.Any(i => i.ItemShortcut.Key1 == keyData))
            {
                _pendingKey = keyData;
                return true;
            }
            return false;
        }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    /// <summary>A titled bar of items on a ribbon page.</summary>
    public class RibbonPageGroup : BarLinksHolder
    {
        public RibbonPageGroup(string text)
            : base(new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, AutoSize = true })
        {
            Text = text;
            Strip.Items.Add(new ToolStripLabel(text + ":") { Font = new Font(Control.DefaultFont, FontStyle.Bold) });
        }

        public string Text { get; private set; }
    }

    /// <summary>A ribbon page: the groups added to it stand side by side.</summary>
    public class RibbonPage : FlowLayoutPanel, IUIElementAdapter
    {
        public object Add(object uiElement)
        {
            Controls.Add(((RibbonPageGroup)uiElement).Strip);
            return uiElement;
        }
    }
}

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }
}

namespace DevExpress.XtraSplashScreen
{
    /// <summary>A small wait window over its owner, closed by CloseForm.</summary>
    public static class SplashScreenManager
    {
        private static Form _waitForm;

        public static void ShowDefaultWaitForm(Form owner, bool fadeIn, bool fadeOut, string caption, string description)
        {
            CloseForm();
            _waitForm = new Form
            {
                Text = caption ?? "Please wait", FormBorderStyle = FormBorderStyle.FixedToolWindow,
                StartPosition = FormStartPosition.CenterParent, Size = new Size(260, 90), ShowInTaskbar = false
            };
            _waitForm.Controls.Add(new Label { Text = description ?? "Loading...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            _waitForm.Show(owner);
            _waitForm.Refresh();
        }

        public static void CloseForm()
        {
            if (_waitForm != null)
                _waitForm.Close();
            _waitForm = null;
        }
    }
}

namespace DevExpress.XtraNavBar.ViewInfo
{
    /// <summary>Names the tool-box look of a nav bar; the stand-in draws one look only.</summary>
    public class VSToolBoxViewInfoRegistrator { }
}
