/*
 * Runs end-to-end scenarios of the visual-scripting plug-in, each inside Ui.Run so that all
 * WinForms work happens on the one STA thread where queued dialog answers are served. A test
 * builds a TestEditor with its own temp folders, starts the plug-in, and drives its windows
 * through private fields (Reflect), synthetic mouse and key events (Mouse, PressKey) and button
 * clicks. Every Ui.Expect call must be queued before the click that opens its dialog, and answers
 * are used in queue order. Results are read back from the saved XML, resx and CSV files, and
 * several tests close with keepFiles and open a second TestEditor on the same Root to check that
 * reloading gives back what was saved.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Graph;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VisualScriptingPlugin;
using VisualScriptingPlugin.Nodes;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.ObjectBuilders;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.ObjectBuilders;
using Xunit;
using static VRage.Tests.VisualScripting.VisualScriptingTests;

namespace VRage.Tests.VisualScripting
{
    public class VisualScriptingScenarioTests
    {
        /// <summary>
        /// Builds a state machine of start, spread, two states, barrier and final, names three
        /// transitions, saves with Ctrl+S, then checks the .vsc file, a reopened tab, a reopened
        /// editor and state-name generation.
        /// </summary>
        [Fact]
        public void StateMachineIsEditedSavedAndReopened()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                NewScenario(editor, "Machines");
                var explorer = editor.Content<WindowScriptsExplorer>();
                var tree = Tree(explorer);
                // The new objective script is made under the selected mission, which is why
                // Goal.vs is later expected in Scripts/Mission01.
                tree.SelectedNode = tree.Nodes["ObjectiveScripts"].Nodes["Mission01"];
                CreateScript(explorer, "miNewObjectiveScript", "Goal");
                DoubleClick(tree, tree.Nodes["MissionStateMachines"].Nodes["Mission01_SM"]);
                var machine = editor.Content<WindowStateMachine>();
                var graph = machine.GraphControl;
                // Single() also checks that a new machine holds exactly one node; the saved
                // transitions show it is named Mission01_Start.
                var start = graph.Nodes.Single();

                // Each state gets its own place, 300 apart in x and 400 apart between the two
                // middle states, because the mouse helpers press and release at item centres in
                // graph coordinates.
                var spread = AddState(machine, "spreadToolStripMenuItem", 300, 0);
                var first = AddState(machine, "stateToolStripMenuItem", 600, -200);
                var second = AddState(machine, "stateToolStripMenuItem", 600, 200);
                var barrier = AddState(machine, "barrierToolStripMenuItem", 900, 0);
                var final = AddState(machine, "finalToolStripMenuItem", 1200, 0);
                // Item indexes differ by node kind: the start and plain states connect through
                // item 1, while spread, barrier and final use their first item. Only named
                // transitions queue a TextEditForm answer; any other dialog would be cancelled and
                // fail the run.
                Connect(graph, start.Items.ElementAt(1), spread.Items.First(), "Completed");
                Connect(graph, spread.Items.First(), first.Items.ElementAt(1));
                Connect(graph, spread.Items.First(), second.Items.ElementAt(1));
                Connect(graph, first.Items.ElementAt(1), barrier.Items.First(), "Done");
                Connect(graph, second.Items.ElementAt(1), barrier.Items.First(), "Done");
                Connect(graph, barrier.Items.First(), final.Items.First());
                // Counting only connections whose From node is the node itself counts each drag
                // once, so six drags give 6.
                Assert.Equal(6, graph.Nodes.Sum(node => node.Connections.Count(connection => connection.From.Node == node)));

                // Queued before the double click on item 3, the script picker, so that the
                // SelectionForm it opens is answered with Goal.
                Ui.Expect<SelectionForm>(DialogResult.OK, dialog => dialog.Controls.OfType<ComboBox>().Single().SelectedItem = "Goal");
                Mouse.DoubleClick(graph, first.Items.ElementAt(3));
                Edit(graph, (Graph.Items.NodeTextBoxItem)second.Items.ElementAt(1), "Second");
                Assert.True(machine.IsDirty);
                // The shortcut is raised on the main form rather than on the machine, so the
                // machine's host window is made active first; IsDirty being false afterwards shows
                // that this machine was the one saved.
                editor.Dock.ActiveWindow = (HostWindow)machine.Parent;
                editor.PressKey(Keys.Control | Keys.S);
                Assert.False(machine.IsDirty);

                // The file lies under ModsPath/<scenario>/Scenarios/<scenario>/Scripts/<mission>,
                // here with Machines as the scenario and Mission01 as the mission.
                string file = Path.Combine(editor.ModsPath, "Machines", "Scenarios", "Machines", "Scripts", "Mission01", "Mission01_SM.vsc");
                Assert.True(MyObjectBuilderSerializer.DeserializeXML(file, out MyObjectBuilder_VSFiles saved));
                var sm = saved.StateMachine;
                // Sorted by type name: one barrier, one final, three plain nodes (start, first and
                // the renamed second), and one spread, six in all.
                Assert.Equal(new[] { "MyObjectBuilder_ScriptSMBarrierNode", "MyObjectBuilder_ScriptSMFinalNode", "MyObjectBuilder_ScriptSMNode", "MyObjectBuilder_ScriptSMNode", "MyObjectBuilder_ScriptSMNode", "MyObjectBuilder_ScriptSMSpreadNode" },
                    sm.Nodes.Select(node => node.GetType().Name).OrderBy(x => x));
                var goalState = sm.Nodes.Single(node => node.ScriptClassName == "Goal");
                Assert.Equal("Scenarios/Machines/Scripts/Mission01/Goal.vs", goalState.ScriptFilePath.Replace('\\', '/'));
                Assert.Contains(sm.Transitions, transition => transition.From == "Mission01_Start" && transition.Name == "Completed");
                // Two transitions touch the renamed state: spread to Second and Second to barrier.
                Assert.Equal(2, sm.Transitions.Count(transition => transition.To == "Second" || transition.From == "Second"));
                // The node's Tag holds the node name that transitions refer to, so both
                // transitions into the barrier must be the two named Done.
                Assert.Equal(new[] { "Done", "Done" }, sm.Transitions.Where(transition => transition.To == (string)barrier.Tag).Select(transition => transition.Name));
                // The machine's only cursor stays on the start node.
                Assert.Equal(new[] { "Mission01_Start" }, sm.Cursors.Select(cursor => cursor.NodeName));

                // A closed tab opens again with what was saved.
                ((HostWindow)machine.Parent).Close();
                // Focusing the machine after its tab was closed must build a live, hosted window
                // again that holds all six saved nodes.
                var tab = (WindowStateMachine)MyInteractionHandler.Instance.Focus("Mission01_SM");
                Assert.False(tab.IsDisposed);
                Assert.IsType<HostWindow>(tab.Parent);
                Assert.Equal(6, tab.GraphControl.Nodes.Count());
                // keepFiles leaves Root in place for the next editor.
                editor.Close(keepFiles: true);

                // Passing the earlier editor reuses its Root, and the constructor clears the
                // handler's static instance, so the plug-in starts again from the files alone.
                var reopened = new TestEditor(editor);
                OpenScenario(reopened.StartPlugin(), Path.Combine(editor.ModsPath, "Machines", "Scenarios", "Machines", "Machines.scf"));
                var again = (WindowStateMachine)MyInteractionHandler.Instance.Focus("Mission01_SM");
                Assert.Equal(6, again.GraphControl.Nodes.Count());
                // Six outgoing connections: spread to first, spread to second and barrier to final
                // have no name, read as "" so they sort, and the rest are Completed, Done and
                // Done.
                Assert.Equal(new[] { "", "", "", "Completed", "Done", "Done" }, again.GraphControl.Nodes.SelectMany(node => node.Connections.Where(connection => connection.From.Node == node)).Select(connection => connection.Name ?? "").OrderBy(x => x));
                // goalState.Name, read from the file, matches the Tag of the loaded node.
                var goalNode = again.GraphControl.Nodes.Single(node => (string)node.Tag == goalState.Name);
                var scriptBox = (Graph.Items.NodeDropDownItem)goalNode.Items.ElementAt(3);
                Assert.Equal("Goal", scriptBox.Items[scriptBox.SelectedIndex]);

                // A new editor process counts names on only past the loaded transitions, so the count can reach a name the file holds.
                string spreadName = (string)spread.Tag;
                // Sets the static counter to the spread's own number; for a name Spread_4,
                // Substring leaves "4" and the counter becomes 4. Adding a spread must then still
                // give a name not yet in the graph, so two distinct Spread_ names remain.
                typeof(WindowStateMachine).GetField("m_idCounter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, int.Parse(spreadName.Substring("Spread_".Length)));
                AddState(again, "spreadToolStripMenuItem", 300, 300);
                Assert.Equal(2, again.GraphControl.Nodes.Select(node => (string)node.Tag).Where(name => name.StartsWith("Spread_")).Distinct().Count());
                reopened.Close();
            });
        }

        /// <summary>
        /// Adds a second campaign node with its own world, connects the two, sets name,
        /// multiplayer, difficulty, thumbnail and localization folder, saves, then checks the .scf
        /// file and a reopened editor.
        /// </summary>
        [Fact]
        public void CampaignIsEditedSavedAndReopened()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                NewScenario(editor, "Campaign");
                string scenario = Path.Combine(editor.ModsPath, "Campaign", "Scenarios", "Campaign");
                // A copy of the first mission's world gives the new campaign node a Sandbox.sbc to
                // pick.
                CopyFolder(Path.Combine(scenario, "Worlds", "Mission01"), Path.Combine(scenario, "Worlds", "Mission02"));
                // An 8 by 8 image is enough to serve as the thumbnail chosen later.
                new Bitmap(8, 8).Save(Path.Combine(scenario, "Thumb.png"));
                Directory.CreateDirectory(Path.Combine(scenario, "Localization"));
                // A German .sbl in the Localization folder is what makes the saved campaign list
                // German among its languages.
                MyObjectBuilderSerializer.SerializeXML(Path.Combine(scenario, "Localization", "Texts-German.sbl"), false,
                    new MyObjectBuilder_Localization { Id = 7, Language = "German", Context = "Campaign", ResourceName = "Texts", ResXName = "Texts.German.resx" });

                var campaign = editor.Content<WindowCampaignEditor>();
                var graph = campaign.GraphControl;
                // The menu item appends a campaign node, so Last() is the new one; it is moved to
                // 400,0 away from the first node.
                Reflect.Field<ToolStripMenuItem>(campaign, "toolStripMenuItemCampaignNode").PerformClick();
                var second = graph.Nodes.Last();
                second.Location = new PointF(400, 0);
                // The file answer is queued before the double click on item 2 that opens the world
                // file dialog.
                Ui.ExpectFile(Path.Combine(scenario, "Worlds", "Mission02", "Sandbox.sbc"));
                Mouse.DoubleClick(graph, second.Items.ElementAt(2));
                // Queued only after the double click returns, so this answer serves the
                // SelectionForm that the connection on the next line opens; OK with no change
                // gives the transition the name Mission Complete.
                Ui.Expect<SelectionForm>(DialogResult.OK);
                Mouse.Connect(graph, graph.Nodes.First().Items.First().Output, second.Items.First().Input);
                Assert.Equal("Mission Complete", graph.Nodes.First().Connections.Single().Name);

                // The properties panel's controls are private fields, set directly as a user would
                // by typing and clicking.
                var properties = Reflect.Field<WindowCampaignProperties>(campaign, "m_properties");
                Reflect.Field<RadTextBox>(properties, "m_nameTextBox").Text = "Renamed";
                Reflect.Field<RadCheckBox>(properties, "m_multiplayerCheckBox").CheckState = CheckState.Checked;
                // Index 2 of the difficulty list is saved as Hard.
                Reflect.Field<RadDropDownList>(properties, "m_difficultyComboBox").SelectedIndex = 2;
                // Each dialog answer is queued just before the button that opens it: a file dialog
                // for the image, a folder dialog for the localization path.
                Ui.ExpectFile(Path.Combine(scenario, "Thumb.png"));
                Reflect.Field<RadButton>(properties, "m_imagePathButton").PerformClick();
                Ui.ExpectFolder(Path.Combine(scenario, "Localization"));
                Reflect.Field<RadButton>(properties, "m_addLocalizationPathButton").PerformClick();
                editor.Button("Save").PerformClick();

                string file = Path.Combine(scenario, "Campaign.scf");
                Assert.True(MyObjectBuilderSerializer.DeserializeXML(file, out MyObjectBuilder_VSFiles saved));
                var ob = saved.Campaign;
                // Paths are compared with forward slashes so the check holds whichever separator
                // the plug-in writes.
                Assert.Equal(("Renamed", true, "Hard", "Scenarios/Campaign/Thumb.png"), (ob.Name, ob.IsMultiplayer, ob.Difficulty, ob.ImagePath.Replace('\\', '/')));
                Assert.Equal(new[] { "Scenarios/Campaign/Localization" }, ob.LocalizationPaths.Select(path => path.Replace('\\', '/')));
                Assert.Equal(new[] { "German" }, ob.LocalizationLanguages);
                Assert.Equal(new[] { "Scenarios/Campaign/Worlds/Mission01/Sandbox.sbc", "Scenarios/Campaign/Worlds/Mission02/Sandbox.sbc" }, ob.StateMachine.Nodes.Select(node => node.SaveFilePath.Replace('\\', '/')));
                var transition = ob.StateMachine.Transitions.Single();
                // The transition runs from the first node, Mission01, to the added node, saved as
                // Mission_0.
                Assert.Equal(("Mission01", "Mission_0", "Mission Complete"), (transition.From, transition.To, transition.Name));
                editor.Close(keepFiles: true);

                var reopened = new TestEditor(editor);
                OpenScenario(reopened.StartPlugin(), file);
                campaign = reopened.Content<WindowCampaignEditor>();
                // The reopened editor's window name carries the renamed campaign.
                Assert.Equal("Scenario Editor(Renamed)", campaign.Name);
                Assert.Equal(2, campaign.GraphControl.Nodes.Count());
                Assert.Equal("Mission Complete", campaign.GraphControl.Nodes.First().Connections.Single().Name);
                properties = Reflect.Field<WindowCampaignProperties>(campaign, "m_properties");
                // The difficulty index and multiplayer box must come back as they were set before
                // saving.
                Assert.Equal(2, Reflect.Field<RadDropDownList>(properties, "m_difficultyComboBox").SelectedIndex);
                Assert.True(Reflect.Field<RadCheckBox>(properties, "m_multiplayerCheckBox").Checked);
                reopened.Close();
            });
        }

        /// <summary>
        /// Creates a mission from a saved world through the New Mission dialog, then checks the
        /// copied loading image, the new world file's session settings, the explorer tree and the
        /// generated scripts.
        /// </summary>
        [Fact]
        public void MissionIsAddedFromAWorld()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                NewScenario(editor, "Missions");
                string scenario = Path.Combine(editor.ModsPath, "Missions", "Scenarios", "Missions");
                // The source world sits outside the scenario, under Root/SavedWorld, as a copy of
                // the first mission's world folder.
                string world = Path.Combine(editor.Root, "SavedWorld", "Sandbox.sbc");
                CopyFolder(Path.Combine(scenario, "Worlds", "Mission01"), Path.GetDirectoryName(world));
                string image = Path.Combine(editor.Root, "Loading.png");
                new Bitmap(8, 8).Save(image);

                var explorer = editor.Content<WindowScriptsExplorer>();
                // The fill sets every field and presses Create itself; the answer then also closes
                // the dialog with OK.
                Ui.Expect<WindowNewMission>(DialogResult.OK, dialog =>
                {
                    Reflect.Field<RadTextBox>(dialog, "txtMissionName").Text = "Second";
                    Reflect.Field<RadBrowseEditor>(dialog, "beWorld").Value = world;
                    Reflect.Field<RadBrowseEditor>(dialog, "beLoadingImage").Value = image;
                    Reflect.Field<RadTextBox>(dialog, "txtLoadingText").Text = "Loading the second mission";
                    Reflect.Field<RadButton>(dialog, "btnCreate").PerformClick();
                });
                // This click is what opens the dialog queued above.
                Reflect.Field<RadMenuItem>(explorer, "miNewMission").PerformClick();

                // The loading image is copied into the scenario as Screens/<mission name>.png.
                Assert.True(File.Exists(Path.Combine(scenario, "Screens", "Second.png")));
                var root = XDocument.Load(Path.Combine(scenario, "Worlds", "Second", "Sandbox.sbc")).Root;
                Assert.Equal("Second", root.Element("SessionName").Value);
                Assert.Equal("Loading the second mission", root.Element("CustomLoadingScreenText").Value);
                Assert.Equal("Scenarios/Missions/Screens/Second.png", root.Element("CustomLoadingScreenImage").Value.Replace('\\', '/'));
                // The first session component lists the mission's script and state machine files
                // and a cursor on Second_Start; the last one holds the active state.
                var manager = root.Element("SessionComponents").Elements().First();
                Assert.Equal("Scenarios/Missions/Scripts/Second/Second_MS.vs", manager.Element("LevelScriptFiles").Element("FilePath").Value.Replace('\\', '/'));
                Assert.Equal("Scenarios/Missions/Scripts/Second/Second_SM.vsc", manager.Element("StateMachines").Element("FilePath").Value.Replace('\\', '/'));
                Assert.Equal("Second_Start", manager.Descendants("NodeName").Single().Value);
                Assert.Equal("Second", root.Element("SessionComponents").Elements().Last().Element("ActiveState").Value);

                var tree = Tree(explorer);
                Assert.Equal(new[] { "Second_MS" }, tree.Nodes["MissionScripts"].Nodes.Select(node => node.Text));
                Assert.Contains("Second_SM", tree.Nodes["MissionStateMachines"].Nodes.Select(node => node.Text));
                Assert.Equal(new[] { "Second_Start" }, tree.Nodes["ObjectiveScripts"].Nodes["Second"].Nodes.Select(node => node.Text));
                var machine = (WindowStateMachine)MyInteractionHandler.Instance.Focus("Second_SM");
                // Item 3 of the machine's only node is its script picker, which must show the
                // start objective script.
                var state = (Graph.Items.NodeDropDownItem)machine.GraphControl.Nodes.Single().Items.ElementAt(3);
                Assert.Equal("Second_Start", state.Items[state.SelectedIndex]);
                MyInteractionHandler.Instance.Focus("Second_MS");
                // Three nodes must be in the new mission script's graph.
                Assert.Equal(3, MyInteractionHandler.Instance.ActiveScriptEditor.GraphControl.Nodes.Count());
                editor.Close();
            });
        }

        /// <summary>
        /// Creates a default resource with three entries, deletes one, saves, exports CSV, reopens
        /// the scenario, and deletes the resource.
        /// </summary>
        [Fact]
        public void LocalizationToolAddsEditsDeletesSavesAndExports()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                NewScenario(editor, "Texts");
                var tool = NewResource(editor, "Messages", ("Hello", "Hello there"), ("Count", "{0} of {1}"), ("Spare", ""));
                var grid = tool.Controls.OfType<DataGridView>().Single();
                // Row 2 is the Spare entry with an empty value; making it current is what Delete
                // Entry acts on.
                grid.CurrentCell = grid.Rows[2].Cells[0];
                Click(tool, "Delete Entry");
                Click(tool, "Save");

                string folder = Path.Combine(editor.ModsPath, "Texts", "Scenarios", "Texts", "Localization");
                Assert.True(MyObjectBuilderSerializer.DeserializeXML(Path.Combine(folder, "Messages.sbl"), out MyObjectBuilder_Localization saved));
                Assert.Equal(("Texts", "English", true, "Messages.resx"), (saved.Context, saved.Language, saved.Default, saved.ResXName));
                // The .sbl keeps no entries of its own; the texts are in Messages.resx, which
                // holds only Count and Hello after the delete.
                Assert.Empty(saved.Entries);
                Assert.Equal(new[] { "Count", "Hello" }, XDocument.Load(Path.Combine(folder, "Messages.resx")).Root.Elements("data").Select(data => (string)data.Attribute("name")).OrderBy(x => x));

                string csv = Path.Combine(editor.Root, "texts.csv");
                Ui.ExpectFile(csv);
                Click(tool, "Export CSV");
                // The export is compared byte for byte: a header line, quoted Language pair, the
                // resource's FileId, then each entry in grid order, each line ending in \n.
                Assert.Equal("691112\n\"Language\",\"English\"\n\"FileId\"," + saved.Id + "\n\"Hello\",\"Hello there\"\n\"Count\",\"{0} of {1}\"\n", File.ReadAllText(csv));
                editor.Close(keepFiles: true);

                var reopened = new TestEditor(editor);
                OpenScenario(reopened.StartPlugin(), Path.Combine(editor.ModsPath, "Texts", "Scenarios", "Texts", "Texts.scf"));
                tool = reopened.Content<WindowLocalization>();
                // The tool's window is made active and its files refreshed before its grid is
                // read.
                reopened.Dock.ActiveWindow = (HostWindow)tool.Parent;
                tool.RefreshFiles();
                Assert.Equal(new[] { "Hello", "Count" }, tool.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(row => (string)row.Cells[0].Value));
                // Delete Resource asks for confirmation in a message box, answered Yes; afterwards
                // the .sbl is gone and no localization file stays loaded.
                Ui.ExpectMessage(DialogResult.Yes);
                Click(tool, "Delete Resource");
                Assert.False(File.Exists(Path.Combine(folder, "Messages.sbl")));
                Assert.Empty(VisualScriptingTools.LocalizationManager.LoadedFiles);
                reopened.Close();
            });
        }

        /// <summary>
        /// Imports CSV files into a resource and checks that only the listed keys change, that
        /// another language makes its own files, and that a value with quotes survives export and
        /// import.
        /// </summary>
        [Fact]
        public void CsvImportChangesTheMatchingEntries()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                NewScenario(editor, "Import");
                var tool = NewResource(editor, "Messages", ("Hello", "Hello there"), ("Bye", "Goodbye"));
                // The single default resource supplies the Id that each CSV must carry.
                var file = VisualScriptingTools.LocalizationManager.DefaultResources.Single();
                string csv = Path.Combine(editor.Root, "import.csv");
                // Hello changes to Hi and Bye keeps its value, so only the matching entry should
                // differ.
                File.WriteAllText(csv, "691112\n\"Language\",\"English\"\n\"FileId\"," + file.Id + "\n\"Hello\",\"Hi\"\n\"Bye\",\"Goodbye\"\n");
                // The import dialog is a private field; its FileName is set first, and
                // ExpectFileDialog presses its Open button when it shows.
                var importDialog = Reflect.Field<OpenFileDialog>(tool, "m_importDialog");
                importDialog.FileName = csv;
                Ui.ExpectFileDialog(importDialog);
                Click(tool, "Import CSV");
                Assert.Equal(new[] { "Hi", "Goodbye" }, file.Entries.Select(entry => entry.Value));
                Assert.Equal("Hi", tool.Controls.OfType<DataGridView>().Single().Rows[0].Cells[1].Value);

                // A German CSV with the same FileId and only Hello must, after Save, add
                // Messages-German.sbl as a non-default file with that Id and Messages.German.resx,
                // while the English resx keeps Hi.
                File.WriteAllText(csv, "691112\n\"Language\",\"German\"\n\"FileId\"," + file.Id + "\n\"Hello\",\"Hallo\"\n");
                Ui.ExpectFileDialog(importDialog);
                Click(tool, "Import CSV");
                Click(tool, "Save");
                string folder = Path.Combine(editor.ModsPath, "Import", "Scenarios", "Import", "Localization");
                Assert.Contains("<value>Hi</value>", File.ReadAllText(Path.Combine(folder, "Messages.resx")));
                Assert.True(MyObjectBuilderSerializer.DeserializeXML(Path.Combine(folder, "Messages-German.sbl"), out MyObjectBuilder_Localization german));
                Assert.Equal((file.Id, false), (german.Id, german.Default));
                Assert.Contains("<value>Hallo</value>", File.ReadAllText(Path.Combine(folder, "Messages.German.resx")));

                // An exported quote comes back as it was.
                file.Entries[1] = new MyObjectBuilder_Localization.KeyEntry { Key = "Bye", Value = "Say \"bye\"" };
                // Export and import use the same path: the export dialog is answered with it and
                // the import dialog's FileName is set to it.
                importDialog.FileName = Path.Combine(editor.Root, "export.csv");
                Ui.ExpectFile(importDialog.FileName);
                Click(tool, "Export CSV");
                Ui.ExpectFileDialog(importDialog);
                Click(tool, "Import CSV");
                Assert.Equal(new[] { "Hi", "Say \"bye\"" }, file.Entries.Select(entry => entry.Value));
                editor.Close();
            });
        }

        /// <summary>
        /// Adds a localization node to a common script, picks its resource and message in two
        /// dialogs, and checks the node's resource, context, message and parameters.
        /// </summary>
        [Fact]
        public void LocalizationNodePicksItsResourceAndMessage()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                NewScenario(editor, "Localized");
                NewResource(editor, "Messages", ("Hello", "Hello there"), ("Count", "{0} of {1}"));
                var explorer = editor.Content<WindowScriptsExplorer>();
                Tree(explorer).SelectedNode = Tree(explorer).Nodes["CommonScripts"];
                CreateScript(explorer, "miNewCommonScript", "Talk");
                var script = MyInteractionHandler.Instance.ActiveScriptEditor;

                // Index 0 is taken in the creation dialog; the scenario has one resource, and the
                // node's context is the scenario name, Localized.
                Ui.Expect<LocalizationNodeCreationDialog>(DialogResult.OK, dialog => Pick(dialog, 0));
                var node = (MyScriptNodeLocalizationInteraction)Add(script, "addLocalizationNode", 500, 300);
                var file = VisualScriptingTools.LocalizationManager.DefaultResources.Single();
                Assert.Equal((file.Id, "Localized"), (node.ObjectBuilder.ResourceId, node.ObjectBuilder.Context));

                // Double-clicking the message box item opens the message dialog; index 0 gives
                // Count, whose text {0} of {1} has two placeholders, matching the two parameter
                // inputs asserted below.
                Ui.Expect<LocalizationNodeCustomDialog>(DialogResult.OK, dialog => Pick(dialog, 0));
                Mouse.DoubleClick(script.GraphControl, Reflect.Field<Graph.Items.NodeTextBoxItem>(node, "m_messageIdItem"));
                Assert.Equal("Count", node.ObjectBuilder.MessageId);
                Assert.Equal(2, node.ObjectBuilder.ParameterInputs.Count);
                Assert.NotNull(node.GetItemFromParamName("Param_0"));
                editor.Close();
            });
        }

        /// <summary>
        /// Builds a common script whose input runs ShowNotification with a constant, checks the
        /// log, the saved file and the generated code, then builds an objective script wired from
        /// Init.
        /// </summary>
        [Fact]
        public void BuildScriptCompilesTheScenarioScript()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                var script = NewCommonScript(editor, "Greeter");
                var graph = script.GraphControl;
                var input = Nodes<MyScriptNodeInputInteraction>(graph).Single();
                var notify = AddFunction(script, "ShowNotification", 900, 0);
                var text = (MyScriptNodeConstantInteraction)Add(script, "addConstantNode", 500, 300);
                Add(script, "addVariableNode", 500, 600);
                // The sequence flow goes from the input node to the notification, and the
                // constant's last item feeds the message parameter.
                Mouse.Connect(graph, input.GetSequenceFlowItem().Output, notify.GetSequenceFlowItem().Input);
                Mouse.Connect(graph, text.Node.Items.Last().Output, notify.GetItemFromParamName("message").Input);
                Edit(graph, Reflect.Field<Graph.Items.NodeTextBoxItem>(text, "m_valueBox"), "Hello");

                editor.Button("Build Script").PerformClick();
                // Lines are kept with their severity prefix, as TestEditor.AddLog writes them.
                Assert.Contains("INFO: Script Greeter: Build Successful.", editor.Lines);
                Assert.Contains("<Value>Hello</Value>", File.ReadAllText(MyInteractionHandler.Instance.GetScriptFilePath("Greeter")));

                // Shift+F5 opens the tester window, whose single text box holds the generated C#.
                editor.PressKey(Keys.Shift | Keys.F5);
                var tester = editor.Content<WindowScriptBuilderTester>();
                string code = tester.Controls.OfType<RadTextBox>().Single().Text;
                Assert.Contains("public class Greeter", code);
                // The unconnected variable node added above still becomes an Int32 field of the
                // class.
                Assert.Contains("public global::System.Int32 Variable_", code);
                Assert.Contains("public void Run()", code);
                Assert.Contains("global::Sandbox.Game.MyVisualScriptLogicProvider.ShowNotification(message: @\"Hello\");", code);

                // An objective script implements its interface, the entry nodes' methods and the rest.
                MyInteractionHandler.Instance.Focus("Mission01_Start");
                script = MyInteractionHandler.Instance.ActiveScriptEditor;
                // Init is the interface method node wired to the new notification.
                var init = Nodes<MyScriptNodeInterfaceMethodInteraction>(script.GraphControl).Single(node => ((MyObjectBuilder_InterfaceMethodNode)node.GetObjectBuilder()).MethodName == "Init");
                notify = AddFunction(script, "ShowNotification", 900, 0);
                Mouse.Connect(script.GraphControl, init.GetSequenceFlowItem().Output, notify.GetSequenceFlowItem().Input);
                editor.Button("Build Script").PerformClick();
                Assert.Contains("INFO: Script Mission01_Start: Build Successful.", editor.Lines);
                editor.Close();
            });
        }

        /// <summary>
        /// Names a variable after its script, so the generated member has its enclosing class's
        /// name and the C# compiler reports CS0542.
        /// </summary>
        [Fact]
        public void ScriptWhoseCodeDoesNotCompileReportsTheCompilerError()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                var script = NewCommonScript(editor, "Clash");
                var variable = (MyScriptNodeVariableInteraction)Add(script, "addVariableNode", 500, 300);
                Edit(script.GraphControl, Reflect.Field<Graph.Items.NodeTextBoxItem>(variable, "m_variableNameBox"), "Clash");
                // Building shows a message box, answered OK; without this answer it would be
                // cancelled and the run would fail.
                Ui.ExpectMessage(DialogResult.OK);
                editor.Button("Build Script").PerformClick();
                Assert.Contains(editor.Lines, line => line.StartsWith("ERROR: ") && line.Contains("error CS0542"));
                Assert.DoesNotContain(editor.Lines, line => line.Contains("Build Successful"));
                editor.Close();
            });
        }

        /// <summary>
        /// Starting the plug-in twice on one editor must still leave one ribbon tab with the
        /// Scenario, Tester and Graph groups, each once.
        /// </summary>
        [Fact]
        public void RibbonGroupsAreFoundAgain()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                editor.StartPlugin();
                Assert.Equal(new[] { "Scenario", "Tester", "Graph" }, editor.Tabs.Single().Items.Select(item => item.Text));
                editor.Close();
            });
        }

        /// <summary>
        /// Renames a common script through the explorer and checks the file, its content, the tree
        /// and the handler.
        /// </summary>
        [Fact]
        public void ScriptIsRenamed()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                NewCommonScript(editor, "Before");
                var explorer = editor.Content<WindowScriptsExplorer>();
                var tree = Tree(explorer);
                string before = MyInteractionHandler.Instance.GetScriptFilePath("Before");
                tree.SelectedNode = tree.Nodes["CommonScripts"].Nodes["Before"];
                // The fill types the new name and presses OK itself.
                Ui.Expect<WindowScriptCreator>(DialogResult.OK, dialog =>
                {
                    Reflect.Field<RadTextBox>(dialog, "m_nameBox").Text = "After";
                    Reflect.Field<RadButton>(dialog, "m_okButton").PerformClick();
                });
                Reflect.Field<RadMenuItem>(explorer, "miRenameScript").PerformClick();
                // The old file is removed, the new one sits in the same folder, and the handler no
                // longer holds the old name.
                Assert.False(File.Exists(before));
                Assert.Equal(Path.Combine(Path.GetDirectoryName(before), "After.vs"), MyInteractionHandler.Instance.GetScriptFilePath("After"));
                Assert.Contains("<Name>After</Name>", File.ReadAllText(MyInteractionHandler.Instance.GetScriptFilePath("After")));
                Assert.Equal(new[] { "After" }, tree.Nodes["CommonScripts"].Nodes.Select(node => node.Text));
                Assert.False(MyInteractionHandler.Instance.IsScriptLoaded("Before"));
                editor.Close();
            });
        }

        /// <summary>
        /// A new default resource made in the Localization Tool, with its entries typed in.
        /// </summary>
        private static WindowLocalization NewResource(TestEditor editor, string name, params (string Key, string Value)[] entries)
        {
            // Makes the tool's window active, answers the name prompt of New Resource, then adds
            // one grid row for each entry.
            var tool = editor.Content<WindowLocalization>();
            editor.Dock.ActiveWindow = (HostWindow)tool.Parent;
            Ui.Expect<TextEditForm>(DialogResult.OK, dialog => dialog.InputText = name);
            Click(tool, "New Resource");
            var grid = tool.Controls.OfType<DataGridView>().Single();
            foreach (var entry in entries)
            {
                Click(tool, "Add Entry");
                // Add Entry is taken to append a row, so the last row receives the key in cell 0
                // and the value in cell 1.
                grid.Rows[grid.Rows.Count - 1].Cells[0].Value = entry.Key;
                grid.Rows[grid.Rows.Count - 1].Cells[1].Value = entry.Value;
            }
            return tool;
        }

        /// <summary>
        /// Picks the list entry and clicks OK.
        /// </summary>
        private static void Pick(Form dialog, int index)
        {
            // Selects the list entry, then presses the single OK button found among the buttons of
            // the dialog's panels.
            dialog.Controls.OfType<RadListControl>().Single().SelectedIndex = index;
            dialog.Controls.OfType<Panel>().SelectMany(panel => panel.Controls.OfType<RadButton>()).Single(button => button.Text == "OK").PerformClick();
        }

        /// <summary>
        /// Controls.Find with true searches all descendants by control Name; Single() fails when no
        /// control or more than one has that name.
        /// </summary>
        private static void Click(WindowLocalization tool, string button) => ((RadButton)tool.Controls.Find(button, true).Single()).PerformClick();

        /// <summary>
        /// Adds a state machine node from the editor's right-click menu and moves it to the point.
        /// </summary>
        private static Node AddState(WindowStateMachine machine, string menuItem, int x, int y)
        {
            // The menu item appends the node, so Last() is the one just added; placing it spreads
            // the nodes out before any dragging.
            Reflect.Field<ToolStripMenuItem>(machine, menuItem).PerformClick();
            var node = machine.GraphControl.Nodes.Last();
            node.Location = new PointF(x, y);
            return node;
        }

        /// <summary>
        /// Drags a transition between the items, naming it in the dialog when one is asked for.
        /// </summary>
        private static void Connect(GraphControl graph, NodeItem from, NodeItem to, string name = null)
        {
            // A name queues the TextEditForm answer before the drag that asks for it; with no
            // name, no dialog is expected.
            if (name != null)
                Ui.Expect<TextEditForm>(DialogResult.OK, dialog => dialog.InputText = name);
            Mouse.Connect(graph, from.Output, to.Input);
        }

        /// <summary>
        /// Copies the folder's content with the engine's file-system helper.
        /// </summary>
        private static void CopyFolder(string from, string to) => VRage.FileSystem.MyFileSystem.CopyAll(from, to);
    }
}
