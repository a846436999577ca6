/*
 * Shows timestamped, severity-coloured log lines in a Telerik list view and copies each message to
 * the shared VRage file log when one exists. The constructor takes the list view and hooks Ctrl+C
 * on it, so the manager must be built before it is used. Each AddLog call first appends a row,
 * then forwards the raw text (without the timestamp) to MyLog.Default under a severity-matched
 * method.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VRage;
using VRage.Utils;

namespace VRageEditor.Managers.Logger
{
    public class MyLogManager : ILogManager
    {
        private const int MAX_MSG_COUNT = 500;
        private readonly RadListView m_logListView;

        /// <summary>
        /// CreateLogEntry reads colours by indexer, so a severity without an entry here throws
        /// KeyNotFoundException before anything is logged.
        /// </summary>
        private readonly Dictionary<LogSeverity, Color> m_severityToColorTable = new Dictionary<LogSeverity, Color>
        {
            {LogSeverity.Warning, Color.Orange},
            {LogSeverity.Error, Color.Red},
            {LogSeverity.Info, Color.Black},
            {LogSeverity.Debug, Color.Gray},
            {LogSeverity.Critical, Color.DarkRed}
        };

        public MyLogManager(RadListView logListView)
        {
            m_logListView = logListView;
            m_logListView.KeyDown += CopyLineToClipboard;
        }

        public void AddLog(string message, LogSeverity severity)
        {
            // The row is added even when MyLog.Default is null, so the list view always gets the
            // message while the file log may not.
            m_logListView.Items.Add(CreateLogEntry(message, severity));

            if (MyLog.Default != null)
                switch (severity)
                {
                    // Info and Debug both go to plain WriteLine, so the file log does not tell
                    // them apart; severities not named in the cases are shown in the list only.
                    case LogSeverity.Info:
                    case LogSeverity.Debug:
                        MyLog.Default.WriteLine(message);
                        break;
                    case LogSeverity.Warning:
                        MyLog.Default.Warning(message);
                        break;
                    case LogSeverity.Error:
                    case LogSeverity.Critical:
                        MyLog.Default.Error(message);
                        break;
                }
        }

        public void AddLog(string[] messages, LogSeverity logSeverity)
        {
            // Each message becomes its own row with its own timestamp, taken from the clock as
            // that row is built.
            foreach (string message in messages)
            {
                AddLog(message, logSeverity);
            }
        }

        private ListViewDataItem CreateLogEntry(string message, LogSeverity severity)
        {
            // The time uses the current culture's long time pattern, so "Saved" becomes something
            // like "14:03:27: Saved".
            string msg = DateTime.Now.ToLongTimeString() + ": " + message;
            return new ListViewDataItem {Text = msg, ForeColor = m_severityToColorTable[severity]};
        }

        private void TruncateMessagesCount()
        {
            if (m_logListView.Items.Count > MAX_MSG_COUNT)
            {
                int truncateLength = m_logListView.Items.Count - MAX_MSG_COUNT;
                for (int i = 0; i < truncateLength; ++i)
                {
                    m_logListView.Items.RemoveAt(0);
                }
            }
        }

        private void CopyLineToClipboard(object sender, KeyEventArgs e)
        {
            // Only the selected row's text is copied, timestamp included; since that text always
            // carries the ": " prefix it is never empty when handed to the clipboard.
            if (e.Control && e.KeyCode == Keys.C && m_logListView.SelectedItem != null)
            {
                Clipboard.SetText(m_logListView.SelectedItem.Text);
            }
        }
    }
}
