/*
 * Drives a WinForms control that talks to a remote server's HTTP API through a RemoteClient, polls
 * world data on timers, and shows the results in bound grids, list boxes, a chat box and two
 * charts. Connect builds a Uri from a connection profile or from the URL and port fields, then
 * creates the client. The client's Connected, Disconnected and ConnectFailed events are marshalled
 * to the UI thread, where they start or stop the alive and data timers or begin a countdown
 * reconnect. Each data tick reads m_updateFlags, which the selected Admin Tools tab sets, and
 * sends only the matching Get...Async requests. Their callbacks diff each reply against the bound
 * lists by id: they update matching items in place, drop missing ones and append new ones. Health
 * replies feed rolling charts whose recent averages are checked against Notifications, and chat
 * lines that start with the report command raise ReportRecieved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using RestSharp;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace VRage.RemoteClient.Core
{
    public partial class RemoteClientControl : UserControl
    {
        /// <summary>
        /// Bit flags that select which data sets GetWorldDataAsync requests on each tick; each bit
        /// is tested on its own, so any combination can be active at once.
        /// </summary>
        [Flags]
        private enum DataUpdate
        {
            /// <summary>
            /// Each value is a distinct power of two, so a tab page's Tag can be ORed into
            /// m_updateFlags without clashing with the base set.
            /// </summary>
            None = 0,
            Grids = 0x1,
            Characters = 0x2,
            FloatingObjects = 0x4,
            Planets = 0x8,
            Asteroids = 0x10,
            Players = 0x20,
            Chat = 0x40,
            BannedPlayers = 0x80,
            KickedPlayers = 0x100,
            HealthValues = 0x200,
            Cheaters = 0x400,
            /// <summary>
            /// Union of every flag above, giving 0x7FF.
            /// </summary>
            All = Grids | Characters | FloatingObjects | Planets | Asteroids | Players | Chat | BannedPlayers | KickedPlayers | HealthValues | Cheaters
        }

        /// <summary>
        /// Length of the reconnect countdown in ticks; timerReconnect fires every 1000 ms, so a
        /// reconnect is attempted about 10 seconds after StarReconnectTimer.
        /// </summary>
        private readonly int m_reconnectTime = 10;

        private Regex m_urlRegex = new Regex(@"^(?<protocol>\w+)://[^/]+?:(?<port>\d+)", RegexOptions.None, TimeSpan.FromMilliseconds(150));

        /// <summary>
        /// Null whenever no connection attempt is alive: Connect(Uri, string) returns early while
        /// it is set, and DestroyRemoteClient clears it.
        /// </summary>
        private RemoteClient m_remoteClient;

        /// <summary>
        /// Number of trailing chart points ReScaleChart averages; a series needs more than this
        /// many points before an average is stored.
        /// </summary>
        private readonly int m_pointCountForAverage = 4;
        /// <summary>
        /// Held while the full grid list, the filtered list and the page list are read or changed,
        /// in both the reply handlers and the UI handlers.
        /// </summary>
        private readonly object m_gridsLock = new object();
        private readonly object m_floatingObjectsLock = new object();
        private readonly object m_asteroidsLock = new object();
        private readonly object m_planetsLock = new object();
        private readonly object m_cheatersLock = new object();
        /// <summary>
        /// Serialises the timer ticks with Disconnect, so the client is not torn down while a ping
        /// or a batch of data requests is being issued.
        /// </summary>
        private readonly object m_updateLock = new object();

        /// <summary>
        /// Selects the requests GetWorldDataAsync sends; m_remoteClient_Connected and
        /// tbSpaceMaster_SelectedIndexChanged rewrite it.
        /// </summary>
        private DataUpdate m_updateFlags = DataUpdate.None;

        private BindingList<Player> m_players;
        /// <summary>
        /// Every grid known from the last reply, in display order; column sorting reorders this
        /// list.
        /// </summary>
        private List<Grid> m_grids;
        /// <summary>
        /// Grids matching txtSearchGrid, rebuilt by UpdateGridsPageWithFilter; when the search box
        /// is empty, UpdateGridsPage uses m_grids instead.
        /// </summary>
        private List<Grid> m_filteredGrids;
        /// <summary>
        /// The rows currently bound to gvGrids; UpdateGridsSource replaces the whole object on each
        /// page change.
        /// </summary>
        private BindingList<Grid> m_gridsPage;
        /// <summary>
        /// Index in the source list of the first row on the current page, written by
        /// UpdateGridsPage and read by OnGetWorldGrids to judge whether the visible page changed.
        /// </summary>
        private int m_currentIndexFrom;
        private BindingList<Asteroid> m_asteroids;
        private BindingList<Planet> m_planets;
        private BindingList<FloatingObject> m_floatingObjects;
        private BindingList<Character> m_characters;
        private BindingList<CheaterRecord> m_cheaters;
        /// <summary>
        /// Seconds left in the reconnect countdown; it starts at m_reconnectTime and
        /// timerReconnect_Tick lowers it by one each tick.
        /// </summary>
        private int m_currentReconnectTime;
        /// <summary>
        /// Chat prefix that marks a player report; it is matched case-insensitively in
        /// OnGetChatMessages.
        /// </summary>
        private readonly string m_reportCommand = "/report";

        /// <summary>
        /// When set through Connect(profile), its Url, Port and SecurityKey take precedence over
        /// the text fields for every later Connect call, including automatic reconnects.
        /// </summary>
        private RemoteClientConfiguration.ConnectionProfile m_connectionProfile;

        /// <summary>
        /// False while no client exists; otherwise it reports the client's own connection state.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (m_remoteClient == null)
                    return false;
                return m_remoteClient.IsConnected;
            }
        }

        public string RemoteUrl
        {
            get
            {
                return tbRemoteUrl.Text;
            }
        }

        /// <summary>
        /// Port typed into the hidden port box; the designer limits it to 0..65535 with a default
        /// of 8080.
        /// </summary>
        public decimal Port
        {
            get
            {
                return numPort.Value;
            }
        }

        /// <summary>
        /// Threshold rules checked after every health reply; the constructor starts this as an
        /// empty list, and a null list makes CheckNotifications return at once.
        /// </summary>
        public List<NotificationSettings> Notifications { get; set; }

        /// <summary>
        /// Raised on the UI thread after the data has been reset and polling has started.
        /// </summary>
        public event EventHandler Connected;
        /// <summary>
        /// Raised by Disconnect and by the client's Disconnected event, so a user disconnect and a
        /// lost connection look the same to listeners.
        /// </summary>
        public event EventHandler Disconnected;
        /// <summary>
        /// Raised once per health update for each rule whose condition holds, so an alert repeats
        /// while a value stays past its threshold.
        /// </summary>
        public event EventHandler<AlertDetails> NotificationFired;
        public event EventHandler<AlertDetails> ReportRecieved;
        
        /// <summary>
        /// Sort direction of the last header click; it starts as SortOrder.None, which the click
        /// handler treats like Descending, so the first click sorts ascending.
        /// </summary>
        private SortOrder m_gridSortOrder;
        private DataGridViewColumn m_gridSortedColumn;

        /// <summary>
        /// Lower time bound sent with each chat request; it is reset on connect and advanced after
        /// each successful fetch, so only newer messages are appended.
        /// </summary>
        private DateTime m_lastChatUpdate = DateTime.UtcNow;
        /// <summary>
        /// Server identity taken from the health reply; chat messages whose SteamID equals it are
        /// skipped.
        /// </summary>
        private ulong m_serverId;
        private string m_serverName;
        /// <summary>
        /// Page size for gvGrids; page n covers indices (n-1)*20 to n*20-1, so page 3 shows items
        /// 40..59.
        /// </summary>
        private int m_itemsPerPage = 20;
        private string m_remoteApiIP;

        List<Grid> m_testingGrids = new List<Grid>();
        Random m_random = new Random();

        /// <summary>
        /// Builds the designer layout, gives each entity tab the flag that selecting it adds, binds
        /// every grid to its own list, and leaves the management controls disabled until a client
        /// connects.
        /// </summary>
        public RemoteClientControl()
        {
            InitializeComponent();
            BindableBase.MainControl = this;

            // These tags are read by tbSpaceMaster_SelectedIndexChanged; tpPlayers has no tag, so
            // selecting it keeps only the base flags.
            tpGrids.Tag = DataUpdate.Grids;
            tpCharacters.Tag = DataUpdate.Characters;
            tpFloatingObjects.Tag = DataUpdate.FloatingObjects;
            tpPlanets.Tag = DataUpdate.Planets;
            tpAsteroids.Tag = DataUpdate.Asteroids;
            tpCheaters.Tag = DataUpdate.Cheaters;

            // The players grid uses the four columns defined in the designer, while every other
            // grid generates its columns from the bound item properties.
            lbPlayers.AutoGenerateColumns = false;
            m_players = new BindingList<Player>();
            playersSource.DataSource = m_players;

            // gvGrids binds only the current page, never the full m_grids list, so paging and
            // searching decide which grids appear.
            m_grids = new List<Grid>();
            m_gridsPage = new BindingList<Grid>();
            gvGrids.AutoGenerateColumns = true;
            gridsSource.DataSource = m_gridsPage;

            m_asteroids = new BindingList<Asteroid>();
            gvAsteroids.AutoGenerateColumns = true;
            asteroidsSource.DataSource = m_asteroids;

            m_planets = new BindingList<Planet>();
            gvPlanets.AutoGenerateColumns = true;
            planetsSource.DataSource = m_planets;

            m_floatingObjects = new BindingList<FloatingObject>();
            gvFloatingObjects.AutoGenerateColumns = true;
            floatingObjectsSource.DataSource = m_floatingObjects;

            m_characters = new BindingList<Character>();
            gvCharacters.AutoGenerateColumns = true;
            charactersSource.DataSource = m_characters;

            m_cheaters = new BindingList<CheaterRecord>();
            gvCheaters.AutoGenerateColumns = true;
            cheatersBindingSource.DataSource = m_cheaters;

            lblStatus.Visible = true;
            lblStatus.Text = string.Empty;

            // Converts the refresh box's seconds to milliseconds: the default 5 gives 5000, and
            // the range 2..30 gives 2000..30000.
            timerDataUpdate.Interval = (int)(numRefreshTime.Value * 1000);

            // No client exists yet, so this disables chat, player management and the entity tabs,
            // and enables the connect controls.
            UpdateConnectStatus();

            Notifications = new List<NotificationSettings>();

            // Removing these pages means the Cheaters tab cannot be selected, so its flag never
            // enters m_updateFlags through tab changes, and the Log page is not shown.
            tbSpaceMaster.TabPages.Remove(tpCheaters);
            tabRemoteClient.TabPages.Remove(tpLog);
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            Connect();
        }

        private void Connect()
        {
            if (m_connectionProfile != null)
            {
                Uri uri = new Uri(string.Format("{0}:{1}", m_connectionProfile.Url, m_connectionProfile.Port));
                Connect(uri, m_connectionProfile.SecurityKey);
            }
            else
            {
                Uri uri = new Uri(string.Format("{0}:{1}", tbRemoteUrl.Text, numPort.Value));
                Connect(uri, tbKey.Text);
            }
        }

        /// <summary>
        /// Does nothing while a client already exists, which blocks a second attempt during a
        /// pending connect. Handlers are attached before Connect is called so no result event is
        /// lost, and the connect button stays disabled until one of the three events arrives.
        /// </summary>
        private void Connect(Uri uri, string securityKey)
        {
            if (m_remoteClient != null) return;

            // An empty key stops the attempt before any client is created, so m_remoteClient stays
            // null.
            if (string.IsNullOrEmpty(securityKey))
            {
                MessageBox.Show("Please, fill in Security Key.", "Missing Security Key");
                return;
            }

            m_remoteClient = new RemoteClient();
            m_remoteClient.Connected += m_remoteClient_Connected;
            m_remoteClient.Disconnected += m_remoteClient_Disconnected;
            m_remoteClient.ConnectFailed += m_remoteClient_ConnectFailed;

            m_remoteClient.Connect(uri, securityKey);
            lblStatus.Visible = true;
            lblStatus.Text = "Connecting";
            pbConnecting.Style = ProgressBarStyle.Marquee;
            pbConnecting.Visible = true;
            btnConnect.Enabled = false;
        }

        /// <summary>
        /// The event may arrive off the UI thread, so the work runs through Invoke. The IsDisposed
        /// check avoids invoking on a control that has already been torn down.
        /// </summary>
        private void m_remoteClient_ConnectFailed(object sender, EventArgs e)
        {
            if (this.IsDisposed)
                return;
            this.Invoke(new Action(() =>
            {
                // Dropping the failed client lets the next Connect, manual or from the countdown,
                // create a fresh one.
                DestroyRemoteClient();

                lblStatus.Visible = true;
                lblStatus.Text = "Connect failed";
                lblServerInfo.Visible = false;
                pbConnecting.Visible = false;
                btnConnect.Enabled = true;

                // With Auto Reconnect ticked (the designer default), a failed attempt starts the
                // countdown, which calls Connect again when it reaches zero.
                if(chkAutoReconnect.Checked)
                {
                    StarReconnectTimer();
                }
            }));
        }

        /// <summary>
        /// Stops both polling timers before dropping the client, so no tick reaches a null
        /// m_remoteClient. It then restores the disconnected UI, notifies listeners and, if
        /// enabled, schedules a reconnect.
        /// </summary>
        private void m_remoteClient_Disconnected(object sender, EventArgs e)
        {
            if (this.IsDisposed)
                return;
            this.Invoke(new Action(() =>
            {
                timerAlive.Stop();
                timerDataUpdate.Stop();

                DestroyRemoteClient();
                UpdateConnectStatus();

                lblStatus.Visible = true;
                lblStatus.Text = "Disconnected";
                lblServerInfo.Visible = false;
                pbConnecting.Visible = false;
                btnConnect.Enabled = true;

                if (Disconnected != null)
                    Disconnected(this, EventArgs.Empty);

                if(chkAutoReconnect.Checked)
                {
                    StarReconnectTimer();
                }
            }));
        }

        /// <summary>
        /// Detaches this control from the client's events so late events from the old client cannot
        /// act on a newer one, then forgets it. It expects m_remoteClient to be set.
        /// </summary>
        private void DestroyRemoteClient()
        {
            m_remoteClient.Connected -= m_remoteClient_Connected;
            m_remoteClient.Disconnected -= m_remoteClient_Disconnected;
            m_remoteClient.ConnectFailed -= m_remoteClient_ConnectFailed;
            m_remoteClient = null;
        }

        /// <summary>
        /// Resets all lists and charts, then requests the initial data at once instead of waiting
        /// for the first data tick.
        /// </summary>
        private void m_remoteClient_Connected(object sender, EventArgs e)
        {
            if (this.IsDisposed)
                return;
            this.Invoke(new Action(() =>
            {
                ClearData();
                // Selecting the players tab can raise tbSpaceMaster_SelectedIndexChanged; the next
                // line sets the base flags explicitly in either case, so grids and other entity
                // sets are not requested on connect.
                tbSpaceMaster.SelectedTab = tpPlayers;
                m_updateFlags = DataUpdate.Players | DataUpdate.Chat | DataUpdate.BannedPlayers | DataUpdate.KickedPlayers | DataUpdate.HealthValues;
                GetWorldDataAsync();
                // Runs after the client reports connected, so IsConnected is true and the
                // management controls become enabled.
                UpdateConnectStatus();
                timerAlive.Start();
                timerDataUpdate.Start();

                if (Connected != null)
                    Connected(this, EventArgs.Empty);

                tabRemoteClient.SelectedTab = tpMonitoring;

                lblStatus.Visible = true;
                lblStatus.Text = "Connected";
                lblServerInfo.Visible = true;
                lblServerInfo.Text = string.Empty;
                pbConnecting.Visible = false;
            }));
        }

        /// <summary>
        /// Empties every bound list, both charts and the stored averages. It resets the chat time
        /// to now, so only messages after this point are fetched.
        /// </summary>
        private void ClearData()
        {
            ClearCharts();
            m_notificationAverages.Clear();

            m_grids.Clear();
            m_gridsPage.Clear();
            m_players.Clear();
            m_asteroids.Clear();
            m_characters.Clear();
            m_floatingObjects.Clear();
            m_planets.Clear();
            m_cheaters.Clear();
            m_lastChatUpdate = DateTime.UtcNow;
            tbChat.Clear();
        }

        /// <summary>
        /// Removes every point but keeps the series, so UpdateCharts can keep adding points to them
        /// by name.
        /// </summary>
        private void ClearCharts()
        {
            chartHealth.SuspendLayout();
            foreach(var series in chartHealth.Series)
            {
                series.Points.Clear();
            }
            chartHealth.ResumeLayout();

            chartGameplay.SuspendLayout();
            foreach(var series in chartGameplay.Series)
            {
                series.Points.Clear();
            }
            chartGameplay.ResumeLayout();
        }

        /// <summary>
        /// Enables either the connection inputs or the management controls, never both, based on
        /// IsConnected.
        /// </summary>
        private void UpdateConnectStatus()
        {
            btnConnect.Enabled = !IsConnected;
            btnDisconnect.Enabled = IsConnected;
            tbRemoteUrl.Enabled = !IsConnected;
            numPort.Enabled = !IsConnected;
            tbKey.Enabled = !IsConnected;

            tbPlayerManagement.Enabled = IsConnected;
            tbSpaceMaster.Enabled = IsConnected;
            gbChat.Enabled = IsConnected;

            btnPowerUp.Enabled = IsConnected;
            btnDepowerGrid.Enabled = IsConnected;
            btnRemoveEntity.Enabled = IsConnected;
            btnStopEntity.Enabled = IsConnected;
        }

        /// <summary>
        /// Sends one asynchronous request per set flag. The base set
        /// Players|Chat|BannedPlayers|KickedPlayers|HealthValues (0x3E0) sends five requests, and
        /// with the Grids tab selected (0x3E1) it sends six. Requires m_remoteClient to be set.
        /// </summary>
        private void GetWorldDataAsync()
        {
            if ((m_updateFlags & DataUpdate.Grids) > 0)
                GetWorldGridsAsync();

            if ((m_updateFlags & DataUpdate.Characters) > 0)
                GetWorldCharactersAsync();

            if ((m_updateFlags & DataUpdate.FloatingObjects) > 0)
                GetWorldFloatingObjectsAsync();

            if ((m_updateFlags & DataUpdate.Planets) > 0)
                GetWorldPlanetsAsync();

            if ((m_updateFlags & DataUpdate.Asteroids) > 0)
                GetWorldAsteroidsAsync();

            if ((m_updateFlags & DataUpdate.Players) > 0)
                GetWorldPlayersAsync();

            if ((m_updateFlags & DataUpdate.Chat) > 0)
                GetBroadcastMessagesAsync();

            if ((m_updateFlags & DataUpdate.BannedPlayers) > 0)
                GetWorldBannedPlayersAsync();

            if ((m_updateFlags & DataUpdate.KickedPlayers) > 0)
                GetWorldKickedPlayersAsync();

            if ((m_updateFlags & DataUpdate.HealthValues) > 0)
                GetServerHealthValuesAsync();

            if ((m_updateFlags & DataUpdate.Cheaters) > 0)
                GetCheatersAsync();
        }

        private void WriteToLog(string content)
        {
        }

        /// <summary>
        /// The whole reply is handled on the UI thread. m_lastChatUpdate moves forward only when
        /// data arrived, so a failed fetch asks for the same time window again on the next tick.
        /// </summary>
        private void GetBroadcastMessagesAsync()
        {
            m_remoteClient.GetBroadcastMessagesAsync(m_lastChatUpdate, (response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }

                    m_lastChatUpdate = DateTime.UtcNow;

                    OnGetChatMessages(response.Data);
                }));
            });
        }

        /// <summary>
        /// Appends each new message as "time name : text". The server's own messages are skipped;
        /// SendChatMessage echoes locally whatever this control sends.
        /// </summary>
        private void OnGetChatMessages(ChatMessagesResponse response)
        {
            tbChat.SuspendLayout();

            if (response != null && response.Data != null)
            {
                foreach (ChatMessage message in response.Data.Messages)
                {
                    if (message.SteamID == (long)m_serverId)
                    {
                        continue;
                    }
                    // The timestamp is read as ticks; ToLocalTime treats the resulting
                    // unspecified-kind value as UTC before converting it to local time.
                    DateTime time = new DateTime(message.Timestamp);
                    time = time.ToLocalTime();
                    tbChat.AppendText(string.Format("{0} {1} : {2}", time, message.DisplayName, message.Content));
                    tbChat.AppendText(Environment.NewLine);

                    // Report parsing runs only when a listener is attached, so with no listener,
                    // report lines are simply displayed.
                    if (ReportRecieved != null)
                    {
                        // The prefix test ignores case, but Replace below is case-sensitive.
                        // "/report grief" yields " grief" with the leading space kept, while
                        // "/REPORT grief" keeps its full text.
                        if (message.Content.StartsWith(m_reportCommand, StringComparison.InvariantCultureIgnoreCase))
                        {
                            var details = new AlertDetails()
                            {
                                ServerName = m_serverName,
                                PlayerName = message.DisplayName,
                                ReportText = message.Content.Replace(m_reportCommand, string.Empty)
                            };
                            ReportRecieved(this, details);
                        }
                    }
                }
            }

            tbChat.ResumeLayout();
        }

        /// <summary>
        /// Only logging and the null check run inside Invoke. The diff in OnGetWorldPlayers runs on
        /// the callback's thread and invokes the UI thread itself for the list changes.
        /// </summary>
        private void GetWorldPlayersAsync()
        {
            m_remoteClient.GetWorldPlayersAsync((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }
                }));
                if (response.Data != null)
                {
                    var worldPlayers = response.Data.Data;
                    OnGetWorldPlayers(worldPlayers);
                }
            });
        }

        /// <summary>
        /// Matches current players to the reply by SteamID and updates faction and promote level in
        /// place. Each match is removed from the reply, so whatever is left in worldPlayers.Players
        /// is new. Players missing from the reply are removed.
        /// </summary>
        private void OnGetWorldPlayers(WorldPlayers worldPlayers)
        {
            if (worldPlayers == null)
                return;

            List<Player> toRemove = new List<Player>();

            foreach (var player in m_players)
            {
                Player result = worldPlayers.Players.FirstOrDefault(p => p.SteamID == player.SteamID);
                if (result == null)
                {
                    toRemove.Add(player);
                    continue;
                }
                else
                {
                    player.FactionName = result.FactionName;
                    player.FactionTag = result.FactionTag;
                    player.PromoteLevel = result.PromoteLevel;

                    worldPlayers.Players.Remove(result);
                }
            }

            this.Invoke(new Action(() =>
            {
                // Layout is suspended only when rows will actually be removed or added, and
                // resumed only if it was suspended.
                bool lbPlayersSuspandedLayout = false;

                if (toRemove.Count > 0)
                {
                    lbPlayers.SuspendLayout();
                    lbPlayersSuspandedLayout = true;
                }

                foreach (var remove in toRemove)
                {
                    m_players.Remove(remove);
                }

                if (!lbPlayersSuspandedLayout)
                {
                    if (worldPlayers.Players.Count > 0)
                    {
                        lbPlayers.SuspendLayout();
                        lbPlayersSuspandedLayout = true;
                    }
                }

                foreach (var player in worldPlayers.Players)
                {
                    m_players.Add(player);
                }

                if (lbPlayersSuspandedLayout)
                {
                    lbPlayers.ResumeLayout();
                }
            }));
        }

        /// <summary>
        /// The diff runs on the callback's thread after the Invoke returns. A reply with no data
        /// reaches OnGetWorldAsteroids as null and is ignored there.
        /// </summary>
        private void GetWorldAsteroidsAsync()
        {
            m_remoteClient.GetWorldAsteroidsAsync((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }
                }));
                OnGetWorldAsteroids(response.Data);
            });
        }

        /// <summary>
        /// Indexes the reply by EntityId; ToDictionary throws ArgumentException if the reply
        /// repeats an id. Existing asteroids get the new display name, matched entries are removed
        /// from the reply, and UpdateGridView removes the missing ones and appends what is left.
        /// </summary>
        private void OnGetWorldAsteroids(WorldAsteroidsResponse worldAsteroids)
        {
            if (worldAsteroids == null || worldAsteroids.Data == null)
                return;

            Dictionary<long, Asteroid> asteroids = worldAsteroids.Data.Asteroids.ToDictionary(a => a.EntityId, a => a);
            var toRemove = new List<Asteroid>();

            lock (m_asteroidsLock)
            {
                for (int i = 0; i < m_asteroids.Count; i++)
                {
                    Asteroid tempAsteroid = m_asteroids[i];
                    Asteroid result = null;
                    if (!asteroids.TryGetValue(tempAsteroid.EntityId, out result))
                    {
                        toRemove.Add(tempAsteroid);
                        continue;
                    }
                    else
                    {
                        tempAsteroid.DisplayName = result.DisplayName;
                        worldAsteroids.Data.Asteroids.Remove(result);
                    }
                }
            }

            UpdateGridView(gvAsteroids, m_asteroids, worldAsteroids.Data.Asteroids, toRemove);
        }

        /// <summary>
        /// Applies a diff to a bound list on the UI thread, removals first and then additions. When
        /// both lists are empty it returns without invoking, so an unchanged reply costs no UI
        /// work.
        /// </summary>
        private void UpdateGridView<T>(DataGridView gridView, BindingList<T> collection, List<T> addList, List<T> removeList)
        {
            if (removeList.Count == 0 && addList.Count == 0)
                return;

            this.Invoke(new Action(() =>
            {
                gridView.SuspendLayout();

                foreach (var temp in removeList)
                {
                    collection.Remove(temp);
                }

                foreach (var temp in addList)
                {
                    collection.Add(temp);
                }

                gridView.ResumeLayout();
            }));
        }

        private void GetWorldPlanetsAsync()
        {
            m_remoteClient.GetWorldPlanetsAsync((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }
                }));
                OnGetWorldPlanets(response.Data);
            });
        }

        /// <summary>
        /// Same diff as the asteroids, keyed by EntityId: a planet still present keeps its row and
        /// only its display name is refreshed.
        /// </summary>
        private void OnGetWorldPlanets(WorldPlanetsResponse worldPlanets)
        {
            if (worldPlanets == null || worldPlanets.Data == null)
                return;

            Dictionary<long, Planet> planets = worldPlanets.Data.Planets.ToDictionary(p => p.EntityId, p => p);
            var toRemove = new List<Planet>();

            lock (m_planetsLock)
            {
                for (int i = 0; i < m_planets.Count; i++)
                {
                    Planet tempPlanet = m_planets[i];
                    Planet result = null;
                    if (!planets.TryGetValue(tempPlanet.EntityId, out result))
                    {
                        toRemove.Add(tempPlanet);
                        continue;
                    }
                    else
                    {
                        tempPlanet.DisplayName = result.DisplayName;
                        worldPlanets.Data.Planets.Remove(result);
                    }
                }
            }

            UpdateGridView(gvPlanets, m_planets, worldPlanets.Data.Planets, toRemove);
        }

        private void GetWorldFloatingObjectsAsync()
        {
            m_remoteClient.GetWorldFloatingObjectsAsync((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }
                }));
                OnGetWorldFloatingObjects(response.Data);
            });
        }

        /// <summary>
        /// Same diff keyed by EntityId. Kind, mass, position, speed and distance are copied into
        /// the existing bound object, so its row stays in place instead of being re-added.
        /// </summary>
        private void OnGetWorldFloatingObjects(WorldFloatingObjectsResponse worldFloatingObjects)
        {
            if (worldFloatingObjects == null || worldFloatingObjects.Data == null)
                return;

            Dictionary<long, FloatingObject> objects = worldFloatingObjects.Data.FloatingObjects.ToDictionary(p => p.EntityId, p => p);
            var toRemove = new List<FloatingObject>();

            lock (m_floatingObjectsLock)
            {
                for (int i = 0; i < m_floatingObjects.Count; i++)
                {
                    FloatingObject tempObject = m_floatingObjects[i];
                    FloatingObject result = null;
                    if (!objects.TryGetValue(tempObject.EntityId, out result))
                    {
                        toRemove.Add(tempObject);
                        continue;
                    }
                    else
                    {
                        tempObject.Kind = result.Kind;
                        tempObject.Mass = result.Mass;
                        tempObject.Position = result.Position;
                        tempObject.LinearSpeed = result.LinearSpeed;
                        tempObject.DistanceToPlayer = result.DistanceToPlayer;
                        worldFloatingObjects.Data.FloatingObjects.Remove(result);
                    }
                }
            }

            UpdateGridView(gvFloatingObjects, m_floatingObjects, worldFloatingObjects.Data.FloatingObjects, toRemove);
        }

        private void GetWorldCharactersAsync()
        {
            m_remoteClient.GetWorldCharactersAsync((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }
                }));
                OnGetWorldCharacters(response.Data);
            });
        }

        /// <summary>
        /// Same diff keyed by EntityId. Mass, position and speed are copied into the existing
        /// character object, and new characters are appended.
        /// </summary>
        private void OnGetWorldCharacters(WorldCharactersResponse worldCharacters)
        {
            if (worldCharacters == null || worldCharacters.Data == null)
                return;

            Dictionary<long, Character> characters = worldCharacters.Data.Characters.ToDictionary(p => p.EntityId, p => p);
            var toRemove = new List<Character>();

            for (int i = 0; i < m_characters.Count; i++)
            {
                Character tempCharacter = m_characters[i];
                Character result = null;
                if (!characters.TryGetValue(tempCharacter.EntityId, out result))
                {
                    toRemove.Add(tempCharacter);
                    continue;
                }
                else
                {
                    tempCharacter.Mass = result.Mass;
                    tempCharacter.Position = result.Position;
                    tempCharacter.LinearSpeed = result.LinearSpeed;
                    worldCharacters.Data.Characters.Remove(result);
                }
            }

            UpdateGridView(gvCharacters, m_characters, worldCharacters.Data.Characters, toRemove);
        }

        private void GetWorldGridsAsync()
        {
            m_remoteClient.GetWorldGridsAsync((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }
                }));
                var worldGrids = response.Data;
                OnGetWorldGrids(worldGrids);
            });
        }

        /// <summary>
        /// Merges the grid reply into m_grids by EntityId, then decides whether the visible page
        /// must be rebuilt. The page count and its label are refreshed on the UI thread, or the
        /// search filter is reapplied when search text is present.
        /// </summary>
        private void OnGetWorldGrids(WorldGridsResponse worldGrids)
        {
            if (worldGrids == null || worldGrids.Data == null)
                return;

            Dictionary<long, Grid> grids = worldGrids.Data.Grids.ToDictionary(g => g.EntityId, g => g);
            bool update = false;

            lock (m_gridsLock)
            {
                int maxCount = 0;
                List<Grid> toRemove = new List<Grid>();

                // After this loop, maxCount holds the index of the last removed grid, or 0 when
                // none was removed.
                for (int i = 0; i < m_grids.Count; i++)
                {
                    Grid tempGrid = m_grids[i];
                    Grid result = null;
                    if (!grids.TryGetValue(tempGrid.EntityId, out result))
                    {
                        toRemove.Add(tempGrid);
                        maxCount = i;
                        continue;
                    }
                    else
                    {
                        tempGrid.BlocksCount = result.BlocksCount;
                        tempGrid.DisplayName = result.DisplayName;
                        tempGrid.DistanceToPlayer = result.DistanceToPlayer;
                        tempGrid.GridSize = result.GridSize;
                        tempGrid.IsPowerSwitchOn = result.IsPowerSwitchOn;
                        tempGrid.LinearSpeed = result.LinearSpeed;
                        tempGrid.Mass = result.Mass;
                        tempGrid.OwnerDisplayName = result.OwnerDisplayName;
                        tempGrid.OwnerSteamId = result.OwnerSteamId;
                        tempGrid.Position = result.Position;
                        worldGrids.Data.Grids.Remove(result);
                    }
                }
                
                // Old page bounds, clamped to the old list length. With 50 grids on page 2 they
                // are 20 and 40. A removal at index 10 gives 40 > 10, so the page is rebuilt; a
                // removal only at index 45 leaves it alone; with no removal maxCount is 0, so any
                // non-empty page is rebuilt.
                int prevStart = Math.Min(m_currentIndexFrom, m_grids.Count);
                int prevEnd = Math.Min(m_currentIndexFrom + m_itemsPerPage, m_grids.Count);
                if ((m_grids.Count == 0 && worldGrids.Data.Grids.Count != 0) || prevEnd > maxCount)
                {
                    update = true;
                }

                foreach (var tempGrid in toRemove)
                {
                    m_grids.Remove(tempGrid);
                }

                m_grids.AddRange(worldGrids.Data.Grids);

                // currEnd is the old page length; if the bound page holds a different number of
                // rows, it no longer matches and is rebuilt.
                int currEnd = prevEnd - prevStart;
                if (m_gridsPage.Count != currEnd)
                {
                    update = true;
                }
            }

            if (string.IsNullOrEmpty(txtSearchGrid.Text))
            {
                this.Invoke(new Action(() =>
                {
                    // 45 grids give ceil(45/20) = 3 pages, and an empty list still gives 1.
                    // Lowering Maximum below the current page clamps the page number, which raises
                    // numPageNumber_ValueChanged.
                    numPageNumber.Maximum = (int)Math.Max(Math.Ceiling(m_grids.Count / (float)m_itemsPerPage), 1);
                    lblMaxPages.Text = numPageNumber.Maximum.ToString();
                    if (update)
                        UpdateGridsPage();
                }));
            }
            else
            {
                this.Invoke(new Action(() =>
                {
                    UpdateGridsPageWithFilter();
                }));
            }
        }

        /// <summary>
        /// Red marks a grid whose power switch is off and green one that is on; SetNodeForeColor
        /// uses it.
        /// </summary>
        private Color GetForeColor(Grid grid)
        {
            if (!grid.IsPowerSwitchOn)
                return Color.Red;
            return Color.Green;
        }

        public void SetHost(string ip, decimal port)
        {
            if (!string.IsNullOrEmpty(ip))
            {
                tbRemoteUrl.Text = "http://" + ip;
            }
            m_remoteApiIP = ip;
            numPort.Value = port;
        }

        public void SetSecurityKey(string key)
        {
            tbKey.Text = key;
        }

        /// <summary>
        /// Sends a remove request for each selected grid and drops it from the page, filtered and
        /// full lists at once, without waiting for the reply. A grid still on the server comes back
        /// as a new entry on the next grids poll.
        /// </summary>
        private void btnRemoveEntity_Click(object sender, EventArgs e)
        {
            lock (m_gridsLock)
            {
                foreach (var row in gvGrids.SelectedRows)
                {
                    var grid = (row as DataGridViewRow).DataBoundItem as Grid;
                    if (grid != null)
                    {
                        m_remoteClient.RemoveGridAsync(grid, OnGenericResult);
                        m_gridsPage.Remove(grid);
                        if (m_filteredGrids != null)
                        {
                            m_filteredGrids.Remove(grid);
                        }
                        m_grids.Remove(grid);
                    }
                }
            }
        }

        /// <summary>
        /// Shared callback for requests whose success needs no UI change; only a failure is acted
        /// on.
        /// </summary>
        private void OnGenericResult(RestResponse response)
        {
            this.Invoke(new Action(() =>
            {
                if (!response.IsSuccessful)
                {
                    WriteToLog(response.ErrorMessage);
                }
            }));
        }

        /// <summary>
        /// Only grids whose switch is on are sent the command, so selecting a mix of grids touches
        /// just the powered ones.
        /// </summary>
        private void btnDepowerGrid_Click(object sender, EventArgs e)
        {
            foreach (var row in gvGrids.SelectedRows)
            {
                var grid = (row as DataGridViewRow).DataBoundItem as Grid;
                if (grid != null && grid.IsPowerSwitchOn)
                {
                    SendDepowerCommandAsync(grid);
                }
            }
        }

        /// <summary>
        /// The local flag flips to off only after the server reports success; a failure shows the
        /// error and leaves the row unchanged.
        /// </summary>
        private void SendDepowerCommandAsync(Grid grid)
        {
            
            m_remoteClient.DepowerGridAsync(grid, (response) =>
            {
                this.Invoke(new Action(() =>
                {
                    if (!response.IsSuccessful)
                    {
                        MessageBox.Show(response.ErrorMessage, "Error");
                        return;
                    }

                    grid.IsPowerSwitchOn = false;
                }));
            });
        }

        /// <summary>
        /// Mirror of power down: only unpowered grids are sent the command.
        /// </summary>
        private void btnPowerUp_Click(object sender, EventArgs e)
        {
            foreach (var row in gvGrids.SelectedRows)
            {
                var grid = (row as DataGridViewRow).DataBoundItem as Grid;
                if (grid != null && !grid.IsPowerSwitchOn)
                {
                    SendPowerUpCommandAsync(grid);
                }
            }
        }

        /// <summary>
        /// The local flag becomes on only after a successful reply.
        /// </summary>
        private void SendPowerUpCommandAsync(Grid grid)
        {
            
            m_remoteClient.PowerUpGridAsync(grid, (response) =>
            {
                this.Invoke(new Action(() =>
                {
                    if (!response.IsSuccessful)
                    {
                        MessageBox.Show(response.ErrorMessage, "Error");
                        return;
                    }

                    grid.IsPowerSwitchOn = true;
                }));
            });
        }

        /// <summary>
        /// Finds the child node whose key is the grid's EntityId text and recolours it by power
        /// state; if no such node exists, nothing happens.
        /// </summary>
        private void SetNodeForeColor(TreeNode parent, Grid grid)
        {
            TreeNode node = parent.Nodes[grid.EntityId.ToString()];
            if (node != null)
            {
                node.ForeColor = GetForeColor(grid);
            }
        }

        /// <summary>
        /// Sends a stop request for each selected grid; the list itself is not changed.
        /// </summary>
        private void btnStopEntity_Click(object sender, EventArgs e)
        {
            foreach (var row in gvGrids.SelectedRows)
            {
                var grid = (row as DataGridViewRow).DataBoundItem as Grid;
                if (grid != null)
                {
                    m_remoteClient.StopGridAsync(grid, OnGenericResult);
                }
            }
        }
        /// <summary>
        /// Acts on the first selected row only; the players grid is set to single selection in the
        /// designer.
        /// </summary>
        private void btnBanPlayer_Click(object sender, EventArgs e)
        {
            if (lbPlayers.SelectedRows.Count == 0)
                return;
            Player player = lbPlayers.SelectedRows[0].DataBoundItem as Player;
            if (player != null)
            {
                SendBanPlayerCommandAsync(player);
            }
        }

        private void SendBanPlayerCommandAsync(Player player)
        {
            m_remoteClient.BanPlayerAsync(player, (response) =>
            {
                this.Invoke(new Action(() =>
                {
                    if (!response.IsSuccessful)
                    {
                        MessageBox.Show(response.ErrorMessage, "Error");
                        return;
                    }
                }));
            });
        }

        private void btnKickPlayer_Click(object sender, EventArgs e)
        {
            if (lbPlayers.SelectedRows.Count == 0)
                return;
            Player player = lbPlayers.SelectedRows[0].DataBoundItem as Player;
            if (player != null)
            {
                SendKickPlayerCommandAsync(player);
            }
        }

        private void SendKickPlayerCommandAsync(Player player)
        {
            m_remoteClient.KickPlayerAsync(player, (response) =>
            {
                this.Invoke(new Action(() =>
                {
                    if (!response.IsSuccessful)
                    {
                        MessageBox.Show(response.ErrorMessage, "Error");
                        return;
                    }
                }));
            });
        }

        /// <summary>
        /// The level is raised locally before the request is sent and is capped so that 4 is the
        /// highest value produced here. The next player poll overwrites it with the server's value.
        /// </summary>
        private void btnPromotePlayer_Click(object sender, EventArgs e)
        {
            if (lbPlayers.SelectedRows.Count == 0)
                return;
            Player player = lbPlayers.SelectedRows[0].DataBoundItem as Player;
            if (player != null && player.PromoteLevel < 4)
            {
                player.PromoteLevel++;
                SendPromotePlayerCommandAsync(player);
            }
        }

        private void SendPromotePlayerCommandAsync(Player player)
        {
            m_remoteClient.PromotePlayerAsync(player, (response) =>
            {
                this.Invoke(new Action(() =>
                {
                    if (!response.IsSuccessful)
                    {
                        MessageBox.Show(response.ErrorMessage, "Error");
                        return;
                    }
                }));
            });
        }

        /// <summary>
        /// Levels of 0 are not lowered, so the local value never drops below 0; as with promotion,
        /// the next player poll replaces it.
        /// </summary>
        private void btnDemotePlayer_Click(object sender, EventArgs e)
        {
            if (lbPlayers.SelectedRows.Count == 0)
                return;
            Player player = lbPlayers.SelectedRows[0].DataBoundItem as Player;
            if (player != null && player.PromoteLevel >= 1)
            {
                player.PromoteLevel--;
                SendDemotePlayerCommandAsync(player);
            }
        }

        private void SendDemotePlayerCommandAsync(Player player)
        {
            m_remoteClient.DemotePlayerAsync(player, (response) =>
            {
                this.Invoke(new Action(() =>
                {
                    if (!response.IsSuccessful)
                    {
                        MessageBox.Show(response.ErrorMessage, "Error");
                        return;
                    }
                }));
            });
        }

        private void btnSendChatMessage_Click(object sender, EventArgs e)
        {
            SendChatMessage();
        }

        /// <summary>
        /// Empty input is ignored. The text is sent, echoed into the chat box with the local time
        /// and a fixed sender label, and then the input is cleared; the designer caps the input at
        /// 2048 characters.
        /// </summary>
        private void SendChatMessage()
        {
            if (string.IsNullOrEmpty(tbChatMessage.Text))
                return;

            SendChatMessageCommandAsync(tbChatMessage.Text);

            tbChat.SuspendLayout();
            tbChat.AppendText(string.Format("{0} {1} : {2}", DateTime.Now, "Good.Bot", tbChatMessage.Text));
            tbChat.AppendText(Environment.NewLine);
            tbChat.ResumeLayout();

            tbChatMessage.Text = string.Empty;
        }

        /// <summary>
        /// Enter sends the message. Suppressing the key press keeps the single-line box from
        /// handling Enter itself.
        /// </summary>
        private void tbChatMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Enter)
            {
                SendChatMessage();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// After a successful send it fetches chat again right away rather than waiting for the
        /// next data tick.
        /// </summary>
        private void SendChatMessageCommandAsync( string message)
        {
            
            m_remoteClient.SendChatMessageAsync(message, (response) =>
            {
                this.Invoke(new Action(() =>
                {
                    if (!response.IsSuccessful)
                    {
                        MessageBox.Show(response.ErrorMessage, "Error");
                        WriteToLog(response.ErrorMessage);
                        return;
                    }

                    GetBroadcastMessagesAsync();
                }));
            });
        }

        /// <summary>
        /// Pings every 5000 ms under m_updateLock, so Disconnect cannot clear the client between
        /// ticks' calls.
        /// </summary>
        private void timerAlive_Tick(object sender, EventArgs e)
        {
            lock (m_updateLock)
            {
                m_remoteClient.PingServerAsync();
            }
        }

        /// <summary>
        /// Skips the poll while IsConnected is false. Any exception thrown while issuing the
        /// requests tears the connection down, shows an error, and restores the disconnected UI.
        /// </summary>
        private void timerDataUpdate_Tick(object sender, EventArgs e)
        {
            try
            {
                lock (m_updateLock)
                {
                    if (IsConnected)
                    {
                        GetWorldDataAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLog(ex.Message);
                Disconnect();
                MessageBox.Show("Error on getting data from the server.", "Error");
                UpdateConnectStatus();
            }
        }

        /// <summary>
        /// Stops polling, drops the client, clears all data and raises Disconnected, all under
        /// m_updateLock. It leaves the button states to the caller, which btnDisconnect_Click
        /// handles, and it expects a client to exist.
        /// </summary>
        public void Disconnect()
        {
            lock (m_updateLock)
            {
                timerAlive.Stop();
                timerDataUpdate.Stop();

                DestroyRemoteClient();

                ClearData();
                if (Disconnected != null)
                    Disconnected(this, EventArgs.Empty);
            }
        }

        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            Disconnect();
            UpdateConnectStatus();

            lblStatus.Visible = true;
            lblStatus.Text = "Disconnected";
        }

        /// <summary>
        /// Unlike the entity handlers, the whole reply including the list diff runs inside Invoke,
        /// so the list box is only touched on the UI thread.
        /// </summary>
        private void GetWorldBannedPlayersAsync()
        {
            m_remoteClient.GetWorldBannedPlayersAsync((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }

                    OnGetWorldBannedPlayers(response.Data.Data);
                }));
            });
        }

        private void OnGetWorldBannedPlayers(WorldBannedPlayers worldBannedPlayers)
        {
            FillPlayersListBox(lbBannedPlayers, worldBannedPlayers.BannedPlayers);
        }

        private void GetWorldKickedPlayersAsync()
        {
            m_remoteClient.GetWorldKickedPlayersAsync((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }

                    OnGetWorldKickedPlayers(response.Data.Data);
                }));
            });
        }

        private void OnGetWorldKickedPlayers(WorldKickedPlayers worldKickedPlayers)
        {
            FillPlayersListBox(lbKickedPlayers, worldKickedPlayers.KickedPlayers);
        }

        /// <summary>
        /// Diffs a list box against a reply by SteamID: items missing from the reply are removed,
        /// matches are dropped from the incoming list, and the remainder is appended. BeginUpdate
        /// is paired with EndUpdate only when something changes. The incoming list is modified in
        /// the process.
        /// </summary>
        private void FillPlayersListBox(ListBox listBox, List<Player> players)
        {
            if (players == null)
                return;

            List<Player> toRemove = new List<Player>();

            foreach (Player player in listBox.Items)
            {
                Player result = players.FirstOrDefault(p => p.SteamID == player.SteamID);
                if (result == null)
                {
                    toRemove.Add(player);
                    continue;
                }
                else
                {
                    players.Remove(result);
                }
            }

            bool listBoxSuspendedLayout = false;

            if (toRemove.Count > 0)
            {
                listBox.BeginUpdate();
                listBoxSuspendedLayout = true;
            }

            foreach (var remove in toRemove)
            {
                listBox.Items.Remove(remove);
            }

            if (!listBoxSuspendedLayout)
            {
                if (players.Count > 0)
                {
                    listBox.BeginUpdate();
                    listBoxSuspendedLayout = true;
                }
            }

            foreach (var player in players)
            {
                listBox.Items.Add(player);
            }

            if (listBoxSuspendedLayout)
            {
                listBox.EndUpdate();
            }
        }

        /// <summary>
        /// Sends the unban request only; the list box changes on the next banned-players poll.
        /// </summary>
        private void btnUnBan_Click(object sender, EventArgs e)
        {
            if (lbBannedPlayers.SelectedItem == null)
                return;
            Player player = lbBannedPlayers.SelectedItem as Player;
            if (player != null)
            {
                SendUnbanPlayerCommandAsync(player);
            }
        }

        private void SendUnbanPlayerCommandAsync(Player player)
        {
            m_remoteClient.UnbanPlayerAsync(player, (response) =>
            {
                this.Invoke(new Action(() =>
                {
                    if (!response.IsSuccessful)
                    {
                        MessageBox.Show(response.ErrorMessage, "Error");
                        return;
                    }
                }));
            });
        }

        /// <summary>
        /// Sends the request only; the entry leaves the list on the next kicked-players poll.
        /// </summary>
        private void btnRemoveFromKickedList_Click(object sender, EventArgs e)
        {
            if (lbKickedPlayers.SelectedItem == null)
                return;
            Player player = lbKickedPlayers.SelectedItem as Player;
            if (player != null)
            {
                SendRemoveKickPlayerCommandAsync(player);
            }
        }

        private void SendRemoveKickPlayerCommandAsync(Player player)
        {
            m_remoteClient.RemoveKickedPlayerAsync(player, (response) =>
            {
                this.Invoke(new Action(() =>
                {
                    if (!response.IsSuccessful)
                    {
                        MessageBox.Show(response.ErrorMessage, "Error");
                        return;
                    }
                }));
            });
        }

        /// <summary>
        /// Public entry for a server stop request; on failure a generic message is shown.
        /// </summary>
        public void StopServer()
        {
            m_remoteClient.StopServer((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    if (!response.IsSuccessful)
                    {
                        MessageBox.Show("Error when trying to stop the server.", "Error");
                        WriteToLog(response.ErrorMessage);
                        return;
                    }
                }));
            });
        }

        /// <summary>
        /// The reply is handled on the UI thread, so the nested Invoke in OnGetServerHealthValues
        /// runs directly on that thread.
        /// </summary>
        private void GetServerHealthValuesAsync()
        {
            m_remoteClient.GetServerHealthValuesAsync((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }

                    OnGetServerHealthValues(response.Data);
                }));
            });
        }

        /// <summary>
        /// Adds the sample to the charts before checking notifications, and records the server id
        /// and name used by chat filtering and report alerts. The status strip shows server, world,
        /// version and CPU load.
        /// </summary>
        private void OnGetServerHealthValues(ServerHealthValuesResponse serverHealthValues)
        {
            if (serverHealthValues == null || serverHealthValues.Data == null)
                return;

            this.Invoke(new Action(() =>
            {
                UpdateCharts(serverHealthValues);
                CheckNotifications(serverHealthValues);

                string message = string.Format("Server: {0}   World: {1}   Version: {2}   CPU Load: {3} %",
                                               serverHealthValues.Data.ServerName, serverHealthValues.Data.WorldName, serverHealthValues.Data.Version,
                                               serverHealthValues.Data.SimulationCpuLoad);
                m_serverId = serverHealthValues.Data.ServerId;
                m_serverName = serverHealthValues.Data.ServerName;
                lblServerInfo.Text = message;
            }));

        }

        /// <summary>
        /// Checks each rule against the stored average for the series named by its Key ("Simulation
        /// Speed", "CPU Load", "Used PCU" or "Players"). A key with no average yet is skipped. Both
        /// comparisons are strict: with Above and Value 80, an average of 85 fires but 80 does not.
        /// </summary>
        private void CheckNotifications(ServerHealthValuesResponse serverHealthValues)
        {
            if (NotificationFired == null || Notifications == null)
                return;

            foreach (var setting in Notifications)
            {
                double average = 0;
                if (m_notificationAverages.TryGetValue(setting.Key, out average))
                {
                    var details = new AlertDetails()
                    {
                        ServerName = serverHealthValues.Data.ServerName,
                        WorldName = serverHealthValues.Data.WorldName,
                        ActualAverageValue = average,
                        NotificationSettings = setting
                    };

                    switch (setting.Condition)
                    {
                        case NotificationSettings.Conditions.Above:
                            if (average > setting.Value)
                            {
                                NotificationFired(this, details);
                            }
                            break;
                        case NotificationSettings.Conditions.Below:
                            if (setting.Value > average)
                            {
                                NotificationFired(this, details);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Starts at int.MinValue, so the first sample never clears the charts. A TotalTime lower
        /// than the previous one clears them before the new point is added.
        /// </summary>
        private int m_lastServerTotalTime = int.MinValue;
        /// <summary>
        /// ReScaleChart runs before the new points are added, so the averages checked next come
        /// from the samples before this one.
        /// </summary>
        private void UpdateCharts(ServerHealthValuesResponse serverHealthValues)
        {
            if(m_lastServerTotalTime > serverHealthValues.Data.TotalTime)
            {
                ClearCharts();
            }
            m_lastServerTotalTime = serverHealthValues.Data.TotalTime;

            chartHealth.SuspendLayout();
            ReScaleChart(chartHealth, true);
            chartHealth.Series["Simulation Speed"].Points.Add(new System.Windows.Forms.DataVisualization.Charting.DataPoint(serverHealthValues.Data.TotalTime, serverHealthValues.Data.SimSpeed));
            chartHealth.Series["CPU Load"].Points.Add(new System.Windows.Forms.DataVisualization.Charting.DataPoint(serverHealthValues.Data.TotalTime, serverHealthValues.Data.SimulationCpuLoad));
            chartHealth.ResumeLayout();

            chartGameplay.SuspendLayout();
            ReScaleChart(chartGameplay, true);
            chartGameplay.Series["Used PCU"].Points.Add(new System.Windows.Forms.DataVisualization.Charting.DataPoint(serverHealthValues.Data.TotalTime, serverHealthValues.Data.UsedPCU));
            chartGameplay.Series["Players"].Points.Add(new System.Windows.Forms.DataVisualization.Charting.DataPoint(serverHealthValues.Data.TotalTime, serverHealthValues.Data.Players));
            chartGameplay.ResumeLayout();
        }

        /// <summary>
        /// Latest trailing averages keyed by series name across both charts; ReScaleChart fills it
        /// and ClearData empties it.
        /// </summary>
        private Dictionary<string, double> m_notificationAverages = new Dictionary<string, double>();

        /// <summary>
        /// For each series, drops the oldest point once the X span divided by 60 reaches the
        /// minutes in numResetGraph (default 15). With first X 0 and last X 900, 900/60 = 15, so
        /// one point is removed; only one point goes per call. It then averages the last
        /// m_pointCountForAverage Y values: 10, 20, 30, 40 gives 25.
        /// </summary>
        private void ReScaleChart(System.Windows.Forms.DataVisualization.Charting.Chart chart, bool calculateAverages = false)
        {
            for(int i = 0; i < chart.Series.Count; i++)
            {
                var series = chart.Series[i];
                if (series.Points.Count > 0)
                {
                    double start = series.Points[0].XValue;

                    if (((series.Points[series.Points.Count - 1].XValue - start) / 60) >= (int)numResetGraph.Value)
                    {
                        series.Points.RemoveAt(0);
                        chart.ChartAreas[series.ChartArea].RecalculateAxesScale();
                    }

                    if(calculateAverages && series.Points.Count > m_pointCountForAverage)
                    {
                        int index = series.Points.Count - 1;
                        double sum = 0;
                        for (int j = index; j > index - m_pointCountForAverage; j--)
                        {
                            sum += series.Points[j].YValues[0];
                        }
                        m_notificationAverages[series.Name] = sum / m_pointCountForAverage;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the page for the new page number, using the filtered list when search text is
        /// present.
        /// </summary>
        private void numPageNumber_ValueChanged(object sender, EventArgs e)
        {
            UpdateGridsPage();
        }

        /// <summary>
        /// Cuts one page out of m_grids, or out of m_filteredGrids when searching, and binds it.
        /// With 45 grids on page 3: from 40, count min(60,45)-40 = 5. A page past the end gives a
        /// count of 0 or less and leaves the current rows bound.
        /// </summary>
        private void UpdateGridsPage()
        {
            List<Grid> range = null;
            lock (m_gridsLock)
            {
                List<Grid> sourceList;
                if (string.IsNullOrEmpty(txtSearchGrid.Text))
                    sourceList = m_grids;
                else
                    sourceList = m_filteredGrids;

                m_currentIndexFrom = (int)(((numPageNumber.Value - 1) * m_itemsPerPage));
                int rangeCount = Math.Min(m_currentIndexFrom + m_itemsPerPage, sourceList.Count) - m_currentIndexFrom;
                if (rangeCount <= 0)
                    return;

                // GetRange makes a separate list, so later changes to the source list do not reach
                // the bound page.
                range = sourceList.GetRange(m_currentIndexFrom, rangeCount);
            }
            UpdateGridsSource(range);
        }

        /// <summary>
        /// The BindingList constructor wraps the given list rather than copying it, so the grid
        /// shows exactly that list object.
        /// </summary>
        private void UpdateGridsSource(List<Grid> range)
        {
            gvGrids.SuspendLayout();
            m_gridsPage = new BindingList<Grid>(range);
            gridsSource.DataSource = m_gridsPage;
            gvGrids.ResumeLayout();
        }

        private void txtSearchGrid_TextChanged(object sender, EventArgs e)
        {
            UpdateGridsPageWithFilter();
        }

        /// <summary>
        /// With empty search text it falls back to normal paging. Otherwise it keeps grids whose
        /// display or owner name contains the text (case-sensitive) or whose GridSize equals it
        /// exactly. It updates the page count and binds every match at once instead of one page.
        /// </summary>
        private void UpdateGridsPageWithFilter()
        {
            string searchText = txtSearchGrid.Text;

            if(string.IsNullOrEmpty(searchText))
            {
                UpdateGridsPage();
                return;
            }

            lock (m_gridsLock)
            {
                m_filteredGrids = m_grids.Where(g =>
                    g.DisplayName.Contains(searchText) ||
                    g.OwnerDisplayName.Contains(searchText) ||
                    g.GridSize == searchText).ToList();
            }

            numPageNumber.Maximum = (int)Math.Max(Math.Ceiling(m_filteredGrids.Count / (float)m_itemsPerPage), 1);
            lblMaxPages.Text = numPageNumber.Maximum.ToString();
            UpdateGridsSource(m_filteredGrids);
        }

        /// <summary>
        /// Sends a stop request for each selected character; the list is not changed locally.
        /// </summary>
        private void btnStopCharacter_Click(object sender, EventArgs e)
        {
            foreach (var row in gvCharacters.SelectedRows)
            {
                var character = (row as DataGridViewRow).DataBoundItem as Character;
                if (character != null)
                {
                    m_remoteClient.StopCharacterAsync(character, OnGenericResult);
                }
            }
        }

        /// <summary>
        /// Removes each selected object locally as its request is sent. An object still on the
        /// server is added back by the next floating-objects poll.
        /// </summary>
        private void btnRemoveFloatingObject_Click(object sender, EventArgs e)
        {
            lock (m_floatingObjectsLock)
            {
                gvFloatingObjects.SuspendLayout();
                foreach (var row in gvFloatingObjects.SelectedRows)
                {
                    var foatingObject = (row as DataGridViewRow).DataBoundItem as FloatingObject;
                    if (foatingObject != null)
                    {
                        m_remoteClient.RemoveFloatingObjectAsync(foatingObject, OnGenericResult);
                        m_floatingObjects.Remove(foatingObject);
                    }
                }
                gvFloatingObjects.ResumeLayout();
            }
        }

        private void btnStopFloatingObject_Click(object sender, EventArgs e)
        {
            foreach (var row in gvFloatingObjects.SelectedRows)
            {
                var foatingObject = (row as DataGridViewRow).DataBoundItem as FloatingObject;
                if (foatingObject != null)
                {
                    m_remoteClient.StopFloatingObjectAsync(foatingObject, OnGenericResult);
                }
            }
        }

        /// <summary>
        /// Same pattern as floating objects: the planet is removed locally at once and returns on
        /// the next poll if it still exists.
        /// </summary>
        private void btnRemovePlanet_Click(object sender, EventArgs e)
        {
            lock (m_planetsLock)
            {
                gvPlanets.SuspendLayout();
                foreach (var row in gvPlanets.SelectedRows)
                {
                    var planet = (row as DataGridViewRow).DataBoundItem as Planet;
                    if (planet != null)
                    {
                        m_remoteClient.RemovePlanetAsync(planet, OnGenericResult);
                        m_planets.Remove(planet);
                    }
                }
                gvPlanets.ResumeLayout();
            }
        }

        /// <summary>
        /// Same pattern for asteroids under the asteroid lock.
        /// </summary>
        private void btnRemoveAsteroid_Click(object sender, EventArgs e)
        {
            lock (m_asteroidsLock)
            {
                gvAsteroids.SuspendLayout();
                foreach (var row in gvAsteroids.SelectedRows)
                {
                    var asteroid = (row as DataGridViewRow).DataBoundItem as Asteroid;
                    if (asteroid != null)
                    {
                        m_remoteClient.RemoveAsteroidAsync(asteroid, OnGenericResult);
                        m_asteroids.Remove(asteroid);
                    }
                }
                gvAsteroids.ResumeLayout();
            }
        }

        /// <summary>
        /// Resets to the base set (0x3E0), then adds the selected tab's flag, so only one entity
        /// set is polled at a time; the Grids tab gives 0x3E1, and tabs without a tag keep the base
        /// set.
        /// </summary>
        private void tbSpaceMaster_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_updateFlags = DataUpdate.Players | DataUpdate.Chat | DataUpdate.BannedPlayers | DataUpdate.KickedPlayers | DataUpdate.HealthValues;

            if (tbSpaceMaster.SelectedTab == null || tbSpaceMaster.SelectedTab.Tag == null)
                return;

            m_updateFlags |= ((DataUpdate)tbSpaceMaster.SelectedTab.Tag);
        }

        private void tbRemoteUrl_Validating(object sender, CancelEventArgs e)
        {
            Match m = m_urlRegex.Match(tbRemoteUrl.Text);
            if (m.Success)
            {
                decimal port;
                if(decimal.TryParse(m.Groups["port"].Value, out port))
                {
                    numPort.Value = port;
                    tbRemoteUrl.Text = tbRemoteUrl.Text.Replace(":" + m.Groups["port"].Value, string.Empty);
                }
            }

            Uri uri;
            e.Cancel = !Uri.TryCreate(string.Format("{0}:{1}", tbRemoteUrl.Text, numPort.Value), UriKind.Absolute, out uri) || uri == null || uri.Scheme != Uri.UriSchemeHttp;
            if (e.Cancel)
            {
                MessageBox.Show("Not a valid URL. Use http with DNS name or IP.", "Warning", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Sorts all of m_grids by the clicked column's property, read through reflection,
        /// alternating direction on each click, and then refreshes the page. The sort uses the
        /// default comparer on the property values.
        /// </summary>
        private void gvGrids_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.ColumnIndex >= 0 && e.ColumnIndex < gvGrids.Columns.Count)
            {
                m_gridSortedColumn = gvGrids.Columns[e.ColumnIndex];
                m_gridSortedColumn.SortMode = DataGridViewColumnSortMode.Programmatic;
                string propertyName = m_gridSortedColumn.DataPropertyName;
                if (m_gridSortOrder == SortOrder.Ascending)
                    m_grids = m_grids.OrderByDescending(g => g.GetType().GetProperty(propertyName).GetValue(g)).ToList();
                else
                    m_grids = m_grids.OrderBy(g => g.GetType().GetProperty(propertyName).GetValue(g)).ToList();

                m_gridSortOrder = m_gridSortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;

                if (string.IsNullOrEmpty(txtSearchGrid.Text))
                {
                    UpdateGridsPage();
                }
                else
                {
                    UpdateGridsPageWithFilter();
                }

                // The column is fetched again by name because the page refresh rebinds the data
                // source before the sort glyph is set.
                m_gridSortedColumn = gvGrids.Columns[m_gridSortedColumn.Name];
                m_gridSortedColumn.HeaderCell.SortGlyphDirection = m_gridSortOrder;
            }
        }

        /// <summary>
        /// Payload for both NotificationFired and ReportRecieved. Health alerts fill the server and
        /// world names, the average and the rule, while reports fill the server name, player name
        /// and report text.
        /// </summary>
        public struct AlertDetails
        {
            public string ServerName;
            public string WorldName;
            public double ActualAverageValue;
            private string m_playerName;
            private string m_reportText;
            private NotificationSettings m_settings;
            public bool LostConnection;

            public string PlayerName
            {
                get
                {
                    return m_playerName;
                }
                set
                {
                    m_playerName = value;
                }
            }

            public string ReportText
            {
                get
                {
                    return m_reportText;
                }
                set
                {
                    m_reportText = value;
                }
            }

            public NotificationSettings NotificationSettings
            {
                get
                {
                    return m_settings;
                }
                set
                {
                    m_settings = value;
                }
            }
        }

        /// <summary>
        /// Hides the manual connection inputs and connects with the profile; later reconnects reuse
        /// the same profile.
        /// </summary>
        public void Connect(RemoteClientConfiguration.ConnectionProfile profile)
        {
            m_connectionProfile = profile;
            gbConnection.Visible = false;
            Connect();
        }

        /// <summary>
        /// Swaps the connect button for cancel, fills the progress bar to m_reconnectTime in block
        /// style, and starts the one-second countdown.
        /// </summary>
        private void StarReconnectTimer()
        {
            btnConnect.Visible = false;
            btnCancelReconnect.Visible = true;
            m_currentReconnectTime = m_reconnectTime;
            timerReconnect.Enabled = true;
            pbConnecting.Maximum = m_reconnectTime;
            pbConnecting.Value = m_reconnectTime;
            pbConnecting.Style = ProgressBarStyle.Blocks;
            lblStatus.Visible = true;
            lblStatus.Text = string.Format("Reconnecting in {0} seconds", m_currentReconnectTime);
            pbConnecting.Visible = true;
        }

        /// <summary>
        /// The count is lowered before it is shown, so the first tick displays 9. At 0 the timer
        /// stops, the connect button returns, and Connect runs with the current profile or field
        /// values.
        /// </summary>
        private void timerReconnect_Tick(object sender, EventArgs e)
        {
            m_currentReconnectTime--;
            this.Invoke(new Action(() =>
            {
                pbConnecting.Value = m_currentReconnectTime;
                lblStatus.Text = string.Format("Reconnecting in {0} seconds", m_currentReconnectTime);
            }));

            if(m_currentReconnectTime <= 0)
            {
                timerReconnect.Enabled = false;

                this.Invoke(new Action(() =>
                {
                    btnConnect.Visible = true;
                    btnCancelReconnect.Visible = false;
                    Connect();
                }));
                
            }
        }

        /// <summary>
        /// Stops the countdown and restores the idle connect button without attempting a
        /// connection.
        /// </summary>
        private void btnCancelReconnect_Click(object sender, EventArgs e)
        {
            timerReconnect.Enabled = false;
            lblStatus.Visible = false;
            pbConnecting.Visible = false;

            btnConnect.Visible = true;
            btnConnect.Enabled = true;
            btnCancelReconnect.Visible = false;
        }

        /// <summary>
        /// Applies the new refresh period in milliseconds, so 12 seconds gives 12000.
        /// </summary>
        private void numRefreshTime_ValueChanged(object sender, EventArgs e)
        {
            timerDataUpdate.Interval = (int)(numRefreshTime.Value * 1000);
        }

        /// <summary>
        /// The whole reply, including the diff, is handled on the UI thread.
        /// </summary>
        private void GetCheatersAsync()
        {
            m_remoteClient.GetCheatersAsync((response) =>
            {
                this.Invoke(new Action(() =>
                {
                    WriteToLog(response.Content);
                    if (response.Data == null)
                    {
                        WriteToLog(response.ErrorMessage);
                        return;
                    }

                    OnGetCheaters(response.Data.Data);
                }));
            });
        }

        /// <summary>
        /// Diffs by record Id: records still present are kept as they are, without copying fields,
        /// missing ones are removed, and unseen ones are appended. ToDictionary throws if the reply
        /// repeats an Id.
        /// </summary>
        private void OnGetCheaters(CheatersList cheaters)
        {
            if (cheaters == null || cheaters.Cheaters == null)
                return;

            Dictionary<uint, CheaterRecord> dic = cheaters.Cheaters.ToDictionary(r => r.Id, r => r);
            var toRemove = new List<CheaterRecord>();

            lock (m_cheatersLock)
            {
                for (int i = 0; i < m_cheaters.Count; i++)
                {
                    CheaterRecord tempCheater = m_cheaters[i];
                    CheaterRecord result = null;
                    if (!dic.TryGetValue(tempCheater.Id, out result))
                    {
                        toRemove.Add(tempCheater);
                        continue;
                    }
                    else
                    {
                        cheaters.Cheaters.Remove(result);
                    }
                }
            }

            UpdateGridView(gvCheaters, m_cheaters, cheaters.Cheaters, toRemove);
        }
    }
}
