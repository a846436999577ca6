namespace VisualScriptingPlugin
{
    partial class WindowScriptsExplorer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            Telerik.WinControls.UI.RadTreeNode radTreeNode1 = new Telerik.WinControls.UI.RadTreeNode();
            Telerik.WinControls.UI.RadTreeNode radTreeNode2 = new Telerik.WinControls.UI.RadTreeNode();
            Telerik.WinControls.UI.RadTreeNode radTreeNode3 = new Telerik.WinControls.UI.RadTreeNode();
            Telerik.WinControls.UI.RadTreeNode radTreeNode4 = new Telerik.WinControls.UI.RadTreeNode();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WindowScriptsExplorer));
            this.contextMenu = new Telerik.WinControls.UI.RadContextMenu(this.components);
            this.miAddScript = new Telerik.WinControls.UI.RadMenuItem();
            this.miNewCommonScript = new Telerik.WinControls.UI.RadMenuItem();
            this.miAddExistingCommonScript = new Telerik.WinControls.UI.RadMenuItem();
            this.miNewObjectiveScript = new Telerik.WinControls.UI.RadMenuItem();
            this.miAddExistingObjectiveScript = new Telerik.WinControls.UI.RadMenuItem();
            this.miRenameScript = new Telerik.WinControls.UI.RadMenuItem();
            this.miDeleteScript = new Telerik.WinControls.UI.RadMenuItem();
            this.miAddLevelScripts = new Telerik.WinControls.UI.RadMenuItem();
            this.miNewMission = new Telerik.WinControls.UI.RadMenuItem();
            this.treeView = new Telerik.WinControls.UI.RadTreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.radContextMenuManager = new Telerik.WinControls.UI.RadContextMenuManager();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.treeView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.miAddScript,
            this.miRenameScript,
            this.miDeleteScript,
            this.miAddLevelScripts,
            this.miNewMission});
            // 
            // miAddScript
            // 
            this.miAddScript.AccessibleDescription = "Add Script";
            this.miAddScript.AccessibleName = "Add Script";
            this.miAddScript.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.miNewCommonScript,
            this.miAddExistingCommonScript,
            this.miNewObjectiveScript,
            this.miAddExistingObjectiveScript});
            this.miAddScript.Name = "miAddScript";
            this.miAddScript.Text = "Add Script";
            // 
            // miNewCommonScript
            // 
            this.miNewCommonScript.AccessibleDescription = "Add New Common Script";
            this.miNewCommonScript.AccessibleName = "Add New Common Script";
            this.miNewCommonScript.Name = "miNewCommonScript";
            this.miNewCommonScript.Text = "Add New Common Script";
            // 
            // miAddExistingCommonScript
            // 
            this.miAddExistingCommonScript.AccessibleDescription = "Add Existing Common Script";
            this.miAddExistingCommonScript.AccessibleName = "Add Existing Common Script";
            this.miAddExistingCommonScript.Name = "miAddExistingCommonScript";
            this.miAddExistingCommonScript.Text = "Add Existing Common Script";
            // 
            // miNewObjectiveScript
            // 
            this.miNewObjectiveScript.AccessibleDescription = "New Objective Script";
            this.miNewObjectiveScript.AccessibleName = "New Objective Script";
            this.miNewObjectiveScript.Name = "miNewObjectiveScript";
            this.miNewObjectiveScript.Text = "Add New Objective Script";
            // 
            // miAddExistingObjectiveScript
            // 
            this.miAddExistingObjectiveScript.AccessibleDescription = "Add Existing Objective Script";
            this.miAddExistingObjectiveScript.AccessibleName = "Add Existing Objective Script";
            this.miAddExistingObjectiveScript.Name = "miAddExistingObjectiveScript";
            this.miAddExistingObjectiveScript.Text = "Add Existing Objective Script";
            // 
            // miRenameScript
            // 
            this.miRenameScript.AccessibleDescription = "Rename Script";
            this.miRenameScript.AccessibleName = "Rename Script";
            this.miRenameScript.Name = "miRenameScript";
            this.miRenameScript.Text = "Rename Script";
            this.miRenameScript.Visibility = Telerik.WinControls.ElementVisibility.Hidden;
            // 
            // miDeleteScript
            // 
            this.miDeleteScript.AccessibleDescription = "Delete Script";
            this.miDeleteScript.AccessibleName = "Delete Script";
            this.miDeleteScript.Name = "miDeleteScript";
            this.miDeleteScript.Text = "Delete Script";
            // 
            // miAddLevelScripts
            // 
            this.miAddLevelScripts.AccessibleDescription = "Add Level Script";
            this.miAddLevelScripts.AccessibleName = "Add Level Script";
            this.miAddLevelScripts.Name = "miAddLevelScripts";
            this.miAddLevelScripts.Text = "Add Level Script";
            this.miAddLevelScripts.Visibility = Telerik.WinControls.ElementVisibility.Collapsed;
            // 
            // miNewMission
            // 
            this.miNewMission.AccessibleDescription = "Add Mission";
            this.miNewMission.AccessibleName = "Add Mission";
            this.miNewMission.Name = "miNewMission";
            this.miNewMission.Text = "Add New Mission";
            // 
            // treeView
            // 
            this.treeView.AllowDrop = true;
            this.treeView.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this.treeView.Cursor = System.Windows.Forms.Cursors.Default;
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.treeView.ForeColor = System.Drawing.Color.Black;
            this.treeView.ImageList = this.imageList;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            radTreeNode1.ContextMenu = this.contextMenu;
            radTreeNode1.Name = "MissionScripts";
            radTreeNode1.Text = "Mission Scripts";
            radTreeNode2.Name = "MissionStateMachines";
            radTreeNode2.Text = "Mission State Machines";
            radTreeNode3.Name = "ObjectiveScripts";
            radTreeNode3.Text = "Objective Scripts";
            radTreeNode4.Name = "CommonScripts";
            radTreeNode4.Text = "Common Scripts";
            this.treeView.Nodes.AddRange(new Telerik.WinControls.UI.RadTreeNode[] {
            radTreeNode1,
            radTreeNode2,
            radTreeNode3,
            radTreeNode4});
            this.treeView.RadContextMenu = this.contextMenu;
            this.treeView.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.treeView.Size = new System.Drawing.Size(284, 566);
            this.treeView.SpacingBetweenNodes = -1;
            this.treeView.TabIndex = 2;
            this.treeView.NodeMouseDown += new Telerik.WinControls.UI.RadTreeView.TreeViewMouseEventHandler(this.treeView_NodeMouseDown);
            this.treeView.NodeMouseClick += new Telerik.WinControls.UI.RadTreeView.TreeViewEventHandler(this.m_scriptsExplorerTreeView_NodeMouseClick);
            this.treeView.NodeMouseDoubleClick += new Telerik.WinControls.UI.RadTreeView.TreeViewEventHandler(this.treeView_NodeMouseDoubleClick);
            this.treeView.ContextMenuOpening += new Telerik.WinControls.UI.TreeViewContextMenuOpeningEventHandler(this.treeView_ContextMenuOpening);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "missionScript.png");
            this.imageList.Images.SetKeyName(1, "StateMachine_16x.png");
            this.imageList.Images.SetKeyName(2, "objectiveScript.png");
            this.imageList.Images.SetKeyName(3, "commonScript.png");
            this.imageList.Images.SetKeyName(4, "stateMachine.png");
            // 
            // openFileDialog
            // 
            this.openFileDialog.Multiselect = true;
            // 
            // WindowScriptsExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 566);
            this.Controls.Add(this.treeView);
            this.Name = "WindowScriptsExplorer";
            this.RootElement.ApplyShapeToControl = true;
            this.Text = "Scenario Explorer";
            ((System.ComponentModel.ISupportInitialize)(this.treeView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Telerik.WinControls.UI.RadTreeView treeView;
        private Telerik.WinControls.UI.RadContextMenu contextMenu;
        private Telerik.WinControls.UI.RadMenuItem miAddLevelScripts;
        private Telerik.WinControls.UI.RadMenuItem miNewCommonScript;
        private Telerik.WinControls.UI.RadMenuItem miNewObjectiveScript;
        private Telerik.WinControls.UI.RadMenuItem miNewMission;
        private Telerik.WinControls.UI.RadContextMenuManager radContextMenuManager;
        private System.Windows.Forms.ImageList imageList;
        private Telerik.WinControls.UI.RadMenuItem miAddExistingCommonScript;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private Telerik.WinControls.UI.RadMenuItem miAddExistingObjectiveScript;
        private Telerik.WinControls.UI.RadMenuItem miDeleteScript;
        private Telerik.WinControls.UI.RadMenuItem miAddScript;
        private Telerik.WinControls.UI.RadMenuItem miRenameScript;
    }
}
