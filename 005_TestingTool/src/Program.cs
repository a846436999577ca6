/*
 * Parses command-line arguments into Utils flags and saved settings, makes sure a game directory
 * is set (falling back to the Steam path), starts Steam when that directory points into a Steam
 * install and no Steam process is running, copies the plugin DLL into the game directory, then
 * opens the main window. The order matters: arguments are applied before the empty-directory
 * fallback, so a directory given on the command line wins, and the DLL copy uses the final
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace TestingTool
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            #region Args
            if (args != null && args.Length > 0)
            {   // check which command line parameter to use
                // The list holds the positions of arguments not yet claimed by a flag, so what
                // remains after the flags are removed are the directory and app name candidates,
                // in order.
                var index = new List<int>(args.Length);
                for (var x = 0; x < args.Length; x++) { index.Add(x); }   // Makes sure at least there is always 1 in the list
                var indexAir = Array.IndexOf(args, "IsAutomaticRun");
                // The position used is that of whichever SyncRendering flag appears, checking the
                // false form first to match the branch order below.
                var indexSR = Array.IndexOf(args, "SyncRendering=false");
                indexSR = indexSR != -1 ? indexSR : Array.IndexOf(args, "SyncRendering=true");
                // List<int>.Remove takes a value, not a position, but here each value equals its
                // position. For example, ["Dir", "IsAutomaticRun", "App"] leaves [0, 2].
                if (args.Contains("IsAutomaticRun")) 
                { Utils.IsAutomaticRun = true; index.Remove(indexAir); }
                if (args.Contains("SyncRendering=false")) 
                { Utils.SynchronizedRendering = false; index.Remove(indexSR); }
                else if (args.Contains("SyncRendering=true")) 
                { Utils.SynchronizedRendering = true; index.Remove(indexSR); }
                // The directory is taken only when at least two unflagged arguments remain. For
                // example, ["Dir", "App"] sets both GameDir and GameAppName.
                if (index.Count > 1)    // Dir has been found
                { Properties.Settings.Default.GameDir = args[index[0]]; index.Remove(index[0]); }
                // A single unflagged argument is taken as the app name only, and GameDir keeps its
                // saved value.
                if (index.Count > 0)    // App has been found
                { Properties.Settings.Default.GameAppName = args[index[0]]; }
            }
            #endregion

            #region Settings and Steam
            // Only an unset directory falls back to the Steam path, which is then saved.
            if (Properties.Settings.Default.GameDir.Equals(""))
            {
                Properties.Settings.Default.GameDir = Utils.GetSteamPath();
                Properties.Settings.Default.Save();
            }

            // The check ignores case, and Steam is launched only when no process named Steam
            // exists.
            if (Properties.Settings.Default.GameDir.ToLower().Contains("steam") && Process.GetProcessesByName("Steam").Length == 0)
            {
                string fileName = Utils.GetSteamExe();
                if (fileName == null)
                {
                    // Without a Steam executable, the app ends before any window opens.
                    MessageBox.Show("Steam not found! Please check your settings");
                    return;
                }
                else
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(fileName);

                    Utils.Process = new Process();
                    // Launch failures are ignored, and the message below is shown either way.
                    try
                    {
                        startInfo.WorkingDirectory = fileName;
                        startInfo.UseShellExecute = true;
                        Utils.Process = Process.Start(startInfo);
                    }
                    catch (Exception) 
                    {
                    }

                    MessageBox.Show("Steam not running! Attempting to launch Steam");
                }
            }
            #endregion
            #region DLL Check

            try
            {
                // Copies the plugin from the current working directory, overwriting any existing
                // copy, and skips the copy when either the game directory or the local DLL is
                // missing.
                if (Directory.Exists(Properties.Settings.Default.GameDir) && File.Exists("TestingToolPlugin.dll"))
                    File.Copy("TestingToolPlugin.dll", Path.Combine(Properties.Settings.Default.GameDir, "TestingToolPlugin.dll"), true);
            }
            catch (Exception)
            {
                MessageBox.Show("Something went wrong! You are advised to restart the application");
            }

            #endregion

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main window closes.
            Application.Run(new MainWindow());
        }
    }
}
