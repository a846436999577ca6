// Stand-in for the commercial Telerik WinForms library (forms, editors, lists, trees, property
// grid, split container, message box), written from this project's callers. Each control is the
// nearest WinForms control with the members the callers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Enumerations;
using Telerik.WinControls.UI.Data;

namespace Telerik.WinControls.UI.Data
{
    public class PositionChangedEventArgs : EventArgs { public PositionChangedEventArgs(int position) { Position = position; } public int Position { get; } }
    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
    public class PositionChangingCancelEventArgs : CancelEventArgs { public PositionChangingCancelEventArgs(int position) { Position = position; } public int Position { get; } }
    public delegate void PositionChangingEventHandler(object sender, PositionChangingCancelEventArgs e);
}

namespace Telerik.WinControls.UI
{
    public class RadForm : Form, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    /// <summary>
    /// This is a plain form with no ribbon-styled title bar, unlike Telerik's ribbon form.
    /// </summary>
    public class RadRibbonForm : RadForm { }

    public class RadButton : Button, ISupportInitialize
    {
        public ContentAlignment TextAlignment { get { return TextAlign; } set { TextAlign = value; } }
        public ContentAlignment ImageAlignment { get { return ImageAlign; } set { ImageAlign = value; } }
        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public class StateChangedEventArgs : EventArgs { public StateChangedEventArgs(ToggleState state) { ToggleState = state; } public ToggleState ToggleState { get; } }
    public delegate void StateChangedEventHandler(object sender, StateChangedEventArgs args);

    public class RadCheckBox : CheckBox, ISupportInitialize
    {
        public event StateChangedEventHandler ToggleStateChanged;
        public ToggleState ToggleState { get { return (ToggleState)CheckState; } set { CheckState = (CheckState)value; } }

        protected override void OnCheckStateChanged(EventArgs e)
        {
            base.OnCheckStateChanged(e);
            ToggleStateChanged?.Invoke(this, new StateChangedEventArgs(ToggleState));
        }

        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public class RadRadioButton : RadioButton, ISupportInitialize
    {
        public CheckState CheckState { get { return Checked ? CheckState.Checked : CheckState.Unchecked; } set { Checked = value == CheckState.Checked; } }
        public ToggleState ToggleState { get { return (ToggleState)CheckState; } set { CheckState = (CheckState)value; } }
        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public class RadLabel : Label, ISupportInitialize
    {
        public ContentAlignment TextAlignment { get { return TextAlign; } set { TextAlign = value; } }
        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public class RadTextBox : TextBox, ISupportInitialize
    {
        /// <summary>
        /// NullText is stored but never drawn, whereas Telerik shows it as grey placeholder text
        /// while the box is empty.
        /// </summary>
        public string NullText { get; set; }
        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public class RadGroupBox : GroupBox, ISupportInitialize
    {
        public string HeaderText { get { return Text; } set { Text = value; } }
        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public class RadSpinEditor : NumericUpDown { public HorizontalAlignment TextAlignment { get { return TextAlign; } set { TextAlign = value; } } }

    public class RadProgressBar : ProgressBar, ISupportInitialize
    {
        public int Value1 { get { return Value; } set { Value = value; } }
        /// <summary>
        /// This is stored but has no effect, whereas Telerik draws the progress value as text on
        /// the bar when it is set.
        /// </summary>
        public bool ShowProgressIndicators { get; set; }
        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public static class RadMessageBox
    {
        /// <summary>
        /// Both overloads show the system MessageBox rather than Telerik's own themed message box
        /// window.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) { return MessageBox.Show(text, caption, buttons); }
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, RadMessageIcon icon) { return MessageBox.Show(text, caption, buttons, (MessageBoxIcon)icon); }
    }

    // ---- lists ----

    public class RadListDataItem
    {
        string m_text = "";
        internal RadListDataItemCollection m_owner;
        public RadListDataItem() { }
        public RadListDataItem(string text) { m_text = text; }
        public RadListDataItem(string text, object value) { m_text = text; Value = value; }
        public string Text { get { return m_text; } set { m_text = value; m_owner?.m_changed?.Invoke(-1); } }
        public object Value { get; set; }
        public object Tag { get; set; }
        public bool TextWrap { get; set; }
        public override string ToString() { return m_text; }
    }

    public class RadListDataItemCollection : Collection<RadListDataItem>
    {
        /// <summary>Told of every change; the argument is the index of a removed item, else -1.</summary>
        internal Action<int> m_changed;
        protected override void InsertItem(int index, RadListDataItem item) { item.m_owner = this; base.InsertItem(index, item); m_changed?.Invoke(-1); }
        protected override void SetItem(int index, RadListDataItem item) { item.m_owner = this; base.SetItem(index, item); m_changed?.Invoke(-1); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); m_changed?.Invoke(index); }
        protected override void ClearItems() { base.ClearItems(); m_changed?.Invoke(-1); }

        /// <summary>Refills a WinForms item list and selects the given item again.</summary>
        internal int Fill(IList view, RadListDataItem selected) { view.Clear(); foreach (var item in this) view.Add(item); return IndexOf(selected); }
    }

    /// <summary>SelectedIndexChanging (cancellable) comes before a change, SelectedIndexChanged after.</summary>
    public class RadListControl : ListBox, ISupportInitialize
    {
        RadListDataItem m_selected;
        bool m_sync;
        public RadListControl() { Items = new RadListDataItemCollection { m_changed = OnItemsChanged }; }
        public new RadListDataItemCollection Items { get; }
        public new RadListDataItem SelectedItem { get { return m_selected; } set { SelectedIndex = Items.IndexOf(value); } }
        public new object SelectedValue { get { return m_selected?.Value; } }
        public new event PositionChangedEventHandler SelectedIndexChanged;
        public event PositionChangingEventHandler SelectedIndexChanging;

        void OnItemsChanged(int removed)
        {
            m_sync = true;
            base.SelectedIndex = Items.Fill(base.Items, m_selected);
            m_sync = false;
            // Removing the selected item moves the selection to the item that took its place.
            if (m_selected != null && base.SelectedIndex < 0)
            {
                m_selected = null;
                if (removed >= 0 && Items.Count > 0) base.SelectedIndex = Math.Min(removed, Items.Count - 1);
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            int index = base.SelectedIndex;
            var item = index >= 0 && index < Items.Count ? Items[index] : null;
            if (m_sync || item == m_selected) return;
            var changing = new PositionChangingCancelEventArgs(index);
            SelectedIndexChanging?.Invoke(this, changing);
            if (changing.Cancel)
            {
                m_sync = true;
                base.SelectedIndex = Items.IndexOf(m_selected);
                m_sync = false;
                return;
            }
            m_selected = item;
            SelectedIndexChanged?.Invoke(this, new PositionChangedEventArgs(index));
        }

        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public class RadDropDownList : ComboBox, ISupportInitialize
    {
        public RadDropDownList() { Items = new RadListDataItemCollection(); Items.m_changed = removed => SelectedIndex = Items.Fill(base.Items, SelectedItem); }
        public new RadListDataItemCollection Items { get; }
        public new RadListDataItem SelectedItem { get { return base.SelectedItem as RadListDataItem; } set { SelectedIndex = Items.IndexOf(value); } }
        public new RadDropDownStyle DropDownStyle
        {
            get { return base.DropDownStyle == ComboBoxStyle.DropDownList ? RadDropDownStyle.DropDownList : RadDropDownStyle.DropDown; }
            set { base.DropDownStyle = value == RadDropDownStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public class ListViewDataItem : ListViewItem { }

    /// <summary>One full-width column without a header.</summary>
    public class RadListView : ListView, ISupportInitialize
    {
        public RadListView() { View = View.Details; HeaderStyle = ColumnHeaderStyle.None; FullRowSelect = true; Columns.Add("", 2000); }
        public bool AllowEdit { get { return LabelEdit; } set { LabelEdit = value; } }
        public ListViewDataItem SelectedItem { get { return SelectedItems.Count > 0 ? SelectedItems[0] as ListViewDataItem : null; } }
        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    // ---- trees ----

    public enum ExpandAnimation { None, Opacity }

    /// <summary>The text constructor sets Name as well as Text, so lookups by key find the node.</summary>
    public class RadTreeNode : TreeNode
    {
        internal bool m_select;
        public RadTreeNode() { }
        public RadTreeNode(string text) : base(text) { Name = text; }
        public new RadTreeNodeCollection Nodes { get { return new RadTreeNodeCollection(base.Nodes); } }
        public new RadTreeNode Parent { get { return base.Parent as RadTreeNode; } }
        public new RadContextMenu ContextMenu { get; set; }
        /// <summary>
        /// The image is stored but not drawn, whereas Telerik shows it beside the node's text.
        /// </summary>
        public Image Image { get; set; }
        public bool Expanded { get { return IsExpanded; } set { if (value) Expand(); else Collapse(); } }

        /// <summary>Set before the node is in a tree, it takes effect when the node is added.</summary>
        public bool Selected
        {
            get { return IsSelected; }
            set { m_select = value; if (value && TreeView != null) TreeView.SelectedNode = this; }
        }
    }

    public class RadTreeNodeCollection : IEnumerable<RadTreeNode>
    {
        readonly TreeNodeCollection m_nodes;
        internal RadTreeNodeCollection(TreeNodeCollection nodes) { m_nodes = nodes; }
        public int Count { get { return m_nodes.Count; } }
        public RadTreeNode this[int index] { get { return (RadTreeNode)m_nodes[index]; } }
        /// <summary>By Name; null when there is none.</summary>
        public RadTreeNode this[string name] { get { return m_nodes[name] as RadTreeNode; } }
        public void Add(RadTreeNode node) { m_nodes.Add(node); if (node.m_select && node.TreeView != null) node.TreeView.SelectedNode = node; }
        public void AddRange(params RadTreeNode[] nodes) { foreach (var node in nodes) Add(node); }
        public void Clear() { m_nodes.Clear(); }
        public void RemoveAt(int index) { m_nodes.RemoveAt(index); }
        public void Remove(string name) { m_nodes.RemoveByKey(name); }
        public bool Contains(string name) { return m_nodes.ContainsKey(name); }
        public IEnumerator<RadTreeNode> GetEnumerator() { return m_nodes.Cast<RadTreeNode>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class RadTreeViewEventArgs : EventArgs { public RadTreeViewEventArgs(RadTreeNode node) { Node = node; } public RadTreeNode Node { get; } }

    public class RadTreeViewMouseEventArgs : EventArgs
    {
        public RadTreeViewMouseEventArgs(RadTreeNode node, MouseEventArgs original) { Node = node; OriginalEventArgs = original; }
        public RadTreeNode Node { get; }
        public MouseEventArgs OriginalEventArgs { get; }
    }

    public class TreeViewContextMenuOpeningEventArgs : CancelEventArgs
    {
        public TreeViewContextMenuOpeningEventArgs(RadTreeNode node, RadContextMenu menu) { Node = node; Menu = menu; }
        public RadTreeNode Node { get; }
        public RadContextMenu Menu { get; set; }
    }

    public delegate void TreeViewContextMenuOpeningEventHandler(object sender, TreeViewContextMenuOpeningEventArgs e);

    public class RadTreeView : TreeView, ISupportInitialize
    {
        public delegate void RadTreeViewEventHandler(object sender, RadTreeViewEventArgs e);
        public delegate void TreeViewEventHandler(object sender, RadTreeViewEventArgs e);
        public delegate void TreeViewMouseEventHandler(object sender, RadTreeViewMouseEventArgs e);
        public event RadTreeViewEventHandler SelectedNodeChanged;
        public new event TreeViewEventHandler NodeMouseClick;
        public new event TreeViewEventHandler NodeMouseDoubleClick;
        public event TreeViewMouseEventHandler NodeMouseDown;
        public event TreeViewContextMenuOpeningEventHandler ContextMenuOpening;
        public RootRadElement RootElement { get; } = new RootRadElement();
        public new RadTreeNodeCollection Nodes { get { return new RadTreeNodeCollection(base.Nodes); } }
        public new RadTreeNode SelectedNode { get { return base.SelectedNode as RadTreeNode; } set { base.SelectedNode = value; } }
        public RadContextMenu RadContextMenu { get; set; }
        /// <summary>
        /// ExpandAnimation and SpacingBetweenNodes are stored but never read here, whereas Telerik
        /// animates expanding and spaces its nodes by them.
        /// </summary>
        public ExpandAnimation ExpandAnimation { get; set; }
        public int SpacingBetweenNodes { get; set; }
        public new RadTreeNode GetNodeAt(Point point) { return base.GetNodeAt(point) as RadTreeNode; }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            SelectedNodeChanged?.Invoke(this, new RadTreeViewEventArgs(e.Node as RadTreeNode));
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);
            NodeMouseClick?.Invoke(this, new RadTreeViewEventArgs(e.Node as RadTreeNode));
        }

        protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseDoubleClick(e);
            NodeMouseDoubleClick?.Invoke(this, new RadTreeViewEventArgs(e.Node as RadTreeNode));
        }

        /// <summary>Any button selects the node under the mouse before NodeMouseDown.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var node = GetNodeAt(e.Location);
            if (node == null) return;
            SelectedNode = node;
            NodeMouseDown?.Invoke(this, new RadTreeViewMouseEventArgs(node, e));
        }

        /// <summary>A right click shows the node's menu, else the tree's, unless the opening is cancelled.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right) return;
            var node = GetNodeAt(e.Location);
            var args = new TreeViewContextMenuOpeningEventArgs(node, node?.ContextMenu ?? RadContextMenu);
            if (args.Menu == null) return;
            ContextMenuOpening?.Invoke(this, args);
            if (!args.Cancel) args.Menu.Show(this, e.Location);
        }

        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    // ---- property grid and its editors ----

    public class PropertyGridItem { public string Name { get; set; } }

    public class PropertyGridItemValueChangedEventArgs : EventArgs { public PropertyGridItemValueChangedEventArgs(PropertyGridItem item) { Item = item; } public PropertyGridItem Item { get; } }
    public delegate void PropertyGridItemValueChangedEventHandler(object sender, PropertyGridItemValueChangedEventArgs e);

    /// <summary>Also honours [Editor(typeof(X), typeof(BaseInputEditor))] on the selected object's properties.</summary>
    public class RadPropertyGrid : PropertyGrid, ISupportInitialize
    {
        static readonly HashSet<Type> m_bridgedTypes = new HashSet<Type>();
        public new event PropertyGridItemValueChangedEventHandler PropertyValueChanged;
        /// <summary>
        /// SortOrder is stored but never applied, whereas Telerik's property grid sorts its items
        /// by it.
        /// </summary>
        public SortOrder SortOrder { get; set; }

        public new object SelectedObject
        {
            get { return base.SelectedObject; }
            set
            {
                if (value != null && m_bridgedTypes.Add(value.GetType()))
                    TypeDescriptor.AddProvider(new MyEditorBridgeProvider(value.GetType()), value.GetType());
                base.SelectedObject = value;
            }
        }

        protected override void OnPropertyValueChanged(PropertyValueChangedEventArgs e)
        {
            base.OnPropertyValueChanged(e);
            var item = new PropertyGridItem { Name = e.ChangedItem.PropertyDescriptor?.Name ?? e.ChangedItem.Label };
            PropertyValueChanged?.Invoke(this, new PropertyGridItemValueChangedEventArgs(item));
        }

        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }

        class MyEditorBridgeProvider : TypeDescriptionProvider
        {
            public MyEditorBridgeProvider(Type type) : base(TypeDescriptor.GetProvider(type)) { }
            public override ICustomTypeDescriptor GetTypeDescriptor(Type type, object instance) { return new MyEditorBridgeDescriptor(base.GetTypeDescriptor(type, instance)); }
        }

        class MyEditorBridgeDescriptor : CustomTypeDescriptor
        {
            public MyEditorBridgeDescriptor(ICustomTypeDescriptor parent) : base(parent) { }
            public override PropertyDescriptorCollection GetProperties() { return Bridge(base.GetProperties()); }
            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) { return Bridge(base.GetProperties(attributes)); }

            static PropertyDescriptorCollection Bridge(PropertyDescriptorCollection properties)
            {
                return new PropertyDescriptorCollection(properties.Cast<PropertyDescriptor>().Select(p =>
                {
                    var editor = p.Attributes.OfType<EditorAttribute>().Where(x => Type.GetType(x.EditorBaseTypeName) == typeof(BaseInputEditor)).Select(x => Type.GetType(x.EditorTypeName)).FirstOrDefault();
                    return editor == null ? p : new MyBridgedProperty(p, editor);
                }).ToArray());
            }
        }

        class MyBridgedProperty : PropertyDescriptor
        {
            readonly PropertyDescriptor m_inner;
            readonly Type m_editor;
            public MyBridgedProperty(PropertyDescriptor inner, Type editor) : base(inner) { m_inner = inner; m_editor = editor; }
            public override Type ComponentType { get { return m_inner.ComponentType; } }
            public override bool IsReadOnly { get { return m_inner.IsReadOnly; } }
            public override Type PropertyType { get { return m_inner.PropertyType; } }
            public override bool CanResetValue(object component) { return m_inner.CanResetValue(component); }
            public override object GetValue(object component) { return m_inner.GetValue(component); }
            public override void ResetValue(object component) { m_inner.ResetValue(component); }
            public override void SetValue(object component, object value) { m_inner.SetValue(component, value); }
            public override bool ShouldSerializeValue(object component) { return m_inner.ShouldSerializeValue(component); }
            public override object GetEditor(Type editorBaseType) { return editorBaseType == typeof(UITypeEditor) ? Activator.CreateInstance(m_editor) : base.GetEditor(editorBaseType); }
        }
    }

    /// <summary>Base of the grid's editors; without an override the grid edits the value as text or by its converter.</summary>
    public class BaseInputEditor : UITypeEditor
    {
        RadElement m_element;
        public virtual object Value { get; set; }
        public RadElement EditorElement { get { return m_element ?? (m_element = CreateEditorElement()); } }
        protected virtual RadElement CreateEditorElement() { return null; }
    }

    public class PropertyGridDropDownListEditor : BaseInputEditor { }

    /// <summary>Picks a file, or a folder when its element's DialogType says so.</summary>
    public class PropertyGridBrowseEditor : BaseInputEditor
    {
        protected override RadElement CreateEditorElement() { return new RadBrowseEditorElement(); }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) { return UITypeEditorEditStyle.Modal; }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var type = (EditorElement as RadBrowseEditorElement)?.DialogType ?? BrowseEditorDialogType.OpenFileDialog;
            using (var dialog = RadBrowseEditor.CreateDialog(type))
                return RadBrowseEditor.Browse(dialog, value as string) ?? value;
        }
    }

    /// <summary>Value holds a System.Drawing.Color; an int is taken as packed ARGB.</summary>
    public class PropertyGridColorEditor : BaseInputEditor
    {
        Color m_color;

        public override object Value
        {
            get { return m_color; }
            set { if (value is int) m_color = Color.FromArgb((int)value); else if (value is Color) m_color = (Color)value; }
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) { return UITypeEditorEditStyle.Modal; }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Other colour types are handed over as text, for a subclass's Value setter to parse.
            Value = value is Color ? value : value?.ToString();
            using (var dialog = new ColorDialog { Color = m_color })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return value;
                m_color = dialog.Color;
            }
            return Value;
        }
    }

    public enum BrowseEditorDialogType { OpenFileDialog, FolderBrowseDialog }
    public class RadBrowseEditorElement : RadItem { public BrowseEditorDialogType DialogType { get; set; } }

    /// <summary>A text box with a "..." button that opens Dialog.</summary>
    public class RadBrowseEditor : Panel, ISupportInitialize
    {
        readonly TextBox m_box = new TextBox { Dock = DockStyle.Fill };
        readonly Button m_button = new Button { Dock = DockStyle.Right, Text = "...", Width = 28 };
        BrowseEditorDialogType m_dialogType;
        CommonDialog m_dialog;

        public RadBrowseEditor()
        {
            Height = m_box.Height;
            Controls.Add(m_box);
            Controls.Add(m_button);
            m_button.Click += (sender, e) => Value = Browse(Dialog, Value) ?? Value;
        }

        public string Value { get { return m_box.Text; } set { m_box.Text = value; } }
        public bool ReadOnly { get { return m_box.ReadOnly; } set { m_box.ReadOnly = value; } }
        public BrowseEditorDialogType DialogType { get { return m_dialogType; } set { m_dialogType = value; m_dialog = null; } }
        public CommonDialog Dialog { get { return m_dialog ?? (m_dialog = CreateDialog(m_dialogType)); } }

        internal static CommonDialog CreateDialog(BrowseEditorDialogType type)
        {
            return type == BrowseEditorDialogType.FolderBrowseDialog ? new FolderBrowserDialog() : (CommonDialog)new OpenFileDialog();
        }

        /// <summary>The picked path, or null when cancelled.</summary>
        internal static string Browse(CommonDialog dialog, string value)
        {
            var folder = dialog as FolderBrowserDialog;
            if (folder != null) folder.SelectedPath = value ?? "";
            if (dialog.ShowDialog() != DialogResult.OK) return null;
            return folder != null ? folder.SelectedPath : ((FileDialog)dialog).FileName;
        }

        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    public class RadRangeAttribute : Attribute { public RadRangeAttribute(double min, double max) { } }

    // ---- split container ----

    public class SplitPanelSizeInfo
    {
        public SizeF AutoSizeScale { get; set; }
        public Size SplitterCorrection { get; set; }
        public Docking.SplitPanelSizeMode SizeMode { get; set; }
    }

    public class SplitPanel : Panel, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public SplitPanelSizeInfo SizeInfo { get; } = new SplitPanelSizeInfo();
        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }

    /// <summary>SplitPanels side by side (Vertical) or stacked, each an equal share plus its SizeInfo.AutoSizeScale.</summary>
    public class RadSplitContainer : Panel, ISupportInitialize
    {
        /// <summary>
        /// The gaps between panels are fixed here and cannot be dragged, whereas Telerik's split
        /// container lets the user drag a splitter to resize the panels beside it.
        /// </summary>
        const int SplitterWidth = 4;
        Orientation m_orientation = Orientation.Vertical;
        public RootRadElement RootElement { get; } = new RootRadElement();
        public Orientation Orientation { get { return m_orientation; } set { m_orientation = value; PerformLayout(); } }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            var panels = Controls.OfType<SplitPanel>().ToArray();
            if (panels.Length == 0) return;
            bool vertical = m_orientation == Orientation.Vertical;
            var client = ClientRectangle;
            float length = (vertical ? client.Width : client.Height) - SplitterWidth * (panels.Length - 1);
            float position = 0;
            foreach (var panel in panels)
            {
                var scale = panel.SizeInfo.AutoSizeScale;
                // SizeInfo.SizeMode and SplitterCorrection are never read here, whereas Telerik
                // sizes each panel according to its SizeMode.
                float size = Math.Max(0, length * (1f / panels.Length + (vertical ? scale.Width : scale.Height)));
                panel.Bounds = vertical ? new Rectangle((int)position, 0, (int)size, client.Height) : new Rectangle(0, (int)position, client.Width, (int)size);
                position += size + SplitterWidth;
            }
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { PerformLayout(); }
    }
}
