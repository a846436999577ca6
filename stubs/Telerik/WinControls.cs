// Stand-in for the commercial Telerik WinForms library (core element model, themes, enums),
// written from this project's callers. Elements are plain model objects; the owning control
// (ribbon, context menu, command bar) turns them into WinForms controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace Telerik.WinControls
{
    public enum ElementVisibility { Visible, Hidden, Collapsed }
    public enum RadAutoSizeMode { Auto, WrapAroundChildren, FitToAvailableSize }
    public enum RadDropDownStyle { DropDown, DropDownList }
    public enum RadFitToSizeMode { FitToParentBounds, FitToParentContent, FitToParentPadding }
    public enum RadEasingType { Linear, InQuad }
    public enum RadMessageIcon { None = 0, Error = 16, Question = 32, Exclamation = 48, Info = 64 }

    /// <summary>Themes are names only: switching one changes nothing on screen.</summary>
    public static class ThemeResolutionService { public static string ApplicationThemeName { get; set; } }

    public class RadElement
    {
        string m_text = "";
        Image m_image;
        ElementVisibility m_visibility;
        bool m_enabled = true;
        internal RadElement m_parent;
        internal Control m_control;
        public event EventHandler TextChanged;
        public string Name { get; set; }
        public string Text { get { return m_text; } set { if (m_text == value) return; m_text = value; Update(); TextChanged?.Invoke(this, EventArgs.Empty); } }
        public Image Image { get { return m_image; } set { m_image = value; Update(); } }
        public ElementVisibility Visibility { get { return m_visibility; } set { m_visibility = value; Update(); } }
        public bool Enabled { get { return m_enabled; } set { m_enabled = value; Update(); } }
        public object Tag { get; set; }
        public int ZIndex { get; set; }
        // Layout and look settings the designers write; mostly kept, not applied.
        public Size Size { get; set; } public Size MinSize { get; set; } public Size MaxSize { get; set; } public Padding Margin { get; set; }
        public Padding Padding { get; set; } public bool AutoSize { get; set; } public RadAutoSizeMode AutoSizeMode { get; set; }
        public bool StretchHorizontally { get; set; } public bool StretchVertically { get; set; } public Font Font { get; set; }
        public Color BackColor { get; set; } public Color ForeColor { get; set; } public string AccessibleName { get; set; }
        public string AccessibleDescription { get; set; } public Rectangle ControlBounds { get; set; } public bool CanFocus { get; set; }
        public bool Focusable { get; set; } public bool DrawBorder { get; set; } public bool DrawFill { get; set; }
        public bool ShouldPaint { get; set; } public TextRenderingHint TextRenderingHint { get; set; }
        public TextRenderingHint DisabledTextRenderingHint { get; set; }
        public ContentAlignment ImageAlignment { get; set; } = ContentAlignment.MiddleCenter;
        public ContentAlignment TextAlignment { get; set; } = ContentAlignment.MiddleCenter;
        public TextImageRelation TextImageRelation { get; set; }
        internal Control Realise() { m_control = Create(); Update(); return m_control; }
        internal virtual Control Create() { return new Label { AutoSize = true }; }

        /// <summary>Copies the live properties to the realised control, if any.</summary>
        internal virtual void Update()
        {
            if (m_control == null) return;
            m_control.Text = Text;
            m_control.Enabled = Enabled;
            // Hidden and Collapsed both set Visible to false, so a Hidden element also gives up
            // its space, which in Telerik only Collapsed does.
            m_control.Visible = Visibility == ElementVisibility.Visible;
            var button = m_control as ButtonBase;
            if (button == null) return;
            button.Image = Image;
            // Overlay with an image is shown as image above text here, where Telerik draws the
            // text over the image.
            button.TextImageRelation = TextImageRelation == TextImageRelation.Overlay && Image != null ? TextImageRelation.ImageAboveText : TextImageRelation;
        }

        /// <summary>An item collection below this element changed: the owning control rebuilds.</summary>
        internal virtual void Changed() { m_parent?.Changed(); }
    }

    public class RootRadElement : RadElement
    {
        internal Action m_onChanged;
        public bool ApplyShapeToControl { get; set; }
        internal override void Changed() { m_onChanged?.Invoke(); }
    }

    public class RadItem : RadElement
    {
        RadItemOwnerCollection m_items;
        public event EventHandler Click;
        public string ToolTipText { get; set; }
        public RadItemOwnerCollection Items { get { return m_items ?? (m_items = new RadItemOwnerCollection(this)); } }
        public void PerformClick() { Click?.Invoke(this, EventArgs.Empty); }
    }

    public class RadItemOwnerCollection : Collection<RadItem>
    {
        readonly RadElement m_owner;
        internal RadItemOwnerCollection(RadElement owner) { m_owner = owner; }

        /// <summary>Looks an item up by Name; null when there is none.</summary>
        public RadItem this[string name] { get { return this.FirstOrDefault(x => x.Name == name); } }
        public RadItem[] ToArray() { return Enumerable.ToArray(this); }
        public void AddRange(params RadItem[] items) { foreach (var item in items) { item.m_parent = m_owner; Items.Add(item); } m_owner.Changed(); }

        /// <summary>Stable: items that compare equal keep their order.</summary>
        public void Sort(IComparer comparer)
        {
            var sorted = this.OrderBy(x => x, Comparer<RadItem>.Create(comparer.Compare)).ToList();
            Items.Clear();
            sorted.ForEach(Items.Add);
            m_owner.Changed();
        }

        protected override void InsertItem(int index, RadItem item) { item.m_parent = m_owner; base.InsertItem(index, item); m_owner.Changed(); }
        protected override void SetItem(int index, RadItem item) { item.m_parent = m_owner; base.SetItem(index, item); m_owner.Changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); m_owner.Changed(); }
        protected override void ClearItems() { base.ClearItems(); m_owner.Changed(); }
    }

    /// <summary>Base of the stand-in's own controls.</summary>
    public class RadControl : Control, ISupportInitialize
    {
        public RootRadElement RootElement { get; } = new RootRadElement();
        public virtual void BeginInit() { }
        public virtual void EndInit() { }
    }
}

namespace Telerik.WinControls.Enumerations
{
    public enum ToggleState { Off, On, Indeterminate }
}

namespace Telerik.WinControls.Themes
{
    public class Office2010BlackTheme : Component { }
    public class Office2010BlueTheme : Component { }
    public class Office2010SilverTheme : Component { }
    public class TelerikMetroTheme : Component { }
}

namespace Telerik.WinControls.Data
{
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T> { }
}

namespace Telerik.WinControls.RadDock.Windows.SlideWindows
{
    /// <summary>Only here so the namespace a caller imports exists.</summary>
    public class AutoHidePopup : Form { }
}

namespace Telerik.WinControls.RichTextBox.Model
{
    public class RadDocument { }
}

namespace Telerik.WinControls.RichTextBox
{
    public class RadRichTextBox : System.Windows.Forms.RichTextBox, ISupportInitialize
    {
        string m_fontFamily = "Courier New";
        float m_fontSize = 10f;
        Color m_color = Color.Black;
        /// <summary>
        /// The document passed in is ignored: setting it only empties the box.
        /// </summary>
        public Model.RadDocument Document { set { Clear(); } }
        public bool IsReadOnly { get { return ReadOnly; } set { ReadOnly = value; } }
        public string HyperlinkToolTipFormatString { get; set; }
        public string ThemeName { get; set; }
        /// <summary>
        /// These three only store a value for later Insert calls and leave the selection as it is,
        /// while Telerik's RadRichTextBox applies them to the selection.
        /// </summary>
        public void ChangeFontFamily(string family) { m_fontFamily = family; }
        public void ChangeFontSize(float size) { m_fontSize = size; }
        public void ChangeTextForeColor(Color color) { m_color = color; }
        public void InsertLineBreak() { Insert(Environment.NewLine); }

        /// <summary>Appends at the end in the current font and colour.</summary>
        public void Insert(string text)
        {
            int start = TextLength;
            AppendText(text);
            Select(start, TextLength - start);
            SelectionFont = new Font(m_fontFamily, m_fontSize);
            SelectionColor = m_color;
            Select(TextLength, 0);
        }

        void ISupportInitialize.BeginInit() { } void ISupportInitialize.EndInit() { }
    }
}
