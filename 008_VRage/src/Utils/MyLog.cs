/*
 * A process-wide text log: Default exists from startup but writes nothing until Init opens a file.
 * Every write, and the open, flush and close, go through one lock, so lines from different threads
 * do not interleave.
 */
using System;
using System.IO;

namespace VRage.Utils
{
    /// <summary>
    /// The application log: a text file, written line by line with a time stamp.
    /// </summary>
    public class MyLog
    {
        /// <summary>
        /// Created without always-flush, so its lines stay buffered until Flush or Close.
        /// </summary>
        public static MyLog Default = new MyLog();

        private readonly object m_lock = new object();
        private StreamWriter m_writer;
        private readonly bool m_alwaysFlush;

        public MyLog(bool alwaysFlush = false)
        {
            m_alwaysFlush = alwaysFlush;
        }

        public bool LogEnabled
        {
            get { return m_writer != null; }
        }

        public void Init(string logFileName, System.Text.StringBuilder appVersionString)
        {
            lock (m_lock)
            {
                // FileMode.Create truncates an earlier log of the same name; FileShare.ReadWrite
                // lets other programs read the file while it is open.
                m_writer = new StreamWriter(File.Open(logFileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = m_alwaysFlush };
                // Called while the lock is held; Monitor is re-entrant, so this call does not
                // block.
                WriteLine("Log started, version " + appVersionString);
            }
        }

        public void WriteLine(string message)
        {
            lock (m_lock)
            {
                // Lines written before Init or after Close are dropped without error.
                if (m_writer != null)
                    m_writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " - " + message);
            }
        }

        public void WriteLine(Exception e)
        {
            WriteLine(e.ToString());
        }

        public void Warning(string message, params object[] args)
        {
            // The message is formatted only when args are given, so text with braces and no
            // arguments is written as it is.
            WriteLine("Warning: " + (args.Length > 0 ? string.Format(message, args) : message));
        }

        public void Error(string message, params object[] args)
        {
            WriteLine("Error: " + (args.Length > 0 ? string.Format(message, args) : message));
        }

        public void Flush()
        {
            lock (m_lock)
            {
                if (m_writer != null)
                    m_writer.Flush();
            }
        }

        public void Close()
        {
            lock (m_lock)
            {
                if (m_writer != null)
                    m_writer.Dispose();
                // Cleared so that later writes are dropped and Init can open a new file.
                m_writer = null;
            }
        }

        /// <summary>
        /// The option names the area the line is about; every option is written.
        /// </summary>
        public void WriteLine(string message, LoggingOptions option)
        {
            WriteLine(message);
        }
    }

    [Flags]
    public enum LoggingOptions
    {
        LOADING_MODELS = 1 << 0
    }
}
