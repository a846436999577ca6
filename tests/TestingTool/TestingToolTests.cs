/*
 * Drives the TestingTool's forms end to end against the game executables found in the test output
 * folder. The fixture moves Mono's config and data folders and the working directory into a
 * temporary root. It then starts the game once, records a base case from a temporary "World"
 * session, and restores the environment when disposed. Each test builds its own MainWindow and
 * copies the base case under a new name when it needs one. It lists every folder it creates in
 * m_cases, and those are deleted on dispose. Private controls and handlers are reached by
 * reflection through Field and Call, and Pump waits on the UI by pumping its message loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Xml.Linq;
using Xunit;

namespace VRage.Tests.TestingTool
{
    // Inside the namespace, so that these names come before the engine's VRage.Utils.
    using global::TestingTool;
    using global::TestingTool.Forms;
    using global::TestingTool.Properties;

    // The tool's state is static (settings, running processes) and its folders come from the environment, so
    // these tests run alone, after the parallel ones.
    [CollectionDefinition("TestingTool", DisableParallelization = true)]
    public class TestingToolCollection { }

    /// <summary>
    /// Points the tool at the game stand-ins next to the tests, with its application data, settings and masks
    /// in a temporary folder, and records the base case that the tests copy.
    /// </summary>
    public class StandInFixture : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps the folders of separate runs apart.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "testingtool-" + Guid.NewGuid().ToString("N"));
        public readonly string BaseCase;
        /// <summary>
        /// Kept so Dispose can put them back; a null here makes SetEnvironmentVariable remove the
        /// variable again.
        /// </summary>
        readonly string m_config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), m_data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string m_directory = Environment.CurrentDirectory;

        public StandInFixture()
        {
            // Mono takes the application data folder from XDG_CONFIG_HOME and the user settings from XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            // Because the working directory becomes Root, the relative "masks" paths used by the
            // tests resolve to this folder.
            Directory.CreateDirectory(Path.Combine(Root, "masks"));
            // none.png is the mask that the tests select again after changing SelectedMask.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "masks", "none.png"), Path.Combine(Root, "masks", "none.png"));
            Environment.CurrentDirectory = Root;
            // Both the game and the dedicated server are looked for in the test output folder.
            Settings.Default.GameDir = Settings.Default.GameDirDedicated = AppDomain.CurrentDomain.BaseDirectory;
            // The game's first start writes its config.
            Process.Start(new ProcessStartInfo(Path.Combine(Settings.Default.GameDir, "Game.exe")) { UseShellExecute = false }).WaitForExit();
            // The base case's session goes once recorded, so a test can record a session of its own.
            AddSession("World");
            using (var main = new MainWindow())
                BaseCase = Record(main);
            // Only the session is removed; the case recorded from it stays in TestCasesDir under
            // BaseCase.
            Directory.Delete(Path.Combine(Utils.UserSaveFolder, "World"), true);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_directory;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_config);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_data);
            Directory.Delete(Root, true);
        }

        public static void AddSession(string name)
        {
            // One checkpoint and one sector holding a single entity, id 1 at (1, 2, 3).
            string folder = Path.Combine(Utils.UserSaveFolder, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Sandbox.sbc"), "<MyObjectBuilder_Checkpoint />");
            File.WriteAllText(Path.Combine(folder, "SANDBOX_0_0_0_.sbs"), "<MyObjectBuilder_Sector><SectorObjects><MyObjectBuilder_EntityBase><EntityId>1</EntityId>" +
                "<PositionAndOrientation><Position x=\"1\" y=\"2\" z=\"3\" /></PositionAndOrientation></MyObjectBuilder_EntityBase></SectorObjects></MyObjectBuilder_Sector>");
        }

        /// <summary>
        /// Records a case on the session that AddTest offers first, as the Add test button does, and returns its name.
        /// </summary>
        public static string Record(MainWindow main, Action<IEnumerable<string>> checkSessions = null)
        {
            main.Show();
            AddTest addTest = main.ShowAddTest();
            // The session list holds key/value pairs and only the values are passed to
            // checkSessions, when one is given.
            checkSessions?.Invoke(((ListBox)Field(addTest, "SessionListBox")).Items.Cast<KeyValuePair<string, string>>().Select(item => item.Value));
            ((Button)Field(addTest, "StartRecordingButton")).PerformClick();
            // The name is read right after the click, while the dialog is still open; Pump then
            // waits until AddTest has been disposed.
            string name = ((TextBox)Field(addTest, "NameTextBox")).Text;
            Pump(() => addTest.IsDisposed);
            return name;
        }

        public static object Field(object target, string name)
        {
            // Reads a non-public instance field of the target's runtime type; a wrong name makes
            // GetField return null and the call throw.
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static void Call(object target, string method, params object[] args)
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public static void Pump(Func<bool> done)
        {
            // Pumps every 10 ms for up to 30 s; done is checked once more in the assertion, so a
            // condition that turns true at the last moment still passes.
            for (var until = DateTime.Now.AddSeconds(30); !done() && DateTime.Now < until; Thread.Sleep(10))
                Application.DoEvents();
            Assert.True(done());
        }
    }

    [Collection("TestingTool")]
    public class TestingToolTests : IClassFixture<StandInFixture>, IDisposable
    {
        readonly StandInFixture m_fixture;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh window.
        /// </summary>
        readonly MainWindow m_main = new MainWindow();
        /// <summary>
        /// Deleted recursively on Dispose, so every path added here must exist by then.
        /// </summary>
        readonly List<string> m_cases = new List<string>();

        public TestingToolTests(StandInFixture fixture)
        {
            m_fixture = fixture;
        }

        public void Dispose()
        {
            m_main.Dispose();
            foreach (string folder in m_cases)
                Directory.Delete(folder, true);
        }

        string CopyCase(string name)
        {
            // A full recursive copy of the base case; ReloadCases makes the copy show in the list
            // and available to RunTests.
            Utils.DirectoryCopy(Path.Combine(Utils.TestCasesDir, m_fixture.BaseCase), Path.Combine(Utils.TestCasesDir, name), true);
            m_cases.Add(Path.Combine(Utils.TestCasesDir, name));
            m_main.ReloadCases();
            return name;
        }

        TestResult Run(string name)
        {
            // Single fails the test unless the run returns exactly one result.
            return m_main.RunTests(new List<string> { name }).Single().TestResult;
        }

        IEnumerable<string> Cases()
        {
            return m_main.m_casesList.Items.Cast<ListViewItem>().Select(item => item.Text);
        }

        [Fact]
        public void RecordingNamesTheCaseAfterItsSessionAndKeepsTheRunInOrder()
        {
            // The game keeps a backup inside the session's folder, which is no session.
            StandInFixture.AddSession("Tower");
            StandInFixture.AddSession(Path.Combine("Tower", "Backup", "1"));
            // Listed before recording so the session is cleaned up even if Record's check fails.
            m_cases.Add(Path.Combine(Utils.UserSaveFolder, "Tower"));
            string name = StandInFixture.Record(m_main, sessions => Assert.Equal(new[] { "Tower" }, sessions));
            m_cases.Add(Path.Combine(Utils.TestCasesDir, name));

            // The case is named after its session: "Tower" becomes "Tower Case-async".
            Assert.Equal("Tower Case-async", name);
            Assert.Contains(name, Cases());
            Assert.All(new[] { "TestResult.sbs", "stats_TestResult.txt", "Tower/Sandbox.sbc" }, file => Assert.True(File.Exists(Path.Combine(Utils.TestCasesDir, name, file)), file));
            // Screenshot i shows frame i of the recorded input.
            var frames = XElement.Load(Path.Combine(Utils.TestCasesDir, name, "input.xml")).Elements("Frame").ToList();
            // The pixel one in from each frame's X, Y must have that frame's Color; ToArgb
            // compares values only, since Color's own equality also looks at whether a colour is
            // named.
            for (int i = 0; i < frames.Count; i++)
                using (var shot = new Bitmap(Utils.GetCurrentTestResultPath(name, i)))
                    Assert.Equal(ColorTranslator.FromHtml((string)frames[i].Attribute("Color")).ToArgb(), shot.GetPixel((int)frames[i].Attribute("X") + 1, (int)frames[i].Attribute("Y") + 1).ToArgb());
        }

        [Fact]
        public void ReplayingAnUnchangedCasePassesAndColoursItGreen()
        {
            // The "-async" suffix matches the names that recording produces.
            string name = CopyCase("Replay-async");

            Assert.Equal(TestResult.TEST_SUCCESSFUL, Run(name));
            Assert.Equal(Color.LightGreen, m_main.m_casesList.Items.Cast<ListViewItem>().Single(item => item.Text == name).BackColor);
        }

        [Fact]
        public void AScreenshotDifferingPastTheThresholdFailsAndPassesWithinTheMask()
        {
            string name = CopyCase("Masked-async"), inputFile = Path.Combine(Utils.TestCasesDir, name, "input.xml");
            XElement input = XElement.Load(inputFile);
            // Changing the first frame's colour makes the replay's first screenshot differ from
            // the reference inside that frame's box.
            input.Element("Frame").SetAttributeValue("Color", "#FF0000");
            input.Save(inputFile);

            Assert.Equal(TestResult.IMAGES_DIFFER, Run(name));

            // Black over the first frame's box, which is 16 wide at 8,8 in 64x48.
            using (var mask = new Bitmap(64, 48))
            {
                using (var graphics = Graphics.FromImage(mask))
                {
                    graphics.Clear(Color.White);
                    // The box spans 8 to 24; painting 6 to 26 covers it with two pixels to spare.
                    graphics.FillRectangle(Brushes.Black, 6, 6, 20, 20);
                }
                mask.Save(Path.Combine("masks", "box.png"), ImageFormat.Png);
            }
            Settings.Default.SelectedMask = "box";
            try
            {
                Assert.Equal(TestResult.TEST_SUCCESSFUL, Run(name));
            }
            finally
            {
                // Put back so later tests compare without this mask.
                Settings.Default.SelectedMask = "none";
            }
        }

        [Fact]
        public void ABatchSavedFromCasesRunsThem()
        {
            string name = CopyCase("Batch-async"), file = Path.Combine(m_fixture.Root, "batch.xml");
            m_main.SaveBatch(file, new List<string> { name });

            // The batch written by SaveBatch is read back with FromFile and must run the same case
            // names.
            Assert.Equal(new[] { name }, m_main.RunBatch(BatchTest.FromFile(file)).Select(result => result.TestName));
        }

        [Fact]
        public void AcceptingTheLastRunMakesItTheReference()
        {
            string name = CopyCase("Accept-async"), last = Utils.GetNewTestResultPath(name);
            // Loading through a MemoryStream keeps the file unlocked, so the edited image can be
            // saved over the same path.
            using (var stream = new MemoryStream(File.ReadAllBytes(last)))
            using (var image = new Bitmap(stream))
            {
                using (var graphics = Graphics.FromImage(image))
                    graphics.FillRectangle(Brushes.Red, 0, 0, 32, 32);
                image.Save(last, ImageFormat.Png);
            }
            // The red square makes the last run differ from the reference.
            Assert.False(Utils.CompareTestCase(name));
            // The last run has one screenshot more than the reference.
            int extra = Utils.GetScreenshotNum(name) - 1;
            File.Delete(Utils.GetCurrentTestResultPath(name, extra));

            // After accepting, the last run must compare equal and the screenshot deleted above
            // must be found again.
            m_main.AcceptResult(name);

            Assert.True(Utils.CompareTestCase(name));
            Assert.NotNull(Utils.GetCurrentTestResultPath(name, extra));
        }

        [Fact]
        public void SavesAreComparedEntityByEntityWhateverTheIgnoreSetAndCulture()
        {
            // Only PositionAndOrientation is compared, and ElapsedTime is ignored.
            var tags = new List<string> { "PositionAndOrientation" };
            var ignore = new HashSet<string> { "ElapsedTime" };
            StringBuilder log;
            // A sector of entities, each given as "id x".
            Func<string, string[], string> save = (file, entities) =>
            {
                file = Path.Combine(m_fixture.Root, file);
                // Each "id x" entry becomes an entity; "3 9" gives EntityId 3 at x = 9, y = 2, z =
                // 3.
                File.WriteAllText(file, "<MyObjectBuilder_Sector><SectorObjects>" + string.Concat(entities.Select(entity => entity.Split(' ')).Select(entity =>
                    "<MyObjectBuilder_EntityBase><EntityId>" + entity[0] + "</EntityId><PositionAndOrientation><Position x=\"" + entity[1] + "\" y=\"2\" z=\"3\" />" +
                    "</PositionAndOrientation></MyObjectBuilder_EntityBase>")) + "</SectorObjects></MyObjectBuilder_Sector>");
                return file;
            };
            string reference = save("reference.sbs", new[] { "1 1", "2 1", "3 1" });

            // With no ignore filters.
            Assert.True(Utils.CompareDocs(reference, reference, 0, 0.01, tags, new HashSet<string>(), out log));
            // Entity 2 is missing from the run, and the entity after it still counts.
            Assert.False(Utils.CompareDocs(reference, save("moved.sbs", new[] { "1 1", "3 9" }), 0, 0.01, tags, ignore, out log));

            // Saves write a dot as the decimal point whatever the culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes a comma as the decimal separator, so 1.25 and 1.5 must still be read as
            // dot decimals, 0.25 apart, for this comparison to pass.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(Utils.CompareDocs(save("a.sbs", new[] { "1 1.25" }), save("b.sbs", new[] { "1 1.5" }), 0, 0.5, tags, ignore, out log));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ScreenshotsShowEachReferenceNextToItsLastRun()
        {
            using (Form form = m_main.ShowScreenshots(m_fixture.BaseCase))
            {
                // The first child control holds the picture boxes, eight here; the last one must
                // be as large as the 64×48 screenshots.
                var pictures = form.Controls[0].Controls.Cast<PictureBox>().ToList();
                Assert.Equal(8, pictures.Count);
                Assert.Equal(new Size(64, 48), pictures[7].Image.Size);
            }
        }

        [Fact]
        public void AnImportedMaskIsSavedBlackAndWhiteUnderMasksAndSelected()
        {
            // An RGB image, darker on its left half.
            string source = Path.Combine(m_fixture.Root, "half.png");
            // Left five columns dark grey, right five silver; after import the grey must turn
            // black at [0, 0] and the silver white at [9, 5].
            using (var image = new Bitmap(10, 6, PixelFormat.Format24bppRgb))
            {
                using (var graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(Color.Silver);
                    graphics.FillRectangle(Brushes.DimGray, 0, 0, 5, 6);
                }
                image.Save(source, ImageFormat.Png);
            }
            try
            {
                using (var choice = new MaskChoice())
                {
                    choice.Show();
                    // The private handlers are called as the dialog would call them; the mask is
                    // saved as masks/half.png and the name "half" is selected.
                    StandInFixture.Call(choice, "PrepareAndAddMask", source);
                    StandInFixture.Call(choice, "MaskOkButton_Click", null, EventArgs.Empty);
                }

                Assert.Equal("half", Settings.Default.SelectedMask);
                using (var mask = new Bitmap(Path.Combine("masks", "half.png")))
                {
                    Color[,] pixels = Utils.BitMapToColorArray(mask);
                    Assert.Equal(Utils.MyBlack, pixels[0, 0]);
                    Assert.Equal(Utils.MyWhite, pixels[9, 5]);
                }
            }
            finally
            {
                Settings.Default.SelectedMask = "none";
            }
        }

        [Fact]
        public void StatsPlotShowsEachStatOfTheLastRunAgainstTheReference()
        {
            using (var plot = new StatsPlot(Path.Combine(Utils.TestCasesDir, m_fixture.BaseCase)))
            {
                var chart = (Chart)StandInFixture.Field(plot, "statsGraph");
                // Four points in the last-run series; the title shows the first stat and the
                // next-stat handler moves it on to Entities.
                Assert.Equal(4, chart.Series["Last Test Run"].Points.Count);
                Assert.Equal("FrameTime distance: 0", chart.Titles["StatsTitle"].Text);

                StandInFixture.Call(plot, "NextStatButton_Click", null, EventArgs.Empty);

                Assert.Equal("Entities distance: 0", chart.Titles["StatsTitle"].Text);
            }
        }

        [Fact]
        public void AbortStopsTheRunningCaseAndTheOnesAfterIt()
        {
            string name = CopyCase("Abort-async");
            // The same case is queued twice and run on a pool thread, while the test thread pumps
            // until a case is running.
            var run = Task.Run(() => m_main.RunTests(new List<string> { name, name }));
            StandInFixture.Pump(() => Utils.IsTestRunning);

            m_main.AbortAddTest();

            // Neither run is reported, and the abort flag has been cleared again once RunTests
            // returns.
            Assert.Empty(run.Result);
            Assert.False(Utils.AbortTests);
        }

        [Fact]
        public void CopyingACaseToTheOtherRenderingModeSynchronizesTheCopy()
        {
            string name = CopyCase("Mode-async");
            // The copy's folder is listed before it exists so it is removed even if an assertion
            // fails.
            m_cases.Add(Path.Combine(Utils.TestCasesDir, "Mode-sync"));

            m_main.CopyToOtherMode(name);

            // The copy's Game.cfg must now ask for synchronous rendering, and the copy must appear
            // in the list.
            Assert.True(Utils.CheckSyncRenderingFromCfg(Path.Combine(Utils.TestCasesDir, "Mode-sync", "Game.cfg")));
            Assert.Contains("Mode-sync", Cases());
        }

        [Fact]
        public void SavedSettingsReachTheComparisonsAndTheFirstStartKeepsTheDefaults()
        {
            // The first start, with nothing saved yet, saves the game folder it found, as Program.Main does.
            foreach (string file in Directory.GetFiles(m_fixture.Root, "user.config", SearchOption.AllDirectories))
                File.Delete(file);
            // A new Settings reads what was saved; SelectedMask must still be the default "none".
            var first = new Settings();
            first.GameDir = Settings.Default.GameDir;
            first.Save();
            Assert.Equal("none", new Settings().SelectedMask);

            // Setting controls are keyed by setting name; SaveSettings must carry the value to
            // both Utils and the saved settings.
            var threshold = (NumericUpDown)m_main.m_settingControls["StatsComparisonThresholdUser"];
            threshold.Value = 0.25m;
            m_main.SaveSettings();
            try
            {
                Assert.Equal(0.25m, Utils.StatsComparisonThreshold);
                Assert.Equal(0.25m, new Settings().StatsComparisonThresholdUser);
            }
            finally
            {
                // Put back to 0.1 and saved so later tests compare with it.
                threshold.Value = 0.1m;
                m_main.SaveSettings();
            }
        }

        [Fact]
        public void AnAutomaticRunRunsEveryCaseThenCloses()
        {
            // With IsAutomaticRun on, the window runs every case and closes itself, which is what
            // lets Application.Run return.
            Utils.IsAutomaticRun = true;
            try
            {
                using (var main = new MainWindow())
                    Application.Run(main);
            }
            finally
            {
                Utils.IsAutomaticRun = false;
            }

            // The base case's LastResult.txt must record its success.
            Assert.Equal("TEST_SUCCESSFUL 0", File.ReadAllText(Path.Combine(Utils.TestCasesDir, m_fixture.BaseCase, "LastResult.txt")));
        }

        [Fact]
        public void ADedicatedRunStartsTheGameOnceTheServerIsReady()
        {
            Settings.Default.TestDedicated = true;
            try
            {
                // The server's first start writes its config and saves folder.
                using (var server = Process.Start(new ProcessStartInfo(Path.Combine(Settings.Default.GameDirDedicated, "GameDedicated.exe"))
                    { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true }))
                {
                    // The first output line means the server has started; it is killed at once.
                    server.StandardOutput.ReadLine();
                    server.Kill();
                }
                // The fixture deleted its World session, so one is written again and the list
                // reloaded before recording.
                StandInFixture.AddSession("World");
                m_main.ReloadCases();
                string name = StandInFixture.Record(m_main);
                m_cases.Add(Path.Combine(Utils.TestCasesDir, name));

                Assert.Equal(TestResult.TEST_SUCCESSFUL, Run(name));
                // The dedicated output box must show "Game ready", and once the run is over no
                // dedicated process may remain in Utils.ProcessDedicated.
                StandInFixture.Pump(() => m_main.m_dedicatedTextBox.Text.Contains("Game ready"));
                Assert.Null(Utils.ProcessDedicated);
            }
            finally
            {
                // Switched back so the other tests run without the dedicated server.
                Settings.Default.TestDedicated = false;
            }
        }
    }
}
