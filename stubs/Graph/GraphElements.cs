// Stand-in for the outside WinForms node-graph library (namespaces Graph, Graph.Compatibility,
// Graph.Connectors), written from this project's callers (002 animation windows, 007 script,
// state-machine and campaign editors): nodes, items, connectors, connections, selections, event
// arguments and the shared arrow style. GraphControl.cs draws and edits them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Graph
{
    public enum ElementType
    {
        Node, NodeItem, InputConnector, OutputConnector, Connection, NodeSelection,
        // 007 spells two of them this way
        Output = OutputConnector, Selection = NodeSelection
    }

    public interface IElement
    {
        ElementType ElementType { get; }
    }

    public class NodeSelection : IElement
    {
        public readonly Node[] Nodes;

        public NodeSelection(IEnumerable<Node> nodes) { Nodes = nodes.ToArray(); }

        public ElementType ElementType => ElementType.NodeSelection;
    }

    public class Node : IElement
    {
        internal const float MinWidth = 80, Pad = 4, Spacing = 3, Margin = 10;

        internal readonly List<NodeItem> m_items = new List<NodeItem>();
        internal readonly List<NodeConnection> m_connections = new List<NodeConnection>();
        internal GraphControl m_control;
        internal RectangleF m_bounds;
        internal float m_titleHeight;
        internal bool m_hidden;
        internal readonly Image m_image;

        public Node(string title) : this(title, null) { }

        public Node(string title, Image image)
        {
            Title = title;
            m_image = image;
            ShowTitle = true;
            BackgroundBrush = new SolidBrush(Color.LightGray);
        }

        public string Title { get; set; }
        public object Tag { get; set; }
        public PointF Location { get; set; }
        public bool ShowTitle { get; set; }
        public Brush BackgroundBrush { get; set; }
        public Brush FocusBrush { get; set; }
        public Brush HoverBrush { get; set; }
        public bool IsBackgroundNode { get; set; }
        public ElementType ElementType => ElementType.Node;
        public IEnumerable<NodeItem> Items => m_items;
        public IEnumerable<NodeConnection> Connections => m_connections;
        public SizeF ItemSize { get { Layout(); return m_bounds.Size; } }

        public void AddItem(NodeItem item) { InsertItem(m_items.Count, item); }

        public void InsertItem(int index, NodeItem item)
        {
            if (item == null || m_items.Contains(item))
                return;
            item.m_node = this;
            m_items.Insert(Math.Max(0, Math.Min(index, m_items.Count)), item);
            m_control?.Invalidate();
        }

        public void RemoveItem(NodeItem item)
        {
            if (m_items.Remove(item))
                m_control?.Invalidate();
        }

        public void ClearConnections()
        {
            foreach (var connection in m_connections.ToArray())
            {
                if (m_control != null)
                    m_control.Disconnect(connection);
                else
                    connection.Unregister();
            }
        }

        public void Show() { m_hidden = false; m_control?.Invalidate(); }
        public void Hide() { m_hidden = true; m_control?.Invalidate(); }

        internal PointF Center => new PointF(m_bounds.X + m_bounds.Width / 2, m_bounds.Y + m_bounds.Height / 2);

        // Stacks the visible items below the title and places each item's connectors on the node
        // edges at the item's middle. A comment thumb stretches the node to its FakeSize.
        internal void Layout()
        {
            Graphics g = GraphRenderer.MeasureGraphics;
            float width = MinWidth, y = Pad;
            m_titleHeight = 0;
            if (ShowTitle)
            {
                SizeF title = g.MeasureString(Title ?? "", GraphRenderer.TitleFont);
                m_titleHeight = title.Height + 6;
                width = Math.Max(width, title.Width + 2 * Margin + (m_image != null ? 20 : 0));
                y = m_titleHeight + Pad;
            }
            var sizes = m_items.Select(item => item.Visible ? item.Measure(g) : SizeF.Empty).ToList();
            width = Math.Max(width, sizes.Select(size => size.Width + 2 * Margin).DefaultIfEmpty().Max());
            float height = Math.Max(y + sizes.Where(size => size.Height > 0).Sum(size => size.Height + Spacing) + Pad - Spacing, m_titleHeight + 2 * Pad);
            var thumb = m_items.OfType<Items.NodeCommentThumbItem>().FirstOrDefault();
            if (thumb != null)
            {
                width = Math.Max(width, thumb.FakeSize.Width);
                height = Math.Max(height, thumb.FakeSize.Height);
            }
            m_bounds = new RectangleF(Location.X, Location.Y, width, height);
            y += Location.Y;
            for (int i = 0; i < m_items.Count; i++)
            {
                var item = m_items[i];
                item.Arrange(new RectangleF(Location.X + Margin, y, width - 2 * Margin, sizes[i].Height));
                if (sizes[i].Height > 0)
                    y += sizes[i].Height + Spacing;
                float middle = item.m_bounds.Y + item.m_bounds.Height / 2;
                item.Input.m_center = new PointF(m_bounds.Left, middle);
                item.Output.m_center = new PointF(m_bounds.Right, middle);
            }
            if (thumb != null)
                thumb.Arrange(new RectangleF(m_bounds.Right - 12, m_bounds.Bottom - 12, 10, 10));
        }
    }

    public abstract class NodeConnector : IElement
    {
        private readonly bool m_enabled;
        internal NodeConnector m_source;
        internal PointF m_center;

        protected NodeConnector(NodeItem item, bool enabled) { Item = item; m_enabled = enabled; }

        public NodeItem Item { get; private set; }
        public Node Node => Item.Node;
        public bool Enabled => m_source != null ? m_source.Enabled : m_enabled;
        public abstract ElementType ElementType { get; }
        public bool HasConnection => Connectors.Any();

        // Found on the node, so a connection whose From is moved to another item of the node follows.
        public IEnumerable<NodeConnection> Connectors =>
            Node?.m_connections.Where(c => c.From == this || c.To == this).ToArray() ?? Enumerable.Empty<NodeConnection>();

        // Drawn and hit: items inside a composite row leave their connectors to the row.
        internal bool Visible => Enabled && Item.ParentItem == null && Item.Visible && Node != null && Node.m_items.Contains(Item);
    }

    public sealed class NodeInputConnector : NodeConnector
    {
        public NodeInputConnector(NodeItem item, bool enabled) : base(item, enabled) { }
        public override ElementType ElementType => ElementType.InputConnector;
    }

    public sealed class NodeOutputConnector : NodeConnector
    {
        public NodeOutputConnector(NodeItem item, bool enabled) : base(item, enabled) { }
        public override ElementType ElementType => ElementType.OutputConnector;
    }

    public class NodeConnection : IElement
    {
        internal Node m_fromNode, m_toNode;
        internal PointF[] m_points;

        public NodeConnector From { get; set; }
        public NodeConnector To { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public bool UseCustomColor { get; set; }
        public Color CustomColor { get; set; }
        public ElementType ElementType => ElementType.Connection;
        internal bool Registered => m_fromNode != null;

        internal void Register()
        {
            m_fromNode = From.Node;
            m_toNode = To.Node;
            m_fromNode.m_connections.Add(this);
            if (m_toNode != m_fromNode)
                m_toNode.m_connections.Add(this);
        }

        internal void Unregister()
        {
            m_fromNode?.m_connections.Remove(this);
            m_toNode?.m_connections.Remove(this);
            m_fromNode = m_toNode = null;
        }
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(Node node) { Node = node; }
        public Node Node { get; private set; }
    }

    public class AcceptNodeEventArgs : CancelEventArgs
    {
        public AcceptNodeEventArgs(Node node) { Node = node; }
        public Node Node { get; private set; }
    }

    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(IElement element) { Element = element; }
        public IElement Element { get; private set; }
    }

    public class AcceptNodeConnectionEventArgs : CancelEventArgs
    {
        public AcceptNodeConnectionEventArgs(NodeConnection connection) { Connection = connection; }
        public NodeConnection Connection { get; private set; }
    }

    public class NodeConnectionEventArgs : EventArgs
    {
        public NodeConnectionEventArgs(NodeConnector from, NodeConnector to, NodeConnection connection) { From = from; To = to; Connection = connection; }
        public NodeConnector From { get; private set; }
        public NodeConnector To { get; private set; }
        public NodeConnection Connection { get; private set; }
    }

    public class NodeItemEventArgs : EventArgs
    {
        public NodeItemEventArgs(NodeItem item) { Item = item; }
        public NodeItem Item { get; private set; }
    }

    public class GraphStyle
    {
        public struct ArrowStyle
        {
            public bool StraightLinesFromCenter, FancyShortArrows, WidenAtEnd;
            // Straight arrows shorter than this are drawn without a head.
            public float MinWidth;
        }

        public ArrowStyle Arrow;
    }

    public static class GraphRenderer
    {
        public static GraphStyle DefaultStyle = new GraphStyle();

        internal static readonly Font Font = new Font(FontFamily.GenericSansSerif, 8.25f);
        internal static readonly Font TitleFont = new Font(FontFamily.GenericSansSerif, 8.25f, FontStyle.Bold);
        internal static readonly Graphics MeasureGraphics = Graphics.FromImage(new Bitmap(1, 1));
    }
}

namespace Graph.Compatibility
{
    public interface ICompatibilityStrategy
    {
        bool CanConnect(NodeConnector from, NodeConnector to);
    }

    public class AlwaysCompatible : ICompatibilityStrategy
    {
        public bool CanConnect(NodeConnector from, NodeConnector to) => true;
    }
}

namespace Graph.Connectors
{
    public enum NodeSafeBounds { None }
}
