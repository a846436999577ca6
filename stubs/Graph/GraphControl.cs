// Stand-in for the outside WinForms node-graph library (namespace Graph), written from this project's
// callers (002 animation windows, 007 script, state-machine and campaign editors): the control that
// holds, draws and edits a graph of nodes and connections with the mouse and the Delete key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Graph.Compatibility;
using Graph.Connectors;

namespace Graph
{
    public class GraphControl : Control
    {
        public enum GraphSelectionMode { Single, Multiple }

        private enum DragMode { None, Nodes, Connection, ConnectionEnd, Item, Band, Pan }

        private const float ConnectorRadius = 5, HitDistance = 6;

        private readonly List<Node> m_nodes = new List<Node>();
        private IElement m_focusElement;
        private float m_zoom = 1, m_smallGridStep;
        private PointF m_translation, m_panStart;

        private DragMode m_dragMode;
        private bool m_dragMoved;
        private Point m_mouseDownPoint;
        private PointF m_dragStart, m_dragPoint;
        private NodeConnector m_dragConnector;
        private NodeConnection m_dragConnection;
        private NodeItem m_dragItem;
        private Dictionary<Node, PointF> m_dragNodes = new Dictionary<Node, PointF>();

        public GraphControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            HighlightCompatible = true;
            SmallStepGridColor = Color.Gray;
            LargeStepGridColor = Color.LightGray;
        }

        public event EventHandler<ElementEventArgs> FocusChanged;
        public event EventHandler<AcceptNodeEventArgs> NodeAdded;
        public event EventHandler<AcceptNodeEventArgs> NodeRemoving;
        public event EventHandler<NodeEventArgs> NodeRemoved;
        public event EventHandler<NodeEventArgs> NodeDoubleClick;
        public event EventHandler<AcceptNodeConnectionEventArgs> ConnectionAdding;
        public event EventHandler<AcceptNodeConnectionEventArgs> ConnectionAdded;
        public event EventHandler<AcceptNodeConnectionEventArgs> ConnectionRemoving;
        public event EventHandler<NodeConnectionEventArgs> ConnectionRemoved;

        public IEnumerable<Node> Nodes => m_nodes;
        public bool HighlightCompatible { get; set; }
        public bool ShowLabels { get; set; }
        public bool AllowNodeCollapse { get; set; }
        public bool GridSnapping { get; set; }
        public NodeSafeBounds ConnectorSafeBounds { get; set; }
        public GraphSelectionMode SelectionMode { get; set; }
        public ICompatibilityStrategy CompatibilityStrategy { get; set; }
        public float SmallGridStep { get => m_smallGridStep; set { m_smallGridStep = value; Invalidate(); } }
        public float LargeGridStep { get; set; }
        public Color SmallStepGridColor { get; set; }
        public Color LargeStepGridColor { get; set; }
        public PointF Translation => m_translation;

        public IElement DragElement { get; private set; }
        public IElement HoverElement { get; private set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IElement FocusElement
        {
            get => m_focusElement;
            set
            {
                if (m_focusElement == value)
                    return;
                m_focusElement = value;
                FocusChanged?.Invoke(this, new ElementEventArgs(value));
                Invalidate();
            }
        }

        public void SetZoomAndTranslation(float zoom, PointF translation)
        {
            m_zoom = zoom;
            m_translation = translation;
            Invalidate();
        }

        // Control coordinates to graph coordinates.
        public PointF UnprojectPoint(PointF point) => new PointF((point.X - m_translation.X) / m_zoom, (point.Y - m_translation.Y) / m_zoom);

        public RectangleF GetContentBounds()
        {
            UpdateLayout();
            var bounds = VisibleNodes.Select(node => node.m_bounds).ToList();
            return bounds.Count == 0 ? RectangleF.Empty : bounds.Aggregate(RectangleF.Union);
        }

        #region Graph editing

        public bool AddNode(Node node)
        {
            if (node == null || m_nodes.Contains(node))
                return false;
            var args = new AcceptNodeEventArgs(node);
            NodeAdded?.Invoke(this, args);
            if (args.Cancel)
                return false;
            m_nodes.Add(node);
            node.m_control = this;
            Invalidate();
            return true;
        }

        // NodeRemoving may cancel; otherwise focus is cleared, each connection of the node is
        // disconnected (raising ConnectionRemoved), the node is removed and NodeRemoved raised.
        public bool RemoveNode(Node node)
        {
            if (node == null || !m_nodes.Contains(node))
                return false;
            var args = new AcceptNodeEventArgs(node);
            NodeRemoving?.Invoke(this, args);
            if (args.Cancel)
                return false;
            if (ElementNode(m_focusElement) == node || (m_focusElement as NodeSelection)?.Nodes.Contains(node) == true)
                FocusElement = null;
            if (ElementNode(HoverElement) == node)
                HoverElement = null;
            foreach (var connection in node.m_connections.ToArray())
                Disconnect(connection);
            m_nodes.Remove(node);
            node.m_control = null;
            NodeRemoved?.Invoke(this, new NodeEventArgs(node));
            Invalidate();
            return true;
        }

        public bool RemoveNodes(IEnumerable<Node> nodes)
        {
            bool removed = false;
            foreach (var node in nodes.ToArray())
                removed |= RemoveNode(node);
            return removed;
        }

        public NodeConnection Connect(NodeItem from, NodeItem to) => from == null || to == null ? null : Connect(from.Output, to.Input);

        // Registers the connection on both nodes, then raises ConnectionAdded; a cancelled
        // connection is disconnected again. A second from->to connection is refused with null.
        public NodeConnection Connect(NodeConnector from, NodeConnector to)
        {
            if (from?.Node == null || to?.Node == null || FindConnection(from, to) != null)
                return null;
            return AddConnection(new NodeConnection { From = from, To = to });
        }

        private NodeConnection AddConnection(NodeConnection connection)
        {
            connection.Register();
            var args = new AcceptNodeConnectionEventArgs(connection);
            ConnectionAdded?.Invoke(this, args);
            if (args.Cancel)
            {
                Disconnect(connection);
                return null;
            }
            Invalidate();
            return connection;
        }

        private static NodeConnection FindConnection(NodeConnector from, NodeConnector to) => from.Node.m_connections.FirstOrDefault(c => c.From == from && c.To == to);

        // ConnectionRemoving may cancel. The connection is detached (From and To set to null) before
        // ConnectionRemoved, which carries the old ends.
        public bool Disconnect(NodeConnection connection)
        {
            if (connection == null || !connection.Registered)
                return false;
            var args = new AcceptNodeConnectionEventArgs(connection);
            ConnectionRemoving?.Invoke(this, args);
            if (args.Cancel)
                return false;
            if (m_focusElement == connection)
                FocusElement = null;
            if (HoverElement == connection)
                HoverElement = null;
            NodeConnector from = connection.From, to = connection.To;
            connection.Unregister();
            connection.From = connection.To = null;
            ConnectionRemoved?.Invoke(this, new NodeConnectionEventArgs(from, to, connection));
            Invalidate();
            return true;
        }

        private static Node ElementNode(IElement element) => element as Node ?? (element as NodeItem)?.Node ?? (element as NodeConnector)?.Node;

        #endregion

        #region Layout and hit tests

        private IEnumerable<Node> VisibleNodes => m_nodes.Where(node => !node.m_hidden);
        private IEnumerable<NodeConnection> AllConnections => VisibleNodes.SelectMany(node => node.m_connections).Distinct().Where(c => c.From != null && c.To != null);

        private void UpdateLayout()
        {
            foreach (var node in m_nodes)
                node.Layout();
            bool straight = GraphRenderer.DefaultStyle.Arrow.StraightLinesFromCenter;
            foreach (var connection in AllConnections)
                connection.m_points = straight ? StraightPoints(connection.From.Node, connection.To.Node) : CurvePoints(connection.From.m_center, connection.To.m_center);
        }

        private static PointF[] CurvePoints(PointF from, PointF to)
        {
            float dx = Math.Max(30, Math.Abs(to.X - from.X) / 2);
            var points = new PointF[21];
            for (int i = 0; i <= 20; i++)
            {
                float t = i / 20f, u = 1 - t, b = 3 * u * u * t, c = 3 * u * t * t;
                points[i] = new PointF(u * u * u * from.X + b * (from.X + dx) + c * (to.X - dx) + t * t * t * to.X, (u * u * u + b) * from.Y + (c + t * t * t) * to.Y);
            }
            return points;
        }

        // Node centre to node centre, cut at both node borders and moved a little to the left of its
        // direction, so that A->B and B->A stay apart.
        private static PointF[] StraightPoints(Node fromNode, Node toNode)
        {
            PointF a = fromNode.Center, b = toNode.Center;
            float dx = b.X - a.X, dy = b.Y - a.Y, length = (float)Math.Sqrt(dx * dx + dy * dy);
            if (length < 1)
                return new[] { a, b };
            float ox = dy / length * 5, oy = -dx / length * 5;
            a = new PointF(a.X + ox, a.Y + oy);
            b = new PointF(b.X + ox, b.Y + oy);
            return new[] { ClipToBorder(b, a, fromNode.m_bounds), ClipToBorder(a, b, toNode.m_bounds) };
        }

        private static PointF ClipToBorder(PointF outside, PointF inside, RectangleF rect)
        {
            float dx = outside.X - inside.X, dy = outside.Y - inside.Y, t = 1;
            if (dx != 0) t = Math.Min(t, ((dx > 0 ? rect.Right : rect.Left) - inside.X) / dx);
            if (dy != 0) t = Math.Min(t, ((dy > 0 ? rect.Bottom : rect.Top) - inside.Y) / dy);
            return new PointF(inside.X + dx * Math.Max(0, t), inside.Y + dy * Math.Max(0, t));
        }

        private static float Distance(PointF a, PointF b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        private static float DistanceToPolyline(PointF p, PointF[] points)
        {
            float best = float.MaxValue;
            for (int i = 0; i + 1 < points.Length; i++)
            {
                PointF a = points[i], b = points[i + 1];
                float dx = b.X - a.X, dy = b.Y - a.Y, lengthSq = dx * dx + dy * dy;
                float t = lengthSq > 0 ? Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSq)) : 0;
                best = Math.Min(best, Distance(p, new PointF(a.X + dx * t, a.Y + dy * t)));
            }
            return best;
        }

        // Foreground nodes are tested before background nodes, the last drawn first.
        private IEnumerable<Node> HitOrder(bool background) => VisibleNodes.Where(node => node.IsBackgroundNode == background).Reverse();

        private NodeConnector ConnectorAt(PointF point)
        {
            return HitOrder(false).Concat(HitOrder(true)).SelectMany(node => node.m_items).SelectMany(item => new[] { item.Input, item.Output })
                .FirstOrDefault(c => c.Visible && Distance(point, c.m_center) <= ConnectorRadius + HitDistance / m_zoom);
        }

        private IElement NodeOrItemAt(PointF point, bool background)
        {
            Node node = HitOrder(background).FirstOrDefault(n => n.m_bounds.Contains(point));
            return (IElement)node?.m_items.LastOrDefault(item => item.Visible && item.m_bounds.Contains(point))?.ItemAt(point) ?? node;
        }

        // Connectors, foreground nodes and their items, connections, then background nodes.
        private IElement ElementAt(PointF point)
        {
            return ConnectorAt(point) ?? NodeOrItemAt(point, false)
                ?? AllConnections.LastOrDefault(c => c.m_points != null && DistanceToPolyline(point, c.m_points) <= HitDistance / m_zoom)
                ?? NodeOrItemAt(point, true);
        }

        #endregion

        #region Mouse and keyboard

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            UpdateLayout();
            m_mouseDownPoint = e.Location;
            m_dragMoved = false;
            m_dragStart = m_dragPoint = UnprojectPoint(e.Location);
            m_panStart = m_translation;
            if (e.Button == MouseButtons.Right || e.Button == MouseButtons.Middle)
                m_dragMode = DragMode.Pan;
            else if (e.Button == MouseButtons.Left)
                StartLeftDrag(m_dragStart);
            base.OnMouseDown(e);
        }

        private void StartLeftDrag(PointF point)
        {
            IElement element = ElementAt(point);
            var connection = element as NodeConnection ?? ((element as NodeInputConnector)?.Connectors.LastOrDefault());
            if (connection != null)
            {
                // A used input, or a connection grabbed near its end, lets that end be dragged off.
                FocusElement = connection;
                if (element is NodeConnector || Distance(point, connection.m_points.Last()) <= 15 / m_zoom)
                    StartDrag(DragMode.ConnectionEnd, m_dragConnection = connection);
                return;
            }
            if (element is NodeConnector)
            {
                StartDrag(DragMode.Connection, m_dragConnector = (NodeConnector)element);
                return;
            }
            m_dragItem = element as NodeItem;
            if (m_dragItem != null && m_dragItem.OnStartDrag(point))
            {
                StartDrag(DragMode.Item, m_dragItem);
                return;
            }
            Node node = ElementNode(element);
            if (node == null)
            {
                FocusElement = null;
                m_dragMode = DragMode.Band;
                return;
            }
            var selected = (m_focusElement as NodeSelection)?.Nodes.ToList() ?? (m_focusElement is Node ? new List<Node> { (Node)m_focusElement } : new List<Node>());
            if ((ModifierKeys & (Keys.Control | Keys.Shift)) != 0)
            {
                // A modifier click adds the node to the selection, or takes it out.
                if (!selected.Remove(node))
                    selected.Add(node);
                FocusElement = selected.Count == 0 ? null : selected.Count == 1 ? (IElement)selected[0] : new NodeSelection(selected);
            }
            else if (!selected.Contains(node))
                FocusElement = node;
            var moved = (m_focusElement as NodeSelection)?.Nodes.Contains(node) == true ? ((NodeSelection)m_focusElement).Nodes : new[] { node };
            m_dragNodes = moved.ToDictionary(n => n, n => n.Location);
            StartDrag(DragMode.Nodes, node);
        }

        private void StartDrag(DragMode mode, IElement element)
        {
            m_dragMode = mode;
            DragElement = element;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            PointF point = m_dragPoint = UnprojectPoint(e.Location);
            m_dragMoved |= Math.Abs(e.X - m_mouseDownPoint.X) + Math.Abs(e.Y - m_mouseDownPoint.Y) > 3;
            if (m_dragMode == DragMode.Pan)
                m_translation = new PointF(m_panStart.X + e.X - m_mouseDownPoint.X, m_panStart.Y + e.Y - m_mouseDownPoint.Y);
            else if (m_dragMode == DragMode.Nodes && m_dragMoved)
                MoveNodes(point);
            else if (m_dragMode == DragMode.Item)
                m_dragItem.OnDrag(point);
            else if (m_dragMode == DragMode.ConnectionEnd && m_dragMoved)
            {
                // The connection is disconnected and dragged on from its source.
                NodeConnector from = m_dragConnection.From;
                if (Disconnect(m_dragConnection))
                    StartDrag(DragMode.Connection, m_dragConnector = from);
                else
                    StartDrag(DragMode.None, null);
            }
            IElement hover = m_dragMode == DragMode.None ? ElementAt(point) : HoverElement;
            if (m_dragMode != DragMode.None || hover != HoverElement)
            {
                HoverElement = hover;
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        private void MoveNodes(PointF point)
        {
            float step = GridSnapping ? SmallGridStep : 0;
            foreach (var pair in m_dragNodes)
            {
                var location = new PointF(pair.Value.X + point.X - m_dragStart.X, pair.Value.Y + point.Y - m_dragStart.Y);
                pair.Key.Location = step > 0 ? new PointF((float)Math.Round(location.X / step) * step, (float)Math.Round(location.Y / step) * step) : location;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            PointF point = UnprojectPoint(e.Location);
            UpdateLayout();
            if (m_dragMode == DragMode.Connection && m_dragMoved)
                FinishConnection(point);
            else if (m_dragMode == DragMode.Band && m_dragMoved)
            {
                RectangleF band = Band(point);
                var nodes = VisibleNodes.Where(node => node.IsBackgroundNode ? band.Contains(node.m_bounds) : band.IntersectsWith(node.m_bounds)).ToList();
                FocusElement = nodes.Count == 0 ? null : nodes.Count == 1 ? (IElement)nodes[0] : new NodeSelection(nodes);
            }
            else if (m_dragMode == DragMode.Nodes && !m_dragMoved)
                m_dragItem?.OnClick(point);
            m_dragMode = DragMode.None;
            m_dragItem = null;
            m_dragConnector = null;
            m_dragConnection = null;
            DragElement = null;
            Invalidate();
            base.OnMouseUp(e);
        }

        private RectangleF Band(PointF point) => RectangleF.FromLTRB(Math.Min(m_dragStart.X, point.X), Math.Min(m_dragStart.Y, point.Y), Math.Max(m_dragStart.X, point.X), Math.Max(m_dragStart.Y, point.Y));

        // Drops a dragged connection on a connector of the other kind, or on a node that has only one
        // such connector. ConnectionAdding may refuse it before it is connected.
        private void FinishConnection(PointF point)
        {
            bool fromOutput = m_dragConnector is NodeOutputConnector;
            NodeConnector target = ConnectorAt(point);
            if (target == null)
            {
                var candidates = ElementNode(ElementAt(point))?.m_items.Select(item => fromOutput ? item.Input : item.Output).Where(c => c.Visible).ToList();
                target = candidates?.Count == 1 ? candidates[0] : null;
            }
            if (target == null || target is NodeOutputConnector == fromOutput || target.Item == m_dragConnector.Item)
                return;
            NodeConnector from = fromOutput ? m_dragConnector : target, to = fromOutput ? target : m_dragConnector;
            if (FindConnection(from, to) != null || CompatibilityStrategy?.CanConnect(from, to) == false)
                return;
            var args = new AcceptNodeConnectionEventArgs(new NodeConnection { From = from, To = to });
            ConnectionAdding?.Invoke(this, args);
            if (!args.Cancel)
                AddConnection(args.Connection);
        }

        // Double-clicking an item lets it edit itself; otherwise the node raises NodeDoubleClick.
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            UpdateLayout();
            m_dragMode = DragMode.None;
            PointF point = UnprojectPoint(e.Location);
            IElement element = e.Button == MouseButtons.Left ? ElementAt(point) : null;
            var item = element as NodeItem;
            Node node = element as Node ?? item?.Node;
            if (node != null && (item == null || !item.OnDoubleClick(point)))
                NodeDoubleClick?.Invoke(this, new NodeEventArgs(node));
            Invalidate();
            base.OnMouseDoubleClick(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            PointF point = UnprojectPoint(e.Location);
            m_zoom = Math.Max(0.2f, Math.Min(5f, m_zoom * (float)Math.Pow(1.1, e.Delta / 120.0)));
            SetZoomAndTranslation(m_zoom, new PointF(e.X - point.X * m_zoom, e.Y - point.Y * m_zoom));
            base.OnMouseWheel(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete && m_focusElement is Node)
                RemoveNode((Node)m_focusElement);
            else if (e.KeyCode == Keys.Delete && m_focusElement is NodeConnection)
                Disconnect((NodeConnection)m_focusElement);
            else if (e.KeyCode == Keys.Delete && m_focusElement is NodeSelection)
                RemoveNodes(((NodeSelection)m_focusElement).Nodes);
            base.OnKeyUp(e);
        }

        #endregion

        #region Painting

        protected override void OnPaint(PaintEventArgs e)
        {
            // Callers set GraphRenderer.DefaultStyle in their Paint handlers, so those run first.
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            DrawGrid(g, SmallGridStep, SmallStepGridColor);
            DrawGrid(g, LargeGridStep, LargeStepGridColor);
            g.TranslateTransform(m_translation.X, m_translation.Y);
            g.ScaleTransform(m_zoom, m_zoom);
            UpdateLayout();
            foreach (var node in VisibleNodes.Where(n => n.IsBackgroundNode))
                DrawNode(g, node);
            foreach (var connection in AllConnections)
                DrawConnection(g, connection);
            foreach (var node in VisibleNodes.Where(n => !n.IsBackgroundNode))
                DrawNode(g, node);
            if (m_dragMode == DragMode.Connection && m_dragMoved)
            {
                using (var pen = new Pen(Color.Orange, 2))
                    g.DrawLine(pen, m_dragConnector.m_center, m_dragPoint);
            }
            if (m_dragMode == DragMode.Band && m_dragMoved)
            {
                RectangleF band = Band(m_dragPoint);
                using (var brush = new SolidBrush(Color.FromArgb(40, Color.LightBlue)))
                    g.FillRectangle(brush, band);
                g.DrawRectangle(Pens.LightBlue, band.X, band.Y, band.Width, band.Height);
            }
        }

        private void DrawGrid(Graphics g, float step, Color color)
        {
            float screenStep = step * m_zoom;
            if (screenStep < 4)
                return;
            using (var pen = new Pen(color))
            {
                for (float x = m_translation.X % screenStep; x < Width; x += screenStep)
                    g.DrawLine(pen, x, 0, x, Height);
                for (float y = m_translation.Y % screenStep; y < Height; y += screenStep)
                    g.DrawLine(pen, 0, y, Width, y);
            }
        }

        private void DrawNode(Graphics g, Node node)
        {
            RectangleF rect = node.m_bounds;
            bool focused = m_focusElement == node || (m_focusElement as NodeSelection)?.Nodes.Contains(node) == true;
            Brush brush = focused && node.FocusBrush != null ? node.FocusBrush : ElementNode(HoverElement) == node && node.HoverBrush != null ? node.HoverBrush : node.BackgroundBrush;
            if (brush != null)
                g.FillRectangle(brush, rect);
            if (node.ShowTitle)
            {
                using (var titleBrush = new SolidBrush(Color.FromArgb(50, Color.Black)))
                    g.FillRectangle(titleBrush, rect.X, rect.Y, rect.Width, node.m_titleHeight);
                float x = rect.X + Node.Margin;
                if (node.m_image != null)
                    g.DrawImage(node.m_image, x, rect.Y + (node.m_titleHeight - 16) / 2, 16, 16);
                x += node.m_image != null ? 20 : 0;
                using (var format = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter })
                    g.DrawString(node.Title ?? "", GraphRenderer.TitleFont, Brushes.Black, new RectangleF(x, rect.Y, rect.Right - Node.Margin - x, node.m_titleHeight), format);
            }
            foreach (var item in node.m_items.Where(i => i.Visible))
                item.Render(g, item.m_bounds.Size, item.m_bounds.Location);
            using (var pen = new Pen(focused ? Color.Orange : Color.Black, focused ? 2 : 1) { DashStyle = node.IsBackgroundNode && !focused ? DashStyle.Dash : DashStyle.Solid })
                g.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
            foreach (var connector in node.m_items.SelectMany(item => new[] { item.Input, item.Output }).Where(c => c.Visible))
            {
                var dot = new RectangleF(connector.m_center.X - ConnectorRadius, connector.m_center.Y - ConnectorRadius, 2 * ConnectorRadius, 2 * ConnectorRadius);
                g.FillEllipse(HoverElement == connector || DragElement == connector ? Brushes.Orange : IsCompatible(connector) ? Brushes.LightGreen : connector.HasConnection ? Brushes.DimGray : Brushes.White, dot);
                g.DrawEllipse(Pens.Black, dot);
            }
        }

        // While a connection is dragged, HighlightCompatible marks the connectors it may be dropped on.
        private bool IsCompatible(NodeConnector connector)
        {
            if (!HighlightCompatible || m_dragMode != DragMode.Connection || connector is NodeOutputConnector == m_dragConnector is NodeOutputConnector)
                return false;
            return m_dragConnector is NodeOutputConnector ? CompatibilityStrategy?.CanConnect(m_dragConnector, connector) != false : CompatibilityStrategy?.CanConnect(connector, m_dragConnector) != false;
        }

        // Draws the line with its arrow head (at the middle for FancyShortArrows, left out for lines
        // shorter than MinWidth) and, when ShowLabels, the connection's Name.
        private void DrawConnection(Graphics g, NodeConnection connection)
        {
            PointF[] points = connection.m_points;
            if (points == null || points.Length < 2)
                return;
            var style = GraphRenderer.DefaultStyle.Arrow;
            Color color = m_focusElement == connection ? Color.Orange : HoverElement == connection ? Color.Gold : connection.UseCustomColor ? connection.CustomColor : Color.Black;
            PointF start = points[0], end = points[points.Length - 1];
            using (var pen = new Pen(color, 2))
            using (var brush = new SolidBrush(color))
            {
                if (style.WidenAtEnd && points.Length == 2)
                    g.FillPolygon(brush, Wedge(start, end));
                else
                    g.DrawLines(pen, points);
                if (style.FancyShortArrows)
                    g.FillPolygon(brush, ArrowHead(points[points.Length / 2 - 1], points[points.Length / 2]));
                else if (Distance(start, end) >= style.MinWidth)
                    g.FillPolygon(brush, ArrowHead(points[points.Length - 2], end));
            }
            if (!ShowLabels || string.IsNullOrEmpty(connection.Name))
                return;
            PointF middle = points.Length == 2 ? new PointF((start.X + end.X) / 2, (start.Y + end.Y) / 2) : points[points.Length / 2];
            SizeF size = g.MeasureString(connection.Name, GraphRenderer.Font);
            var rect = new RectangleF(middle.X - size.Width / 2, middle.Y - size.Height / 2, size.Width, size.Height);
            using (var back = new SolidBrush(Color.FromArgb(200, Color.White)))
                g.FillRectangle(back, rect);
            g.DrawString(connection.Name, GraphRenderer.Font, Brushes.Black, rect);
        }

        private static PointF[] ArrowHead(PointF from, PointF to)
        {
            float length = Math.Max(0.01f, Distance(from, to)), dx = (to.X - from.X) / length * 10, dy = (to.Y - from.Y) / length * 10;
            return new[] { to, new PointF(to.X - dx - dy / 2, to.Y - dy + dx / 2), new PointF(to.X - dx + dy / 2, to.Y - dy - dx / 2) };
        }

        private static PointF[] Wedge(PointF from, PointF to)
        {
            float length = Math.Max(0.01f, Distance(from, to)), nx = (from.Y - to.Y) / length, ny = (to.X - from.X) / length;
            return new[] { new PointF(from.X + nx, from.Y + ny), new PointF(to.X + nx * 4, to.Y + ny * 4), new PointF(to.X - nx * 4, to.Y - ny * 4), new PointF(from.X - nx, from.Y - ny) };
        }

        #endregion
    }
}
