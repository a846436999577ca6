namespace VisualScriptingPlugin
{
	partial class WindowStateMachine
	{
		private System.ComponentModel.IContainer components = null;
		private Graph.GraphControl m_graph;
		private System.Windows.Forms.ContextMenuStrip m_contextMenu;
		private System.Windows.Forms.ToolStripMenuItem stateToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem spreadToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem barrierToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem NodesLabelItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem finalToolStripMenuItem;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			Graph.Compatibility.AlwaysCompatible alwaysCompatible1 = new Graph.Compatibility.AlwaysCompatible();
			this.m_graph = new Graph.GraphControl();
			this.m_contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.NodesLabelItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.stateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.spreadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.barrierToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.finalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_graph
			// 
			this.m_graph.AllowNodeCollapse = false;
			this.m_graph.BackColor = System.Drawing.SystemColors.ControlDarkDark;
			this.m_graph.CompatibilityStrategy = alwaysCompatible1;
			this.m_graph.ConnectorSafeBounds = 0;
			this.m_graph.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_graph.FocusElement = null;
			this.m_graph.GridSnapping = false;
			this.m_graph.HighlightCompatible = true;
			this.m_graph.LargeGridStep = 0F;
			this.m_graph.LargeStepGridColor = System.Drawing.Color.LightGray;
			this.m_graph.Location = new System.Drawing.Point(0, 0);
			this.m_graph.Name = "m_graph";
			this.m_graph.SelectionMode = default(Graph.GraphControl.GraphSelectionMode);
			this.m_graph.ShowLabels = true;
			this.m_graph.Size = new System.Drawing.Size(284, 262);
			this.m_graph.SmallGridStep = 0F;
			this.m_graph.SmallStepGridColor = System.Drawing.Color.Gray;
			this.m_graph.TabIndex = 0;
			this.m_graph.NodeRemoved += new System.EventHandler<Graph.NodeEventArgs>(this.m_graph_NodeRemoved);
			this.m_graph.ConnectionAdded += new System.EventHandler<Graph.AcceptNodeConnectionEventArgs>(this.m_graph_ConnectionAdded);
			this.m_graph.ConnectionRemoved += new System.EventHandler<Graph.NodeConnectionEventArgs>(this.m_graph_ConnectionRemoved);
			this.m_graph.Paint += new System.Windows.Forms.PaintEventHandler(this.m_graph_Paint);
			this.m_graph.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_graph_KeyDown);
			this.m_graph.MouseClick += new System.Windows.Forms.MouseEventHandler(this.m_graph_MouseClick);
			this.m_graph.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_graph_MouseDown);
			this.m_graph.MouseMove += new System.Windows.Forms.MouseEventHandler(this.m_graph_MouseMove);
			this.m_graph.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_graph_MouseUp);
			// 
			// m_contextMenu
			// 
			this.m_contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.NodesLabelItem,
			this.toolStripSeparator1,
			this.stateToolStripMenuItem,
			this.spreadToolStripMenuItem,
			this.barrierToolStripMenuItem,
			this.finalToolStripMenuItem});
			this.m_contextMenu.Name = "contextMenuStrip1";
			this.m_contextMenu.Size = new System.Drawing.Size(134, 120);
			// 
			// NodesLabelItem
			// 
			this.NodesLabelItem.Enabled = false;
			this.NodesLabelItem.Name = "NodesLabelItem";
			this.NodesLabelItem.Size = new System.Drawing.Size(133, 22);
			this.NodesLabelItem.Text = "Nodes";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(130, 6);
			// 
			// stateToolStripMenuItem
			// 
			this.stateToolStripMenuItem.Name = "stateToolStripMenuItem";
			this.stateToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
			this.stateToolStripMenuItem.Text = "State";
			this.stateToolStripMenuItem.Click += new System.EventHandler(this.stateToolStripMenuItem_Click);
			// 
			// spreadToolStripMenuItem
			// 
			this.spreadToolStripMenuItem.Name = "spreadToolStripMenuItem";
			this.spreadToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
			this.spreadToolStripMenuItem.Text = "Spread";
			this.spreadToolStripMenuItem.Click += new System.EventHandler(this.spreadToolStripMenuItem_Click);
			// 
			// barrierToolStripMenuItem
			// 
			this.barrierToolStripMenuItem.Name = "barrierToolStripMenuItem";
			this.barrierToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
			this.barrierToolStripMenuItem.Text = "Wait for All";
			this.barrierToolStripMenuItem.Click += new System.EventHandler(this.barrierToolStripMenuItem_Click);
			// 
			// finalToolStripMenuItem
			// 
			this.finalToolStripMenuItem.Name = "finalToolStripMenuItem";
			this.finalToolStripMenuItem.Size = new System.Drawing.Size(133, 22);
			this.finalToolStripMenuItem.Text = "Final";
			this.finalToolStripMenuItem.Click += new System.EventHandler(this.finalToolStripMenuItem_Click);
			// 
			// WindowStateMachine
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(284, 262);
			this.Controls.Add(this.m_graph);
			this.DoubleBuffered = true;
			this.Name = "WindowStateMachine";
			this.Text = "WindowStateMachine";
			this.m_contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
