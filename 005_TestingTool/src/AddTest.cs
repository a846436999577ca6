/*
 * Records a new test case: it lists save folders holding a .sbc file, takes a case name, prepares
 * the case folder and config copies, then launches the game with recording arguments, either
 * directly or through Steam. In dedicated mode the server starts first, and its redirected output
 * launches the game once the server reports ready. State is shared through the Utils statics
 * Process, ProcessDedicated, IsTestRunning and AbortTests, and through m_exitNoAskNoAbort, which
 * decides whether closing must prompt and abort. When the game exits, ProcessEnded collects
 * results into the case folder, stops any dedicated server and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TestingTool.Properties;

namespace TestingTool
{
    public partial class AddTest : Form
    {
        /// <summary>
        /// Names of tests already present, checked only by key to ask before overwriting; the
        /// caller must assign it before recording starts.
        /// </summary>
        public Dictionary<string, int> existingTests;
        /// <summary>
        /// True while nothing is running, so the form closes without a prompt; it is set false
        /// after a launch and back to true when the test ends or is aborted.
        /// </summary>
        bool m_exitNoAskNoAbort = true;
        MainWindow m_parent;
        string m_case;
        /// <summary>
        /// Full path of the chosen save folder, kept so the dedicated output handler and
        /// ProcessEnded can use it after the click handler returns.
        /// </summary>
        string m_sessionPath;
        /// <summary>
        /// Launch time of the game; screenshots are collected relative to it when the test ends.
        /// </summary>
        DateTime m_addTestStartedTimeStamp;
        /// <summary>
        /// Guards the dedicated path so the game is launched only once per dialog.
        /// </summary>
        bool m_gameLaunched;

        public AddTest()
        {
            InitializeComponent();
            LoadAvailableSessions();
        }

        /// <summary>
        /// Used by the main window; unlike the parameterless constructor it keeps the parent for
        /// callbacks and enables the input controls.
        /// </summary>
        public AddTest(MainWindow parent)
        {
            m_parent = parent;
            InitializeComponent();
            LoadAvailableSessions();
            Enable();
        }

        public void Enable()
        {
            NameTextBox.Enabled = true;
            SessionListBox.Enabled = true;
            StartRecordingButton.Enabled = true;
        }

        /// <summary>
        /// Builds the save list from every .sbc file found recursively under the user save folder.
        /// Each entry is keyed by the full folder path, with the folder name as display text, so a
        /// file in Saves\Alpha shows as "Alpha" while the key keeps the path later passed to the
        /// game.
        /// </summary>
        private void LoadAvailableSessions()
        {
            var savesFolder = Utils.UserSaveFolder;

            Dictionary<string, string> sessionList = new Dictionary<string, string>();

            DirectoryInfo directory = new DirectoryInfo(savesFolder);

            if (directory.Exists)
            {
                FileInfo[] files = directory.GetFiles("*.sbc", SearchOption.AllDirectories);

                foreach (FileInfo file in files)
                {
                    string folder = Path.GetDirectoryName(file.FullName);

                    // the game also saves a backup .sbc, skip it
                    if (folder.Contains(Path.DirectorySeparatorChar + "Backup"))
                    {
                        continue;
                    }

                    // A folder is listed once; a second .sbc in the same folder only raises a
                    // warning, and the entry added first stays.
                    if (!sessionList.ContainsKey(folder))
                    {
                         sessionList.Add(folder, Path.GetFileName(folder));
                    }
                    else
                    {
                        string msg = string.Format("No more than one .sbc file allowed in one folder. \n You put at least 2 .sbc files in folder:\n {0}\n\n" +
                            "As I have no idea which one you really want, let's test your luck: \n" +
                            "file \"{1}.sbc\" will be ignored.", folder, Path.GetFileName(folder));
                        MessageBox.Show(msg, "More than one .sbc in one folder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }

            // Binding happens only when something was found, so an empty save folder leaves the
            // list empty and SelectedItem null. Binding through a BindingSource makes each item a
            // KeyValuePair, which the click handler casts back.
            if (sessionList.Count != 0)
            {
                SessionListBox.DisplayMember = "Value";
                SessionListBox.ValueMember = "Key";
                SessionListBox.DataSource = new BindingSource(sessionList, null);
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Creates the case folder and rewrites the temporary arguments file with four lines: the
        /// record argument, the case folder, the save path and "run". Any earlier file is deleted
        /// first. Only the plugin argument is returned for the command line, while the recording
        /// details travel through the file.
        /// </summary>
        private string BuildRecordArguments(string name, string sessionPath)
        {
            m_case = name;

            Directory.CreateDirectory(Path.Combine(Utils.TestCasesDir, name));

            if (File.Exists(Path.Combine(Utils.TempArgsDir, Settings.Default.TempFileArgument)))
            {
                File.Delete(Path.Combine(Utils.TempArgsDir, Settings.Default.TempFileArgument));
            }

            File.WriteAllLines(Path.Combine(Utils.TempArgsDir, Settings.Default.TempFileArgument).ToString(), new string[] { 
                Settings.Default.RecordTestArgument, 
                Path.Combine(Utils.TestCasesDir, name),
                sessionPath,
                "run"
            });

            return Settings.Default.PluginArgument;
        }

        /// <summary>
        /// Every failed check returns before anything is written: a running process in the chosen
        /// mode, no selected save, Utils.CheckTestRunning reporting true, or a missing executable.
        /// </summary>
        private void StartRecordingButton_Click(object sender, EventArgs e)
        {
            if (Settings.Default.TestDedicated)
            {
                if (Utils.ProcessDedicated != null && !Utils.ProcessDedicated.HasExited)
                {
                    MessageBox.Show("Dedicated server test is already running.");
                    return;
                }
            }
            else
            {
                if (Utils.Process != null && !Utils.Process.HasExited)
                {
                    MessageBox.Show("Singleplayer test is already running.");
                    return;
                }
            }

            if (SessionListBox.SelectedItem == null)
            {
                MessageBox.Show("Select save for test.");
                return;
            } 
            
            if (Utils.CheckTestRunning())
            {
                return;
            }

            if (!File.Exists(Path.Combine(Settings.Default.GameDir, Settings.Default.GameAppName + ".exe")))
            {
                MessageBox.Show("Game directory executable not found! Please Configure settings first.");
                return;
            }

            if (Settings.Default.TestDedicated && !File.Exists(Path.Combine(Settings.Default.GameDirDedicated, Settings.Default.GameAppName + "Dedicated.exe")))
            {
                MessageBox.Show("Game directory Dedicated executable not found! Please Configure settings first.");
                return;
            }

            // Appends the rendering mode to the case name, so "Alpha Case" becomes "Alpha
            // Case-sync" with synchronized rendering on; the overwrite check and every later path
            // use the suffixed name.
            NameTextBox.Text += Utils.SynchronizedRendering ? "-sync" : "-async";

            if (existingTests.ContainsKey(NameTextBox.Text) &&
                    MessageBox.Show("A test with the same name already exists. Overwrite?", "Confirm", MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return;
            }

            Directory.CreateDirectory(Path.Combine(Utils.TestCasesDir, NameTextBox.Text));

            // The game config must exist because it is copied into the case folder below.
            if (!File.Exists(Utils.ConfigFile))
            {
                MessageBox.Show(
                    "SpaceEngineers.cfg is missing. You must at least once run the Space engineers game to create config in order to be able to perform testing.",
                    "Config is missing",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // The rendering mode is written into the config before the copy, so the stored .cfg
            // matches how the case was recorded.
            Utils.AddSyncRenderingToCfg(Utils.SynchronizedRendering, null);

            File.Copy(
                Utils.ConfigFile,
                Path.Combine(Utils.TestCasesDir, NameTextBox.Text, Settings.Default.GameAppName + ".cfg"),
                true);
            string sessionPath = ((KeyValuePair<string, string>)SessionListBox.SelectedItem).Key;

            m_sessionPath = sessionPath;
            // Inputs are locked once launching begins, so name and save cannot change while the
            // test runs.
            NameTextBox.Enabled = false;
            SessionListBox.Enabled = false;
            StartRecordingButton.Enabled = false;

            // Dedicated mode only starts the server here; ProcessDedicatedOutput starts the game
            // later, when the server reports ready.
            if (Settings.Default.TestDedicated)
            {
                Utils.ConfigDedicated(sessionPath);
                File.Copy(
                    Utils.ConfigFileDedicated,
                    Path.Combine(Utils.TestCasesDir, NameTextBox.Text, Settings.Default.GameAppName + "-Dedicated.cfg"),
                    true);
                RunDedicated();
            }
            else
            {
                RunGame(sessionPath);
            }
        }

        /// <summary>
        /// Starts the dedicated server hidden, with its standard streams redirected, after clearing
        /// the parent's output box. Redirection requires UseShellExecute false, and the handlers
        /// are attached before BeginOutputReadLine and BeginErrorReadLine so no early line is
        /// missed.
        /// </summary>
        private void RunDedicated()
        {
            m_parent.ClearDedicatedTextBox();
            var executable = Path.Combine(Settings.Default.GameDirDedicated,
                            Settings.Default.GameAppName + "Dedicated.exe");

            Utils.ProcessDedicated = Process.Start(new ProcessStartInfo(executable, "-noconsole -checkAlive")
            {
                WorkingDirectory = Settings.Default.GameDir,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });
            Utils.ProcessDedicated.EnableRaisingEvents = true;
            Utils.ProcessDedicated.Exited += new EventHandler(ProcessDedicatedEnded);
            Utils.ProcessDedicated.OutputDataReceived += new DataReceivedEventHandler(ProcessDedicatedOutput);
            Utils.ProcessDedicated.ErrorDataReceived += new DataReceivedEventHandler(ProcessDedicatedOutputError);
            Utils.ProcessDedicated.BeginOutputReadLine();
            Utils.ProcessDedicated.BeginErrorReadLine();

            Task writeInputTask = new Task(Utils.WriteInputTask);
            writeInputTask.Start();
            m_exitNoAskNoAbort = false;
        }

        private void ProcessDedicatedEnded(object sender, EventArgs e)
        {
        }
        private void ProcessDedicatedOutputError(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;
        }

        private void ProcessDedicatedOutput(object sender, DataReceivedEventArgs e)
        {
            // Runs on a background thread for each output line. Null data marks the end of the
            // stream, and Invoke needs a created handle, so both cases are skipped; each other
            // line is mirrored to the parent's dedicated box and the console.
            if (e.Data != null && IsHandleCreated)
            {
                Invoke(new MethodInvoker(() => m_parent.WriteLineToDedicatedTextBox(e.Data.ToString())));
                Console.WriteLine(e.Data.ToString());
                if (e.Data.Contains("Game ready") && !m_gameLaunched)
                {
                    // Starts the game once, on the UI thread, the first time a line contains
                    // "Game ready".
                    m_gameLaunched = true;
                    BeginInvoke(new MethodInvoker(() => RunGame(m_sessionPath)));
                }
            }
        }

        /// <summary>
        /// When the configured path contains "steam", compared case-insensitively, the game is
        /// launched through Steam's -applaunch with the app id and found afterwards by process
        /// name. Otherwise the executable is started directly from the game directory.
        /// </summary>
        private void RunGame(string sessionPath)
        {
            string executable = Path.Combine(Settings.Default.GameDir, Settings.Default.GameAppName + ".exe");
            if (executable.ToLower().Contains("steam"))
            {
                string steamExe = Utils.GetSteamExe();
                if (steamExe == null)
                {
                    MessageBox.Show("Steam not found! Please check your settings");
                    return;
                }
                // Launching through Steam is refused unless a process named Steam exists.
                if (Process.GetProcessesByName("Steam").Length == 0)
                {
                    MessageBox.Show("Steam not running! First start Steam and try again");
                    return;
                }
                var appid = Utils.GetAppID();
                var procOpenInfo = new ProcessStartInfo(steamExe, "-applaunch " + appid + " " + BuildRecordArguments(NameTextBox.Text, sessionPath))
                {
                    WorkingDirectory = steamExe,
                    UseShellExecute = true,
                };

                // The process started here is the Steam launcher; waiting for it and ignoring its
                // failures leaves the game itself to be located by name below.
                try
                {
                    Utils.Process = Process.Start(procOpenInfo);
                    Utils.Process.WaitForExit();
                }
                catch (Exception)
                {
                }
                // Polls for the game process by name, sleeping 500 ms between tries; i reaches 30
                // after 30 sleeps, about 15 seconds, and an error is then reported. The first
                // match becomes Utils.Process.
                Process[] proc = Process.GetProcessesByName(Settings.Default.GameAppName);
                bool error = false;
                for (int i = 0; proc.Length == 0; proc = Process.GetProcessesByName(Settings.Default.GameAppName), i++)
                {
                    if (i >= 30)
                    {
                        error = true;
                        break;
                    }
                    Thread.Sleep(500);
                }
                if (error)
                {
                    MessageBox.Show("Steam taking too long to respond! Check if path to Steam is valid");
                    return;
                }
                else
                {
                    m_addTestStartedTimeStamp = DateTime.Now;
                    Utils.Process = proc[0];
                }
            }
            else
            {
                Utils.Process = Process.Start(new ProcessStartInfo(executable, BuildRecordArguments(NameTextBox.Text, sessionPath))
                {
                    WorkingDirectory = Settings.Default.GameDir,
                });
                m_addTestStartedTimeStamp = DateTime.Now;
            }

            // Exited is raised only with EnableRaisingEvents set; ProcessEnded then finishes the
            // test.
            Utils.Process.EnableRaisingEvents = true;
            Utils.Process.Exited += new EventHandler(ProcessEnded);
            Utils.IsTestRunning = true;
            // The parent's abort button stays enabled for as long as the test runs.
            SetAbortTestButton(true);
            m_exitNoAskNoAbort = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the game exits. After an abort, or with no form
        /// handle, the shared flags are only reset. Otherwise screenshots since launch, the last
        /// game log, the last save, the stats and a copy of the save folder go into the case
        /// folder, and the parent reloads its cases.
        /// </summary>
        private void ProcessEnded(object sender, EventArgs e)
        {
            if (Utils.AbortTests || !IsHandleCreated)
            {
                Utils.AbortTests = false;
                Utils.IsTestRunning = false;
                SetAbortTestButton(false);
                m_exitNoAskNoAbort = true;
                return;
            }

            if (Utils.Process != null)
            {
                Utils.CopyScreenshots(NameTextBox.Text, m_addTestStartedTimeStamp, true);
                Utils.CopyLastGamelog(NameTextBox.Text, Settings.Default.TestResultFilename + ".log");
                Utils.CopyLastSave(NameTextBox.Text, Settings.Default.TestResultFilename);
                Utils.ReplaceStats(NameTextBox.Text);
                Utils.DirectoryCopy(m_sessionPath, Path.Combine(Utils.TestCasesDir, NameTextBox.Text, Path.GetFileName(m_sessionPath)), true);
                m_parent.ReloadCases();
            }
            if (Utils.ProcessDedicated != null)
            {
                Utils.ProcessDedicated.Kill();
                Utils.ProcessDedicated.Dispose();
                // Clearing the static lets the next dedicated run pass the already-running check.
                Utils.ProcessDedicated = null;
            }

            Utils.IsTestRunning = false;
            SetAbortTestButton(false);
            // Setting the flag before Close lets OnFormClosing return without prompting.
            m_exitNoAskNoAbort = true;

            Invoke(new MethodInvoker(() => this.Close()));
        }

        /// <summary>
        /// Invoked on the parent's button because callers such as ProcessEnded run off the UI
        /// thread.
        /// </summary>
        private void SetAbortTestButton(bool enabled)
        {
            m_parent.AbortTestButton.Invoke(new Action(() => m_parent.AbortTestButton.Enabled = enabled));
        }

        /// <summary>
        /// Runs when a save is selected. The enable check reads the name before it is replaced; the
        /// name then becomes the save's display text plus " Case", for example "Alpha Case".
        /// </summary>
        private void SetStartRecording(object sender, EventArgs e)
        {
            if (SessionListBox.SelectedIndices.Count == 1 && NameTextBox.Text.Length > 0)
                StartRecordingButton.Enabled = true;
            else
                StartRecordingButton.Enabled = false;

            NameTextBox.Text = SessionListBox.Text + " Case";
        }

        /// <summary>
        /// Double-clicking a save starts recording with the same checks as the button.
        /// </summary>
        private void CaseDoubleClick(object sender, EventArgs e)
        {
            StartRecordingButton_Click(sender, e);
        }

        /// <summary>
        /// Closes without a prompt on Windows shutdown or when nothing is running. Otherwise the
        /// user must confirm; on Yes the flag is set first, so the nested Close below does not
        /// prompt again, and the parent aborts the running test.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            if (e.CloseReason == CloseReason.WindowsShutDown || m_exitNoAskNoAbort == true)
            {
                return;
            }

            DialogResult result = MessageBox.Show(this, "Exiting this screen will Cancel all tests in progress. Are you sure you want to close?", "Closing", MessageBoxButtons.YesNo);

            if (result == DialogResult.No)
            {
                e.Cancel = true;
            }

            if (!e.Cancel)
            {
                if (IsHandleCreated)
                {
                    m_exitNoAskNoAbort = true;
                    Invoke(new MethodInvoker(() =>
                    {
                        m_parent.AbortAddTest();
                        this.Close();
                    }));
                }
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
