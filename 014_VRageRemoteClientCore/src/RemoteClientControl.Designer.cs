namespace VRage.RemoteClient.Core
{
    partial class RemoteClientControl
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
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea3 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend2 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series3 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series4 = new System.Windows.Forms.DataVisualization.Charting.Series();
            this.tbKey = new System.Windows.Forms.TextBox();
            this.tbResult = new System.Windows.Forms.TextBox();
            this.tbRemoteUrl = new System.Windows.Forms.TextBox();
            this.btnRemoveEntity = new System.Windows.Forms.Button();
            this.btnStopEntity = new System.Windows.Forms.Button();
            this.btnDepowerGrid = new System.Windows.Forms.Button();
            this.gbChat = new System.Windows.Forms.GroupBox();
            this.btnSendChatMessage = new System.Windows.Forms.Button();
            this.tbChatMessage = new System.Windows.Forms.TextBox();
            this.tbChat = new System.Windows.Forms.TextBox();
            this.tbPlayerManagement = new System.Windows.Forms.TabControl();
            this.tpOnline = new System.Windows.Forms.TabPage();
            this.lbPlayers = new System.Windows.Forms.DataGridView();
            this.Player = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Rank = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FactionName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.FactionTag = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.playersSource = new System.Windows.Forms.BindingSource(this.components);
            this.btnKickPlayer = new System.Windows.Forms.Button();
            this.btnDemotePlayer = new System.Windows.Forms.Button();
            this.btnBanPlayer = new System.Windows.Forms.Button();
            this.btnPromotePlayer = new System.Windows.Forms.Button();
            this.tpBanned = new System.Windows.Forms.TabPage();
            this.btnUnBan = new System.Windows.Forms.Button();
            this.lbBannedPlayers = new System.Windows.Forms.ListBox();
            this.tpKicked = new System.Windows.Forms.TabPage();
            this.btnRemoveFromKickedList = new System.Windows.Forms.Button();
            this.lbKickedPlayers = new System.Windows.Forms.ListBox();
            this.gbConnection = new System.Windows.Forms.GroupBox();
            this.chkAutoReconnect = new System.Windows.Forms.CheckBox();
            this.btnDisconnect = new System.Windows.Forms.Button();
            this.btnConnect = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.numPort = new System.Windows.Forms.NumericUpDown();
            this.btnCancelReconnect = new System.Windows.Forms.Button();
            this.tabRemoteClient = new System.Windows.Forms.TabControl();
            this.tpMonitoring = new System.Windows.Forms.TabPage();
            this.tabGraphs = new System.Windows.Forms.TabControl();
            this.tpHealth = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.numRefreshTime = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.numResetGraph = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.chartHealth = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.tpGameplay = new System.Windows.Forms.TabPage();
            this.chartGameplay = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tbSpaceMaster = new System.Windows.Forms.TabControl();
            this.tpPlayers = new System.Windows.Forms.TabPage();
            this.tpGrids = new System.Windows.Forms.TabPage();
            this.lblMaxPages = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtSearchGrid = new System.Windows.Forms.TextBox();
            this.numPageNumber = new System.Windows.Forms.NumericUpDown();
            this.gvGrids = new System.Windows.Forms.DataGridView();
            this.gridsSource = new System.Windows.Forms.BindingSource(this.components);
            this.btnPowerUp = new System.Windows.Forms.Button();
            this.tpCharacters = new System.Windows.Forms.TabPage();
            this.btnStopCharacter = new System.Windows.Forms.Button();
            this.gvCharacters = new System.Windows.Forms.DataGridView();
            this.charactersSource = new System.Windows.Forms.BindingSource(this.components);
            this.tpFloatingObjects = new System.Windows.Forms.TabPage();
            this.btnStopFloatingObject = new System.Windows.Forms.Button();
            this.btnRemoveFloatingObject = new System.Windows.Forms.Button();
            this.gvFloatingObjects = new System.Windows.Forms.DataGridView();
            this.floatingObjectsSource = new System.Windows.Forms.BindingSource(this.components);
            this.tpPlanets = new System.Windows.Forms.TabPage();
            this.btnRemovePlanet = new System.Windows.Forms.Button();
            this.gvPlanets = new System.Windows.Forms.DataGridView();
            this.planetsSource = new System.Windows.Forms.BindingSource(this.components);
            this.tpAsteroids = new System.Windows.Forms.TabPage();
            this.btnRemoveAsteroid = new System.Windows.Forms.Button();
            this.gvAsteroids = new System.Windows.Forms.DataGridView();
            this.asteroidsSource = new System.Windows.Forms.BindingSource(this.components);
            this.tpCheaters = new System.Windows.Forms.TabPage();
            this.gvCheaters = new System.Windows.Forms.DataGridView();
            this.cheatersBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.tpLog = new System.Windows.Forms.TabPage();
            this.timerAlive = new System.Windows.Forms.Timer(this.components);
            this.timerDataUpdate = new System.Windows.Forms.Timer(this.components);
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.pbConnecting = new System.Windows.Forms.ToolStripProgressBar();
            this.lblServerInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.timerReconnect = new System.Windows.Forms.Timer(this.components);
            this.gbChat.SuspendLayout();
            this.tbPlayerManagement.SuspendLayout();
            this.tpOnline.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lbPlayers)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.playersSource)).BeginInit();
            this.tpBanned.SuspendLayout();
            this.tpKicked.SuspendLayout();
            this.gbConnection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
            this.tabRemoteClient.SuspendLayout();
            this.tpMonitoring.SuspendLayout();
            this.tabGraphs.SuspendLayout();
            this.tpHealth.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRefreshTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numResetGraph)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chartHealth)).BeginInit();
            this.tpGameplay.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartGameplay)).BeginInit();
            this.tabPage1.SuspendLayout();
            this.tbSpaceMaster.SuspendLayout();
            this.tpPlayers.SuspendLayout();
            this.tpGrids.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPageNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvGrids)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridsSource)).BeginInit();
            this.tpCharacters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvCharacters)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.charactersSource)).BeginInit();
            this.tpFloatingObjects.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvFloatingObjects)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.floatingObjectsSource)).BeginInit();
            this.tpPlanets.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvPlanets)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.planetsSource)).BeginInit();
            this.tpAsteroids.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvAsteroids)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.asteroidsSource)).BeginInit();
            this.tpCheaters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvCheaters)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cheatersBindingSource)).BeginInit();
            this.tpLog.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // tbKey
            // 
            this.tbKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tbKey.Location = new System.Drawing.Point(716, 21);
            this.tbKey.Name = "tbKey";
            this.tbKey.Size = new System.Drawing.Size(67, 20);
            this.tbKey.TabIndex = 3;
            this.tbKey.Visible = false;
            // 
            // tbResult
            // 
            this.tbResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbResult.Location = new System.Drawing.Point(3, 3);
            this.tbResult.Multiline = true;
            this.tbResult.Name = "tbResult";
            this.tbResult.ReadOnly = true;
            this.tbResult.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbResult.Size = new System.Drawing.Size(775, 503);
            this.tbResult.TabIndex = 2;
            // 
            // tbRemoteUrl
            // 
            this.tbRemoteUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tbRemoteUrl.Location = new System.Drawing.Point(716, 19);
            this.tbRemoteUrl.Name = "tbRemoteUrl";
            this.tbRemoteUrl.Size = new System.Drawing.Size(67, 20);
            this.tbRemoteUrl.TabIndex = 1;
            this.tbRemoteUrl.Text = "http://localhost";
            this.tbRemoteUrl.Visible = false;
            this.tbRemoteUrl.Validating += new System.ComponentModel.CancelEventHandler(this.tbRemoteUrl_Validating);
            // 
            // btnRemoveEntity
            // 
            this.btnRemoveEntity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemoveEntity.Location = new System.Drawing.Point(176, 445);
            this.btnRemoveEntity.Name = "btnRemoveEntity";
            this.btnRemoveEntity.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveEntity.TabIndex = 4;
            this.btnRemoveEntity.Text = "Remove";
            this.btnRemoveEntity.UseVisualStyleBackColor = true;
            this.btnRemoveEntity.Click += new System.EventHandler(this.btnRemoveEntity_Click);
            // 
            // btnStopEntity
            // 
            this.btnStopEntity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnStopEntity.Location = new System.Drawing.Point(257, 445);
            this.btnStopEntity.Name = "btnStopEntity";
            this.btnStopEntity.Size = new System.Drawing.Size(65, 23);
            this.btnStopEntity.TabIndex = 5;
            this.btnStopEntity.Text = "Stop";
            this.btnStopEntity.UseVisualStyleBackColor = true;
            this.btnStopEntity.Click += new System.EventHandler(this.btnStopEntity_Click);
            // 
            // btnDepowerGrid
            // 
            this.btnDepowerGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDepowerGrid.Location = new System.Drawing.Point(84, 445);
            this.btnDepowerGrid.Name = "btnDepowerGrid";
            this.btnDepowerGrid.Size = new System.Drawing.Size(86, 23);
            this.btnDepowerGrid.TabIndex = 3;
            this.btnDepowerGrid.Text = "Power Down";
            this.btnDepowerGrid.UseVisualStyleBackColor = true;
            this.btnDepowerGrid.Click += new System.EventHandler(this.btnDepowerGrid_Click);
            // 
            // gbChat
            // 
            this.gbChat.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gbChat.Controls.Add(this.btnSendChatMessage);
            this.gbChat.Controls.Add(this.tbChatMessage);
            this.gbChat.Controls.Add(this.tbChat);
            this.gbChat.Location = new System.Drawing.Point(6, 6);
            this.gbChat.Name = "gbChat";
            this.gbChat.Size = new System.Drawing.Size(383, 459);
            this.gbChat.TabIndex = 0;
            this.gbChat.TabStop = false;
            this.gbChat.Text = "Chat";
            // 
            // btnSendChatMessage
            // 
            this.btnSendChatMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSendChatMessage.Location = new System.Drawing.Point(302, 432);
            this.btnSendChatMessage.Name = "btnSendChatMessage";
            this.btnSendChatMessage.Size = new System.Drawing.Size(75, 23);
            this.btnSendChatMessage.TabIndex = 2;
            this.btnSendChatMessage.Text = "Send";
            this.btnSendChatMessage.UseVisualStyleBackColor = true;
            this.btnSendChatMessage.Click += new System.EventHandler(this.btnSendChatMessage_Click);
            // 
            // tbChatMessage
            // 
            this.tbChatMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbChatMessage.Location = new System.Drawing.Point(6, 433);
            this.tbChatMessage.MaxLength = 2048;
            this.tbChatMessage.Name = "tbChatMessage";
            this.tbChatMessage.Size = new System.Drawing.Size(290, 20);
            this.tbChatMessage.TabIndex = 1;
            this.tbChatMessage.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbChatMessage_KeyDown);
            // 
            // tbChat
            // 
            this.tbChat.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbChat.Location = new System.Drawing.Point(6, 19);
            this.tbChat.MaxLength = 0;
            this.tbChat.Multiline = true;
            this.tbChat.Name = "tbChat";
            this.tbChat.ReadOnly = true;
            this.tbChat.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbChat.Size = new System.Drawing.Size(371, 408);
            this.tbChat.TabIndex = 0;
            // 
            // tbPlayerManagement
            // 
            this.tbPlayerManagement.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbPlayerManagement.Controls.Add(this.tpOnline);
            this.tbPlayerManagement.Controls.Add(this.tpBanned);
            this.tbPlayerManagement.Controls.Add(this.tpKicked);
            this.tbPlayerManagement.Location = new System.Drawing.Point(395, 6);
            this.tbPlayerManagement.Name = "tbPlayerManagement";
            this.tbPlayerManagement.SelectedIndex = 0;
            this.tbPlayerManagement.Size = new System.Drawing.Size(360, 459);
            this.tbPlayerManagement.TabIndex = 1;
            // 
            // tpOnline
            // 
            this.tpOnline.Controls.Add(this.lbPlayers);
            this.tpOnline.Controls.Add(this.btnKickPlayer);
            this.tpOnline.Controls.Add(this.btnDemotePlayer);
            this.tpOnline.Controls.Add(this.btnBanPlayer);
            this.tpOnline.Controls.Add(this.btnPromotePlayer);
            this.tpOnline.Location = new System.Drawing.Point(4, 22);
            this.tpOnline.Name = "tpOnline";
            this.tpOnline.Padding = new System.Windows.Forms.Padding(3);
            this.tpOnline.Size = new System.Drawing.Size(352, 433);
            this.tpOnline.TabIndex = 0;
            this.tpOnline.Text = "Online";
            this.tpOnline.UseVisualStyleBackColor = true;
            // 
            // lbPlayers
            // 
            this.lbPlayers.AllowUserToAddRows = false;
            this.lbPlayers.AllowUserToDeleteRows = false;
            this.lbPlayers.AllowUserToResizeRows = false;
            this.lbPlayers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbPlayers.AutoGenerateColumns = false;
            this.lbPlayers.BackgroundColor = System.Drawing.SystemColors.Control;
            this.lbPlayers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.lbPlayers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Player,
            this.Rank,
            this.FactionName,
            this.FactionTag});
            this.lbPlayers.DataSource = this.playersSource;
            this.lbPlayers.Location = new System.Drawing.Point(6, 6);
            this.lbPlayers.MultiSelect = false;
            this.lbPlayers.Name = "lbPlayers";
            this.lbPlayers.ReadOnly = true;
            this.lbPlayers.RowHeadersVisible = false;
            this.lbPlayers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.lbPlayers.Size = new System.Drawing.Size(340, 392);
            this.lbPlayers.TabIndex = 0;
            // 
            // Player
            // 
            this.Player.DataPropertyName = "DisplayName";
            this.Player.HeaderText = "Name";
            this.Player.Name = "Player";
            this.Player.ReadOnly = true;
            // 
            // Rank
            // 
            this.Rank.DataPropertyName = "Rank";
            this.Rank.HeaderText = "Rank";
            this.Rank.Name = "Rank";
            this.Rank.ReadOnly = true;
            this.Rank.Width = 40;
            // 
            // FactionName
            // 
            this.FactionName.DataPropertyName = "FactionName";
            this.FactionName.HeaderText = "Faction";
            this.FactionName.Name = "FactionName";
            this.FactionName.ReadOnly = true;
            // 
            // FactionTag
            // 
            this.FactionTag.DataPropertyName = "FactionTag";
            this.FactionTag.HeaderText = "Faction Tag";
            this.FactionTag.Name = "FactionTag";
            this.FactionTag.ReadOnly = true;
            // 
            // btnKickPlayer
            // 
            this.btnKickPlayer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnKickPlayer.Location = new System.Drawing.Point(224, 404);
            this.btnKickPlayer.Name = "btnKickPlayer";
            this.btnKickPlayer.Size = new System.Drawing.Size(64, 23);
            this.btnKickPlayer.TabIndex = 4;
            this.btnKickPlayer.Text = "Kick";
            this.btnKickPlayer.UseVisualStyleBackColor = true;
            this.btnKickPlayer.Click += new System.EventHandler(this.btnKickPlayer_Click);
            // 
            // btnDemotePlayer
            // 
            this.btnDemotePlayer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDemotePlayer.Location = new System.Drawing.Point(80, 404);
            this.btnDemotePlayer.Name = "btnDemotePlayer";
            this.btnDemotePlayer.Size = new System.Drawing.Size(64, 23);
            this.btnDemotePlayer.TabIndex = 2;
            this.btnDemotePlayer.Text = "Demote";
            this.btnDemotePlayer.UseVisualStyleBackColor = true;
            this.btnDemotePlayer.Click += new System.EventHandler(this.btnDemotePlayer_Click);
            // 
            // btnBanPlayer
            // 
            this.btnBanPlayer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnBanPlayer.Location = new System.Drawing.Point(150, 404);
            this.btnBanPlayer.Name = "btnBanPlayer";
            this.btnBanPlayer.Size = new System.Drawing.Size(68, 23);
            this.btnBanPlayer.TabIndex = 3;
            this.btnBanPlayer.Text = "Ban";
            this.btnBanPlayer.UseVisualStyleBackColor = true;
            this.btnBanPlayer.Click += new System.EventHandler(this.btnBanPlayer_Click);
            // 
            // btnPromotePlayer
            // 
            this.btnPromotePlayer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnPromotePlayer.Location = new System.Drawing.Point(6, 404);
            this.btnPromotePlayer.Name = "btnPromotePlayer";
            this.btnPromotePlayer.Size = new System.Drawing.Size(68, 23);
            this.btnPromotePlayer.TabIndex = 1;
            this.btnPromotePlayer.Text = "Promote";
            this.btnPromotePlayer.UseVisualStyleBackColor = true;
            this.btnPromotePlayer.Click += new System.EventHandler(this.btnPromotePlayer_Click);
            // 
            // tpBanned
            // 
            this.tpBanned.Controls.Add(this.btnUnBan);
            this.tpBanned.Controls.Add(this.lbBannedPlayers);
            this.tpBanned.Location = new System.Drawing.Point(4, 22);
            this.tpBanned.Name = "tpBanned";
            this.tpBanned.Padding = new System.Windows.Forms.Padding(3);
            this.tpBanned.Size = new System.Drawing.Size(352, 433);
            this.tpBanned.TabIndex = 1;
            this.tpBanned.Text = "Banned";
            this.tpBanned.UseVisualStyleBackColor = true;
            // 
            // btnUnBan
            // 
            this.btnUnBan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnUnBan.Location = new System.Drawing.Point(6, 399);
            this.btnUnBan.Name = "btnUnBan";
            this.btnUnBan.Size = new System.Drawing.Size(138, 23);
            this.btnUnBan.TabIndex = 1;
            this.btnUnBan.Text = "Remove From List";
            this.btnUnBan.UseVisualStyleBackColor = true;
            this.btnUnBan.Click += new System.EventHandler(this.btnUnBan_Click);
            // 
            // lbBannedPlayers
            // 
            this.lbBannedPlayers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbBannedPlayers.FormattingEnabled = true;
            this.lbBannedPlayers.Location = new System.Drawing.Point(6, 6);
            this.lbBannedPlayers.Name = "lbBannedPlayers";
            this.lbBannedPlayers.Size = new System.Drawing.Size(340, 368);
            this.lbBannedPlayers.TabIndex = 0;
            // 
            // tpKicked
            // 
            this.tpKicked.Controls.Add(this.btnRemoveFromKickedList);
            this.tpKicked.Controls.Add(this.lbKickedPlayers);
            this.tpKicked.Location = new System.Drawing.Point(4, 22);
            this.tpKicked.Name = "tpKicked";
            this.tpKicked.Size = new System.Drawing.Size(352, 433);
            this.tpKicked.TabIndex = 2;
            this.tpKicked.Text = "Kicked";
            this.tpKicked.UseVisualStyleBackColor = true;
            // 
            // btnRemoveFromKickedList
            // 
            this.btnRemoveFromKickedList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemoveFromKickedList.Location = new System.Drawing.Point(6, 399);
            this.btnRemoveFromKickedList.Name = "btnRemoveFromKickedList";
            this.btnRemoveFromKickedList.Size = new System.Drawing.Size(138, 23);
            this.btnRemoveFromKickedList.TabIndex = 1;
            this.btnRemoveFromKickedList.Text = "Remove From List";
            this.btnRemoveFromKickedList.UseVisualStyleBackColor = true;
            this.btnRemoveFromKickedList.Click += new System.EventHandler(this.btnRemoveFromKickedList_Click);
            // 
            // lbKickedPlayers
            // 
            this.lbKickedPlayers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbKickedPlayers.FormattingEnabled = true;
            this.lbKickedPlayers.Location = new System.Drawing.Point(6, 6);
            this.lbKickedPlayers.Name = "lbKickedPlayers";
            this.lbKickedPlayers.Size = new System.Drawing.Size(340, 368);
            this.lbKickedPlayers.TabIndex = 0;
            // 
            // gbConnection
            // 
            this.gbConnection.Controls.Add(this.chkAutoReconnect);
            this.gbConnection.Controls.Add(this.btnDisconnect);
            this.gbConnection.Controls.Add(this.btnConnect);
            this.gbConnection.Controls.Add(this.tbRemoteUrl);
            this.gbConnection.Controls.Add(this.label3);
            this.gbConnection.Controls.Add(this.tbKey);
            this.gbConnection.Controls.Add(this.label2);
            this.gbConnection.Controls.Add(this.label1);
            this.gbConnection.Controls.Add(this.numPort);
            this.gbConnection.Controls.Add(this.btnCancelReconnect);
            this.gbConnection.Dock = System.Windows.Forms.DockStyle.Top;
            this.gbConnection.Location = new System.Drawing.Point(0, 0);
            this.gbConnection.Name = "gbConnection";
            this.gbConnection.Size = new System.Drawing.Size(789, 50);
            this.gbConnection.TabIndex = 0;
            this.gbConnection.TabStop = false;
            this.gbConnection.Text = "Connection";
            // 
            // chkAutoReconnect
            // 
            this.chkAutoReconnect.AutoSize = true;
            this.chkAutoReconnect.Checked = true;
            this.chkAutoReconnect.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAutoReconnect.Location = new System.Drawing.Point(226, 23);
            this.chkAutoReconnect.Name = "chkAutoReconnect";
            this.chkAutoReconnect.Size = new System.Drawing.Size(104, 17);
            this.chkAutoReconnect.TabIndex = 2;
            this.chkAutoReconnect.Text = "Auto Reconnect";
            this.chkAutoReconnect.UseVisualStyleBackColor = true;
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Image = global::VRage.RemoteClient.Core.Properties.Resources.Disconnect_16x;
            this.btnDisconnect.Location = new System.Drawing.Point(116, 19);
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(104, 23);
            this.btnDisconnect.TabIndex = 1;
            this.btnDisconnect.Text = "Disconnect";
            this.btnDisconnect.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnDisconnect.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnDisconnect.UseVisualStyleBackColor = true;
            this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
            // 
            // btnConnect
            // 
            this.btnConnect.Image = global::VRage.RemoteClient.Core.Properties.Resources.Connect_16x;
            this.btnConnect.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnConnect.Location = new System.Drawing.Point(6, 19);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(104, 22);
            this.btnConnect.TabIndex = 0;
            this.btnConnect.Text = "Connect";
            this.btnConnect.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(638, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(69, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "Security Key:";
            this.label3.Visible = false;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(649, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Port:";
            this.label2.Visible = false;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(638, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Remote URL:";
            this.label1.Visible = false;
            // 
            // numPort
            // 
            this.numPort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numPort.Location = new System.Drawing.Point(713, 22);
            this.numPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numPort.Name = "numPort";
            this.numPort.Size = new System.Drawing.Size(69, 20);
            this.numPort.TabIndex = 2;
            this.numPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numPort.Value = new decimal(new int[] {
            8080,
            0,
            0,
            0});
            this.numPort.Visible = false;
            // 
            // btnCancelReconnect
            // 
            this.btnCancelReconnect.Image = global::VRage.RemoteClient.Core.Properties.Resources.Stop_16x;
            this.btnCancelReconnect.Location = new System.Drawing.Point(6, 19);
            this.btnCancelReconnect.Name = "btnCancelReconnect";
            this.btnCancelReconnect.Size = new System.Drawing.Size(104, 23);
            this.btnCancelReconnect.TabIndex = 14;
            this.btnCancelReconnect.Text = "Cancel";
            this.btnCancelReconnect.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnCancelReconnect.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnCancelReconnect.UseVisualStyleBackColor = true;
            this.btnCancelReconnect.Visible = false;
            this.btnCancelReconnect.Click += new System.EventHandler(this.btnCancelReconnect_Click);
            // 
            // tabRemoteClient
            // 
            this.tabRemoteClient.Controls.Add(this.tpMonitoring);
            this.tabRemoteClient.Controls.Add(this.tabPage1);
            this.tabRemoteClient.Controls.Add(this.tpLog);
            this.tabRemoteClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabRemoteClient.Location = new System.Drawing.Point(0, 72);
            this.tabRemoteClient.Name = "tabRemoteClient";
            this.tabRemoteClient.SelectedIndex = 0;
            this.tabRemoteClient.Size = new System.Drawing.Size(789, 535);
            this.tabRemoteClient.TabIndex = 1;
            // 
            // tpMonitoring
            // 
            this.tpMonitoring.Controls.Add(this.tabGraphs);
            this.tpMonitoring.Location = new System.Drawing.Point(4, 22);
            this.tpMonitoring.Name = "tpMonitoring";
            this.tpMonitoring.Size = new System.Drawing.Size(781, 509);
            this.tpMonitoring.TabIndex = 2;
            this.tpMonitoring.Text = "Monitoring";
            this.tpMonitoring.UseVisualStyleBackColor = true;
            // 
            // tabGraphs
            // 
            this.tabGraphs.Alignment = System.Windows.Forms.TabAlignment.Bottom;
            this.tabGraphs.Controls.Add(this.tpHealth);
            this.tabGraphs.Controls.Add(this.tpGameplay);
            this.tabGraphs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabGraphs.Location = new System.Drawing.Point(0, 0);
            this.tabGraphs.Name = "tabGraphs";
            this.tabGraphs.SelectedIndex = 0;
            this.tabGraphs.Size = new System.Drawing.Size(781, 509);
            this.tabGraphs.TabIndex = 1;
            // 
            // tpHealth
            // 
            this.tpHealth.Controls.Add(this.groupBox1);
            this.tpHealth.Controls.Add(this.chartHealth);
            this.tpHealth.Location = new System.Drawing.Point(4, 4);
            this.tpHealth.Name = "tpHealth";
            this.tpHealth.Padding = new System.Windows.Forms.Padding(3);
            this.tpHealth.Size = new System.Drawing.Size(773, 483);
            this.tpHealth.TabIndex = 0;
            this.tpHealth.Text = "Health";
            this.tpHealth.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.numRefreshTime);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.numResetGraph);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Location = new System.Drawing.Point(473, 429);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(294, 48);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Charts";
            // 
            // numRefreshTime
            // 
            this.numRefreshTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.numRefreshTime.Location = new System.Drawing.Point(242, 19);
            this.numRefreshTime.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.numRefreshTime.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numRefreshTime.Name = "numRefreshTime";
            this.numRefreshTime.Size = new System.Drawing.Size(46, 20);
            this.numRefreshTime.TabIndex = 4;
            this.numRefreshTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numRefreshTime.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numRefreshTime.ValueChanged += new System.EventHandler(this.numRefreshTime_ValueChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(166, 21);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(70, 13);
            this.label9.TabIndex = 3;
            this.label9.Text = "Refresh [sec]";
            // 
            // numResetGraph
            // 
            this.numResetGraph.Location = new System.Drawing.Point(97, 19);
            this.numResetGraph.Maximum = new decimal(new int[] {
            120,
            0,
            0,
            0});
            this.numResetGraph.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numResetGraph.Name = "numResetGraph";
            this.numResetGraph.Size = new System.Drawing.Size(52, 20);
            this.numResetGraph.TabIndex = 1;
            this.numResetGraph.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numResetGraph.Value = new decimal(new int[] {
            15,
            0,
            0,
            0});
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 21);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(85, 13);
            this.label4.TabIndex = 0;
            this.label4.Text = "Time buffer [min]";
            // 
            // chartHealth
            // 
            chartArea1.AxisY.LabelStyle.ForeColor = System.Drawing.Color.SteelBlue;
            chartArea1.AxisY2.LabelStyle.ForeColor = System.Drawing.Color.OrangeRed;
            chartArea1.AxisY2.MajorGrid.LineColor = System.Drawing.Color.LightGray;
            chartArea1.AxisY2.MajorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            chartArea1.AxisY2.MinorTickMark.Enabled = true;
            chartArea1.Name = "ChartArea1";
            this.chartHealth.ChartAreas.Add(chartArea1);
            this.chartHealth.Dock = System.Windows.Forms.DockStyle.Fill;
            legend1.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            legend1.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            legend1.Name = "Legend1";
            this.chartHealth.Legends.Add(legend1);
            this.chartHealth.Location = new System.Drawing.Point(3, 3);
            this.chartHealth.Name = "chartHealth";
            series1.BorderWidth = 2;
            series1.ChartArea = "ChartArea1";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series1.Legend = "Legend1";
            series1.Name = "Simulation Speed";
            series2.BorderWidth = 2;
            series2.ChartArea = "ChartArea1";
            series2.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series2.Color = System.Drawing.Color.OrangeRed;
            series2.Legend = "Legend1";
            series2.LegendText = "Main Thread Load";
            series2.Name = "CPU Load";
            series2.YAxisType = System.Windows.Forms.DataVisualization.Charting.AxisType.Secondary;
            this.chartHealth.Series.Add(series1);
            this.chartHealth.Series.Add(series2);
            this.chartHealth.Size = new System.Drawing.Size(767, 477);
            this.chartHealth.TabIndex = 0;
            this.chartHealth.Text = "Health";
            // 
            // tpGameplay
            // 
            this.tpGameplay.Controls.Add(this.chartGameplay);
            this.tpGameplay.Location = new System.Drawing.Point(4, 4);
            this.tpGameplay.Name = "tpGameplay";
            this.tpGameplay.Padding = new System.Windows.Forms.Padding(3);
            this.tpGameplay.Size = new System.Drawing.Size(773, 483);
            this.tpGameplay.TabIndex = 1;
            this.tpGameplay.Text = "Gameplay";
            this.tpGameplay.UseVisualStyleBackColor = true;
            // 
            // chartGameplay
            // 
            chartArea2.AlignWithChartArea = "ChartArea2";
            chartArea2.AxisX.LabelStyle.Enabled = false;
            chartArea2.Name = "ChartArea1";
            chartArea3.Name = "ChartArea2";
            this.chartGameplay.ChartAreas.Add(chartArea2);
            this.chartGameplay.ChartAreas.Add(chartArea3);
            this.chartGameplay.Dock = System.Windows.Forms.DockStyle.Fill;
            legend2.Docking = System.Windows.Forms.DataVisualization.Charting.Docking.Bottom;
            legend2.Name = "Legend1";
            this.chartGameplay.Legends.Add(legend2);
            this.chartGameplay.Location = new System.Drawing.Point(3, 3);
            this.chartGameplay.Name = "chartGameplay";
            series3.BorderWidth = 2;
            series3.ChartArea = "ChartArea1";
            series3.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series3.Legend = "Legend1";
            series3.Name = "Used PCU";
            series4.BorderWidth = 2;
            series4.ChartArea = "ChartArea2";
            series4.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series4.Legend = "Legend1";
            series4.Name = "Players";
            this.chartGameplay.Series.Add(series3);
            this.chartGameplay.Series.Add(series4);
            this.chartGameplay.Size = new System.Drawing.Size(767, 477);
            this.chartGameplay.TabIndex = 1;
            this.chartGameplay.Text = "Health";
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.tbSpaceMaster);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(781, 509);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Admin Tools";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tbSpaceMaster
            // 
            this.tbSpaceMaster.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbSpaceMaster.Controls.Add(this.tpPlayers);
            this.tbSpaceMaster.Controls.Add(this.tpGrids);
            this.tbSpaceMaster.Controls.Add(this.tpCharacters);
            this.tbSpaceMaster.Controls.Add(this.tpFloatingObjects);
            this.tbSpaceMaster.Controls.Add(this.tpPlanets);
            this.tbSpaceMaster.Controls.Add(this.tpAsteroids);
            this.tbSpaceMaster.Controls.Add(this.tpCheaters);
            this.tbSpaceMaster.Location = new System.Drawing.Point(6, 6);
            this.tbSpaceMaster.Name = "tbSpaceMaster";
            this.tbSpaceMaster.SelectedIndex = 0;
            this.tbSpaceMaster.Size = new System.Drawing.Size(769, 497);
            this.tbSpaceMaster.TabIndex = 0;
            this.tbSpaceMaster.SelectedIndexChanged += new System.EventHandler(this.tbSpaceMaster_SelectedIndexChanged);
            // 
            // tpPlayers
            // 
            this.tpPlayers.Controls.Add(this.tbPlayerManagement);
            this.tpPlayers.Controls.Add(this.gbChat);
            this.tpPlayers.Location = new System.Drawing.Point(4, 22);
            this.tpPlayers.Name = "tpPlayers";
            this.tpPlayers.Padding = new System.Windows.Forms.Padding(3);
            this.tpPlayers.Size = new System.Drawing.Size(761, 471);
            this.tpPlayers.TabIndex = 0;
            this.tpPlayers.Text = "Chat and Players";
            this.tpPlayers.UseVisualStyleBackColor = true;
            // 
            // tpGrids
            // 
            this.tpGrids.Controls.Add(this.lblMaxPages);
            this.tpGrids.Controls.Add(this.label8);
            this.tpGrids.Controls.Add(this.label7);
            this.tpGrids.Controls.Add(this.label6);
            this.tpGrids.Controls.Add(this.txtSearchGrid);
            this.tpGrids.Controls.Add(this.numPageNumber);
            this.tpGrids.Controls.Add(this.gvGrids);
            this.tpGrids.Controls.Add(this.btnDepowerGrid);
            this.tpGrids.Controls.Add(this.btnStopEntity);
            this.tpGrids.Controls.Add(this.btnPowerUp);
            this.tpGrids.Controls.Add(this.btnRemoveEntity);
            this.tpGrids.Location = new System.Drawing.Point(4, 22);
            this.tpGrids.Name = "tpGrids";
            this.tpGrids.Padding = new System.Windows.Forms.Padding(3);
            this.tpGrids.Size = new System.Drawing.Size(761, 471);
            this.tpGrids.TabIndex = 1;
            this.tpGrids.Text = "Grids";
            this.tpGrids.UseVisualStyleBackColor = true;
            // 
            // lblMaxPages
            // 
            this.lblMaxPages.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMaxPages.AutoSize = true;
            this.lblMaxPages.Location = new System.Drawing.Point(724, 447);
            this.lblMaxPages.Name = "lblMaxPages";
            this.lblMaxPages.Size = new System.Drawing.Size(13, 13);
            this.lblMaxPages.TabIndex = 23;
            this.lblMaxPages.Text = "0";
            // 
            // label8
            // 
            this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(702, 447);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(16, 13);
            this.label8.TabIndex = 22;
            this.label8.Text = "of";
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(618, 447);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(32, 13);
            this.label7.TabIndex = 21;
            this.label7.Text = "Page";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 9);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(44, 13);
            this.label6.TabIndex = 20;
            this.label6.Text = "Search:";
            // 
            // txtSearchGrid
            // 
            this.txtSearchGrid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearchGrid.Location = new System.Drawing.Point(56, 6);
            this.txtSearchGrid.Name = "txtSearchGrid";
            this.txtSearchGrid.Size = new System.Drawing.Size(699, 20);
            this.txtSearchGrid.TabIndex = 0;
            this.txtSearchGrid.TextChanged += new System.EventHandler(this.txtSearchGrid_TextChanged);
            // 
            // numPageNumber
            // 
            this.numPageNumber.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.numPageNumber.Location = new System.Drawing.Point(656, 445);
            this.numPageNumber.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numPageNumber.Name = "numPageNumber";
            this.numPageNumber.Size = new System.Drawing.Size(40, 20);
            this.numPageNumber.TabIndex = 6;
            this.numPageNumber.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numPageNumber.ValueChanged += new System.EventHandler(this.numPageNumber_ValueChanged);
            // 
            // gvGrids
            // 
            this.gvGrids.AllowUserToAddRows = false;
            this.gvGrids.AllowUserToDeleteRows = false;
            this.gvGrids.AllowUserToResizeRows = false;
            this.gvGrids.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gvGrids.AutoGenerateColumns = false;
            this.gvGrids.BackgroundColor = System.Drawing.SystemColors.Control;
            this.gvGrids.DataSource = this.gridsSource;
            this.gvGrids.Location = new System.Drawing.Point(3, 32);
            this.gvGrids.Name = "gvGrids";
            this.gvGrids.ReadOnly = true;
            this.gvGrids.RowHeadersVisible = false;
            this.gvGrids.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gvGrids.Size = new System.Drawing.Size(752, 407);
            this.gvGrids.TabIndex = 1;
            this.gvGrids.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.gvGrids_ColumnHeaderMouseClick);
            // 
            // btnPowerUp
            // 
            this.btnPowerUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnPowerUp.Location = new System.Drawing.Point(3, 445);
            this.btnPowerUp.Name = "btnPowerUp";
            this.btnPowerUp.Size = new System.Drawing.Size(75, 23);
            this.btnPowerUp.TabIndex = 2;
            this.btnPowerUp.Text = "Power Up";
            this.btnPowerUp.UseVisualStyleBackColor = true;
            this.btnPowerUp.Click += new System.EventHandler(this.btnPowerUp_Click);
            // 
            // tpCharacters
            // 
            this.tpCharacters.Controls.Add(this.btnStopCharacter);
            this.tpCharacters.Controls.Add(this.gvCharacters);
            this.tpCharacters.Location = new System.Drawing.Point(4, 22);
            this.tpCharacters.Name = "tpCharacters";
            this.tpCharacters.Size = new System.Drawing.Size(761, 471);
            this.tpCharacters.TabIndex = 2;
            this.tpCharacters.Text = "Characters";
            this.tpCharacters.UseVisualStyleBackColor = true;
            // 
            // btnStopCharacter
            // 
            this.btnStopCharacter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnStopCharacter.Location = new System.Drawing.Point(3, 445);
            this.btnStopCharacter.Name = "btnStopCharacter";
            this.btnStopCharacter.Size = new System.Drawing.Size(75, 23);
            this.btnStopCharacter.TabIndex = 1;
            this.btnStopCharacter.Text = "Stop";
            this.btnStopCharacter.UseVisualStyleBackColor = true;
            this.btnStopCharacter.Click += new System.EventHandler(this.btnStopCharacter_Click);
            // 
            // gvCharacters
            // 
            this.gvCharacters.AllowUserToAddRows = false;
            this.gvCharacters.AllowUserToDeleteRows = false;
            this.gvCharacters.AllowUserToResizeRows = false;
            this.gvCharacters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gvCharacters.AutoGenerateColumns = false;
            this.gvCharacters.BackgroundColor = System.Drawing.SystemColors.Control;
            this.gvCharacters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gvCharacters.DataSource = this.charactersSource;
            this.gvCharacters.Location = new System.Drawing.Point(3, 3);
            this.gvCharacters.Name = "gvCharacters";
            this.gvCharacters.ReadOnly = true;
            this.gvCharacters.RowHeadersVisible = false;
            this.gvCharacters.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gvCharacters.Size = new System.Drawing.Size(755, 436);
            this.gvCharacters.TabIndex = 0;
            // 
            // tpFloatingObjects
            // 
            this.tpFloatingObjects.Controls.Add(this.btnStopFloatingObject);
            this.tpFloatingObjects.Controls.Add(this.btnRemoveFloatingObject);
            this.tpFloatingObjects.Controls.Add(this.gvFloatingObjects);
            this.tpFloatingObjects.Location = new System.Drawing.Point(4, 22);
            this.tpFloatingObjects.Name = "tpFloatingObjects";
            this.tpFloatingObjects.Size = new System.Drawing.Size(761, 471);
            this.tpFloatingObjects.TabIndex = 5;
            this.tpFloatingObjects.Text = "Floating Objects";
            this.tpFloatingObjects.UseVisualStyleBackColor = true;
            // 
            // btnStopFloatingObject
            // 
            this.btnStopFloatingObject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnStopFloatingObject.Location = new System.Drawing.Point(84, 445);
            this.btnStopFloatingObject.Name = "btnStopFloatingObject";
            this.btnStopFloatingObject.Size = new System.Drawing.Size(75, 23);
            this.btnStopFloatingObject.TabIndex = 2;
            this.btnStopFloatingObject.Text = "Stop";
            this.btnStopFloatingObject.UseVisualStyleBackColor = true;
            this.btnStopFloatingObject.Click += new System.EventHandler(this.btnStopFloatingObject_Click);
            // 
            // btnRemoveFloatingObject
            // 
            this.btnRemoveFloatingObject.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemoveFloatingObject.Location = new System.Drawing.Point(3, 445);
            this.btnRemoveFloatingObject.Name = "btnRemoveFloatingObject";
            this.btnRemoveFloatingObject.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveFloatingObject.TabIndex = 1;
            this.btnRemoveFloatingObject.Text = "Remove";
            this.btnRemoveFloatingObject.UseVisualStyleBackColor = true;
            this.btnRemoveFloatingObject.Click += new System.EventHandler(this.btnRemoveFloatingObject_Click);
            // 
            // gvFloatingObjects
            // 
            this.gvFloatingObjects.AllowUserToAddRows = false;
            this.gvFloatingObjects.AllowUserToDeleteRows = false;
            this.gvFloatingObjects.AllowUserToResizeRows = false;
            this.gvFloatingObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gvFloatingObjects.AutoGenerateColumns = false;
            this.gvFloatingObjects.BackgroundColor = System.Drawing.SystemColors.Control;
            this.gvFloatingObjects.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gvFloatingObjects.DataSource = this.floatingObjectsSource;
            this.gvFloatingObjects.Location = new System.Drawing.Point(3, 3);
            this.gvFloatingObjects.Name = "gvFloatingObjects";
            this.gvFloatingObjects.ReadOnly = true;
            this.gvFloatingObjects.RowHeadersVisible = false;
            this.gvFloatingObjects.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gvFloatingObjects.Size = new System.Drawing.Size(755, 436);
            this.gvFloatingObjects.TabIndex = 0;
            // 
            // tpPlanets
            // 
            this.tpPlanets.Controls.Add(this.btnRemovePlanet);
            this.tpPlanets.Controls.Add(this.gvPlanets);
            this.tpPlanets.Location = new System.Drawing.Point(4, 22);
            this.tpPlanets.Name = "tpPlanets";
            this.tpPlanets.Size = new System.Drawing.Size(761, 471);
            this.tpPlanets.TabIndex = 3;
            this.tpPlanets.Text = "Planets";
            this.tpPlanets.UseVisualStyleBackColor = true;
            // 
            // btnRemovePlanet
            // 
            this.btnRemovePlanet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemovePlanet.Location = new System.Drawing.Point(3, 445);
            this.btnRemovePlanet.Name = "btnRemovePlanet";
            this.btnRemovePlanet.Size = new System.Drawing.Size(75, 23);
            this.btnRemovePlanet.TabIndex = 1;
            this.btnRemovePlanet.Text = "Remove";
            this.btnRemovePlanet.UseVisualStyleBackColor = true;
            this.btnRemovePlanet.Click += new System.EventHandler(this.btnRemovePlanet_Click);
            // 
            // gvPlanets
            // 
            this.gvPlanets.AllowUserToAddRows = false;
            this.gvPlanets.AllowUserToDeleteRows = false;
            this.gvPlanets.AllowUserToResizeRows = false;
            this.gvPlanets.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gvPlanets.AutoGenerateColumns = false;
            this.gvPlanets.BackgroundColor = System.Drawing.SystemColors.Control;
            this.gvPlanets.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gvPlanets.DataSource = this.planetsSource;
            this.gvPlanets.Location = new System.Drawing.Point(3, 3);
            this.gvPlanets.Name = "gvPlanets";
            this.gvPlanets.ReadOnly = true;
            this.gvPlanets.RowHeadersVisible = false;
            this.gvPlanets.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gvPlanets.Size = new System.Drawing.Size(755, 436);
            this.gvPlanets.TabIndex = 0;
            // 
            // tpAsteroids
            // 
            this.tpAsteroids.Controls.Add(this.btnRemoveAsteroid);
            this.tpAsteroids.Controls.Add(this.gvAsteroids);
            this.tpAsteroids.Location = new System.Drawing.Point(4, 22);
            this.tpAsteroids.Name = "tpAsteroids";
            this.tpAsteroids.Size = new System.Drawing.Size(761, 471);
            this.tpAsteroids.TabIndex = 4;
            this.tpAsteroids.Text = "Asteroids";
            this.tpAsteroids.UseVisualStyleBackColor = true;
            // 
            // btnRemoveAsteroid
            // 
            this.btnRemoveAsteroid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemoveAsteroid.Location = new System.Drawing.Point(3, 445);
            this.btnRemoveAsteroid.Name = "btnRemoveAsteroid";
            this.btnRemoveAsteroid.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveAsteroid.TabIndex = 1;
            this.btnRemoveAsteroid.Text = "Remove";
            this.btnRemoveAsteroid.UseVisualStyleBackColor = true;
            this.btnRemoveAsteroid.Click += new System.EventHandler(this.btnRemoveAsteroid_Click);
            // 
            // gvAsteroids
            // 
            this.gvAsteroids.AllowUserToAddRows = false;
            this.gvAsteroids.AllowUserToDeleteRows = false;
            this.gvAsteroids.AllowUserToResizeRows = false;
            this.gvAsteroids.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gvAsteroids.AutoGenerateColumns = false;
            this.gvAsteroids.BackgroundColor = System.Drawing.SystemColors.Control;
            this.gvAsteroids.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gvAsteroids.DataSource = this.asteroidsSource;
            this.gvAsteroids.Location = new System.Drawing.Point(3, 3);
            this.gvAsteroids.Name = "gvAsteroids";
            this.gvAsteroids.ReadOnly = true;
            this.gvAsteroids.RowHeadersVisible = false;
            this.gvAsteroids.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gvAsteroids.Size = new System.Drawing.Size(755, 436);
            this.gvAsteroids.TabIndex = 0;
            // 
            // tpCheaters
            // 
            this.tpCheaters.Controls.Add(this.gvCheaters);
            this.tpCheaters.Location = new System.Drawing.Point(4, 22);
            this.tpCheaters.Name = "tpCheaters";
            this.tpCheaters.Padding = new System.Windows.Forms.Padding(3);
            this.tpCheaters.Size = new System.Drawing.Size(761, 471);
            this.tpCheaters.TabIndex = 6;
            this.tpCheaters.Text = "Cheaters";
            this.tpCheaters.UseVisualStyleBackColor = true;
            // 
            // gvCheaters
            // 
            this.gvCheaters.AllowUserToAddRows = false;
            this.gvCheaters.AllowUserToDeleteRows = false;
            this.gvCheaters.AllowUserToResizeRows = false;
            this.gvCheaters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gvCheaters.AutoGenerateColumns = false;
            this.gvCheaters.BackgroundColor = System.Drawing.SystemColors.Control;
            this.gvCheaters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gvCheaters.DataSource = this.cheatersBindingSource;
            this.gvCheaters.Location = new System.Drawing.Point(3, 3);
            this.gvCheaters.Name = "gvCheaters";
            this.gvCheaters.ReadOnly = true;
            this.gvCheaters.RowHeadersVisible = false;
            this.gvCheaters.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gvCheaters.Size = new System.Drawing.Size(755, 436);
            this.gvCheaters.TabIndex = 1;
            this.gvCheaters.Visible = false;
            // 
            // tpLog
            // 
            this.tpLog.Controls.Add(this.tbResult);
            this.tpLog.Location = new System.Drawing.Point(4, 22);
            this.tpLog.Name = "tpLog";
            this.tpLog.Padding = new System.Windows.Forms.Padding(3);
            this.tpLog.Size = new System.Drawing.Size(781, 509);
            this.tpLog.TabIndex = 1;
            this.tpLog.Text = "Log";
            this.tpLog.UseVisualStyleBackColor = true;
            // 
            // timerAlive
            // 
            this.timerAlive.Interval = 5000;
            this.timerAlive.Tick += new System.EventHandler(this.timerAlive_Tick);
            // 
            // timerDataUpdate
            // 
            this.timerDataUpdate.Interval = 5000;
            this.timerDataUpdate.Tick += new System.EventHandler(this.timerDataUpdate_Tick);
            // 
            // statusStrip
            // 
            this.statusStrip.Dock = System.Windows.Forms.DockStyle.Top;
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus,
            this.pbConnecting,
            this.lblServerInfo});
            this.statusStrip.Location = new System.Drawing.Point(0, 50);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(789, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 10;
            this.statusStrip.Text = "statusStrip1";
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(39, 17);
            this.lblStatus.Text = "Status";
            // 
            // pbConnecting
            // 
            this.pbConnecting.Maximum = 10;
            this.pbConnecting.Name = "pbConnecting";
            this.pbConnecting.Size = new System.Drawing.Size(100, 16);
            this.pbConnecting.Step = 1;
            this.pbConnecting.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pbConnecting.Visible = false;
            // 
            // lblServerInfo
            // 
            this.lblServerInfo.Name = "lblServerInfo";
            this.lblServerInfo.Size = new System.Drawing.Size(63, 17);
            this.lblServerInfo.Text = "Server Info";
            this.lblServerInfo.Visible = false;
            // 
            // timerReconnect
            // 
            this.timerReconnect.Interval = 1000;
            this.timerReconnect.Tick += new System.EventHandler(this.timerReconnect_Tick);
            // 
            // RemoteClientControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabRemoteClient);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.gbConnection);
            this.Name = "RemoteClientControl";
            this.Size = new System.Drawing.Size(789, 607);
            this.gbChat.ResumeLayout(false);
            this.gbChat.PerformLayout();
            this.tbPlayerManagement.ResumeLayout(false);
            this.tpOnline.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lbPlayers)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.playersSource)).EndInit();
            this.tpBanned.ResumeLayout(false);
            this.tpKicked.ResumeLayout(false);
            this.gbConnection.ResumeLayout(false);
            this.gbConnection.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
            this.tabRemoteClient.ResumeLayout(false);
            this.tpMonitoring.ResumeLayout(false);
            this.tabGraphs.ResumeLayout(false);
            this.tpHealth.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRefreshTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numResetGraph)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chartHealth)).EndInit();
            this.tpGameplay.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chartGameplay)).EndInit();
            this.tabPage1.ResumeLayout(false);
            this.tbSpaceMaster.ResumeLayout(false);
            this.tpPlayers.ResumeLayout(false);
            this.tpGrids.ResumeLayout(false);
            this.tpGrids.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPageNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvGrids)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridsSource)).EndInit();
            this.tpCharacters.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvCharacters)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.charactersSource)).EndInit();
            this.tpFloatingObjects.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvFloatingObjects)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.floatingObjectsSource)).EndInit();
            this.tpPlanets.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvPlanets)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.planetsSource)).EndInit();
            this.tpAsteroids.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvAsteroids)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.asteroidsSource)).EndInit();
            this.tpCheaters.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvCheaters)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cheatersBindingSource)).EndInit();
            this.tpLog.ResumeLayout(false);
            this.tpLog.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.TextBox tbKey;
        private System.Windows.Forms.TextBox tbResult;
        private System.Windows.Forms.TextBox tbRemoteUrl;
        private System.Windows.Forms.Button btnRemoveEntity;
        private System.Windows.Forms.Button btnStopEntity;
        private System.Windows.Forms.Button btnDepowerGrid;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numPort;
        private System.Windows.Forms.GroupBox gbConnection;
        private System.Windows.Forms.Button btnBanPlayer;
        private System.Windows.Forms.Button btnKickPlayer;
        private System.Windows.Forms.Button btnPromotePlayer;
        private System.Windows.Forms.Button btnDemotePlayer;
        private System.Windows.Forms.GroupBox gbChat;
        private System.Windows.Forms.TextBox tbChatMessage;
        private System.Windows.Forms.TextBox tbChat;
        private System.Windows.Forms.Button btnSendChatMessage;
        private System.Windows.Forms.TabControl tabRemoteClient;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tpLog;
        private System.Windows.Forms.Timer timerAlive;
        private System.Windows.Forms.Timer timerDataUpdate;
        private System.Windows.Forms.Button btnDisconnect;
        private System.Windows.Forms.TabControl tbPlayerManagement;
        private System.Windows.Forms.TabPage tpOnline;
        private System.Windows.Forms.TabPage tpBanned;
        private System.Windows.Forms.TabPage tpKicked;
        private System.Windows.Forms.ListBox lbBannedPlayers;
        private System.Windows.Forms.ListBox lbKickedPlayers;
        private System.Windows.Forms.Button btnUnBan;
        private System.Windows.Forms.Button btnRemoveFromKickedList;
        private System.Windows.Forms.Button btnPowerUp;
        private System.Windows.Forms.TabPage tpMonitoring;
        private System.Windows.Forms.DataVisualization.Charting.Chart chartHealth;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown numResetGraph;
        private System.Windows.Forms.DataGridView lbPlayers;
        private System.Windows.Forms.TabControl tbSpaceMaster;
        private System.Windows.Forms.TabPage tpPlayers;
        private System.Windows.Forms.TabPage tpGrids;
        private System.Windows.Forms.BindingSource playersSource;
        private System.Windows.Forms.DataGridViewTextBoxColumn Player;
        private System.Windows.Forms.DataGridViewTextBoxColumn Rank;
        private System.Windows.Forms.DataGridViewTextBoxColumn FactionName;
        private System.Windows.Forms.DataGridViewTextBoxColumn FactionTag;
        private System.Windows.Forms.BindingSource gridsSource;
        private System.Windows.Forms.DataGridView gvGrids;
        private System.Windows.Forms.NumericUpDown numPageNumber;
        private System.Windows.Forms.TextBox txtSearchGrid;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TabPage tpCharacters;
        private System.Windows.Forms.TabPage tpPlanets;
        private System.Windows.Forms.TabPage tpAsteroids;
        private System.Windows.Forms.DataGridView gvCharacters;
        private System.Windows.Forms.TabPage tpFloatingObjects;
        private System.Windows.Forms.BindingSource charactersSource;
        private System.Windows.Forms.BindingSource floatingObjectsSource;
        private System.Windows.Forms.BindingSource planetsSource;
        private System.Windows.Forms.BindingSource asteroidsSource;
        private System.Windows.Forms.DataGridView gvFloatingObjects;
        private System.Windows.Forms.DataGridView gvPlanets;
        private System.Windows.Forms.DataGridView gvAsteroids;
        private System.Windows.Forms.Button btnStopCharacter;
        private System.Windows.Forms.Button btnStopFloatingObject;
        private System.Windows.Forms.Button btnRemoveFloatingObject;
        private System.Windows.Forms.Button btnRemovePlanet;
        private System.Windows.Forms.Button btnRemoveAsteroid;
        private System.Windows.Forms.TabControl tabGraphs;
        private System.Windows.Forms.TabPage tpHealth;
        private System.Windows.Forms.TabPage tpGameplay;
        private System.Windows.Forms.DataVisualization.Charting.Chart chartGameplay;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.ToolStripProgressBar pbConnecting;
        private System.Windows.Forms.CheckBox chkAutoReconnect;
        private System.Windows.Forms.Timer timerReconnect;
        private System.Windows.Forms.Button btnCancelReconnect;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStripStatusLabel lblServerInfo;
        private System.Windows.Forms.Label lblMaxPages;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown numRefreshTime;
        private System.Windows.Forms.TabPage tpCheaters;
        private System.Windows.Forms.DataGridView gvCheaters;
        private System.Windows.Forms.BindingSource cheatersBindingSource;
    }
}
