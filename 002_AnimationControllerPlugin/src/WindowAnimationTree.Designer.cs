namespace AnimationControllerPlugin
{
	partial class WindowAnimationTree
	{
		private System.ComponentModel.IContainer components = null;
		private Graph.GraphControl graphControlTree;
		private System.Windows.Forms.Panel pnlRight;
		private System.Windows.Forms.GroupBox gpbStateMachines;
		private System.Windows.Forms.ListBox lstAllStates;
		private System.Windows.Forms.Button btnDeleteNode;
		private System.Windows.Forms.Button btnNewNode;
		private System.Windows.Forms.ContextMenuStrip menuNewNode;
		private System.Windows.Forms.ToolStripMenuItem menuItemAddNodeTrack;
		private System.Windows.Forms.ToolStripMenuItem menuItemAddNodeDynamicTrack;
		private System.Windows.Forms.ToolStripMenuItem menuItemAddNodeMix;
		private System.Windows.Forms.ToolStripMenuItem menuItemAddNodeAdd;
		private System.Windows.Forms.ToolStripMenuItem iKTargetToolStripMenuItem;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            Graph.Compatibility.AlwaysCompatible alwaysCompatible1 = new Graph.Compatibility.AlwaysCompatible();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.gpbStateMachines = new System.Windows.Forms.GroupBox();
            this.lstAllStates = new System.Windows.Forms.ListBox();
            this.btnDeleteNode = new System.Windows.Forms.Button();
            this.btnNewNode = new System.Windows.Forms.Button();
            this.menuNewNode = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemAddNodeTrack = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAddNodeDynamicTrack = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAddNodeMix = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAddNodeAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.graphControlTree = new Graph.GraphControl();
            this.iKTargetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlRight.SuspendLayout();
            this.gpbStateMachines.SuspendLayout();
            this.menuNewNode.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlRight
            // 
            this.pnlRight.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.pnlRight.Controls.Add(this.gpbStateMachines);
            this.pnlRight.Location = new System.Drawing.Point(516, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(300, 730);
            this.pnlRight.TabIndex = 2;
            // 
            // gpbStateMachines
            // 
            this.gpbStateMachines.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.gpbStateMachines.Controls.Add(this.lstAllStates);
            this.gpbStateMachines.Location = new System.Drawing.Point(10, 12);
            this.gpbStateMachines.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.gpbStateMachines.Name = "gpbStateMachines";
            this.gpbStateMachines.Size = new System.Drawing.Size(285, 706);
            this.gpbStateMachines.TabIndex = 0;
            this.gpbStateMachines.TabStop = false;
            this.gpbStateMachines.Text = "Select state nodes to edit animation tree";
            // 
            // lstAllStates
            // 
            this.lstAllStates.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstAllStates.FormattingEnabled = true;
            this.lstAllStates.Location = new System.Drawing.Point(7, 20);
            this.lstAllStates.Name = "lstAllStates";
            this.lstAllStates.Size = new System.Drawing.Size(271, 667);
            this.lstAllStates.TabIndex = 0;
            this.lstAllStates.SelectedIndexChanged += new System.EventHandler(this.lstAllStates_SelectedIndexChanged);
            // 
            // btnDeleteNode
            // 
            this.btnDeleteNode.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.remove;
            this.btnDeleteNode.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnDeleteNode.Location = new System.Drawing.Point(100, 2);
            this.btnDeleteNode.Name = "btnDeleteNode";
            this.btnDeleteNode.Size = new System.Drawing.Size(139, 24);
            this.btnDeleteNode.TabIndex = 5;
            this.btnDeleteNode.Text = "Delete Selected Node";
            this.btnDeleteNode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnDeleteNode.UseVisualStyleBackColor = true;
            this.btnDeleteNode.Click += new System.EventHandler(this.btnDeleteNode_Click);
            // 
            // btnNewNode
            // 
            this.btnNewNode.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.add;
            this.btnNewNode.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnNewNode.Location = new System.Drawing.Point(4, 2);
            this.btnNewNode.Name = "btnNewNode";
            this.btnNewNode.Size = new System.Drawing.Size(90, 24);
            this.btnNewNode.TabIndex = 3;
            this.btnNewNode.Text = "New Node";
            this.btnNewNode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnNewNode.UseVisualStyleBackColor = true;
            this.btnNewNode.Click += new System.EventHandler(this.btnNewNode_Click);
            // 
            // menuNewNode
            // 
            this.menuNewNode.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemAddNodeTrack,
            this.menuItemAddNodeMix,
            this.menuItemAddNodeAdd,
            this.menuItemAddNodeDynamicTrack,
            this.iKTargetToolStripMenuItem });
            this.menuNewNode.Name = "menuNewNode";
            this.menuNewNode.Size = new System.Drawing.Size(269, 114);
            // 
            // menuItemAddNodeTrack
            // 
            this.menuItemAddNodeTrack.Name = "menuItemAddNodeTrack";
            this.menuItemAddNodeTrack.Size = new System.Drawing.Size(268, 22);
            this.menuItemAddNodeTrack.Text = "&Track";
            this.menuItemAddNodeTrack.Click += new System.EventHandler(this.menuItemAddNodeTrack_Click);
            // 
            // menuItemAddNodeDynamicTrack
            // 
            this.menuItemAddNodeDynamicTrack.Name = "menuItemAddNodeDynamicTrack";
            this.menuItemAddNodeDynamicTrack.Size = new System.Drawing.Size(268, 22);
            this.menuItemAddNodeDynamicTrack.Text = "&Dynamic Track";
            this.menuItemAddNodeDynamicTrack.Click += new System.EventHandler(this.menuItemAddNodeDynamicTrack_Click);
            // 
            // menuItemAddNodeMix
            // 
            this.menuItemAddNodeMix.Name = "menuItemAddNodeMix";
            this.menuItemAddNodeMix.Size = new System.Drawing.Size(268, 22);
            this.menuItemAddNodeMix.Text = "&Mix";
            this.menuItemAddNodeMix.Click += new System.EventHandler(this.menuItemAddNodeMix_Click);
            // 
            // menuItemAddNodeAdd
            // 
            this.menuItemAddNodeAdd.Name = "menuItemAddNodeAdd";
            this.menuItemAddNodeAdd.Size = new System.Drawing.Size(268, 22);
            this.menuItemAddNodeAdd.Text = "&Add (hidden, currently unsupported)";
            this.menuItemAddNodeAdd.Visible = false;
            this.menuItemAddNodeAdd.Click += new System.EventHandler(this.menuItemAddNodeAdd_Click);
            // 
            // graphControlTree
            // 
            this.graphControlTree.AllowNodeCollapse = false;
            this.graphControlTree.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.graphControlTree.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.graphControlTree.CompatibilityStrategy = alwaysCompatible1;
            this.graphControlTree.ConnectorSafeBounds = 0;
            this.graphControlTree.FocusElement = null;
            this.graphControlTree.HighlightCompatible = true;
            this.graphControlTree.LargeGridStep = 0F;
            this.graphControlTree.LargeStepGridColor = System.Drawing.Color.DimGray;
            this.graphControlTree.Location = new System.Drawing.Point(0, 32);
            this.graphControlTree.Name = "graphControlTree";
            this.graphControlTree.ShowLabels = false;
            this.graphControlTree.Size = new System.Drawing.Size(513, 698);
            this.graphControlTree.SmallGridStep = 0F;
            this.graphControlTree.SmallStepGridColor = System.Drawing.Color.Gray;
            this.graphControlTree.TabIndex = 0;
            this.graphControlTree.Text = "graphControl1";
            this.graphControlTree.NodeRemoving += new System.EventHandler<Graph.AcceptNodeEventArgs>(this.graphControlTree_NodeRemoving);
            this.graphControlTree.NodeRemoved += new System.EventHandler<Graph.NodeEventArgs>(this.graphControlTree_NodeRemoved);
            this.graphControlTree.ConnectionAdding += new System.EventHandler<Graph.AcceptNodeConnectionEventArgs>(this.graphControlTree_ConnectionAdding);
            this.graphControlTree.ConnectionAdded += new System.EventHandler<Graph.AcceptNodeConnectionEventArgs>(this.graphControlTree_ConnectionAdded);
            this.graphControlTree.ConnectionRemoved += new System.EventHandler<Graph.NodeConnectionEventArgs>(this.graphControlTree_ConnectionRemoved);
            this.graphControlTree.NodeDoubleClick += new System.EventHandler<Graph.NodeEventArgs>(this.graphControlTree_NodeDoubleClick);
            this.graphControlTree.Paint += new System.Windows.Forms.PaintEventHandler(this.graphControlTree_Paint);
            this.graphControlTree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.graphControlTree_KeyDown);
            this.graphControlTree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.graphControlTree_MouseUp);
            // 
            // iKTargetToolStripMenuItem
            // 
            this.iKTargetToolStripMenuItem.Name = "iKTargetToolStripMenuItem";
            this.iKTargetToolStripMenuItem.Size = new System.Drawing.Size(268, 22);
            this.iKTargetToolStripMenuItem.Text = "&IK Target";
            this.iKTargetToolStripMenuItem.Click += new System.EventHandler(this.iKTargetToolStripMenuItem_Click);
            // 
            // WindowAnimationTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(819, 730);
            this.Controls.Add(this.btnDeleteNode);
            this.Controls.Add(this.btnNewNode);
            this.Controls.Add(this.pnlRight);
            this.Controls.Add(this.graphControlTree);
            this.KeyPreview = true;
            this.Name = "WindowAnimationTree";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WindowAnimationTree";
            this.Load += new System.EventHandler(this.GameWindow_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.WindowAnimationTree_KeyDown);
            this.pnlRight.ResumeLayout(false);
            this.gpbStateMachines.ResumeLayout(false);
            this.menuNewNode.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion
	}
}
