/*
 * Runs and manages recorded game test cases from one window: a list of case folders coloured by
 * their last result, action buttons, and a settings page whose controls map to Settings.Default
 * keys. A run starts in StartTests, which sets m_running and runs RunTests on a pool task.
 * RunTests calls RunTest per case; RunTest starts the game (and optionally a dedicated server),
 * waits for it to exit, copies its output and classifies it with Compare. Each result is written
 * to the case folder and shown through SetResult. AbortAddTest sets Utils.AbortTests and kills the
 * processes; RunTests clears the flag when it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TestingTool.Forms;
using TestingTool.Properties;

namespace TestingTool
{
    /// <summary>
    /// The tool's main screen: the test cases coloured by their last result, the actions on them and the settings.
    /// Test runs block, so the buttons start them on a pool thread and the runs report through OnUi.
    /// </summary>
    public class MainWindow : Form
    {
        /// <summary>
        /// Enabled by StartTests and disabled again at the end of RunTests, so it is live only
        /// while a run started from a button is going.
        /// </summary>
        public Button AbortTestButton;
        /// <summary>
        /// Item texts are the case folder names under Utils.TestCasesDir; Cases, SetResult and
        /// ShowAddTest all find cases by this text.
        /// </summary>
        internal ListView m_casesList;
        internal TextBox m_resultTextBox, m_dedicatedTextBox;
        /// <summary>
        /// Keys are Settings.Default property names. LoadSettings and SaveSettings pick the value
        /// type from the control: CheckBox is bool, NumericUpDown is decimal, and anything else is
        /// cast to TextBox holding a string.
        /// </summary>
        internal readonly Dictionary<string, Control> m_settingControls = new Dictionary<string, Control>();
        /// <summary>
        /// Written by the pool thread in RunTests and read on the UI thread in StartTests.
        /// </summary>
        volatile bool m_running;
        // The last result of a case is kept in its folder as "<result> <exit code>".
        static readonly string m_resultFile = "LastResult.txt";
        // Entity elements compared between the reference and the new end-of-run save.
        static readonly List<string> m_saveTags = new List<string> { "PositionAndOrientation" };
        static readonly string m_batchFilter = "Batch files (*.xml)|*.xml";

        /// <summary>
        /// InitializeComponent must run first: it fills m_settingControls for LoadSettings and
        /// creates m_casesList for ReloadCases.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            LoadSettings();
            ReloadCases();
        }

        /// <summary>
        /// The run buttons read Cases on the UI thread before StartTests, so the pool task gets a
        /// plain list and never touches the ListView.
        /// </summary>
        private void InitializeComponent()
        {
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, Width = 150 };
            AddButton(buttons, "Add test", (s, e) => ShowAddTest());
            AddButton(buttons, "Run selected", (s, e) => { var cases = Cases(true); StartTests(() => RunTests(cases)); });
            AddButton(buttons, "Run all", (s, e) => { var cases = Cases(false); StartTests(() => RunTests(cases)); });
            AddButton(buttons, "Save batch...", (s, e) => { using (var dialog = new SaveFileDialog { Filter = m_batchFilter }) if (dialog.ShowDialog(this) == DialogResult.OK) SaveBatch(dialog.FileName, Cases(true)); });
            AddButton(buttons, "Run batch...", (s, e) => { using (var dialog = new OpenFileDialog { Filter = m_batchFilter }) if (dialog.ShowDialog(this) == DialogResult.OK) { var batch = BatchTest.FromFile(dialog.FileName); StartTests(() => RunBatch(batch)); } });
            AddButton(buttons, "Accept result", (s, e) => Cases(true).ForEach(AcceptResult));
            AddButton(buttons, "Screenshots", (s, e) => Cases(true).ForEach(name => ShowScreenshots(name)));
            AddButton(buttons, "Stats", (s, e) => Cases(true).ForEach(name => new StatsPlot(Path.Combine(Utils.TestCasesDir, name)).Show(this)));
            AddButton(buttons, "Masks", (s, e) => { new MaskChoice().ShowDialog(this); Settings.Default.Save(); });
            AddButton(buttons, "Copy to other mode", (s, e) => Cases(true).ForEach(CopyToOtherMode));
            AbortTestButton = AddButton(buttons, "Abort", (s, e) => AbortAddTest());
            AbortTestButton.Enabled = false;
            AddButton(buttons, "Save settings", (s, e) => SaveSettings());

            m_casesList = new ListView { Dock = DockStyle.Fill, View = View.List, HideSelection = false };
            m_resultTextBox = new TextBox { Dock = DockStyle.Bottom, Height = 150, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            m_dedicatedTextBox = new TextBox { Dock = DockStyle.Bottom, Height = 80, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            var testsPage = new TabPage("Tests");
            testsPage.Controls.AddRange(new Control[] { m_casesList, m_resultTextBox, m_dedicatedTextBox });

            var settings = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            foreach (var (label, setting, control) in new (string, string, Control)[] {
                ("Game folder", "GameDir", new TextBox { Width = 400 }),
                ("Dedicated server folder", "GameDirDedicated", new TextBox { Width = 400 }),
                ("Game name", "GameAppName", new TextBox { Width = 200 }),
                ("Pixel threshold", "PixelComparisonThresholdUser", Number(3)),
                ("Image threshold", "ImageComparisonThresholdUser", Number(3)),
                ("Save numbers threshold", "NumericComparisonThresholdUser", Number(3)),
                ("Save integers threshold", "IntegerComparisonThresholdUser", Number(0)),
                ("Stats threshold", "StatsComparisonThresholdUser", Number(3)),
                ("Ignore boolean values", "IgonreBooleanCheck", new CheckBox()),
                ("Compare saves", "EnableSavesCheck", new CheckBox()),
                ("Synchronized rendering", "SynchronizedRendering", new CheckBox()),
                ("Record video", "VideoRecord", new CheckBox()),
                ("Test with the dedicated server", "TestDedicated", new CheckBox()),
                ("Ignore filters, one per line", "IgnoreFilters", new TextBox { Width = 400, Height = 80, Multiline = true, ScrollBars = ScrollBars.Vertical }) })
            {
                settings.Controls.Add(new Label { Text = label, AutoSize = true });
                settings.Controls.Add(control);
                m_settingControls.Add(setting, control);
            }
            var settingsPage = new TabPage("Settings");
            settingsPage.Controls.Add(settings);
            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.AddRange(new[] { testsPage, settingsPage });

            Controls.Add(tabs);
            Controls.Add(buttons);
            ClientSize = new Size(900, 600);
            Text = "Testing Tool";
        }

        /// <summary>
        /// Returns the button so the caller can keep it, as the Abort button is kept.
        /// </summary>
        private static Button AddButton(Control panel, string text, EventHandler click)
        {
            var button = new Button { Text = text, Width = 140 };
            button.Click += click;
            panel.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Any nonzero decimal count steps by 0.001, e.g. Number(3) allows 0.000 to 1000.000;
        /// Number(0) steps by whole units.
        /// </summary>
        private static NumericUpDown Number(int decimals)
        {
            return new NumericUpDown { DecimalPlaces = decimals, Increment = decimals == 0 ? 1 : 0.001m, Maximum = 1000 };
        }

        /// <summary>
        /// Names come in list order, which ReloadCases sorts by folder path.
        /// </summary>
        private List<string> Cases(bool selectedOnly)
        {
            return m_casesList.Items.Cast<ListViewItem>().Where(item => !selectedOnly || item.Selected).Select(item => item.Text).ToList();
        }

        /// <summary>
        /// BeginInvoke queues the action without waiting, so a pool thread carries on before the UI
        /// has updated.
        /// </summary>
        private void OnUi(Action action)
        {
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // An automatic run tests every case without the StopTesting prompt, then closes the
            // window on the UI thread; it bypasses StartTests, so the Abort button stays disabled.
            if (Utils.IsAutomaticRun)
            {
                var cases = Cases(false);
                Task.Run(() => { RunTests(cases); BeginInvoke(new MethodInvoker(Close)); });
            }
        }

        #region Settings
        private void LoadSettings()
        {
            foreach (var pair in m_settingControls)
            {
                object value = Settings.Default[pair.Key];
                // Multi-line text boxes store their lines joined by CRLF, so IgnoreFilters keeps
                // one filter per line.
                if (pair.Value is CheckBox box)
                    box.Checked = (bool)value;
                else if (pair.Value is NumericUpDown number)
                    number.Value = (decimal)value;
                else
                    ((TextBox)pair.Value).Lines = ((string)value).Split(new[] { "\r\n" }, StringSplitOptions.None);
            }
        }

        internal void SaveSettings()
        {
            // The cast to object lets the three branches share one type.
            foreach (var pair in m_settingControls)
                Settings.Default[pair.Key] = pair.Value is CheckBox box ? box.Checked : pair.Value is NumericUpDown number ? (object)number.Value : string.Join("\r\n", ((TextBox)pair.Value).Lines);
            Settings.Default.Save();
            // Only these values are copied to Utils; the folders, game name, dedicated flag and
            // filters are read straight from Settings.Default where they are used.
            Utils.PixelComparisonThreshold = Settings.Default.PixelComparisonThresholdUser;
            Utils.ImageComparisonThreshold = Settings.Default.ImageComparisonThresholdUser;
            Utils.NumericComparisonThreshold = Settings.Default.NumericComparisonThresholdUser;
            Utils.IntegerComparisonThreshold = Settings.Default.IntegerComparisonThresholdUser;
            Utils.StatsComparisonThreshold = Settings.Default.StatsComparisonThresholdUser;
            Utils.IgnoreBooleanValues = Settings.Default.IgonreBooleanCheck;
            Utils.EnableGameLogicCheck = Settings.Default.EnableSavesCheck;
            Utils.SynchronizedRendering = Settings.Default.SynchronizedRendering;
            Utils.VideoRecord = Settings.Default.VideoRecord;
            // The game name and the dedicated flag choose the cases folder.
            ReloadCases();
        }
        #endregion

        #region Cases
        public void ReloadCases()
        {
            // Reposts itself to the UI thread, so pool code such as CopyToOtherMode may call it.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(ReloadCases));
                return;
            }
            m_casesList.Items.Clear();
            if (Directory.Exists(Utils.TestCasesDir))
                foreach (string folder in Directory.GetDirectories(Utils.TestCasesDir).OrderBy(folder => folder))
                    ShowResult(m_casesList.Items.Add(Path.GetFileName(folder)));
        }

        private void ShowResult(ListViewItem item)
        {
            string file = Path.Combine(Utils.TestCasesDir, item.Text, m_resultFile);
            if (!File.Exists(file))
                return;
            // The file holds an enum name and an exit code, e.g. "TEST_CRASHED -1" gives
            // TEST_CRASHED with -1. Without the file the item keeps its default colour.
            string[] result = File.ReadAllText(file).Split(' ');
            item.BackColor = Utils.GetColorFromTestResult((TestResult)Enum.Parse(typeof(TestResult), result[0]), int.Parse(result[1]));
        }

        private void SetResult(string name, TestResult result, int exitCode, string text)
        {
            // The file is written on the calling thread; only the list colour and the log line are
            // posted to the UI.
            File.WriteAllText(Path.Combine(Utils.TestCasesDir, name, m_resultFile), result + " " + exitCode);
            OnUi(() =>
            {
                var item = m_casesList.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == name);
                if (item != null)
                    ShowResult(item);
                m_resultTextBox.AppendText(name + ": " + result + " " + text + "\r\n");
            });
        }

        internal AddTest ShowAddTest()
        {
            // existingTests maps each case name to its index in the list.
            var addTest = new AddTest(this) { existingTests = m_casesList.Items.Cast<ListViewItem>().ToDictionary(item => item.Text, item => item.Index) };
            addTest.Show(this);
            return addTest;
        }

        internal void AcceptResult(string name)
        {
            // Makes the last run the new reference: results, then the save only if the run left an
            // .sbc, then stats. The case is marked RESULT_REPLACED with exit code 0.
            Utils.CopyResult(name);
            if (File.Exists(Path.Combine(Utils.TestCasesDir, name, Settings.Default.LastTestRunResultFilename + ".sbc")))
                Utils.ReplaceLastSave(name);
            Utils.ReplaceStats(name);
            SetResult(name, TestResult.RESULT_REPLACED, 0, "");
        }

        /// <summary>
        /// Shows each reference screenshot next to the one from the last run.
        /// </summary>
        internal Form ShowScreenshots(string name)
        {
            var form = new Form { Text = name + ": reference | last run", Size = new Size(800, 600) };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            // Pictures are added as pairs, reference then last run. The flow break falls on every
            // second picture, so each row shows one pair. A null path adds an empty box so the
            // pairs stay aligned.
            for (int i = 0; i < Utils.GetScreenshotNum(name); i++)
                foreach (string path in new[] { Utils.GetCurrentTestResultPath(name, i), Utils.GetNewTestResultPath(name, i) })
                {
                    // Reading the bytes into memory first leaves the image file unlocked.
                    var picture = new PictureBox { SizeMode = PictureBoxSizeMode.AutoSize, Image = path == null ? null : Image.FromStream(new MemoryStream(File.ReadAllBytes(path))) };
                    panel.Controls.Add(picture);
                    panel.SetFlowBreak(picture, panel.Controls.Count % 2 == 0);
                }
            form.Controls.Add(panel);
            form.Show(this);
            return form;
        }

        internal void CopyToOtherMode(string name)
        {
            Utils.DirectoryCopyForSyncAsync(name);
            // Refreshes the list so a copied case shows up.
            ReloadCases();
        }

        internal void SaveBatch(string file, List<string> cases)
        {
            // The description is the current time in the culture's short "g" format plus the case
            // count.
            new BatchTest { Description = DateTime.Now.ToString("g") + ", " + cases.Count + " tests", Tests = cases }.Save(file);
        }

        internal List<TestResultInfo> RunBatch(BatchTest batch)
        {
            // The header line is posted before the batch's cases run through the same path as
            // RunTests.
            OnUi(() => m_resultTextBox.AppendText("Batch " + batch.Description + "\r\n"));
            return RunTests(batch.Tests);
        }
        #endregion

        #region Running
        private void StartTests(Func<List<TestResultInfo>> run)
        {
            // StartTests runs on the UI thread, so this check and the flag set below cannot
            // interleave with another button click.
            if (m_running || Utils.CheckTestRunning())
                return;
            m_running = true;
            AbortTestButton.Enabled = true;
            Task.Run(run);
        }

        /// <summary>
        /// Runs the cases one after another, asking with StopTesting between them unless the run is automatic; an
        /// abort ends the run after the current case, which then gets no result.
        /// </summary>
        internal List<TestResultInfo> RunTests(List<string> cases)
        {
            // Set here as well because the automatic run in OnShown calls RunTests without
            // StartTests.
            m_running = true;
            var results = new List<TestResultInfo>();
            foreach (string name in cases)
            {
                // The prompt appears only once a case has produced a result. Invoke blocks this
                // pool thread until the dialog closes.
                if (Utils.AbortTests || results.Count > 0 && !Utils.IsAutomaticRun && (DialogResult)Invoke(new Func<DialogResult>(() => new StopTesting().ShowDialog(this))) != DialogResult.OK)
                    break;
                var result = RunTest(name);
                if (result != null)
                    results.Add(result);
            }
            // Cleared so the next run does not stop before its first case.
            Utils.AbortTests = false;
            m_running = false;
            OnUi(() => AbortTestButton.Enabled = false);
            return results;
        }

        /// <summary>
        /// Replays one case through the args file, collects the screenshots, log and save of the run and compares
        /// them with the reference. Returns null when the run was aborted.
        /// </summary>
        private TestResultInfo RunTest(string name)
        {
            // TEST_FAILED is the default, so any exception below leaves that result with the
            // exception message as its text.
            var info = new TestResultInfo { TestName = name, Started = DateTime.Now, TestResult = TestResult.TEST_FAILED };
            string casePath = Path.Combine(Utils.TestCasesDir, name), text = "";
            try
            {
                // The case keeps the game's config and a copy of the session it was recorded on.
                string session = Directory.GetDirectories(casePath).First(folder => Directory.GetFiles(folder, "*.sbc").Length > 0);
                // The args file gives the game four lines: the replay argument, the case folder,
                // the session folder, and "video" or "run".
                File.WriteAllLines(Path.Combine(Utils.TempArgsDir, Settings.Default.TempFileArgument), new[] { Settings.Default.ReplayTestArgument, casePath, session, Utils.VideoRecord ? "video" : "run" });
                File.Copy(Path.Combine(casePath, Settings.Default.GameAppName + ".cfg"), Utils.ConfigFile, true);
                if (Settings.Default.TestDedicated)
                    StartDedicated(casePath, session);
                // Kept in Utils.Process so AbortAddTest can kill it.
                Utils.Process = Process.Start(new ProcessStartInfo(Path.Combine(Settings.Default.GameDir, Settings.Default.GameAppName + ".exe"), Settings.Default.PluginArgument)
                {
                    WorkingDirectory = Settings.Default.GameDir,
                    UseShellExecute = false,
                });
                Utils.IsTestRunning = true;
                Utils.Process.WaitForExit();
                info.ProgramExitCode = Utils.Process.ExitCode;
                Utils.IsTestRunning = false;
                Utils.ProcessExited = true;
                // An aborted case returns before anything is copied or compared, so no result is
                // written; the finally block still runs.
                if (Utils.AbortTests)
                    return null;
                Utils.CopyScreenshots(name, info.Started);
                Utils.CopyLastGamelog(name, Settings.Default.LastTestRunResultFilename + ".log");
                Utils.CopyLastSave(name, Settings.Default.LastTestRunResultFilename);
                info.GameLog = Utils.GetGameLog();
                info.TestResult = Compare(name, info, ref text);
            }
            catch (Exception e)
            {
                text = e.Message;
            }
            finally
            {
                // Runs on every path, including abort and exceptions, so a started server is
                // always stopped.
                Utils.IsTestRunning = false;
                Utils.ProcessExited = false;
                StopDedicated();
            }
            info.Finished = DateTime.Now;
            SetResult(name, info.TestResult, info.ProgramExitCode, text);
            return info;
        }

        /// <summary>
        /// The first check that fails decides the result, in this order: nonzero exit, "Assert" in
        /// the game log, images, saves, stats. For example, exit 0, no assert and matching images
        /// with saves off give SUCCESSFUL only if the stats also match. Image, save and stats
        /// failures set the text.
        /// </summary>
        private TestResult Compare(string name, TestResultInfo info, ref string text)
        {
            string casePath = Path.Combine(Utils.TestCasesDir, name), reference = Path.Combine(casePath, Settings.Default.TestResultFilename + ".sbs");
            if (info.ProgramExitCode != 0)
                return TestResult.TEST_CRASHED;
            if (info.GameLog.Contains("Assert"))
                return TestResult.ASSERTION_DETECTED;
            if (!Utils.CompareTestCase(name))
            {
                text = "images differ by " + Utils.CurrentComparisonResult;
                return TestResult.IMAGES_DIFFER;
            }
            // Saves are compared only when enabled and a reference save exists; otherwise this
            // check passes.
            if (Utils.EnableGameLogicCheck && File.Exists(reference) && !CompareSaves(casePath, reference))
            {
                text = "see SavesComparison.log";
                return TestResult.SAVES_DIFFER;
            }
            return Utils.CompareTestCaseStats(name, out text) ? TestResult.TEST_SUCCESSFUL : TestResult.PERFORMANCE_STATS_DIFFER;
        }

        /// <summary>
        /// Compares the saves as filtered XML; the filter names are also ignored inside the compared elements.
        /// </summary>
        private bool CompareSaves(string casePath, string reference)
        {
            // Each save gets a ".filtered" copy beside it, and the comparison reads those copies.
            var files = new[] { reference, Path.Combine(casePath, Settings.Default.LastTestRunResultFilename + ".sbs") }.Select(file =>
            {
                string text = Utils.GetFilteredStringFromFile(file);
                if (Utils.IgnoreBooleanValues)
                    text = Regex.Replace(text, ">(true|false)<", "><", RegexOptions.IgnoreCase);
                File.WriteAllText(file + ".filtered", text);
                return file + ".filtered";
            }).ToList();
            StringBuilder log;
            // The thresholds are decimals in Utils and are cast here; empty filter lines are
            // dropped.
            bool same = Utils.CompareDocs(files[0], files[1], (int)Utils.IntegerComparisonThreshold, (double)Utils.NumericComparisonThreshold, m_saveTags,
                new HashSet<string>(Settings.Default.IgnoreFilters.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)), out log);
            // The log is written whether or not the saves match.
            File.WriteAllText(Path.Combine(casePath, "SavesComparison.log"), log.ToString());
            return same;
        }

        /// <summary>
        /// Starts the server on the case's session and waits until it prints "Game ready".
        /// </summary>
        private void StartDedicated(string casePath, string session)
        {
            string config = Path.Combine(casePath, Settings.Default.GameAppName + "-Dedicated.cfg");
            // A case without its own server config keeps the one already in place.
            if (File.Exists(config))
                File.Copy(config, Utils.ConfigFileDedicated, true);
            Utils.ConfigDedicated(session);
            OnUi(ClearDedicatedTextBox);
            // Set from the output handler on another thread; the wait below gives up after 60000
            // ms, and the TimeoutException fails the case while RunTest's finally block stops the
            // server.
            var ready = new ManualResetEvent(false);
            // Standard input is redirected so the input task started below can write to the
            // server.
            Utils.ProcessDedicated = Process.Start(new ProcessStartInfo(Path.Combine(Settings.Default.GameDirDedicated, Settings.Default.GameAppName + "Dedicated.exe"), "-noconsole -checkAlive")
            {
                WorkingDirectory = Settings.Default.GameDir,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            });
            Utils.ProcessDedicated.OutputDataReceived += (sender, e) =>
            {
                // A null line marks the end of the server's output.
                if (e.Data == null)
                    return;
                OnUi(() => WriteLineToDedicatedTextBox(e.Data));
                if (e.Data.Contains("Game ready"))
                    ready.Set();
            };
            Utils.ProcessDedicated.BeginOutputReadLine();
            new Task(Utils.WriteInputTask).Start();
            if (!ready.WaitOne(60000))
                throw new TimeoutException("The dedicated server did not get ready");
        }

        private static void StopDedicated()
        {
            // Cleared first, so the input task stops writing before the server goes.
            var server = Utils.ProcessDedicated;
            Utils.ProcessDedicated = null;
            // A server that has already exited is left alone.
            if (server != null && !server.HasExited)
                server.Kill();
        }

        /// <summary>
        /// Stops the game and server of the running recording or test; both see AbortTests and stop there.
        /// </summary>
        public void AbortAddTest()
        {
            // The flag is set before the kill, so RunTest sees it once WaitForExit returns and
            // skips the result.
            Utils.AbortTests = true;
            foreach (var process in new[] { Utils.Process, Utils.ProcessDedicated })
                if (process != null && !process.HasExited)
                    process.Kill();
        }
        #endregion

        /// <summary>
        /// Called through OnUi when a server starts, so it runs on the UI thread.
        /// </summary>
        public void ClearDedicatedTextBox()
        {
            m_dedicatedTextBox.Clear();
        }

        /// <summary>
        /// Gets each server output line through OnUi, on the UI thread.
        /// </summary>
        public void WriteLineToDedicatedTextBox(string line)
        {
            m_dedicatedTextBox.AppendText(line + "\r\n");
        }
    }
}
