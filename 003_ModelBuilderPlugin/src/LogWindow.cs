/*
 * Shows build log messages in a read-only rich text box, coloured and prefixed by message type.
 * LogMessage only enqueues into a concurrent queue, so builder threads can call it. A form timer
 * then drains the queue on the UI thread, which alone touches the text box. Each 100 ms tick
 * writes at most one message, so a burst of 20 messages takes about two seconds to appear in full.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.RichTextBox.Model;
using MwmBuilder;
using System.Collections.Concurrent;

namespace ModelBuilderPlugin
{
    public partial class LogWindow : Form
    {
        /// <summary>
        /// This resolves to the Windows Forms timer, whose Tick runs on the UI thread, so the text
        /// box is never updated from a worker thread.
        /// </summary>
        Timer m_timer = new Timer();
        ConcurrentQueue<MyLogMessage> m_logs = new ConcurrentQueue<MyLogMessage>();

        public LogWindow()
        {
            InitializeComponent();
            m_timer.Interval = 100;
            m_timer.Tick += m_timer_Tick;
            m_timer.Enabled = true;
            // Clear replaces the designer's placeholder text with an empty document that uses the
            // log font.
            Clear();
        }

        void m_timer_Tick(object sender, EventArgs e)
        {
            MyLogMessage message;
            // Count is only a quick check; TryDequeue decides whether a message was really taken.
            if (m_logs.Count > 0 && m_logs.TryDequeue(out message))
            {
                Color color = Color.Black;
                string mark = String.Empty;
                // Any type not listed keeps black text and no prefix. UpToDate gets a prefix but
                // stays black.
                switch (message.Type)
                {

                    case MessageType.UpToDate:
                        mark = "UpToDate ";
                        break;

                    case MessageType.OK:
                        mark = "";
                        color = Color.Green;
                        break;

                    case MessageType.Info:
                        mark = "";
                        break;

                    case MessageType.WARNING:
                        mark = "WARNING: ";
                        color = Color.BurlyWood;
                        break;

                    case MessageType.ERROR:
                        mark = "ERROR: ";
                        color = Color.Red;
                        break;
                }

                // The arguments are out of order on purpose, so the prefix sits before the
                // message. Filename "a.fbx", mark "ERROR: " and message "bad" give "a.fbx: ERROR:
                // bad".
                string modifiedMessage = String.Format("{0}: {2}{1}", message.Filename, message.Message, mark);
                // Continuation lines of a multi-line message are indented by four spaces under the
                // file name.
                modifiedMessage = modifiedMessage.Replace(Environment.NewLine, Environment.NewLine + "    ");
                logTextBox.ChangeTextForeColor(color);
                logTextBox.Insert(modifiedMessage);
                logTextBox.InsertLineBreak();
                // The colour is reset so that text inserted later is not tinted with this
                // message's colour.
                logTextBox.ChangeTextForeColor(Color.Black);
            }
        }

        public void Clear()
        {
            // Clear empties only the visible document; messages still queued will show on later
            // ticks.
            logTextBox.Document = new Telerik.WinControls.RichTextBox.Model.RadDocument();
            logTextBox.ChangeFontFamily("Courier New");
            logTextBox.ChangeFontSize(12f);
            logTextBox.Refresh();
        }

        public void LogMessage(MwmBuilder.MessageType messageType, String message, String filename)
        {
            MyLogMessage myMessage = new MyLogMessage() {Message = message, Type = messageType, Filename = filename};
            m_logs.Enqueue(myMessage);
        }

        struct MyLogMessage
        {
            public MwmBuilder.MessageType Type;
            public string Message;
            public string Filename;
        }
    }
}
