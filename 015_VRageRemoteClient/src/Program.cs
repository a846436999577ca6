/*
 * Starts a Windows Forms application with handlers for unhandled exceptions, runs the main form,
 * and saves the configuration once the form closes. Exceptions from both the AppDomain and the UI
 * thread go to LogException. It builds a text report of environment details, the exception chain's
 * types, messages and stack traces, and the loaded modules. It writes the report to a timestamped
 * file under the roaming application data folder and can show a message box naming that file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using VRage.RemoteClient.Core;

namespace VRage.RemoteClient
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Subscribing before Application.Run sends UI-thread exceptions to the log and message
            // box in place of the default Windows Forms error dialog.
            Application.ThreadException += (sender, e) => LogException(e.Exception, true);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
            // Runs only after Application.Run returns, when the main form has closed.
            RemoteClientConfiguration.Instance.Save();
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; then the cast gives null and LogException
            // returns without writing anything.
            LogException(e.ExceptionObject as Exception, true);
        }

        /// <summary>
        /// Recurses before appending, so the innermost type comes first and the outermost last. For
        /// an Outer wrapping an Inner, the result is "   Inner", a newline, then "   Outer" and a
        /// trailing newline.
        /// </summary>
        static String GetExceptionTypeStack(Exception e)
        {
            if (e.InnerException != null)
            {
                var builder = new StringBuilder();
                builder.AppendLine(GetExceptionTypeStack(e.InnerException));
                builder.AppendLine("   " + e.GetType().ToString());
                return builder.ToString();
            }
            else
                return "   " + e.GetType().ToString();
        }

        /// <summary>
        /// Same innermost-first ordering as the type stack, using each exception's Message.
        /// </summary>
        static string GetExceptionMessageStack(Exception e)
        {
            if (e.InnerException != null)
            {
                var builder = new StringBuilder();
                builder.AppendLine(GetExceptionMessageStack(e.InnerException));
                builder.AppendLine("   " + e.Message);
                return builder.ToString();
            }
            else
                return "   " + e.Message;
        }


        /// <summary>
        /// Only the innermost exception gets a frame-by-frame walk; each outer exception adds its
        /// StackTrace string after a "---- Next Call Stack:" separator.
        /// </summary>
        static string GetExceptionCallStack(Exception e)
        {
            if (e.InnerException != null)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(GetExceptionCallStack(e.InnerException));
                builder.AppendLine("---- Next Call Stack:");
                builder.AppendLine(e.StackTrace);
                return builder.ToString();
            }
            else
            {
                StringBuilder builder = new StringBuilder();
                // Passing true asks for file information; a frame's line number reads 0 when no
                // symbols are available.
                var stackTrace = new StackTrace(e, true);
                MethodInfo entry = Assembly.GetEntryAssembly().EntryPoint;
                foreach (var item in stackTrace.GetFrames())
                {
                    builder.Append("@ ");
                    var method = item.GetMethod();
                    if (method != null)
                    {
                        if (method.DeclaringType != null)
                            builder.Append(method.DeclaringType.FullName + "." + method.Name);
                        else
                            builder.Append(method.Name);
                    }

                    builder.Append(" line: ");
                    builder.AppendLine(item.GetFileLineNumber().ToString());

                    // The walk stops once it reaches the entry point's frame, so nothing past Main
                    // is listed.
                    if (item.GetMethod() == entry)
                        break;
                }
                return builder.ToString();
            }
        }

        private static TimeSpan GetSystemUpTime()
        {
            PerformanceCounter upTime = new PerformanceCounter("System", "System Up Time");
            // The first read primes the counter, and the second read is the one returned.
            upTime.NextValue();
            return TimeSpan.FromSeconds(upTime.NextValue());
        }

        private static float GetAvailMemory()
        {
            PerformanceCounter memCounter = new PerformanceCounter("Memory", "Available Bytes");
            memCounter.NextValue();
            return memCounter.NextValue();
        }

        public static string LogException(Exception exception, bool showMessageBox)
        {

            // A null exception gives an empty string, with no file and no message box.
            if (exception == null) return String.Empty;

            StringBuilder sb = new StringBuilder();

            var assemblyName = Assembly.GetEntryAssembly().GetName();
            sb.AppendLine("Application:         " + assemblyName.Name);
            sb.AppendLine("Version:             " + assemblyName.Version);
            sb.AppendLine("Date:                " + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"));
            sb.AppendLine("OS:                  " + Environment.OSVersion.ToString());
            sb.AppendLine("Culture:             " + System.Globalization.CultureInfo.CurrentCulture.Name);
            sb.AppendLine("System up time:      " + GetSystemUpTime());
            sb.AppendLine("Application up time: " + (DateTime.Now - Process.GetCurrentProcess().StartTime));

            var currentProcess = Process.GetCurrentProcess();
            sb.AppendLine("Process Memory:      " + currentProcess.PrivateMemorySize64 + " B");
            sb.AppendLine("GC Memory:           " + GC.GetTotalMemory(false) + " B");
            // Converts bytes to megabytes: 2147483648 B / 1048576 gives 2048 MB.
            sb.AppendLine("Avail Memory:        " + GetAvailMemory() / (1024f * 1024f) + " MB");

            sb.AppendLine(String.Empty);

            sb.AppendLine("Exception classes:   ");
            sb.Append(GetExceptionTypeStack(exception));
            sb.AppendLine(String.Empty);

            sb.AppendLine("Exception messages:  ");
            sb.Append(GetExceptionMessageStack(exception));
            sb.AppendLine(String.Empty);

            sb.AppendLine("Stack Traces:        ");
            sb.Append(GetExceptionCallStack(exception));
            sb.AppendLine(String.Empty);

            sb.AppendLine("Loaded Modules:      ");
            foreach (ProcessModule module in currentProcess.Modules)
            {
                sb.AppendLine(module.FileName + " " + module.FileVersionInfo.FileVersion);
            }

            // The timestamp goes down to tenths of a second, and the "Logs/" prefix becomes a
            // subfolder once it is combined with the data folder.
            string path = "Logs/ExceptionLog_" + System.DateTime.Now.ToString("MM_dd_yyyy_HH_mm_ss_f") + ".log";
            path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VRageRemoteClient", path);
            var directory = Path.GetDirectoryName(path);
            // Creates the Logs folder on first use so the StreamWriter can open the file.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // Opened in append mode, so two reports written within the same tenth of a second
            // share one file.
            using (var writer = new StreamWriter(path, true))
            {
                writer.Write(sb.ToString());
            }

            if (showMessageBox)
                MessageBox.Show(String.Format("Critical error occurred. Error log was saved to {0}", path), "Error Occurred",
                                                                MessageBoxButtons.OK, MessageBoxIcon.Error);

            // Returns the full path of the written log.
            return path;
        }
    }
}
