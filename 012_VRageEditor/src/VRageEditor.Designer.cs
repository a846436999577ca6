namespace VRageEditor
{
    partial class VRageEditor
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VRageEditor));
            this.radRibbonBar1 = new Telerik.WinControls.UI.RadRibbonBar();
            this.ribbonTab1 = new Telerik.WinControls.UI.RibbonTab();
            this.radRibbonBarGroup1 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.pluginsButton = new Telerik.WinControls.UI.RadButtonElement();
            this.settingsButton = new Telerik.WinControls.UI.RadButtonElement();
            this.windowsRibbonBarGroup = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.radRibbonBarButtonGroup1 = new Telerik.WinControls.UI.RadRibbonBarButtonGroup();
            this.radCheckBoxElement1 = new Telerik.WinControls.UI.RadCheckBoxElement();
            this.radCheckBoxElement2 = new Telerik.WinControls.UI.RadCheckBoxElement();
            this.radRibbonBarGroup2 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.radGalleryElement1 = new Telerik.WinControls.UI.RadGalleryElement();
            this.office2010BlackButton = new Telerik.WinControls.UI.RadGalleryItem();
            this.office2010BlueButton = new Telerik.WinControls.UI.RadGalleryItem();
            this.office2010SilverButton = new Telerik.WinControls.UI.RadGalleryItem();
            this.controlDefaultButton = new Telerik.WinControls.UI.RadGalleryItem();
            this.telerikButton = new Telerik.WinControls.UI.RadGalleryItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.radDock1 = new Telerik.WinControls.UI.Docking.RadDock();
            this.logWindow = new Telerik.WinControls.UI.Docking.ToolWindow();
            this.logListView = new Telerik.WinControls.UI.RadListView();
            this.documentContainer1 = new Telerik.WinControls.UI.Docking.DocumentContainer();
            this.toolTabStrip1 = new Telerik.WinControls.UI.Docking.ToolTabStrip();
            this.office2010BlackTheme1 = new Telerik.WinControls.Themes.Office2010BlackTheme();
            this.office2010BlueTheme1 = new Telerik.WinControls.Themes.Office2010BlueTheme();
            this.office2010SilverTheme1 = new Telerik.WinControls.Themes.Office2010SilverTheme();
            this.telerikMetroTheme1 = new Telerik.WinControls.Themes.TelerikMetroTheme();
            ((System.ComponentModel.ISupportInitialize)(this.radRibbonBar1)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radDock1)).BeginInit();
            this.radDock1.SuspendLayout();
            this.logWindow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logListView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.documentContainer1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.toolTabStrip1)).BeginInit();
            this.toolTabStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // radRibbonBar1
            // 
            this.radRibbonBar1.CommandTabs.AddRange(new Telerik.WinControls.RadItem[] {
            this.ribbonTab1});
            this.radRibbonBar1.Location = new System.Drawing.Point(0, 0);
            this.radRibbonBar1.Name = "radRibbonBar1";
            this.radRibbonBar1.RootElement.AutoSizeMode = Telerik.WinControls.RadAutoSizeMode.WrapAroundChildren;
            this.radRibbonBar1.Size = new System.Drawing.Size(1186, 162);
            this.radRibbonBar1.TabIndex = 0;
            this.radRibbonBar1.Text = "VRageEditor";
            // 
            // ribbonTab1
            // 
            this.ribbonTab1.AccessibleDescription = "Editor";
            this.ribbonTab1.AccessibleName = "Editor";
            this.ribbonTab1.IsSelected = true;
            this.ribbonTab1.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radRibbonBarGroup1,
            this.windowsRibbonBarGroup,
            this.radRibbonBarGroup2});
            this.ribbonTab1.Name = "ribbonTab1";
            this.ribbonTab1.Text = "VRage tools";
            this.ribbonTab1.ZIndex = 99999;
            // 
            // radRibbonBarGroup1
            // 
            this.radRibbonBarGroup1.AccessibleDescription = "System";
            this.radRibbonBarGroup1.AccessibleName = "System";
            this.radRibbonBarGroup1.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.pluginsButton,
            this.settingsButton});
            this.radRibbonBarGroup1.Name = "radRibbonBarGroup1";
            this.radRibbonBarGroup1.Text = "System";
            // 
            // pluginsButton
            // 
            this.pluginsButton.AccessibleDescription = "Plugins";
            this.pluginsButton.AccessibleName = "Plugins";
            this.pluginsButton.Image = null;
            this.pluginsButton.Name = "pluginsButton";
            this.pluginsButton.Text = "Plugins";
            this.pluginsButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.pluginsButton.Click += new System.EventHandler(this.pluginsButton_Click);
            // 
            // settingsButton
            // 
            this.settingsButton.AccessibleDescription = "Settings";
            this.settingsButton.AccessibleName = "Settings";
            this.settingsButton.Image = null;
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.Text = "Settings";
            this.settingsButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // windowsRibbonBarGroup
            // 
            this.windowsRibbonBarGroup.AccessibleDescription = "Windows";
            this.windowsRibbonBarGroup.AccessibleName = "Windows";
            this.windowsRibbonBarGroup.AutoSize = true;
            this.windowsRibbonBarGroup.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radRibbonBarButtonGroup1});
            this.windowsRibbonBarGroup.Name = "windowsRibbonBarGroup";
            this.windowsRibbonBarGroup.Text = "Windows";
            // 
            // radRibbonBarButtonGroup1
            // 
            this.radRibbonBarButtonGroup1.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radCheckBoxElement1,
            this.radCheckBoxElement2});
            this.radRibbonBarButtonGroup1.Name = "radRibbonBarButtonGroup1";
            this.radRibbonBarButtonGroup1.Orientation = System.Windows.Forms.Orientation.Vertical;
            // 
            // radCheckBoxElement1
            // 
            this.radCheckBoxElement1.AccessibleDescription = "radCheckBoxElement1";
            this.radCheckBoxElement1.AccessibleName = "radCheckBoxElement1";
            this.radCheckBoxElement1.Checked = false;
            this.radCheckBoxElement1.Name = "radCheckBoxElement1";
            this.radCheckBoxElement1.ReadOnly = false;
            this.radCheckBoxElement1.Text = "radCheckBoxElement1";
            // 
            // radCheckBoxElement2
            // 
            this.radCheckBoxElement2.AccessibleDescription = "radCheckBoxElement2";
            this.radCheckBoxElement2.AccessibleName = "radCheckBoxElement2";
            this.radCheckBoxElement2.Checked = false;
            this.radCheckBoxElement2.Name = "radCheckBoxElement2";
            this.radCheckBoxElement2.ReadOnly = false;
            this.radCheckBoxElement2.Text = "radCheckBoxElement2";
            // 
            // radRibbonBarGroup2
            // 
            this.radRibbonBarGroup2.AccessibleDescription = "Themes";
            this.radRibbonBarGroup2.AccessibleName = "Themes";
            this.radRibbonBarGroup2.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radGalleryElement1});
            this.radRibbonBarGroup2.Name = "radRibbonBarGroup2";
            this.radRibbonBarGroup2.Text = "Themes";
            // 
            // radGalleryElement1
            // 
            this.radGalleryElement1.AccessibleDescription = "radGalleryElement1";
            this.radGalleryElement1.AccessibleName = "radGalleryElement1";
            this.radGalleryElement1.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.office2010BlackButton,
            this.office2010BlueButton,
            this.office2010SilverButton,
            this.controlDefaultButton,
            this.telerikButton});
            this.radGalleryElement1.Name = "radGalleryElement1";
            this.radGalleryElement1.Padding = new System.Windows.Forms.Padding(2, 2, 0, 0);
            this.radGalleryElement1.Text = "radGalleryElement1";
            // 
            // office2010BlackButton
            // 
            this.office2010BlackButton.AccessibleDescription = "Office2010Black";
            this.office2010BlackButton.AccessibleName = "Office2010Black";
            this.office2010BlackButton.DescriptionText = "";
            this.office2010BlackButton.Image = ((System.Drawing.Image)(resources.GetObject("office2010BlackButton.Image")));
            this.office2010BlackButton.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.office2010BlackButton.Name = "office2010BlackButton";
            this.office2010BlackButton.StretchHorizontally = false;
            this.office2010BlackButton.StretchVertically = false;
            this.office2010BlackButton.Text = "Office2010Black";
            this.office2010BlackButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.office2010BlackButton.Click += new System.EventHandler(this.OnThemeButtonClick);
            // 
            // office2010BlueButton
            // 
            this.office2010BlueButton.AccessibleDescription = "Office2010Blue";
            this.office2010BlueButton.AccessibleName = "Office2010Blue";
            this.office2010BlueButton.DescriptionText = "";
            this.office2010BlueButton.Image = ((System.Drawing.Image)(resources.GetObject("office2010BlueButton.Image")));
            this.office2010BlueButton.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.office2010BlueButton.Name = "office2010BlueButton";
            this.office2010BlueButton.StretchHorizontally = false;
            this.office2010BlueButton.StretchVertically = false;
            this.office2010BlueButton.Text = "Office2010Blue";
            this.office2010BlueButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.office2010BlueButton.Click += new System.EventHandler(this.OnThemeButtonClick);
            // 
            // office2010SilverButton
            // 
            this.office2010SilverButton.AccessibleDescription = "Office2010Silver";
            this.office2010SilverButton.AccessibleName = "Office2010Silver";
            this.office2010SilverButton.DescriptionText = "";
            this.office2010SilverButton.Image = ((System.Drawing.Image)(resources.GetObject("office2010SilverButton.Image")));
            this.office2010SilverButton.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.office2010SilverButton.Name = "office2010SilverButton";
            this.office2010SilverButton.StretchHorizontally = false;
            this.office2010SilverButton.StretchVertically = false;
            this.office2010SilverButton.Text = "Office2010Silver";
            this.office2010SilverButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.office2010SilverButton.Click += new System.EventHandler(this.OnThemeButtonClick);
            // 
            // controlDefaultButton
            // 
            this.controlDefaultButton.AccessibleDescription = "ControlDefault";
            this.controlDefaultButton.AccessibleName = "ControlDefault";
            this.controlDefaultButton.DescriptionText = "";
            this.controlDefaultButton.Image = ((System.Drawing.Image)(resources.GetObject("controlDefaultButton.Image")));
            this.controlDefaultButton.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.controlDefaultButton.Name = "controlDefaultButton";
            this.controlDefaultButton.StretchHorizontally = false;
            this.controlDefaultButton.StretchVertically = false;
            this.controlDefaultButton.Text = "ControlDefault";
            this.controlDefaultButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.controlDefaultButton.Click += new System.EventHandler(this.OnThemeButtonClick);
            // 
            // telerikButton
            // 
            this.telerikButton.AccessibleDescription = "TelerikMetro";
            this.telerikButton.AccessibleName = "TelerikMetro";
            this.telerikButton.DescriptionText = "";
            this.telerikButton.Image = ((System.Drawing.Image)(resources.GetObject("telerikButton.Image")));
            this.telerikButton.ImageAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.telerikButton.Name = "telerikButton";
            this.telerikButton.StretchHorizontally = false;
            this.telerikButton.StretchVertically = false;
            this.telerikButton.Text = "TelerikMetro";
            this.telerikButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.telerikButton.Click += new System.EventHandler(this.OnThemeButtonClick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.radDock1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 162);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1186, 612);
            this.panel1.TabIndex = 2;
            // 
            // radDock1
            // 
            this.radDock1.ActiveWindow = this.logWindow;
            this.radDock1.Controls.Add(this.documentContainer1);
            this.radDock1.Controls.Add(this.toolTabStrip1);
            this.radDock1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.radDock1.IsCleanUpTarget = true;
            this.radDock1.Location = new System.Drawing.Point(0, 0);
            this.radDock1.MainDocumentContainer = this.documentContainer1;
            this.radDock1.Name = "radDock1";
            this.radDock1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.radDock1.RootElement.MinSize = new System.Drawing.Size(0, 0);
            this.radDock1.Size = new System.Drawing.Size(1186, 612);
            this.radDock1.TabIndex = 0;
            this.radDock1.TabStop = false;
            this.radDock1.Text = "radDock1";
            this.radDock1.DockWindowClosing += new Telerik.WinControls.UI.Docking.DockWindowCancelEventHandler(this.radDock1_DockWindowClosing);
            // 
            // logWindow
            // 
            this.logWindow.Caption = null;
            this.logWindow.Controls.Add(this.logListView);
            this.logWindow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.logWindow.Location = new System.Drawing.Point(1, 24);
            this.logWindow.Name = "logWindow";
            this.logWindow.PreviousDockState = Telerik.WinControls.UI.Docking.DockState.Docked;
            this.logWindow.Size = new System.Drawing.Size(1174, 174);
            this.logWindow.Tag = "Always available";
            this.logWindow.Text = "Log";
            // 
            // logListView
            // 
            this.logListView.AllowEdit = false;
            this.logListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logListView.Location = new System.Drawing.Point(0, 0);
            this.logListView.Name = "logListView";
            this.logListView.Size = new System.Drawing.Size(1174, 174);
            this.logListView.TabIndex = 2;
            // 
            // documentContainer1
            // 
            this.documentContainer1.Name = "documentContainer1";
            this.documentContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.documentContainer1.RootElement.MinSize = new System.Drawing.Size(0, 0);
            this.documentContainer1.SizeInfo.SizeMode = Telerik.WinControls.UI.Docking.SplitPanelSizeMode.Fill;
            this.documentContainer1.TabIndex = 2;
            // 
            // toolTabStrip1
            // 
            this.toolTabStrip1.CanUpdateChildIndex = true;
            this.toolTabStrip1.Controls.Add(this.logWindow);
            this.toolTabStrip1.Location = new System.Drawing.Point(5, 407);
            this.toolTabStrip1.Name = "toolTabStrip1";
            this.toolTabStrip1.RootElement.MinSize = new System.Drawing.Size(0, 0);
            this.toolTabStrip1.SelectedIndex = 0;
            this.toolTabStrip1.Size = new System.Drawing.Size(1176, 200);
            this.toolTabStrip1.TabIndex = 1;
            this.toolTabStrip1.TabStop = false;
            // 
            // VRageEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1186, 774);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.radRibbonBar1);
            this.KeyPreview = true;
            this.Name = "VRageEditor";
            this.RootElement.ApplyShapeToControl = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VRageEditor";
            this.Activated += new System.EventHandler(this.VRageEditor_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VRageEditor_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.VRageEditor_FormClosed);
            this.Load += new System.EventHandler(this.VRageEditor_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnKeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.radRibbonBar1)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radDock1)).EndInit();
            this.radDock1.ResumeLayout(false);
            this.logWindow.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logListView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.documentContainer1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.toolTabStrip1)).EndInit();
            this.toolTabStrip1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private Telerik.WinControls.UI.RadRibbonBar radRibbonBar1;
        private System.Windows.Forms.Panel panel1;
        private Telerik.WinControls.UI.Docking.RadDock radDock1;
        private Telerik.WinControls.UI.Docking.DocumentContainer documentContainer1;
        private Telerik.WinControls.UI.RibbonTab ribbonTab1;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup1;
        private Telerik.WinControls.UI.RadButtonElement pluginsButton;
        private Telerik.WinControls.UI.RadRibbonBarGroup windowsRibbonBarGroup;
        private Telerik.WinControls.UI.RadRibbonBarButtonGroup radRibbonBarButtonGroup1;
        private Telerik.WinControls.UI.RadCheckBoxElement radCheckBoxElement1;
        private Telerik.WinControls.UI.RadCheckBoxElement radCheckBoxElement2;
        private Telerik.WinControls.UI.RadButtonElement settingsButton;
        private Telerik.WinControls.UI.RadRibbonBarGroup radRibbonBarGroup2;
        private Telerik.WinControls.UI.RadGalleryElement radGalleryElement1;
        private Telerik.WinControls.UI.RadGalleryItem office2010BlackButton;
        private Telerik.WinControls.UI.RadGalleryItem office2010BlueButton;
        private Telerik.WinControls.UI.RadGalleryItem office2010SilverButton;
        private Telerik.WinControls.UI.RadGalleryItem controlDefaultButton;
        private Telerik.WinControls.UI.RadGalleryItem telerikButton;
        private Telerik.WinControls.Themes.Office2010BlackTheme office2010BlackTheme1;
        private Telerik.WinControls.Themes.Office2010BlueTheme office2010BlueTheme1;
        private Telerik.WinControls.Themes.Office2010SilverTheme office2010SilverTheme1;
        private Telerik.WinControls.Themes.TelerikMetroTheme telerikMetroTheme1;
        private Telerik.WinControls.UI.Docking.ToolWindow logWindow;
        private Telerik.WinControls.UI.RadListView logListView;
        private Telerik.WinControls.UI.Docking.ToolTabStrip toolTabStrip1;
    }
}
