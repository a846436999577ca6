/*
 * Adapts the builder's logger interface to a LogWindow. Each message goes to the window's queue,
 * so calls do not block on the UI.
 */
using MwmBuilder;

namespace ModelBuilderPlugin
{
    public class WindowLogger : IMyBuildLogger
    {
        LogWindow m_logWindow;
        

        public WindowLogger(LogWindow logWindow)
        {
            m_logWindow = logWindow;
        }

        public void LogMessage(MessageType messageType, string message, string filename)
        {
            m_logWindow.LogMessage(messageType, message, filename);
        }

        /// <summary>
        /// Close does nothing here: the window stays open and stays owned by its creator.
        /// </summary>
        public void Close()
        {
            
        }
    }
}
