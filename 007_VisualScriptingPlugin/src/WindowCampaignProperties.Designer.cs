namespace VisualScriptingPlugin
{
    partial class WindowCampaignProperties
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Telerik.WinControls.UI.RadListDataItem radListDataItem1 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem2 = new Telerik.WinControls.UI.RadListDataItem();
            Telerik.WinControls.UI.RadListDataItem radListDataItem3 = new Telerik.WinControls.UI.RadListDataItem();
            this.m_tableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.m_nameLabel = new Telerik.WinControls.UI.RadLabel();
            this.m_imageLabel = new Telerik.WinControls.UI.RadLabel();
            this.m_multiplayerLabel = new Telerik.WinControls.UI.RadLabel();
            this.m_nameTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.m_imageSplitContainer = new System.Windows.Forms.SplitContainer();
            this.m_imagePathTextBox = new Telerik.WinControls.UI.RadTextBox();
            this.m_imagePathButton = new Telerik.WinControls.UI.RadButton();
            this.m_multiplayerCheckBox = new Telerik.WinControls.UI.RadCheckBox();
            this.m_difficultyLabel = new Telerik.WinControls.UI.RadLabel();
            this.m_localizationLabel = new Telerik.WinControls.UI.RadLabel();
            this.m_localizationTable = new System.Windows.Forms.TableLayoutPanel();
            this.m_addLocalizationPathButton = new Telerik.WinControls.UI.RadButton();
            this.m_menuLocalizationLabel = new Telerik.WinControls.UI.RadLabel();
            this.m_menuLocalizationButton = new Telerik.WinControls.UI.RadButton();
            this.m_difficultyComboBox = new Telerik.WinControls.UI.RadDropDownList();
            this.m_tableLayout.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_nameLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imageLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_multiplayerLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_nameTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imageSplitContainer)).BeginInit();
            this.m_imageSplitContainer.Panel1.SuspendLayout();
            this.m_imageSplitContainer.Panel2.SuspendLayout();
            this.m_imageSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_imagePathTextBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imagePathButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_multiplayerCheckBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_difficultyLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_localizationLabel)).BeginInit();
            this.m_localizationTable.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_addLocalizationPathButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_menuLocalizationLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_menuLocalizationButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_difficultyComboBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_tableLayout
            // 
            this.m_tableLayout.AutoScroll = true;
            this.m_tableLayout.ColumnCount = 2;
            this.m_tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tableLayout.Controls.Add(this.m_nameLabel, 0, 0);
            this.m_tableLayout.Controls.Add(this.m_imageLabel, 0, 2);
            this.m_tableLayout.Controls.Add(this.m_multiplayerLabel, 0, 3);
            this.m_tableLayout.Controls.Add(this.m_nameTextBox, 1, 0);
            this.m_tableLayout.Controls.Add(this.m_imageSplitContainer, 1, 2);
            this.m_tableLayout.Controls.Add(this.m_multiplayerCheckBox, 1, 3);
            this.m_tableLayout.Controls.Add(this.m_difficultyLabel, 0, 1);
            this.m_tableLayout.Controls.Add(this.m_localizationLabel, 0, 6);
            this.m_tableLayout.Controls.Add(this.m_localizationTable, 0, 7);
            this.m_tableLayout.Controls.Add(this.m_menuLocalizationLabel, 0, 5);
            this.m_tableLayout.Controls.Add(this.m_menuLocalizationButton, 1, 5);
            this.m_tableLayout.Controls.Add(this.m_difficultyComboBox, 1, 1);
            this.m_tableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_tableLayout.Location = new System.Drawing.Point(0, 0);
            this.m_tableLayout.Name = "m_tableLayout";
            this.m_tableLayout.RowCount = 8;
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.m_tableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 164F));
            this.m_tableLayout.Size = new System.Drawing.Size(391, 561);
            this.m_tableLayout.TabIndex = 0;
            // 
            // m_nameLabel
            // 
            this.m_nameLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_nameLabel.Location = new System.Drawing.Point(3, 3);
            this.m_nameLabel.Name = "m_nameLabel";
            this.m_nameLabel.Size = new System.Drawing.Size(97, 19);
            this.m_nameLabel.TabIndex = 0;
            this.m_nameLabel.Text = "Name:";
            this.m_nameLabel.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_imageLabel
            // 
            this.m_imageLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_imageLabel.Location = new System.Drawing.Point(3, 53);
            this.m_imageLabel.Name = "m_imageLabel";
            this.m_imageLabel.Size = new System.Drawing.Size(97, 19);
            this.m_imageLabel.TabIndex = 1;
            this.m_imageLabel.Text = "Image:";
            this.m_imageLabel.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_multiplayerLabel
            // 
            this.m_multiplayerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_multiplayerLabel.Location = new System.Drawing.Point(3, 78);
            this.m_multiplayerLabel.Name = "m_multiplayerLabel";
            this.m_multiplayerLabel.Size = new System.Drawing.Size(97, 19);
            this.m_multiplayerLabel.TabIndex = 2;
            this.m_multiplayerLabel.Text = "Multiplayer";
            this.m_multiplayerLabel.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_nameTextBox
            // 
            this.m_nameTextBox.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.m_nameTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_nameTextBox.Location = new System.Drawing.Point(106, 3);
            this.m_nameTextBox.Name = "m_nameTextBox";
            this.m_nameTextBox.ReadOnly = true;
            this.m_nameTextBox.Size = new System.Drawing.Size(282, 19);
            this.m_nameTextBox.TabIndex = 4;
            this.m_nameTextBox.TextChanged += new System.EventHandler(this.m_nameTextBox_TextChanged);
            // 
            // m_imageSplitContainer
            // 
            this.m_imageSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_imageSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.m_imageSplitContainer.IsSplitterFixed = true;
            this.m_imageSplitContainer.Location = new System.Drawing.Point(106, 53);
            this.m_imageSplitContainer.Name = "m_imageSplitContainer";
            // 
            // m_imageSplitContainer.Panel1
            // 
            this.m_imageSplitContainer.Panel1.Controls.Add(this.m_imagePathTextBox);
            // 
            // m_imageSplitContainer.Panel2
            // 
            this.m_imageSplitContainer.Panel2.Controls.Add(this.m_imagePathButton);
            this.m_imageSplitContainer.Size = new System.Drawing.Size(282, 19);
            this.m_imageSplitContainer.SplitterDistance = 245;
            this.m_imageSplitContainer.TabIndex = 5;
            // 
            // m_imagePathTextBox
            // 
            this.m_imagePathTextBox.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.m_imagePathTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_imagePathTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.m_imagePathTextBox.Location = new System.Drawing.Point(0, 0);
            this.m_imagePathTextBox.Name = "m_imagePathTextBox";
            this.m_imagePathTextBox.Size = new System.Drawing.Size(245, 20);
            this.m_imagePathTextBox.TabIndex = 0;
            // 
            // m_imagePathButton
            // 
            this.m_imagePathButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_imagePathButton.Location = new System.Drawing.Point(0, 0);
            this.m_imagePathButton.Name = "m_imagePathButton";
            this.m_imagePathButton.Size = new System.Drawing.Size(33, 19);
            this.m_imagePathButton.TabIndex = 0;
            this.m_imagePathButton.Text = "...";
            this.m_imagePathButton.Click += new System.EventHandler(this.m_imagePathButton_Click);
            // 
            // m_multiplayerCheckBox
            // 
            this.m_multiplayerCheckBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_multiplayerCheckBox.Location = new System.Drawing.Point(106, 78);
            this.m_multiplayerCheckBox.Name = "m_multiplayerCheckBox";
            this.m_multiplayerCheckBox.Size = new System.Drawing.Size(282, 19);
            this.m_multiplayerCheckBox.TabIndex = 6;
            this.m_multiplayerCheckBox.CheckStateChanged += new System.EventHandler(this.m_multiplayerCheckBox_CheckStateChanged);
            // 
            // m_difficultyLabel
            // 
            this.m_difficultyLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.m_difficultyLabel.Location = new System.Drawing.Point(3, 28);
            this.m_difficultyLabel.Name = "m_difficultyLabel";
            this.m_difficultyLabel.Size = new System.Drawing.Size(50, 18);
            this.m_difficultyLabel.TabIndex = 8;
            this.m_difficultyLabel.Text = "Difficulty:";
            // 
            // m_localizationLabel
            // 
            this.m_tableLayout.SetColumnSpan(this.m_localizationLabel, 2);
            this.m_localizationLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_localizationLabel.Location = new System.Drawing.Point(3, 130);
            this.m_localizationLabel.Name = "m_localizationLabel";
            this.m_localizationLabel.Size = new System.Drawing.Size(65, 21);
            this.m_localizationLabel.TabIndex = 10;
            this.m_localizationLabel.Text = "Localization";
            this.m_localizationLabel.TextAlignment = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // m_localizationTable
            // 
            this.m_localizationTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_localizationTable.ColumnCount = 2;
            this.m_tableLayout.SetColumnSpan(this.m_localizationTable, 2);
            this.m_localizationTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_localizationTable.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_localizationTable.Controls.Add(this.m_addLocalizationPathButton, 0, 0);
            this.m_localizationTable.Location = new System.Drawing.Point(3, 157);
            this.m_localizationTable.Name = "m_localizationTable";
            this.m_localizationTable.RowCount = 2;
            this.m_localizationTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.m_localizationTable.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.m_localizationTable.Size = new System.Drawing.Size(385, 401);
            this.m_localizationTable.TabIndex = 11;
            // 
            // m_addLocalizationPathButton
            // 
            this.m_localizationTable.SetColumnSpan(this.m_addLocalizationPathButton, 2);
            this.m_addLocalizationPathButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_addLocalizationPathButton.Location = new System.Drawing.Point(3, 3);
            this.m_addLocalizationPathButton.Name = "m_addLocalizationPathButton";
            this.m_addLocalizationPathButton.Size = new System.Drawing.Size(379, 24);
            this.m_addLocalizationPathButton.TabIndex = 0;
            this.m_addLocalizationPathButton.Text = "Add path";
            this.m_addLocalizationPathButton.Click += new System.EventHandler(this.m_addLocalizationPathButton_Click);
            // 
            // m_menuLocalizationLabel
            // 
            this.m_menuLocalizationLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_menuLocalizationLabel.Location = new System.Drawing.Point(3, 103);
            this.m_menuLocalizationLabel.Name = "m_menuLocalizationLabel";
            this.m_menuLocalizationLabel.Size = new System.Drawing.Size(97, 21);
            this.m_menuLocalizationLabel.TabIndex = 12;
            this.m_menuLocalizationLabel.Text = "Menu Localization";
            this.m_menuLocalizationLabel.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_menuLocalizationButton
            // 
            this.m_menuLocalizationButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_menuLocalizationButton.Location = new System.Drawing.Point(106, 103);
            this.m_menuLocalizationButton.Name = "m_menuLocalizationButton";
            this.m_menuLocalizationButton.Size = new System.Drawing.Size(282, 21);
            this.m_menuLocalizationButton.TabIndex = 13;
            this.m_menuLocalizationButton.Text = "...";
            this.m_menuLocalizationButton.Click += new System.EventHandler(this.m_menuLocalizationButton_Click);
            // 
            // m_difficultyComboBox
            // 
            this.m_difficultyComboBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_difficultyComboBox.DropDownStyle = Telerik.WinControls.RadDropDownStyle.DropDownList;
            radListDataItem1.Text = "Easy";
            radListDataItem2.Text = "Normal";
            radListDataItem3.Text = "Hard";
            this.m_difficultyComboBox.Items.Add(radListDataItem1);
            this.m_difficultyComboBox.Items.Add(radListDataItem2);
            this.m_difficultyComboBox.Items.Add(radListDataItem3);
            this.m_difficultyComboBox.Location = new System.Drawing.Point(106, 28);
            this.m_difficultyComboBox.Name = "m_difficultyComboBox";
            this.m_difficultyComboBox.Size = new System.Drawing.Size(282, 20);
            this.m_difficultyComboBox.TabIndex = 14;
            this.m_difficultyComboBox.SelectedIndexChanged += this.m_difficultyComboBox_SelectedIndexChanged;
            // 
            // WindowCampaignProperties
            // 
            this.Controls.Add(this.m_tableLayout);
            this.Name = "WindowCampaignProperties";
            this.Size = new System.Drawing.Size(391, 561);
            this.m_tableLayout.ResumeLayout(false);
            this.m_tableLayout.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_nameLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imageLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_multiplayerLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_nameTextBox)).EndInit();
            this.m_imageSplitContainer.Panel1.ResumeLayout(false);
            this.m_imageSplitContainer.Panel1.PerformLayout();
            this.m_imageSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_imageSplitContainer)).EndInit();
            this.m_imageSplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_imagePathTextBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_imagePathButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_multiplayerCheckBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_difficultyLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_localizationLabel)).EndInit();
            this.m_localizationTable.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_addLocalizationPathButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_menuLocalizationLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_menuLocalizationButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_difficultyComboBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel m_tableLayout;
        private Telerik.WinControls.UI.RadLabel m_nameLabel;
        private Telerik.WinControls.UI.RadLabel m_imageLabel;
        private Telerik.WinControls.UI.RadLabel m_multiplayerLabel;
        private Telerik.WinControls.UI.RadTextBox m_nameTextBox;
        private System.Windows.Forms.SplitContainer m_imageSplitContainer;
        private Telerik.WinControls.UI.RadTextBox m_imagePathTextBox;
        private Telerik.WinControls.UI.RadButton m_imagePathButton;
        private Telerik.WinControls.UI.RadCheckBox m_multiplayerCheckBox;
        private Telerik.WinControls.UI.RadLabel m_difficultyLabel;
        private Telerik.WinControls.UI.RadLabel m_localizationLabel;
        private System.Windows.Forms.TableLayoutPanel m_localizationTable;
        private Telerik.WinControls.UI.RadButton m_addLocalizationPathButton;
        private Telerik.WinControls.UI.RadLabel m_menuLocalizationLabel;
        private Telerik.WinControls.UI.RadButton m_menuLocalizationButton;
        private Telerik.WinControls.UI.RadDropDownList m_difficultyComboBox;
    }
}
