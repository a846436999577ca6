/*
 * Tests the remote client against a StandIn server object that each test opens in a using block.
 * Tests either call the server API through a client from server.Client, or go through a
 * RemoteClientControl that server.Connect returns. Private controls are reached by field name with
 * server.Field, and handlers are called with server.Invoke. Timer-driven and asynchronous results
 * are awaited with StandIn.Until. Act and Read turn the callback-style client methods into
 * blocking calls. RemoteClientConfiguration.Instance is shared by all tests, so tests that add a
 * profile remove it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using RestSharp;
using Xunit;

namespace VRage.Tests.RemoteClient
{
    using VRage.RemoteClient.Core;

    public class RemoteClientTests
    {
        /// <summary>
        /// One fixed folder under the temp path, shared by every run and every test in this class.
        /// </summary>
        static readonly string m_configFolder = Path.Combine(Path.GetTempPath(), "rc-tests-config");

        /// <summary>
        /// The static constructor runs before any test in this class touches
        /// RemoteClientConfiguration, so the configuration is read from and saved to
        /// m_configFolder.
        /// </summary>
        static RemoteClientTests()
        {
            // The configuration lives under the application data folder, which Mono takes from here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_configFolder);
        }

        /// <summary>
        /// Runs a callback-style client call until its response arrives, then asserts the response
        /// succeeded.
        /// </summary>
        static void Act(Action<Action<RestResponse>> call)
        {
            Assert.True(StandIn.Call(call).IsSuccessful);
        }

        /// <summary>
        /// As Act, but returns the deserialized Data of the typed response without checking
        /// success.
        /// </summary>
        static T Read<T>(Action<Action<RestResponse<T>>> call) where T : class
        {
            return StandIn.Call(call).Data;
        }

        [Fact]
        public void SavedProfileConnectsAndProfilesAreAddedAndRemoved()
        {
            // A folder without a file, as a crash log leaves it.
            var folder = Path.Combine(m_configFolder, RemoteClientConfiguration.ApppName);
            // The folder exists but the configuration file is deleted, so Instance starts from a
            // folder that holds no file.
            Directory.CreateDirectory(folder);
            File.Delete(Path.Combine(folder, "VRageRemoteClient.cfg"));
            using (var server = new StandIn())
            {
                var config = RemoteClientConfiguration.Instance;
                config.Profiles.Add(server.Profile);
                config.Save();
                // The profile is read back with Load, not from Instance, which proves it reached
                // the file before it is used to connect.
                server.Connect(RemoteClientConfiguration.Load().Profiles.Single());
                Assert.Equal("Connected", server.Field<ToolStripStatusLabel>("lblStatus").Text);
                // Removing the profile and saving must leave the reloaded file with no profiles.
                config.Profiles.Remove(server.Profile);
                config.Save();
                Assert.Empty(RemoteClientConfiguration.Load().Profiles);
            }
        }

        [Fact]
        public void HealthChartsFillAndAlertsFire()
        {
            using (var server = new StandIn())
            {
                var control = server.Connect(server.Profile);
                RemoteClientControl.AlertDetails? alert = null;
                control.NotificationFired += (s, e) => alert = e;
                // Any CPU load is above -1, so the rule fires on the first health sample that
                // arrives.
                control.Notifications.Add(new NotificationSettings { Name = "Busy", Key = "CPU Load", Value = -1, Condition = NotificationSettings.Conditions.Above });
                StandIn.Until(() => alert != null);
                Assert.Equal("Stand-in World", alert.Value.WorldName);
                // The chart must have gathered more than four CPU samples by the time the alert
                // fires.
                Assert.True(server.Field<Chart>("chartHealth").Series["CPU Load"].Points.Count > 4);
            }
        }

        [Fact]
        public void EachFiringRuleIsMailedOncePerDelay()
        {
            // A small SMTP listener that keeps what each DATA carries; its thread ends with the process.
            var sink = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port. The port actually used is read from
            // LocalEndpoint below.
            sink.Start();
            var mails = new List<string>();
            new Thread(() =>
            {
                // Each connection is greeted with 220. DATA gets 354, and the body is read up to
                // the lone "." line. Every command is then answered 250, and QUIT ends the
                // connection with 221.
                while (true)
                    using (var connection = sink.AcceptTcpClient())
                    using (var reader = new StreamReader(connection.GetStream()))
                    using (var writer = new StreamWriter(connection.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 sink");
                        for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT");)
                        {
                            if (line.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                var mail = "";
                                for (string data; (data = reader.ReadLine()) != ".";)
                                    mail += data + "\n";
                                // The lock guards the list against the test thread, which reads it
                                // after the wait below.
                                lock (mails) mails.Add(mail);
                            }
                            writer.WriteLine("250 ok");
                        }
                        writer.WriteLine("221 bye");
                    }
            }) { IsBackground = true }.Start();

            var config = RemoteClientConfiguration.Instance;
            config.SmtpHost = "127.0.0.1";
            config.SmtpPort = ((IPEndPoint)sink.LocalEndpoint).Port;
            // The delay is 1, and each rule fires many times while the test waits below. Yet
            // exactly one mail per rule is expected.
            config.AntispamDelay = 1;
            config.EmailFromAddress = "client@localhost";
            config.EmailToAddress = "admin@localhost";
            config.NotificationEmailBody = "{NotificationName} on {ServerName} in {WorldName}: {NotificationCondition} {NotificationValue}, now {ActualValue}";
            config.Notifications = new List<NotificationSettings>
            {
                new NotificationSettings { Name = "Busy", Key = "CPU Load", Value = -1, Condition = NotificationSettings.Conditions.Above },
                new NotificationSettings { Name = "Crowd", Key = "Players", Value = 2, Condition = NotificationSettings.Conditions.Above },
            };
            using (var server = new StandIn())
            using (var form = new VRage.RemoteClient.MainForm())
            {
                config.Profiles.Add(server.Profile);
                try
                {
                    // The connect dialog opens as the window is shown: the profile is chosen there and connected.
                    var pick = new System.Windows.Forms.Timer { Interval = 50 };
                    pick.Tick += (s, e) =>
                    {
                        var dialog = Application.OpenForms.OfType<VRage.RemoteClient.ConnectForm>().FirstOrDefault();
                        if (dialog == null)
                            return;
                        pick.Stop();
                        var profiles = (Telerik.WinControls.UI.RadListControl)typeof(VRage.RemoteClient.ConnectForm).GetField("rlProfiles", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                        profiles.SelectedIndex = profiles.Items.Count - 1;
                        ((Button)typeof(VRage.RemoteClient.ConnectForm).GetField("btnConnect", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).PerformClick();
                    };
                    pick.Start();
                    form.Show();
                    var tabs = form.Controls.OfType<TabControl>().Single();
                    // The connection shows up as a single tab holding the RemoteClientControl.
                    StandIn.Until(() => tabs.TabPages.Count == 1);
                    server.Control = (RemoteClientControl)tabs.TabPages[0].Controls[0];
                    // A 100 ms update interval makes the 21 firings waited for below arrive
                    // quickly.
                    server.Field<System.Windows.Forms.Timer>("timerDataUpdate").Interval = 100;
                    int fired = 0;
                    server.Control.NotificationFired += (s, e) => fired++;
                    StandIn.Until(() => fired > 20);

                    Assert.Equal(2, mails.Count);
                    // The CPU value varies, so only the text up to "now " is checked for Busy.
                    Assert.Contains(mails, m => m.Contains("Subject: Alert: Busy on Stand-in Server") && m.Contains("Busy on Stand-in Server in Stand-in World: above -1, now "));
                    Assert.Contains(mails, m => m.Contains("Subject: Alert: Crowd on Stand-in Server") && m.Contains("Crowd on Stand-in Server in Stand-in World: above 2, now 5"));
                }
                finally
                {
                    form.Close();
                    // Runs even when an assertion fails, so the shared configuration doesn't keep
                    // this server's profile.
                    config.Profiles.Remove(server.Profile);
                }
            }
        }

        [Fact]
        public void ChatIsSentAndRead()
        {
            using (var server = new StandIn())
            {
                var client = server.Client();
                // Starting one second back makes sure the message just sent falls inside the
                // requested time range.
                var since = DateTime.UtcNow.AddSeconds(-1);
                Act(cb => client.SendChatMessageAsync("hello", cb));
                var messages = Read<ChatMessagesResponse>(cb => client.GetBroadcastMessagesAsync(since, cb)).Data.Messages;
                Assert.Equal("hello", messages.Single().Content);
            }
        }

        [Fact]
        public void PlayerActionsMoveAndChangePlayers()
        {
            using (var server = new StandIn())
            {
                var client = server.Client();
                var players = Read<WorldPlayersResponse>(client.GetWorldPlayersAsync).Data.Players;
                // Two promotes and one demote should leave player 2 at level 1. The test expects
                // the listed levels to be 1, 0, 0.
                Act(cb => client.BanPlayerAsync(players[0], cb));
                Act(cb => client.KickPlayerAsync(players[1], cb));
                Act(cb => client.PromotePlayerAsync(players[2], cb));
                Act(cb => client.PromotePlayerAsync(players[2], cb));
                Act(cb => client.DemotePlayerAsync(players[2], cb));
                var online = Read<WorldPlayersResponse>(client.GetWorldPlayersAsync).Data.Players;
                Assert.Equal(new[] { 1, 0, 0 }, online.Select(p => p.PromoteLevel));
                Assert.Equal(players[0].SteamID, Read<WorldBannedPlayersResponse>(client.GetWorldBannedPlayersAsync).Data.BannedPlayers.Single().SteamID);
                Assert.Equal(players[1].SteamID, Read<WorldKickedPlayersResponse>(client.GetWorldKickedPlayersAsync).Data.KickedPlayers.Single().SteamID);
                // Unbanning and removing the kick must empty both lists again.
                Act(cb => client.UnbanPlayerAsync(players[0], cb));
                Act(cb => client.RemoveKickedPlayerAsync(players[1], cb));
                Assert.Empty(Read<WorldBannedPlayersResponse>(client.GetWorldBannedPlayersAsync).Data.BannedPlayers);
                Assert.Empty(Read<WorldKickedPlayersResponse>(client.GetWorldKickedPlayersAsync).Data.KickedPlayers);
            }
        }

        [Fact]
        public void GridsArePagedSearchedSortedAndActedOn()
        {
            using (var server = new StandIn())
            {
                server.Connect(server.Profile);
                server.Field<TabControl>("tabRemoteClient").SelectedTab = server.Field<TabPage>("tabPage1");
                server.Field<TabControl>("tbSpaceMaster").SelectedTab = server.Field<TabPage>("tpGrids");
                var view = server.Field<DataGridView>("gvGrids");
                Func<Grid[]> shown = () => view.Rows.Cast<DataGridViewRow>().Select(r => (Grid)r.DataBoundItem).ToArray();
                // Three pages with 20 rows on the first mean 45 grids in all (20 + 20 + 5), as the
                // page-3 count below confirms.
                StandIn.Until(() => server.Field<Label>("lblMaxPages").Text == "3" && shown().Length == 20);
                server.Field<NumericUpDown>("numPageNumber").Value = 3;
                Assert.Equal(5, shown().Length);
                // The search text filters down to the single matching grid on its own.
                server.Field<TextBox>("txtSearchGrid").Text = "Grid 07";
                Assert.Equal("Grid 07", shown().Single().DisplayName);
                server.Field<TextBox>("txtSearchGrid").Text = "";
                server.Field<NumericUpDown>("numPageNumber").Value = 1;
                var click = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
                // The header-click handler is called directly with column Position and row -1, as
                // a header click would give it. Page 1 must then be sorted by Position.
                server.Invoke("gvGrids_ColumnHeaderMouseClick", view, new DataGridViewCellMouseEventArgs(view.Columns["Position"].Index, -1, 0, 0, click));
                Assert.Equal(shown().OrderBy(g => g.Position).ToArray(), shown());

                var client = server.Field<RemoteClient>("m_remoteClient");
                // Re-reads the list on every call, so each check sees the server's state after the
                // action before it.
                Func<Grid> first = () => Read<WorldGridsResponse>(client.GetWorldGridsAsync).Data.Grids[0];
                var grid = first();
                Act(cb => client.DepowerGridAsync(grid, cb));
                Assert.False(first().IsPowerSwitchOn);
                Act(cb => client.PowerUpGridAsync(grid, cb));
                Assert.True(first().IsPowerSwitchOn);
                Act(cb => client.StopGridAsync(grid, cb));
                Assert.Equal(0, first().LinearSpeed);
                Act(cb => client.RemoveGridAsync(grid, cb));
                // After removal, the first grid is a different entity.
                Assert.NotEqual(grid.EntityId, first().EntityId);
            }
        }

        [Fact]
        public void CharactersFloatingObjectsPlanetsAndAsteroidsAreStoppedAndRemoved()
        {
            using (var server = new StandIn())
            {
                var client = server.Client();
                var character = Read<WorldCharactersResponse>(client.GetWorldCharactersAsync).Data.Characters[0];
                Act(cb => client.StopCharacterAsync(character, cb));
                Assert.Equal(0, Read<WorldCharactersResponse>(client.GetWorldCharactersAsync).Data.Characters[0].LinearSpeed);
                var floating = Read<WorldFloatingObjectsResponse>(client.GetWorldFloatingObjectsAsync).Data.FloatingObjects;
                Act(cb => client.StopFloatingObjectAsync(floating[0], cb));
                Act(cb => client.RemoveFloatingObjectAsync(floating[1], cb));
                Act(cb => client.RemovePlanetAsync(Read<WorldPlanetsResponse>(client.GetWorldPlanetsAsync).Data.Planets[0], cb));
                Act(cb => client.RemoveAsteroidAsync(Read<WorldAsteroidsResponse>(client.GetWorldAsteroidsAsync).Data.Asteroids[0], cb));
                floating = Read<WorldFloatingObjectsResponse>(client.GetWorldFloatingObjectsAsync).Data.FloatingObjects;
                // Three floating objects remain. The stopped one has speed 0 and the other two
                // still move at 1.
                Assert.Equal(new[] { 0f, 1f, 1f }, floating.Select(f => f.LinearSpeed));
                Assert.Single(Read<WorldPlanetsResponse>(client.GetWorldPlanetsAsync).Data.Planets);
                // One planet and four asteroids are left after one of each is removed.
                Assert.Equal(4, Read<WorldAsteroidsResponse>(client.GetWorldAsteroidsAsync).Data.Asteroids.Count);
            }
        }

        [Fact]
        public void StoppedServerDisconnectsAndRefusesConnects()
        {
            using (var server = new StandIn())
            {
                var control = server.Connect(server.Profile);
                bool disconnected = false;
                control.Disconnected += (s, e) => disconnected = true;
                // After StopServer the control raises Disconnected, and a new client from the
                // server reports not connected.
                control.StopServer();
                StandIn.Until(() => disconnected);
                Assert.False(server.Client().IsConnected);
            }
        }

        [Fact]
        public void DisconnectAndReconnect()
        {
            using (var server = new StandIn())
            {
                var control = server.Connect(server.Profile);
                // Disconnect takes effect at once, but Connect completes later, so only the
                // reconnect is waited for.
                control.Disconnect();
                Assert.False(control.IsConnected);
                control.Connect(server.Profile);
                StandIn.Until(() => control.IsConnected);
            }
        }

        [Fact]
        public void WrongKeyIsRefused()
        {
            using (var server = new StandIn())
            {
                // The client is built with a key other than the profile's. It must report not
                // connected, and a raw request built with its CreateRequest must get 403 Forbidden
                // with an empty body.
                var client = server.Client("d3Jvbmcga2V5");
                Assert.False(client.IsConnected);
                var response = new RestClient(server.Uri).ExecuteAsync(client.CreateRequest("v1/server", Method.Get)).Result;
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                Assert.Equal("", response.Content);
            }
        }
    }
}
