// Stand-in for the outside WinForms node-graph library (namespaces Graph, Graph.Items), written from
// this project's callers (002 animation windows, 007 script, state-machine and campaign editors): the
// node item base and the items the callers put on nodes, each measuring, drawing and editing itself.
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Graph
{
    public abstract class NodeItem : IElement
    {
        internal Node m_node;
        internal RectangleF m_bounds;
        private bool m_visible = true;

        protected NodeItem() : this(false, false) { }

        protected NodeItem(bool inputEnabled, bool outputEnabled)
        {
            Input = new NodeInputConnector(this, inputEnabled);
            Output = new NodeOutputConnector(this, outputEnabled);
            Enabled = true;
        }

        public Node Node => ParentItem != null ? ParentItem.Node : m_node;
        public NodeConnector Input { get; private set; }
        public NodeConnector Output { get; private set; }
        public object Tag { get; set; }
        public NodeItem ParentItem { get; internal set; }
        public bool Enabled { get; set; }
        public bool Visible { get => m_visible; set { m_visible = value; Invalidate(); } }
        public ElementType ElementType => ElementType.NodeItem;

        public event EventHandler<NodeItemEventArgs> Clicked;
        public event EventHandler<NodeItemEventArgs> DoubleClicked;

        internal abstract SizeF Measure(Graphics g);
        internal abstract void Render(Graphics g, SizeF size, PointF location);
        internal virtual void Arrange(RectangleF bounds) { m_bounds = bounds; }
        internal virtual NodeItem ItemAt(PointF point) => this;

        // Both return whether the item handled the click.
        internal virtual bool OnClick(PointF point)
        {
            Clicked?.Invoke(this, new NodeItemEventArgs(this));
            return Clicked != null;
        }

        internal virtual bool OnDoubleClick(PointF point)
        {
            DoubleClicked?.Invoke(this, new NodeItemEventArgs(this));
            return DoubleClicked != null;
        }

        internal virtual bool OnStartDrag(PointF point) => false;
        internal virtual void OnDrag(PointF point) { }
        internal void Invalidate() { Node?.m_control?.Invalidate(); }

        internal static SizeF MeasureText(Graphics g, string text, float minWidth = 0, float maxWidth = 0)
        {
            SizeF size = maxWidth > 0 ? g.MeasureString(text ?? "", GraphRenderer.Font, (int)maxWidth) : g.MeasureString(text ?? "", GraphRenderer.Font);
            return new SizeF(Math.Max(minWidth, size.Width), Math.Max(16, size.Height));
        }

        internal static void DrawText(Graphics g, string text, RectangleF rect, StringAlignment align, bool enabled = true)
        {
            using (var format = new StringFormat { Alignment = align, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
                g.DrawString(text ?? "", GraphRenderer.Font, enabled ? Brushes.Black : Brushes.DimGray, rect, format);
        }

        internal static void DrawBox(Graphics g, RectangleF rect, bool enabled)
        {
            g.FillRectangle(enabled ? Brushes.White : Brushes.Gainsboro, rect);
            g.DrawRectangle(Pens.DimGray, rect.X, rect.Y, rect.Width, rect.Height);
        }

        internal static string AskText(string title, string text)
        {
            using (var form = new TextEditForm { Text = title, InputText = text })
                return form.ShowDialog() == DialogResult.OK ? form.InputText : null;
        }
    }
}

namespace Graph.Items
{
    public class AcceptNodeTextChangedEventArgs : CancelEventArgs
    {
        public AcceptNodeTextChangedEventArgs(string previousText, string text) { PreviousText = previousText; Text = text; }
        public string PreviousText { get; private set; }
        public string Text { get; set; }
    }

    public class AcceptNodeSelectionChangedEventArgs : CancelEventArgs
    {
        public AcceptNodeSelectionChangedEventArgs(int previousIndex, int index) { PreviousIndex = previousIndex; Index = index; }
        public int PreviousIndex { get; private set; }
        public int Index { get; set; }
    }

    public class NodeValueState
    {
        public string Text { get; set; }
        public Type Type { get; set; }
    }

    public class AcceptNodeValueChangedEventArgs : CancelEventArgs
    {
        public AcceptNodeValueChangedEventArgs(NodeValueState currentState) { CurrentState = currentState; }
        public NodeValueState CurrentState { get; private set; }
    }

    public class AcceptFilenameChangedEventArgs : CancelEventArgs
    {
        public AcceptFilenameChangedEventArgs(string filename) { Filename = filename; }
        public string Filename { get; set; }
    }

    public class NodeLabelItem : NodeItem
    {
        public NodeLabelItem(string text) : this(text, false, false) { }
        public NodeLabelItem(string text, bool isInput, bool isOutput) : base(isInput, isOutput) { Text = text; }
        // 007 also names the flags (input:, drawBelow:); the second one enables the output.
        public NodeLabelItem(string text, bool input, bool drawBelow, bool unused = false) : this(text, input, drawBelow) { }

        public string Text { get; set; }

        internal override SizeF Measure(Graphics g) => MeasureText(g, Text);

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            DrawText(g, Text, new RectangleF(location, size), Output.Enabled && !Input.Enabled ? StringAlignment.Far : StringAlignment.Near);
        }
    }

    public class NodeButtonItem : NodeLabelItem
    {
        public NodeButtonItem(string text) : base(text) { }
        public NodeButtonItem(string text, bool inputEnabled, bool outputEnabled) : base(text, inputEnabled, outputEnabled) { }

        internal override SizeF Measure(Graphics g) => MeasureText(g, Text, 40) + new SizeF(10, 4);

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            g.FillRectangle(Brushes.WhiteSmoke, new RectangleF(location, size));
            g.DrawRectangle(Pens.Black, location.X, location.Y, size.Width, size.Height);
            DrawText(g, Text, new RectangleF(location, size), StringAlignment.Center);
        }
    }

    public class NodeTwoSideLabelItem : NodeItem
    {
        private readonly string m_left, m_right;

        public NodeTwoSideLabelItem(string left, string right) : this(left, right, false, false) { }

        public NodeTwoSideLabelItem(string left, string right, bool inputEnabled, bool outputEnabled) : base(inputEnabled, outputEnabled) { m_left = left; m_right = right; }

        internal override SizeF Measure(Graphics g) => new SizeF(MeasureText(g, m_left).Width + MeasureText(g, m_right).Width + 10, MeasureText(g, m_left + m_right).Height);

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            DrawText(g, m_left, new RectangleF(location, size), StringAlignment.Near);
            DrawText(g, m_right, new RectangleF(location, size), StringAlignment.Far);
        }
    }

    public class NodeTextBoxItem : NodeItem
    {
        private string m_text;

        public NodeTextBoxItem(string text) : this(text, false, false) { }
        public NodeTextBoxItem(string text, bool input) : this(text, input, false) { }
        public NodeTextBoxItem(string text, bool inputEnabled, bool outputEnabled) : base(inputEnabled, outputEnabled) { m_text = text; }
        // 007 also names the flags (input:, drawBelow:); the second one enables the output.
        public NodeTextBoxItem(string text, bool input, bool drawBelow, bool unused = false) : this(text, input, drawBelow) { }

        public string Text { get => m_text; set { m_text = value; Invalidate(); } }
        public bool EnableTextWrapping { get; set; }
        public event EventHandler<AcceptNodeTextChangedEventArgs> TextChanged;

        internal override SizeF Measure(Graphics g) => MeasureText(g, Text, 60, EnableTextWrapping ? 250 : 0) + new SizeF(8, 4);

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            DrawBox(g, new RectangleF(location, size), Enabled);
            DrawText(g, Text, new RectangleF(location.X + 3, location.Y, size.Width - 5, size.Height), StringAlignment.Near, Enabled);
        }

        // Raises DoubleClicked, then lets the user edit the text; TextChanged may cancel the edit.
        internal override bool OnDoubleClick(PointF point)
        {
            base.OnDoubleClick(point);
            string text = Enabled ? EditText() : null;
            if (text != null && text != m_text)
            {
                var args = new AcceptNodeTextChangedEventArgs(m_text, text);
                TextChanged?.Invoke(this, args);
                if (!args.Cancel)
                    Text = args.Text;
            }
            return true;
        }

        internal virtual string EditText() => AskText("Edit text", m_text);
    }

    // Text box edited through the caller's form: the form gets the text in its Tag, and on OK its
    // Tag (a string) becomes the new text.
    public class NodeTextBoxCustomEditFormItem : NodeTextBoxItem
    {
        private readonly Form m_editForm;

        public NodeTextBoxCustomEditFormItem(string text, Form editForm, bool inputEnabled, bool outputEnabled) : base(text, inputEnabled, outputEnabled) { m_editForm = editForm; }

        internal override string EditText()
        {
            m_editForm.Tag = Text;
            return m_editForm.ShowDialog() == DialogResult.OK ? m_editForm.Tag as string : null;
        }
    }

    public class NodeDropDownItem : NodeItem
    {
        private string[] m_items;
        private int m_selectedIndex;

        public NodeDropDownItem(string[] items) : this(items, 0, false, false) { }
        public NodeDropDownItem(string[] items, int selectedIndex) : this(items, selectedIndex, false, false) { }

        public NodeDropDownItem(string[] items, int selectedIndex, bool inputEnabled, bool outputEnabled) : base(inputEnabled, outputEnabled) { m_items = items; m_selectedIndex = selectedIndex; }

        public string[] Items { get => m_items; set { m_items = value; Invalidate(); } }
        public int SelectedIndex { get => m_selectedIndex; set { m_selectedIndex = value; Invalidate(); } }
        public event EventHandler<AcceptNodeSelectionChangedEventArgs> SelectionChanged;

        public bool TrySelectValue(string value)
        {
            int index = m_items == null ? -1 : Array.IndexOf(m_items, value);
            if (index >= 0)
                SelectedIndex = index;
            return index >= 0;
        }

        internal override SizeF Measure(Graphics g) => new SizeF((m_items ?? new string[0]).Select(item => MeasureText(g, item).Width).DefaultIfEmpty().Max(width => Math.Max(60, width)) + 22, 20);

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            DrawBox(g, new RectangleF(location, size), Enabled);
            bool selected = m_items != null && m_selectedIndex >= 0 && m_selectedIndex < m_items.Length;
            DrawText(g, selected ? m_items[m_selectedIndex] : "", new RectangleF(location.X + 3, location.Y, size.Width - 18, size.Height), StringAlignment.Near, Enabled);
            float x = location.X + size.Width - 12, y = location.Y + size.Height / 2 - 2;
            g.FillPolygon(Brushes.Black, new[] { new PointF(x, y), new PointF(x + 8, y), new PointF(x + 4, y + 5) });
        }

        // Raises DoubleClicked (callers refresh Items there), then offers the list; SelectionChanged
        // may cancel the choice.
        internal override bool OnDoubleClick(PointF point)
        {
            base.OnDoubleClick(point);
            if (!Enabled || m_items == null || m_items.Length == 0)
                return true;
            using (var form = new SelectionForm { Text = "Select", Items = m_items, SelectedIndex = m_selectedIndex, StartPosition = FormStartPosition.Manual, Location = Cursor.Position })
            {
                form.EnableDropDownMode();
                if (form.ShowDialog() != DialogResult.OK || form.SelectedIndex == m_selectedIndex || form.SelectedIndex < 0)
                    return true;
                var args = new AcceptNodeSelectionChangedEventArgs(m_selectedIndex, form.SelectedIndex);
                SelectionChanged?.Invoke(this, args);
                if (!args.Cancel)
                    SelectedIndex = args.Index;
            }
            return true;
        }
    }

    public class NodeCheckboxItem : NodeItem
    {
        private readonly string m_text;
        private bool m_checked;

        public NodeCheckboxItem(string text, bool inputEnabled, bool outputEnabled) : base(inputEnabled, outputEnabled) { m_text = text; }

        public bool Checked { get => m_checked; set { m_checked = value; Invalidate(); } }
        public bool ShowYesNo { get; set; }
        public event EventHandler<NodeItemEventArgs> CheckedChanged;

        internal override SizeF Measure(Graphics g) => MeasureText(g, m_text) + new SizeF(ShowYesNo ? 34 : 20, 0);

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            if (ShowYesNo)
                DrawText(g, m_checked ? "Yes" : "No", new RectangleF(location, size), StringAlignment.Far);
            else
            {
                var box = new RectangleF(location.X + size.Width - 12, location.Y + (size.Height - 12) / 2, 12, 12);
                DrawBox(g, box, Enabled);
                if (m_checked)
                    g.DrawLines(Pens.Black, new[] { new PointF(box.Left + 2, box.Top + 6), new PointF(box.Left + 5, box.Bottom - 2), new PointF(box.Right - 2, box.Top + 2) });
            }
            DrawText(g, m_text, new RectangleF(location, size), StringAlignment.Near);
        }

        internal override bool OnClick(PointF point)
        {
            if (Enabled)
            {
                Checked = !m_checked;
                CheckedChanged?.Invoke(this, new NodeItemEventArgs(this));
            }
            base.OnClick(point);
            return true;
        }
    }

    public class NodeNumericSliderItem : NodeItem
    {
        private readonly string m_text;
        private readonly float m_sliderSize, m_textSize, m_min, m_max;
        private float m_value;

        public NodeNumericSliderItem(string text, float sliderSize, float textSize, float minValue, float maxValue, float defaultValue, bool inputEnabled, bool outputEnabled)
            : base(inputEnabled, outputEnabled)
        {
            m_text = text;
            m_sliderSize = sliderSize;
            m_textSize = textSize;
            m_min = minValue;
            m_max = maxValue;
            m_value = defaultValue;
        }

        public float Value { get => m_value; set { m_value = value; Invalidate(); } }
        public float ValueStep { get; set; }
        public event EventHandler<NodeItemEventArgs> ValueChanged;

        private RectangleF Bar => new RectangleF(m_bounds.Right - m_sliderSize, m_bounds.Y + 2, m_sliderSize, m_bounds.Height - 4);

        internal override SizeF Measure(Graphics g) => new SizeF(m_sliderSize + Math.Max(m_textSize, MeasureText(g, m_text).Width), 20);

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            DrawText(g, m_text, new RectangleF(location.X, location.Y, size.Width - m_sliderSize, size.Height), StringAlignment.Near);
            var bar = new RectangleF(location.X + size.Width - m_sliderSize, location.Y + 2, m_sliderSize, size.Height - 4);
            DrawBox(g, bar, Enabled);
            float t = m_max > m_min ? Math.Max(0, Math.Min(1, (m_value - m_min) / (m_max - m_min))) : 0;
            g.FillRectangle(Brushes.LightSteelBlue, bar.X + 1, bar.Y + 1, (bar.Width - 1) * t, bar.Height - 1);
            DrawText(g, m_value.ToString("0.###", CultureInfo.InvariantCulture), bar, StringAlignment.Center);
        }

        internal override bool OnStartDrag(PointF point)
        {
            if (Enabled && Bar.Contains(point))
                OnDrag(point);
            return Enabled && Bar.Contains(point);
        }

        // The bar position gives the value, rounded to ValueStep within [min, max].
        internal override void OnDrag(PointF point)
        {
            float value = m_min + Math.Max(0, Math.Min(1, (point.X - Bar.X) / Bar.Width)) * (m_max - m_min);
            if (ValueStep > 0)
                value = Math.Min(m_max, m_min + (float)Math.Round((value - m_min) / ValueStep) * ValueStep);
            if (value == m_value)
                return;
            Value = value;
            ValueChanged?.Invoke(this, new NodeItemEventArgs(this));
        }
    }

    public class NodeValueItem : NodeItem
    {
        private readonly Type m_type;
        private string m_text;

        public NodeValueItem(string text, Type type, bool inputEnabled, bool outputEnabled) : base(inputEnabled, outputEnabled) { m_text = text; m_type = type; }

        public string Text { get => m_text; set { m_text = value; Invalidate(); } }
        public Type[] SupportedTypes { get; set; }
        public bool EnableTypeField { get; set; }
        public object ParsedValue => Parse(m_text);
        public event EventHandler<AcceptNodeValueChangedEventArgs> ValueChanged;

        private object Parse(string text)
        {
            try { return Convert.ChangeType(text, m_type, CultureInfo.InvariantCulture); }
            catch (Exception) { return null; }
        }

        internal override SizeF Measure(Graphics g) => MeasureText(g, (EnableTypeField ? m_type.Name + ": " : "") + m_text, 60) + new SizeF(8, 4);

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            DrawBox(g, new RectangleF(location, size), Enabled);
            DrawText(g, (EnableTypeField ? m_type.Name + ": " : "") + m_text, new RectangleF(location.X + 3, location.Y, size.Width - 5, size.Height), StringAlignment.Near, Enabled);
        }

        // Edits the text; text that does not parse as the item's type is dropped, and ValueChanged
        // may cancel the new value.
        internal override bool OnDoubleClick(PointF point)
        {
            base.OnDoubleClick(point);
            string text = Enabled ? AskText("Edit value", m_text) : null;
            if (text == null || text == m_text || Parse(text) == null)
                return true;
            var args = new AcceptNodeValueChangedEventArgs(new NodeValueState { Text = text, Type = m_type });
            ValueChanged?.Invoke(this, args);
            if (!args.Cancel)
                Text = args.CurrentState.Text;
            return true;
        }
    }

    public class NodeSelectFileItem : NodeItem
    {
        private string m_filename;

        public NodeSelectFileItem(string filename, bool inputEnabled, bool outputEnabled) : base(inputEnabled, outputEnabled) { m_filename = filename; }

        public string Filename { get => m_filename; set { m_filename = value; Invalidate(); } }
        public string DialogFilter { get; set; }
        public string DialogInitialDirectory { get; set; }
        public event EventHandler<AcceptFilenameChangedEventArgs> FilenameChanged;

        internal override SizeF Measure(Graphics g) => MeasureText(g, m_filename, 80, 250) + new SizeF(28, 4);

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            DrawBox(g, new RectangleF(location.X, location.Y, size.Width - 20, size.Height), Enabled);
            DrawText(g, m_filename, new RectangleF(location.X + 3, location.Y, size.Width - 24, size.Height), StringAlignment.Near, Enabled);
            DrawText(g, "...", new RectangleF(location.X + size.Width - 20, location.Y, 20, size.Height), StringAlignment.Center);
        }

        // Opens a file dialog; FilenameChanged may rewrite the chosen name or cancel it.
        internal override bool OnDoubleClick(PointF point)
        {
            base.OnDoubleClick(point);
            using (var dialog = new OpenFileDialog { Filter = DialogFilter ?? "", InitialDirectory = DialogInitialDirectory ?? "" })
            {
                if (!Enabled || dialog.ShowDialog() != DialogResult.OK)
                    return true;
                var args = new AcceptFilenameChangedEventArgs(dialog.FileName);
                FilenameChanged?.Invoke(this, args);
                if (!args.Cancel)
                    Filename = args.Filename;
            }
            return true;
        }
    }

    // One row of a left item, middle items and a right item. The row owns the connectors: its input
    // is enabled by the left item's input and its output by the right item's output.
    public class NodeCompositeItem : NodeItem
    {
        private readonly List<NodeItem> m_middleItems = new List<NodeItem>();
        private readonly Dictionary<NodeItem, SizeF> m_sizes = new Dictionary<NodeItem, SizeF>();

        public NodeCompositeItem(NodeItem left, NodeItem right)
        {
            LeftItem = left;
            RightItem = right;
            foreach (var item in new[] { left, right }.Where(item => item != null))
                item.ParentItem = this;
            Input.m_source = left?.Input;
            Output.m_source = right?.Output;
        }

        public NodeItem LeftItem { get; private set; }
        public NodeItem RightItem { get; private set; }
        public IEnumerable<NodeItem> MiddleItems => m_middleItems;

        public void AddMiddleItem(NodeItem item)
        {
            item.ParentItem = this;
            m_middleItems.Add(item);
            Invalidate();
        }

        private IEnumerable<NodeItem> Children => new[] { LeftItem }.Concat(m_middleItems).Concat(new[] { RightItem }).Where(item => item != null && item.Visible);

        internal override SizeF Measure(Graphics g)
        {
            m_sizes.Clear();
            foreach (var item in Children)
                m_sizes[item] = item.Measure(g);
            return new SizeF(Math.Max(0, m_sizes.Values.Sum(size => size.Width + 6) - 6), m_sizes.Values.Select(size => size.Height).DefaultIfEmpty().Max(height => Math.Max(16, height)));
        }

        // The left item sits at the left edge, the right one at the right edge, and the middle items
        // share the space between them.
        internal override void Arrange(RectangleF bounds)
        {
            base.Arrange(bounds);
            float left = bounds.Left, right = bounds.Right;
            SizeF size;
            if (LeftItem != null && m_sizes.TryGetValue(LeftItem, out size))
            {
                LeftItem.Arrange(new RectangleF(left, bounds.Y, size.Width, bounds.Height));
                left += size.Width + 6;
            }
            if (RightItem != null && m_sizes.TryGetValue(RightItem, out size))
            {
                RightItem.Arrange(new RectangleF(right - size.Width, bounds.Y, size.Width, bounds.Height));
                right -= size.Width + 6;
            }
            var middle = m_middleItems.Where(m_sizes.ContainsKey).ToList();
            float extra = Math.Max(0, right - left - middle.Sum(item => m_sizes[item].Width + 6) + 6) / Math.Max(1, middle.Count);
            foreach (var item in middle)
            {
                item.Arrange(new RectangleF(left, bounds.Y, m_sizes[item].Width + extra, bounds.Height));
                left += m_sizes[item].Width + extra + 6;
            }
        }

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            foreach (var item in Children)
                item.Render(g, item.m_bounds.Size, item.m_bounds.Location);
        }

        internal override NodeItem ItemAt(PointF point) => Children.FirstOrDefault(item => item.m_bounds.Contains(point))?.ItemAt(point) ?? this;
    }

    // Resize handle in the bottom-right corner of a (comment) node; dragging it sets FakeSize, which
    // the node takes as its minimum size.
    public class NodeCommentThumbItem : NodeItem
    {
        private SizeF m_fakeSize;

        public SizeF FakeSize { get => m_fakeSize; set { m_fakeSize = value; Invalidate(); } }

        internal override SizeF Measure(Graphics g) => SizeF.Empty;

        internal override void Render(Graphics g, SizeF size, PointF location)
        {
            for (int i = 3; i <= 9; i += 3)
                g.DrawLine(Pens.Gray, location.X + size.Width - i, location.Y + size.Height, location.X + size.Width, location.Y + size.Height - i);
        }

        internal override bool OnStartDrag(PointF point) => true;

        internal override void OnDrag(PointF point)
        {
            FakeSize = new SizeF(Math.Max(60, point.X - Node.Location.X), Math.Max(40, point.Y - Node.Location.Y));
        }
    }
}
