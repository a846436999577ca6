namespace AnimationControllerPlugin
{
    partial class WindowAnimationStateMachine
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Telerik.WinControls.UI.Docking.DocumentTabStrip documentTabStrip1;

        private Graph.GraphControl graphControlStateMachine;
        
        private System.Windows.Forms.Panel pnlRight;
        private System.Windows.Forms.GroupBox gpbStateMachines;
        private System.Windows.Forms.GroupBox gpbProperties;
        
        private System.Windows.Forms.Label lblSelectedObject;
        private System.Windows.Forms.PropertyGrid propertiesSelected;
        
        private System.Windows.Forms.ListBox lstStateMachines;
        private System.Windows.Forms.Button btnDeleteStateMachine;
        private System.Windows.Forms.Button btnAddStateMachine;
        
        private System.Windows.Forms.GroupBox gpbLayers;
        private System.Windows.Forms.Button btnRemoveLayer;
        private System.Windows.Forms.Button btnAddLayer;
        private System.Windows.Forms.ListBox lstLayers;
        private System.Windows.Forms.Button btnShowStateMachine;
        private System.Windows.Forms.ToolTip tooltip;
        private System.Windows.Forms.Button btnAddState;
        private System.Windows.Forms.Button btnDeleteState;
        private System.Windows.Forms.Button btnNewSubmachineState;

        private System.Windows.Forms.Button btnMoveLayerDown;
        private System.Windows.Forms.Button btnMoveLayerUp;
        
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
            this.gpbLayers = new System.Windows.Forms.GroupBox();
            this.btnMoveLayerDown = new System.Windows.Forms.Button();
            this.btnMoveLayerUp = new System.Windows.Forms.Button();
            this.btnShowStateMachine = new System.Windows.Forms.Button();
            this.btnRemoveLayer = new System.Windows.Forms.Button();
            this.btnAddLayer = new System.Windows.Forms.Button();
            this.lstLayers = new System.Windows.Forms.ListBox();
            this.gpbProperties = new System.Windows.Forms.GroupBox();
            this.lblSelectedObject = new System.Windows.Forms.Label();
            this.propertiesSelected = new System.Windows.Forms.PropertyGrid();
            this.gpbStateMachines = new System.Windows.Forms.GroupBox();
            this.btnDeleteStateMachine = new System.Windows.Forms.Button();
            this.btnAddStateMachine = new System.Windows.Forms.Button();
            this.lstStateMachines = new System.Windows.Forms.ListBox();
            this.tooltip = new System.Windows.Forms.ToolTip(this.components);
            this.btnNewSubmachineState = new System.Windows.Forms.Button();
            this.btnDeleteState = new System.Windows.Forms.Button();
            this.btnAddState = new System.Windows.Forms.Button();
            this.graphControlStateMachine = new Graph.GraphControl();
            this.pnlRight.SuspendLayout();
            this.gpbLayers.SuspendLayout();
            this.gpbProperties.SuspendLayout();
            this.gpbStateMachines.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlRight
            // 
            this.pnlRight.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlRight.Controls.Add(this.gpbLayers);
            this.pnlRight.Controls.Add(this.gpbProperties);
            this.pnlRight.Controls.Add(this.gpbStateMachines);
            this.pnlRight.Location = new System.Drawing.Point(526, 0);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(289, 730);
            this.pnlRight.TabIndex = 3;
            this.pnlRight.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlRight_Paint);
            // 
            // gpbLayers
            // 
            this.gpbLayers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gpbLayers.Controls.Add(this.btnMoveLayerDown);
            this.gpbLayers.Controls.Add(this.btnMoveLayerUp);
            this.gpbLayers.Controls.Add(this.btnShowStateMachine);
            this.gpbLayers.Controls.Add(this.btnRemoveLayer);
            this.gpbLayers.Controls.Add(this.btnAddLayer);
            this.gpbLayers.Controls.Add(this.lstLayers);
            this.gpbLayers.Location = new System.Drawing.Point(10, 12);
            this.gpbLayers.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.gpbLayers.Name = "gpbLayers";
            this.gpbLayers.Size = new System.Drawing.Size(274, 182);
            this.gpbLayers.TabIndex = 2;
            this.gpbLayers.TabStop = false;
            this.gpbLayers.Text = "Layers";
            // 
            // btnMoveLayerDown
            // 
            this.btnMoveLayerDown.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.down;
            this.btnMoveLayerDown.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnMoveLayerDown.Location = new System.Drawing.Point(96, 19);
            this.btnMoveLayerDown.Name = "btnMoveLayerDown";
            this.btnMoveLayerDown.Size = new System.Drawing.Size(24, 24);
            this.btnMoveLayerDown.TabIndex = 7;
            this.tooltip.SetToolTip(this.btnMoveLayerDown, "Move layer down");
            this.btnMoveLayerDown.UseVisualStyleBackColor = true;
            this.btnMoveLayerDown.Click += new System.EventHandler(this.btnMoveLayerDown_Click);
            // 
            // btnMoveLayerUp
            // 
            this.btnMoveLayerUp.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.up;
            this.btnMoveLayerUp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnMoveLayerUp.Location = new System.Drawing.Point(66, 19);
            this.btnMoveLayerUp.Name = "btnMoveLayerUp";
            this.btnMoveLayerUp.Size = new System.Drawing.Size(24, 24);
            this.btnMoveLayerUp.TabIndex = 6;
            this.tooltip.SetToolTip(this.btnMoveLayerUp, "Move layer up");
            this.btnMoveLayerUp.UseVisualStyleBackColor = true;
            this.btnMoveLayerUp.Click += new System.EventHandler(this.btnMoveLayerUp_Click);
            // 
            // btnShowStateMachine
            // 
            this.btnShowStateMachine.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.sm;
            this.btnShowStateMachine.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnShowStateMachine.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnShowStateMachine.Location = new System.Drawing.Point(126, 19);
            this.btnShowStateMachine.Name = "btnShowStateMachine";
            this.btnShowStateMachine.Size = new System.Drawing.Size(24, 24);
            this.btnShowStateMachine.TabIndex = 5;
            this.tooltip.SetToolTip(this.btnShowStateMachine, "Go to used state machine");
            this.btnShowStateMachine.UseVisualStyleBackColor = true;
            this.btnShowStateMachine.Click += new System.EventHandler(this.btnShowStateMachine_Click);
            // 
            // btnRemoveLayer
            // 
            this.btnRemoveLayer.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.remove;
            this.btnRemoveLayer.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnRemoveLayer.Location = new System.Drawing.Point(36, 19);
            this.btnRemoveLayer.Name = "btnRemoveLayer";
            this.btnRemoveLayer.Size = new System.Drawing.Size(24, 24);
            this.btnRemoveLayer.TabIndex = 4;
            this.tooltip.SetToolTip(this.btnRemoveLayer, "Delete layer");
            this.btnRemoveLayer.UseVisualStyleBackColor = true;
            this.btnRemoveLayer.Click += new System.EventHandler(this.btnRemoveLayer_Click);
            // 
            // btnAddLayer
            // 
            this.btnAddLayer.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.add;
            this.btnAddLayer.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnAddLayer.Location = new System.Drawing.Point(6, 19);
            this.btnAddLayer.Name = "btnAddLayer";
            this.btnAddLayer.Size = new System.Drawing.Size(24, 24);
            this.btnAddLayer.TabIndex = 3;
            this.tooltip.SetToolTip(this.btnAddLayer, "Add new layer");
            this.btnAddLayer.UseVisualStyleBackColor = true;
            this.btnAddLayer.Click += new System.EventHandler(this.btnAddLayer_Click);
            // 
            // lstLayers
            // 
            this.lstLayers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstLayers.FormattingEnabled = true;
            this.lstLayers.Location = new System.Drawing.Point(7, 46);
            this.lstLayers.Name = "lstLayers";
            this.lstLayers.Size = new System.Drawing.Size(260, 121);
            this.lstLayers.TabIndex = 0;
            this.lstLayers.SelectedIndexChanged += new System.EventHandler(this.lstLayers_SelectedIndexChanged);
            this.lstLayers.DoubleClick += new System.EventHandler(this.lstLayers_DoubleClick);
            this.lstLayers.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstLayers_MouseUp);
            // 
            // gpbProperties
            // 
            this.gpbProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gpbProperties.Controls.Add(this.lblSelectedObject);
            this.gpbProperties.Controls.Add(this.propertiesSelected);
            this.gpbProperties.Location = new System.Drawing.Point(10, 399);
            this.gpbProperties.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.gpbProperties.Name = "gpbProperties";
            this.gpbProperties.Size = new System.Drawing.Size(274, 319);
            this.gpbProperties.TabIndex = 1;
            this.gpbProperties.TabStop = false;
            this.gpbProperties.Text = "Properties";
            // 
            // lblSelectedObject
            // 
            this.lblSelectedObject.AutoSize = true;
            this.lblSelectedObject.Location = new System.Drawing.Point(7, 20);
            this.lblSelectedObject.Name = "lblSelectedObject";
            this.lblSelectedObject.Size = new System.Drawing.Size(106, 13);
            this.lblSelectedObject.TabIndex = 1;
            this.lblSelectedObject.Text = "<no object selected>";
            // 
            // propertiesSelected
            // 
            this.propertiesSelected.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.propertiesSelected.Location = new System.Drawing.Point(6, 42);
            this.propertiesSelected.Name = "propertiesSelected";
            this.propertiesSelected.Size = new System.Drawing.Size(262, 271);
            this.propertiesSelected.TabIndex = 0;
            this.propertiesSelected.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertiesSelected_PropertyValueChanged);
            this.propertiesSelected.SelectedObjectsChanged += new System.EventHandler(this.propertiesSelected_SelectedObjectsChanged);
            // 
            // gpbStateMachines
            // 
            this.gpbStateMachines.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gpbStateMachines.Controls.Add(this.btnDeleteStateMachine);
            this.gpbStateMachines.Controls.Add(this.btnAddStateMachine);
            this.gpbStateMachines.Controls.Add(this.lstStateMachines);
            this.gpbStateMachines.Location = new System.Drawing.Point(10, 200);
            this.gpbStateMachines.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.gpbStateMachines.Name = "gpbStateMachines";
            this.gpbStateMachines.Size = new System.Drawing.Size(274, 193);
            this.gpbStateMachines.TabIndex = 0;
            this.gpbStateMachines.TabStop = false;
            this.gpbStateMachines.Text = "State Machines";
            // 
            // btnDeleteStateMachine
            // 
            this.btnDeleteStateMachine.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.remove;
            this.btnDeleteStateMachine.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnDeleteStateMachine.Location = new System.Drawing.Point(36, 19);
            this.btnDeleteStateMachine.Name = "btnDeleteStateMachine";
            this.btnDeleteStateMachine.Size = new System.Drawing.Size(24, 24);
            this.btnDeleteStateMachine.TabIndex = 4;
            this.tooltip.SetToolTip(this.btnDeleteStateMachine, "Delete state machine");
            this.btnDeleteStateMachine.UseVisualStyleBackColor = true;
            this.btnDeleteStateMachine.Click += new System.EventHandler(this.btnDeleteStateMachine_Click);
            // 
            // btnAddStateMachine
            // 
            this.btnAddStateMachine.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.add;
            this.btnAddStateMachine.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnAddStateMachine.Location = new System.Drawing.Point(6, 19);
            this.btnAddStateMachine.Name = "btnAddStateMachine";
            this.btnAddStateMachine.Size = new System.Drawing.Size(24, 24);
            this.btnAddStateMachine.TabIndex = 3;
            this.tooltip.SetToolTip(this.btnAddStateMachine, "Add new state machine");
            this.btnAddStateMachine.UseVisualStyleBackColor = true;
            this.btnAddStateMachine.Click += new System.EventHandler(this.btnAddStateMachine_Click);
            // 
            // lstStateMachines
            // 
            this.lstStateMachines.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstStateMachines.FormattingEnabled = true;
            this.lstStateMachines.Location = new System.Drawing.Point(7, 46);
            this.lstStateMachines.Name = "lstStateMachines";
            this.lstStateMachines.Size = new System.Drawing.Size(260, 134);
            this.lstStateMachines.TabIndex = 0;
            this.lstStateMachines.SelectedIndexChanged += new System.EventHandler(this.lstStateMachines_SelectedIndexChanged);
            this.lstStateMachines.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstStateMachines_MouseUp);
            // 
            // tooltip
            // 
            this.tooltip.Popup += new System.Windows.Forms.PopupEventHandler(this.tooltip_Popup);
            // 
            // btnNewSubmachineState
            // 
            this.btnNewSubmachineState.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.add;
            this.btnNewSubmachineState.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnNewSubmachineState.Location = new System.Drawing.Point(100, 2);
            this.btnNewSubmachineState.Name = "btnNewSubmachineState";
            this.btnNewSubmachineState.Size = new System.Drawing.Size(153, 24);
            this.btnNewSubmachineState.TabIndex = 1;
            this.btnNewSubmachineState.Text = "New Submachine State";
            this.btnNewSubmachineState.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnNewSubmachineState.UseVisualStyleBackColor = true;
            this.btnNewSubmachineState.Click += new System.EventHandler(this.btnNewSubmachineState_Click);
            // 
            // btnDeleteState
            // 
            this.btnDeleteState.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.remove;
            this.btnDeleteState.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnDeleteState.Location = new System.Drawing.Point(259, 2);
            this.btnDeleteState.Name = "btnDeleteState";
            this.btnDeleteState.Size = new System.Drawing.Size(139, 24);
            this.btnDeleteState.TabIndex = 2;
            this.btnDeleteState.Text = "Delete Selected State";
            this.btnDeleteState.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnDeleteState.UseVisualStyleBackColor = true;
            this.btnDeleteState.Click += new System.EventHandler(this.btnDeleteState_Click);
            // 
            // btnAddState
            // 
            this.btnAddState.BackgroundImage = global::AnimationControllerPlugin.Properties.Resources.add;
            this.btnAddState.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnAddState.Location = new System.Drawing.Point(4, 2);
            this.btnAddState.Name = "btnAddState";
            this.btnAddState.Size = new System.Drawing.Size(90, 24);
            this.btnAddState.TabIndex = 0;
            this.btnAddState.Text = "New State";
            this.btnAddState.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnAddState.UseVisualStyleBackColor = true;
            this.btnAddState.Click += new System.EventHandler(this.btnAddState_Click);
            // 
            // graphControlStateMachine
            // 
            this.graphControlStateMachine.AllowNodeCollapse = false;
            this.graphControlStateMachine.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.graphControlStateMachine.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.graphControlStateMachine.CompatibilityStrategy = alwaysCompatible1;
            this.graphControlStateMachine.ConnectorSafeBounds = Graph.Connectors.NodeSafeBounds.None;
            this.graphControlStateMachine.FocusElement = null;
            this.graphControlStateMachine.HighlightCompatible = true;
            this.graphControlStateMachine.LargeGridStep = 0F;
            this.graphControlStateMachine.LargeStepGridColor = System.Drawing.Color.DimGray;
            this.graphControlStateMachine.Location = new System.Drawing.Point(0, 31);
            this.graphControlStateMachine.Name = "graphControlStateMachine";
            this.graphControlStateMachine.ShowLabels = true;
            this.graphControlStateMachine.Size = new System.Drawing.Size(523, 699);
            this.graphControlStateMachine.SmallGridStep = 0F;
            this.graphControlStateMachine.SmallStepGridColor = System.Drawing.Color.Gray;
            this.graphControlStateMachine.TabIndex = 0;
            this.graphControlStateMachine.Text = "graphControl1";
            this.graphControlStateMachine.FocusChanged += new System.EventHandler<Graph.ElementEventArgs>(this.graphControlStateMachine_FocusChanged);
            this.graphControlStateMachine.NodeRemoved += new System.EventHandler<Graph.NodeEventArgs>(this.graphControlStateMachine_NodeRemoved);
            this.graphControlStateMachine.ConnectionAdded += new System.EventHandler<Graph.AcceptNodeConnectionEventArgs>(this.graphControlStateMachine_ConnectionAdded);
            this.graphControlStateMachine.ConnectionRemoved += new System.EventHandler<Graph.NodeConnectionEventArgs>(this.graphControlStateMachine_ConnectionRemoved);
            this.graphControlStateMachine.NodeDoubleClick += new System.EventHandler<Graph.NodeEventArgs>(this.graphControlStateMachine_NodeDoubleClick);
            this.graphControlStateMachine.Paint += new System.Windows.Forms.PaintEventHandler(this.graphControlStateMachine_Paint);
            this.graphControlStateMachine.DoubleClick += new System.EventHandler(this.graphControlStateMachine_DoubleClick);
            this.graphControlStateMachine.KeyDown += new System.Windows.Forms.KeyEventHandler(this.graphControlStateMachine_KeyDown);
            this.graphControlStateMachine.MouseMove += new System.Windows.Forms.MouseEventHandler(this.graphControlStateMachine_MouseMove);
            this.graphControlStateMachine.MouseUp += new System.Windows.Forms.MouseEventHandler(this.graphControlStateMachine_MouseUp);
            // 
            // WindowAnimationStateMachine
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(819, 730);
            this.Controls.Add(this.btnNewSubmachineState);
            this.Controls.Add(this.btnDeleteState);
            this.Controls.Add(this.btnAddState);
            this.Controls.Add(this.pnlRight);
            this.Controls.Add(this.graphControlStateMachine);
            this.KeyPreview = true;
            this.Name = "WindowAnimationStateMachine";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "WindowAnimationStateMachine";
            this.Load += new System.EventHandler(this.GameWindow_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.WindowAnimationStateMachine_KeyDown);
            this.pnlRight.ResumeLayout(false);
            this.gpbLayers.ResumeLayout(false);
            this.gpbProperties.ResumeLayout(false);
            this.gpbProperties.PerformLayout();
            this.gpbStateMachines.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
