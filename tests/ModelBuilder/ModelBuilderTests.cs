using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Xunit;

namespace VRage.Tests.ModelBuilder
{
    using ModelBuilderPlugin;

    public class ModelBuilderTests
    {
        static readonly DateTime m_sourceTime = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static readonly DateTime m_modelTime = m_sourceTime.AddYears(1);

        static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "mb-tests-data", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static string Write(string path, string text = "", DateTime? time = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTimeUtc(path, time ?? DateTime.UtcNow);
            return path;
        }

        static void Build(MyTestEditor editor, string summary)
        {
            editor.Click("buildButton");
            MyTestEditor.Until(() => editor.Log.Contains(summary));
        }

        [Fact]
        public void SessionsAreAddedRenamedDeletedAndReloaded()
        {
            var folder = NewFolder();
            using (var editor = new MyTestEditor(folder))
            {
                editor.Click("radButtonElement4");
                Assert.Equal("Session 1", editor.Session.Name);
                // The settings grid edits the session in place.
                editor.Session.Name = "Ships";
                editor.Session.OutputPath = Path.Combine(folder, "Out");
                editor.Click("radButtonElement4");
                Assert.Equal(new[] { "Default", "Ships", "Session 2" }, editor.SessionNames);
                MyTestEditor.OnNextForm(form => form.DialogResult = DialogResult.Yes);
                editor.Click("radButtonElement5");
                Assert.Equal(new[] { "Default", "Ships" }, editor.SessionNames);
                editor.SessionList.SelectedItem = editor.SessionList.Items[1];
            }
            using (var editor = new MyTestEditor(folder))
            {
                Assert.Equal(new[] { "Default", "Ships" }, editor.SessionNames);
                Assert.Equal("Ships", editor.Session.Name);
                Assert.Equal(Path.Combine(folder, "Out"), editor.Session.OutputPath);
            }
            // A settings file cut short is not overwritten with the defaults.
            string settings = Path.Combine(folder, "Profile", "ModelBuilder", "settings.xml");
            string cut = File.ReadAllText(settings).Substring(0, 100);
            File.WriteAllText(settings, cut);
            using (var editor = new MyTestEditor(folder))
                Assert.Equal(new[] { "Default" }, editor.SessionNames);
            Assert.Equal(cut, File.ReadAllText(settings));
        }

        [Fact]
        public void PickedFilesAreTheBuildSelection()
        {
            var folder = NewFolder();
            var hull = Write(Path.Combine(folder, "Content", "Ships", "hull.fbx"));
            var cargo = Write(Path.Combine(folder, "Content", "Ships", "cargo.FBX"));
            Write(Path.Combine(folder, "Content", "Ships", "notes.txt"));
            using (var editor = new MyTestEditor(folder))
            {
                editor.Session.ContentPath = Path.Combine(folder, "Content");
                Assert.Equal(new[] { cargo, hull }, editor.BuilderWindow.getAllFbxNodes());
                editor.Node(hull).Checked = true;
                Assert.Equal(new[] { hull }, editor.Session.Files);
            }
            using (var editor = new MyTestEditor(folder))
            {
                Assert.True(editor.Node(hull).Checked);
                Assert.False(editor.Node(cargo).Checked);
                editor.Node(hull).Checked = false;
                Assert.Empty(editor.Session.Files);
            }
        }

        [Fact]
        public void BuildWritesModelsAndLogLines()
        {
            var folder = NewFolder();
            var ships = Path.Combine(folder, "Content", "Ships");
            Write(Path.Combine(ships, "hull.fbx"));
            Write(Path.Combine(ships, "hull_LOD1.fbx"));
            Write(Path.Combine(ships, "hull.hkt"), "collision");
            Write(Path.Combine(ships, "hull.xml"), "<Model Name=\"Default\"><Parameter Name=\"RescaleFactor\">0.01</Parameter>" +
                "<Material Name=\"HullPaint\"><Parameter Name=\"Technique\">MESH</Parameter></Material></Model>");
            using (var editor = new MyTestEditor(folder))
            {
                editor.Session.ContentPath = Path.Combine(folder, "Content");
                editor.Session.OutputPath = Path.Combine(folder, "Out");
                Build(editor, "2 built, 0 up to date, 0 failed");
                var model = File.ReadAllText(Path.Combine(folder, "Out", "Ships", "hull.mwm"));
                Assert.True(File.Exists(Path.Combine(folder, "Out", "Ships", "hull_LOD1.mwm")));
                Assert.Contains("HullPaint", model);
                Assert.Contains("RescaleFactor", model);
                Assert.Contains(Path.Combine("Ships", "hull_LOD1"), model);
                Assert.Contains(Path.Combine("Ships", "hull.fbx") + ": Built", editor.Log);
                Assert.Contains(Path.Combine("Ships", "hull_LOD1.fbx") + ": Built", editor.Log);
                Assert.Contains(Path.Combine("Ships", "hull.fbx") + ": OK Built", File.ReadAllText(Path.Combine(folder, "Out", "models.log")));
            }
        }

        [Fact]
        public void ModelNewerThanSourcesIsNotRebuiltUnlessForced()
        {
            var folder = NewFolder();
            var fbx = Write(Path.Combine(folder, "Content", "hull.fbx"));
            var mwm = Path.Combine(folder, "Out", "hull.mwm");
            using (var editor = new MyTestEditor(folder))
            {
                editor.Session.ContentPath = Path.Combine(folder, "Content");
                editor.Session.OutputPath = Path.Combine(folder, "Out");
                Build(editor, "1 built, 0 up to date");
                File.SetLastWriteTimeUtc(fbx, m_sourceTime);
                File.SetLastWriteTimeUtc(mwm, m_modelTime);
                Build(editor, "0 built, 1 up to date");
                Assert.Contains("hull.fbx: UpToDate", editor.Log);
                Assert.Equal(m_modelTime, File.GetLastWriteTimeUtc(mwm));
                editor.Session.ForceRebuild = true;
                Build(editor, "1 built, 0 up to date");
                Assert.True(File.GetLastWriteTimeUtc(mwm) > m_modelTime);
            }
        }

        [Fact]
        public void CheckOutdatedListsExactlyTheStaleModels()
        {
            var folder = NewFolder();
            Func<string, string> source = name => Write(Path.Combine(folder, "Content", name), "", m_sourceTime);
            Func<string, string> model = name => Write(Path.Combine(folder, "Out", name), "", m_modelTime);
            source("actual.fbx"); model("actual.mwm");
            source(Path.Combine("Ships", "actual.fbx")); model(Path.Combine("Ships", "actual.mwm"));
            var unbuilt = source("unbuilt.fbx");
            var xml = source("xml.fbx"); model("xml.mwm"); Write(Path.Combine(folder, "Content", "xml.xml"));
            var hkt = source(Path.Combine("Ships", "hkt.fbx")); model(Path.Combine("Ships", "hkt.mwm")); Write(Path.Combine(folder, "Content", "Ships", "hkt.hkt"));
            using (var editor = new MyTestEditor(folder))
            {
                editor.Session.ContentPath = Path.Combine(folder, "Content");
                editor.Session.OutputPath = Path.Combine(folder, "Out");
                editor.Click("rebuildButton");
                var window = Application.OpenForms.OfType<OutdatedModelsWindow>().Single();
                var stale = new[] { hkt, unbuilt, xml }.OrderBy(x => x);
                Assert.Equal(stale, MyTestEditor.Control<CheckedListBox>(window, "m_modelsList").Items.Cast<string>().OrderBy(x => x));
                MyTestEditor.Control<RadButton>(window, "m_selectButton").PerformClick();
                Assert.Equal(stale, editor.Session.Files.OrderBy(x => x));
                Assert.True(editor.Node(unbuilt).Checked);
            }
        }

        [Fact]
        public void ExamineStartsTheSceneViewer()
        {
            var folder = NewFolder();
            // Spaces in the path: the viewer must get it as one argument.
            var hull = Write(Path.Combine(folder, "My Content", "hull model.fbx"), "Objects:  {\n\tModel: 1, \"Model::Hull\", \"Mesh\" {\n\t}\n}\n");
            using (var editor = new MyTestEditor(folder))
            {
                editor.Session.ContentPath = Path.Combine(folder, "My Content");
                ((PluginSettings)editor.Plugin.Settings).FBXSceneTreeView = Path.Combine(editor.BinPath, "SceneTreeView.exe");
                var tree = (RadTreeView)editor.Node(hull).TreeView;
                tree.SelectedNode = editor.Node(hull);
                editor.Click("examineModelButton");
                int viewer = 0;
                MyTestEditor.Until(() => (viewer = ProcessWith("SceneTreeView.exe", hull)) != 0);
                Process.GetProcessById(viewer).Kill();
            }
        }

        /// <summary>The id of a running process whose command line holds all the given texts, else 0.</summary>
        static int ProcessWith(params string[] texts)
        {
            foreach (var dir in Directory.GetDirectories("/proc"))
            {
                int id;
                if (!int.TryParse(Path.GetFileName(dir), out id))
                    continue;
                try
                {
                    var arguments = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0');
                    if (texts.All(text => arguments.Any(x => x.EndsWith(text))))
                        return id;
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return 0;
        }

        /// <summary>
        /// The game folder that Check Content looks in under the sources: the analyzer's own string just before
        /// "Content", read from its code rather than written again here.
        /// </summary>
        static string GameFolder()
        {
            var method = typeof(global::ModelBuilderPlugin.Diagnostics.ContentAnalyzer).GetMethod("m_analyzeButton_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var il = method.GetMethodBody().GetILAsByteArray();
            var strings = new System.Collections.Generic.List<string>();
            for (int i = 0; i + 4 < il.Length; i++)
                if (il[i] == 0x72 && il[i + 4] == 0x70)
                    strings.Add(method.Module.ResolveString(BitConverter.ToInt32(il, i + 1)));
            return strings[strings.IndexOf("Content") - 1];
        }

        /// <summary>
        /// Makes a sources folder whose code marks Model and Icon as content files, with the content files and
        /// one definition file, then runs Check Content on it; returns the missing and the unreferenced list.
        /// </summary>
        static string[] CheckContent(string definitionName, string definition, params string[] contentFiles)
        {
            var sources = NewFolder();
            Write(Path.Combine(sources, "Sources", "Things", "MyObjectBuilder_Thing.cs"), "public class MyObjectBuilder_Thing\n{\n" +
                "    [ModdableContentFile(\"mwm\")]\n    public string Model;\n    [ModdableContentFile(\"dds\")]\n    public string Icon = null;\n}\n");
            var content = Path.Combine(sources, GameFolder(), "Content");
            foreach (var file in contentFiles)
                Write(Path.Combine(content, file));
            Write(Path.Combine(content, "Data", definitionName), definition);
            string[] result = null;
            using (var editor = new MyTestEditor(NewFolder()))
            {
                MyTestEditor.OnNextForm(form =>
                {
                    MyTestEditor.Control<RadBrowseEditor>(form, "m_sourcesBrowseEditor").Value = sources;
                    MyTestEditor.Control<RadRadioButton>(form, "m_spaceRadio").Checked = true;
                    MyTestEditor.Control<RadButton>(form, "m_analyzeButton").PerformClick();
                    var missing = MyTestEditor.Control<RadTextBox>(form, "m_resultTextBox");
                    MyTestEditor.Until(() => missing.Text.Contains("DONE!"));
                    result = new[] { missing.Text, MyTestEditor.Control<RadTextBox>(form, "m_resultContentTextBox").Text };
                    form.Close();
                });
                editor.Click("checkContentButton");
            }
            return result;
        }

        [Fact]
        public void CheckContentListsMissingAndUnreferencedFiles()
        {
            var result = CheckContent("Things.sbc", "<Definitions>" +
                "<Thing><Model>Models\\Thing.mwm</Model><Icon>Textures\\Icon.dds</Icon></Thing>" +
                "<Thing><Model>Models\\Missing.mwm</Model></Thing></Definitions>",
                Path.Combine("Models", "Thing.mwm"), Path.Combine("Models", "Unused.MWM"), Path.Combine("Textures", "Icon.dds"));
            Assert.Contains(Path.Combine("models", "missing.mwm"), result[0]);
            Assert.DoesNotContain("thing.mwm", result[0]);
            Assert.DoesNotContain("icon.dds", result[0]);
            Assert.Contains("unused.mwm", result[1]);
            Assert.DoesNotContain("thing.mwm", result[1]);
            Assert.DoesNotContain("icon.dds", result[1]);
        }

        [Fact]
        public void DefinitionNamingMissingFileIsReported()
        {
            var result = CheckContent("Blocks.SBC", "<Definitions><Block Icon=\"Textures/Gone.dds\" /></Definitions>",
                Path.Combine("Textures", "Icon.dds"));
            Assert.Contains("Blocks.SBC", result[0]);
            Assert.Contains(Path.Combine("textures", "gone.dds"), result[0]);
        }
    }
}
