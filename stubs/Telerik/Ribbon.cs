// Stand-in for the commercial Telerik WinForms library (ribbon bar, context menu, command bar and
// their elements), written from this project's callers. The owning control turns the element
// model into real WinForms controls and rebuilds them when an item collection changes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI.Data;

namespace Telerik.WinControls.UI
{
    /// <summary>Tabs are TabPages, groups GroupBoxes, elements Buttons, CheckBoxes, ComboBoxes and rows of these.</summary>
    public class RadRibbonBar : RadControl
    {
        readonly TabControl m_tabs = new TabControl { Dock = DockStyle.Fill };

        public RadRibbonBar()
        {
            Dock = DockStyle.Top;
            Height = 162;
            Controls.Add(m_tabs);
            RootElement.m_onChanged = Rebuild;
            CommandTabs = new RadItemOwnerCollection(RootElement);
        }

        public RadItemOwnerCollection CommandTabs { get; }
        /// <summary>
        /// StartButtonImage is only stored and no start button is drawn, whereas Telerik's ribbon
        /// shows it on its application menu button.
        /// </summary>
        public Image StartButtonImage { get; set; }

        void Rebuild()
        {
            var selected = m_tabs.SelectedTab?.Tag;
            var pages = m_tabs.TabPages.Cast<TabPage>().ToArray();
            m_tabs.TabPages.Clear();
            // Disposed later: a click handler of one of these controls may be what rebuilds.
            Action dispose = () => { foreach (var page in pages) page.Dispose(); };
            if (IsHandleCreated) BeginInvoke(dispose); else dispose();
            foreach (var tab in CommandTabs)
            {
                if (tab.Visibility != ElementVisibility.Visible) continue;
                var page = new TabPage(tab.Text) { Tag = tab };
                var flow = Flow(tab.Items, FlowDirection.LeftToRight);
                flow.Dock = DockStyle.Fill;
                page.Controls.Add(flow);
                m_tabs.TabPages.Add(page);
                if (tab == selected || selected == null && (tab as RibbonTab)?.IsSelected == true) m_tabs.SelectedTab = page;
            }
        }

        internal static FlowLayoutPanel Flow(IEnumerable<RadItem> items, FlowDirection direction)
        {
            var flow = new FlowLayoutPanel { FlowDirection = direction, WrapContents = false, AutoSize = true, AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink, Margin = Padding.Empty };
            foreach (var item in items) flow.Controls.Add(item.Realise());
            return flow;
        }
    }

    public class RibbonTab : RadItem { public bool IsSelected { get; set; } internal override void Update() { Changed(); } }

    public class RadRibbonBarGroup : RadItem
    {
        internal override Control Create()
        {
            var box = new GroupBox { AutoSize = true, AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink };
            var flow = RadRibbonBar.Flow(Items, FlowDirection.LeftToRight);
            flow.Location = new Point(3, 16);
            box.Controls.Add(flow);
            return box;
        }
    }

    public class RadRibbonBarButtonGroup : RadItem
    {
        public Orientation Orientation { get; set; }
        internal override Control Create() { return RadRibbonBar.Flow(Items, Orientation == Orientation.Vertical ? FlowDirection.TopDown : FlowDirection.LeftToRight); }
    }

    public class RadButtonElement : RadItem
    {
        public ContentAlignment Alignment { get; set; }

        internal override Control Create()
        {
            var button = new Button { AutoSize = true, AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink, ImageAlign = ImageAlignment, TextAlign = TextAlignment };
            button.Click += (sender, e) => PerformClick();
            return button;
        }
    }

    public class RadGalleryItem : RadButtonElement { public string DescriptionText { get; set; } }
    public class RadGalleryElement : RadItem { internal override Control Create() { return RadRibbonBar.Flow(Items, FlowDirection.LeftToRight); } }

    /// <summary>Setting Checked, from code or by a click, raises CheckStateChanged when it changes.</summary>
    public class RadCheckBoxElement : RadItem
    {
        bool m_checked;
        public event EventHandler CheckStateChanged;
        public bool ReadOnly { get; set; }
        public bool IsChecked { get { return m_checked; } }

        public bool Checked
        {
            get { return m_checked; }
            set
            {
                if (m_checked == value) return;
                m_checked = value;
                Update();
                CheckStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override Control Create()
        {
            var box = new CheckBox { AutoSize = true };
            box.CheckedChanged += (sender, e) => Checked = box.Checked;
            return box;
        }

        internal override void Update()
        {
            base.Update();
            var box = m_control as CheckBox;
            if (box != null) box.Checked = m_checked;
        }
    }

    public class RadDropDownListElement : RadItem
    {
        RadListDataItem m_selected;
        bool m_sync;

        public RadDropDownListElement()
        {
            Items = new RadListDataItemCollection { m_changed = removed => { if (!Items.Contains(m_selected)) SelectedItem = null; Update(); } };
        }

        public event PositionChangedEventHandler SelectedIndexChanged;
        public new RadListDataItemCollection Items { get; }
        public int SelectedIndex { get { return Items.IndexOf(m_selected); } }
        public string SelectedText { get { return m_selected?.Text; } }
        public RadDropDownStyle DropDownStyle { get; set; }
        // Settings the callers write; kept, not applied.
        public int ArrowButtonMinWidth { get; set; } public object AutoCompleteAppend { get; set; } public object AutoCompleteDataSource { get; set; }
        public string AutoCompleteDisplayMember { get; set; } public object AutoCompleteSuggest { get; set; }
        public string AutoCompleteValueMember { get; set; } public int DefaultItemsCountInDropDown { get; set; }
        public object DefaultValue { get; set; } public string DisplayMember { get; set; } public RadEasingType DropDownAnimationEasing { get; set; }
        public bool DropDownAnimationEnabled { get; set; } public string EditableElementText { get; set; } public int ItemHeight { get; set; }
        public object NullValue { get; set; } public int OwnerOffset { get; set; } public bool ShowImageInEditorArea { get; set; }

        public RadListDataItem SelectedItem
        {
            get { return m_selected; }
            set
            {
                if (m_selected == value) return;
                m_selected = value;
                Update();
                SelectedIndexChanged?.Invoke(this, new PositionChangedEventArgs(SelectedIndex));
            }
        }

        internal override Control Create()
        {
            var box = new ComboBox { Width = 160 };
            box.SelectedIndexChanged += (sender, e) => { if (!m_sync && box.SelectedIndex >= 0) SelectedItem = Items[box.SelectedIndex]; };
            return box;
        }

        internal override void Update()
        {
            var box = m_control as ComboBox;
            if (box == null) return;
            m_sync = true;
            box.DropDownStyle = DropDownStyle == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            box.SelectedIndex = Items.Fill(box.Items, m_selected);
            box.Visible = Visibility == ElementVisibility.Visible;
            m_sync = false;
        }
    }

    // ---- context menu ----

    /// <summary>Shown as a ContextMenuStrip built from Items each time.</summary>
    public class RadContextMenu : Component
    {
        readonly RootRadElement m_root = new RootRadElement();
        ContextMenuStrip m_strip;
        public RadContextMenu() { Items = new RadItemOwnerCollection(m_root); }
        public RadContextMenu(IContainer container) : this() { container?.Add(this); }
        public RadItemOwnerCollection Items { get; }
        public ImageList ImageList { get; set; }

        public void Show(Control control, Point location)
        {
            m_strip?.Dispose();
            m_strip = new ContextMenuStrip();
            Fill(m_strip.Items, Items);
            m_strip.Show(control, location);
        }

        void Fill(ToolStripItemCollection target, RadItemOwnerCollection items)
        {
            foreach (var item in items.OfType<RadMenuItem>())
            {
                if (item is RadMenuSeparatorItem) { target.Add(new ToolStripSeparator()); continue; }
                var image = item.Image ?? (ImageList != null && item.ImageIndex >= 0 && item.ImageIndex < ImageList.Images.Count ? ImageList.Images[item.ImageIndex] : null);
                var menuItem = new ToolStripMenuItem(item.Text, image) { Enabled = item.Enabled, Available = item.Visibility == ElementVisibility.Visible };
                if (item.Font != null) menuItem.Font = item.Font;
                menuItem.Click += (sender, e) => item.PerformClick();
                Fill(menuItem.DropDownItems, item.Items);
                target.Add(menuItem);
            }
        }
    }

    /// <summary>
    /// Does nothing here; Telerik's manager adds a context menu property to other controls and
    /// opens the menu on right-click.
    /// </summary>
    public class RadContextMenuManager : Component { }
    public class RadMenuItem : RadItem { public int ImageIndex { get; set; } = -1; }
    public class RadMenuSeparatorItem : RadMenuItem { }
    public class RadMenuHeaderItem : RadMenuItem { }

    // ---- command bar ----

    public class CommandBarRowElementCollection : Collection<CommandBarRowElement>
    {
        public void AddRange(params CommandBarRowElement[] rows) { foreach (var row in rows) Add(row); }
    }

    public class CommandBarStripElementCollection : Collection<CommandBarStripElement>
    {
        public void AddRange(params CommandBarStripElement[] strips) { foreach (var strip in strips) Add(strip); }
    }

    public class CommandBarRowElement : RadItem { public CommandBarStripElementCollection Strips { get; } = new CommandBarStripElementCollection(); }

    public class CommandBarStripElement : RadItem
    {
        public RadItem Grip { get; } = new RadItem();
        public RadItem OverflowButton { get; } = new RadItem();
        public string DisplayName { get; set; }
        public bool EnableDragging { get; set; }
    }

    public class RadCommandBarBaseItem : RadItem
    {
        internal ToolStripItem m_item;
        public string DisplayName { get; set; }
        public bool DrawText { get; set; }
        public bool EnableImageTransparency { get; set; }
        public RadFitToSizeMode FitToSizeMode { get; set; }
        public ImageLayout ImageLayout { get; set; }
        internal virtual ToolStripItem CreateItem() { return new ToolStripLabel(); }

        internal override void Update()
        {
            if (m_item == null) return;
            if (m_item.Text != Text) m_item.Text = Text;
            m_item.Image = Image;
            m_item.Enabled = Enabled;
            m_item.Available = Visibility == ElementVisibility.Visible;
            m_item.ToolTipText = ToolTipText;
        }
    }

    public class CommandBarButton : RadCommandBarBaseItem
    {
        internal override ToolStripItem CreateItem()
        {
            var button = new ToolStripButton { DisplayStyle = Image != null && !DrawText ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText };
            button.Click += (sender, e) => PerformClick();
            return button;
        }
    }

    public class CommandBarTextBox : RadCommandBarBaseItem
    {
        /// <summary>
        /// NullText is kept but never shown, while Telerik draws it as grey prompt text while the
        /// box is empty.
        /// </summary>
        public string NullText { get; set; }

        internal override ToolStripItem CreateItem()
        {
            var box = new ToolStripTextBox { AutoSize = false, Width = 200 };
            box.TextChanged += (sender, e) => Text = box.Text;
            return box;
        }
    }

    /// <summary>A ToolStrip holding the items of every strip of every row.</summary>
    public class RadCommandBar : ToolStrip, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public CommandBarRowElementCollection Rows { get; } = new CommandBarRowElementCollection();
        void ISupportInitialize.BeginInit() { }

        /// <summary>
        /// Items are built only once, here: rows and strips added after EndInit never appear, and
        /// all rows share this one ToolStrip, while Telerik's command bar lays out each row and
        /// strip on its own and follows later changes.
        /// </summary>
        void ISupportInitialize.EndInit()
        {
            Items.Clear();
            foreach (var item in Rows.SelectMany(x => x.Strips).SelectMany(x => x.Items).OfType<RadCommandBarBaseItem>())
            {
                item.m_item = item.CreateItem();
                item.Update();
                Items.Add(item.m_item);
            }
        }
    }
}
