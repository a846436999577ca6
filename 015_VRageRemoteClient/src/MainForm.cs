using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Mail;
using System.Windows.Forms;
using VRage.RemoteClient.Core;

namespace VRage.RemoteClient
{
    /// <summary>
    /// One tab per connection, each holding a RemoteClientControl; closing a tab disconnects it.
    /// Alerts are mailed where an SMTP host is set, each rule on each server at most once per
    /// AntispamDelay minutes.
    /// </summary>
    public class MainForm : Form
    {
        private readonly TabControl m_tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly ToolStripStatusLabel m_status = new ToolStripStatusLabel();
        private readonly Dictionary<Tuple<string, NotificationSettings>, DateTime> m_lastMails = new Dictionary<Tuple<string, NotificationSettings>, DateTime>();

        public MainForm()
        {
            Text = "Remote Client";
            ClientSize = new Size(800, 660);
            var menu = new ToolStripMenuItem("Server");
            menu.DropDownItems.Add("Connect...", null, (s, e) => ShowConnectForm());
            menu.DropDownItems.Add("Disconnect", null, (s, e) => { if (m_tabs.SelectedTab != null) CloseTab(m_tabs.SelectedTab); });
            menu.DropDownItems.Add("Stop Server...", null, (s, e) => StopServer());
            MainMenuStrip = new MenuStrip();
            MainMenuStrip.Items.Add(menu);
            var status = new StatusStrip();
            status.Items.Add(m_status);
            Controls.Add(m_tabs);
            Controls.Add(MainMenuStrip);
            Controls.Add(status);
            Shown += (s, e) => ShowConnectForm();
            FormClosing += (s, e) => { while (m_tabs.TabPages.Count > 0) CloseTab(m_tabs.TabPages[0]); };
        }

        private void ShowConnectForm()
        {
            using (var form = new ConnectForm())
            {
                if (form.ShowDialog(this) == DialogResult.OK && form.SelectedProfile != null)
                    Connect(form.SelectedProfile);
            }
        }

        private void Connect(RemoteClientConfiguration.ConnectionProfile profile)
        {
            var control = new RemoteClientControl { Dock = DockStyle.Fill, Notifications = RemoteClientConfiguration.Instance.Notifications };
            control.NotificationFired += OnNotificationFired;
            control.ReportRecieved += (s, e) => m_status.Text = string.Format("{0}: report from {1}:{2}", e.ServerName, e.PlayerName, e.ReportText);
            control.Connected += (s, e) => m_status.Text = profile.Name + ": connected";
            control.Disconnected += (s, e) => m_status.Text = profile.Name + ": disconnected";
            var tab = new TabPage(profile.Name);
            tab.Controls.Add(control);
            m_tabs.TabPages.Add(tab);
            m_tabs.SelectedTab = tab;
            control.Connect(profile);
        }

        private void CloseTab(TabPage tab)
        {
            var control = (RemoteClientControl)tab.Controls[0];
            if (control.IsConnected)
                control.Disconnect();
            m_tabs.TabPages.Remove(tab);
            tab.Dispose();
        }

        private void StopServer()
        {
            var control = m_tabs.SelectedTab == null ? null : (RemoteClientControl)m_tabs.SelectedTab.Controls[0];
            if (control != null && control.IsConnected
                && MessageBox.Show(this, "Stop the server " + m_tabs.SelectedTab.Text + "?", "Confirmation", MessageBoxButtons.YesNo) == DialogResult.Yes)
                control.StopServer();
        }

        private void OnNotificationFired(object sender, RemoteClientControl.AlertDetails e)
        {
            var config = RemoteClientConfiguration.Instance;
            var settings = e.NotificationSettings;
            var body = config.NotificationEmailBody
                .Replace(RemoteClientConfiguration.SERVER_NAME_VARIABLE, e.ServerName)
                .Replace(RemoteClientConfiguration.WORLD_NAME_VARIABLE, e.WorldName)
                .Replace(RemoteClientConfiguration.NOTIFICATION_NAME_VARIABLE, settings.Name)
                .Replace(RemoteClientConfiguration.NOTIFICATION_CONDITION_VARIABLE, settings.Condition.ToString().ToLowerInvariant())
                .Replace(RemoteClientConfiguration.NOTIFICATION_CONDITION_VALUE, settings.Value.ToString())
                .Replace(RemoteClientConfiguration.ACTUAL_AVERAGE_VALUE, e.ActualAverageValue.ToString("0.##"));
            m_status.Text = string.Format("{0}: {1} is {2} {3}", e.ServerName, settings.Name, settings.Condition.ToString().ToLowerInvariant(), settings.Value);
            var rule = Tuple.Create(e.ServerName, settings);
            DateTime lastMail;
            if (string.IsNullOrEmpty(config.SmtpHost) || m_lastMails.TryGetValue(rule, out lastMail) && DateTime.UtcNow - lastMail < TimeSpan.FromMinutes(config.AntispamDelay))
                return;
            m_lastMails[rule] = DateTime.UtcNow;
            try
            {
                using (var smtp = new SmtpClient(config.SmtpHost, config.SmtpPort > 0 ? config.SmtpPort : 25) { EnableSsl = config.SmtpEnableSsl })
                {
                    if (config.SmtpEnableLogin)
                        smtp.Credentials = new NetworkCredential(config.SmtpUsername, config.SmtpPassword);
                    smtp.Send(config.EmailFromAddress, config.EmailToAddress, "Alert: " + settings.Name + " on " + e.ServerName, body);
                }
            }
            catch (SmtpException ex)
            {
                m_status.Text = "Alert mail failed: " + ex.Message;
            }
        }
    }
}
