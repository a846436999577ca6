/*
 * These xUnit tests drive the visual scripting editor plugin through its user interface and check
 * the visible result. Each test runs its body inside Ui.Run, builds a TestEditor and starts the
 * plugin. It then acts through menu items, buttons, dialogs, mouse and keys, and checks tree
 * views, graph nodes, their object builders and the files written to disk. Dialog answers are
 * queued with Ui.Expect, ExpectMessage or ExpectFile before the click that opens the dialog, and
 * private fields and methods are reached by reflection. Scenario, script and editor state is read
 * back through MyInteractionHandler.Instance, and the static helpers at the end build scenarios,
 * scripts and nodes for the tests.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VisualScriptingPlugin;
using VisualScriptingPlugin.Nodes;
using VisualScriptingPlugin.Utils;
using Xunit;

namespace VRage.Tests.VisualScripting
{
    public class VisualScriptingTests
    {
        [Fact]
        public void PluginStartsWithItsRibbonTabAndToolWindows()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                // The plugin adds exactly one ribbon tab, and its items and the tool windows must
                // appear in this order, because later asserts index the windows as 0, 1 and 2.
                Assert.Equal("Visual Scripting", editor.Tabs.Single().Text);
                Assert.Equal(new[] { "Scenario", "Tester", "Graph" }, editor.Tabs[0].Items.Select(item => item.Text));
                Assert.Equal(new[] { "Scenario Explorer", "Localization Tool", "Toolbox" }, editor.Windows.Select(window => window.Text));
                // Each tool window is a HostWindow, so its Content is cast out to find the control
                // that does the work.
                Assert.IsType<WindowScriptsExplorer>(((HostWindow)editor.Windows[0]).Content);
                Assert.IsType<WindowLocalization>(((HostWindow)editor.Windows[1]).Content);
                var toolbox = Assert.IsType<WindowEventPicker>(((HostWindow)editor.Windows[2]).Content);
                // Toolbox tree nodes are looked up by key, so a renamed group such as Functions or
                // Key Events makes this lookup fail before the Contains check runs.
                Assert.Contains("ShowNotification", toolbox.TreeView.Nodes["Functions"].Nodes["Notifications"].Nodes.Select(node => node.Text));
                Assert.Contains("AreaTrigger_Entered", toolbox.TreeView.Nodes["Key Events"].Nodes.Select(node => node.Text));
                editor.Close();
            });
        }

        [Fact]
        public void SettingsAreSavedAndLoaded()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                // When the plugin starts without settings it shows a message, and that message is
                // answered OK here, ahead of the start call that raises it.
                Ui.ExpectMessage(DialogResult.OK);
                var plugin = editor.StartPlugin(withSettings: false);
                // Without a game content path the plugin creates no tool windows, so this list
                // stays empty until the path is set.
                Assert.Empty(editor.Windows);
                var settings = Assert.IsType<VisualScriptingPluginSettings>(plugin.Settings);
                settings.GameContentPath = editor.ContentPath;
                Ui.ExpectMessage(DialogResult.OK);
                // The handler is called directly with a grid item named GameContentPath, as if the
                // property grid had changed that value. That makes the settings file get written,
                // and a second OK is queued for the message shown along the way.
                settings.PropertyValueChanged(null, new PropertyGridItemValueChangedEventArgs(new PropertyGridItem { Name = "GameContentPath" }));
                Assert.True(File.Exists(Path.Combine(editor.UserPath, "vs_settings.xml")));

                // A second start without passed-in settings can only see the path by loading
                // vs_settings.xml, and once the path is known the three tool windows appear.
                plugin = editor.StartPlugin(withSettings: false);
                Assert.Equal(editor.ContentPath, ((VisualScriptingPluginSettings)plugin.Settings).GameContentPath);
                Assert.Equal(3, editor.Windows.Count);
                editor.Close();
            });
        }

        [Fact]
        public void NewScenarioIsMadeFromTheTemplate()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                NewScenario(editor, "My Scenario");
                // A scenario named N is laid out as Mods/N/Scenarios/N, so here the path is
                // Mods/My Scenario/Scenarios/My Scenario.
                string scenario = Path.Combine(editor.ModsPath, "My Scenario", "Scenarios", "My Scenario");
                Assert.Contains("<Name>My Scenario</Name>", File.ReadAllText(Path.Combine(scenario, "My Scenario.scf")));
                // The template world refers to its state machine by a forward-slash path relative
                // to the mod, so the renamed scenario must appear inside that path as well.
                Assert.Contains("Scenarios/My Scenario/Scripts/Mission01/Mission01_SM.vsc", File.ReadAllText(Path.Combine(scenario, "Worlds", "Mission01", "Sandbox.sbc")));
                Assert.Equal("My Scenario", MyInteractionHandler.Instance.CurrentScenario.Name);
                Assert.Contains(editor.Dock.DockWindows, window => window.Name == "Scenario Editor(My Scenario)");
                // The template brings one mission logic script, Mission01_Start.
                Assert.Equal(new[] { "Mission01_Start" }, MyInteractionHandler.Instance.MissionLogicScripts);
                editor.Close();
            });
        }

        [Fact]
        public void OpenScenarioListsItsScripts()
        {
            Ui.Run(() =>
            {
                var creator = new TestEditor();
                creator.StartPlugin();
                NewScenario(creator, "Opened");
                // keepFiles: true leaves the scenario on disk so that a second editor can open it.
                creator.Close(keepFiles: true);
                string missionScripts = Path.Combine(creator.ModsPath, "Opened", "Scenarios", "Opened", "Scripts", "Mission01");
                // Second calls a game function that no longer exists, and holds a cast node.
                File.WriteAllText(Path.Combine(missionScripts, "Second.vs"), File.ReadAllText(Path.Combine(missionScripts, "Mission01_Start.vs")).Replace("Mission01_Start", "Second")
                    .Replace("<Nodes />", "<Nodes><MyObjectBuilder_ScriptNode xsi:type=\"MyObjectBuilder_FunctionScriptNode\"><ID>500</ID><Type>Sandbox.Game.MyVisualScriptLogicProvider.RemovedFunction(System.String)</Type></MyObjectBuilder_ScriptNode>"
                    + "<MyObjectBuilder_ScriptNode xsi:type=\"MyObjectBuilder_CastScriptNode\"><ID>501</ID></MyObjectBuilder_ScriptNode></Nodes>"));

                // The second editor is built from the creator, and it then opens the scenario from
                // the creator's mods path.
                var editor = new TestEditor(creator);
                OpenScenario(editor.StartPlugin(), Path.Combine(creator.ModsPath, "Opened", "Scenarios", "Opened", "Opened.scf"));
                var tree = Tree(editor.Content<WindowScriptsExplorer>());
                // The names are sorted before comparing, so this check does not depend on the
                // order in which the scripts are listed.
                Assert.Equal(new[] { "Mission01_Start", "Second" }, tree.Nodes["ObjectiveScripts"].Nodes["Mission01"].Nodes.Select(node => node.Text).OrderBy(x => x));
                Assert.Equal(new[] { "Mission01_SM" }, tree.Nodes["MissionStateMachines"].Nodes.Select(node => node.Text));
                // Its editor opens without the broken node.
                var second = (WindowScriptEditor)MyInteractionHandler.Instance.Focus("Second");
                Assert.IsType<HostWindow>(second.Parent);
                // The function node with ID 500 refers to RemovedFunction, so it is left out of
                // the graph, while cast node 501 is still loaded.
                Assert.DoesNotContain(second.GraphControl.Nodes, node => node.Tag is MyScriptNodeFunctionInteraction);
                Assert.Contains(second.GraphControl.Nodes, node => node.Tag is MyScriptNodeCastInteraction);
                // The dropped node is reported in the log by its ID rather than by throwing.
                Assert.Contains(editor.Lines, line => line.Contains("Node: 500 Has invalid signature"));
                editor.Close();
            });
        }

        [Fact]
        public void ScriptsAreOpenedCreatedAddedAndDeleted()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                NewScenario(editor, "Scripts");
                // With the scenario also named Scripts, the scripts folder is
                // Mods/Scripts/Scenarios/Scripts/Scripts.
                string scripts = Path.Combine(editor.ModsPath, "Scripts", "Scenarios", "Scripts", "Scripts");
                var explorer = editor.Content<WindowScriptsExplorer>();
                var tree = Tree(explorer);
                var mission = tree.Nodes["ObjectiveScripts"].Nodes["Mission01"];

                // The double-click is simulated through the tree's protected handler, and it opens
                // the script in an editor that becomes the active one.
                DoubleClick(tree, mission.Nodes["Mission01_Start"]);
                Assert.Equal("Mission01_Start", MyInteractionHandler.Instance.ActiveScriptEditor.ScriptName);
                // The template's Mission01_Start graph holds three nodes.
                Assert.Equal(3, MyInteractionHandler.Instance.ActiveScriptEditor.GraphControl.Nodes.Count());

                // The node selected in the tree decides which parent a new script is added under,
                // so the selection is set before each menu click.
                tree.SelectedNode = tree.Nodes["CommonScripts"];
                CreateScript(explorer, "miNewCommonScript", "Helper");
                tree.SelectedNode = mission;
                CreateScript(explorer, "miNewObjectiveScript", "Goal");
                Assert.True(File.Exists(Path.Combine(scripts, "Common", "Helper.vs")));
                Assert.True(File.Exists(Path.Combine(scripts, "Mission01", "Goal.vs")));
                Assert.Contains("Helper", tree.Nodes["CommonScripts"].Nodes.Select(node => node.Text));
                Assert.Contains("Goal", mission.Nodes.Select(node => node.Text));

                // The source file sits outside the scenario and is copied from Helper with every
                // Helper renamed to Other, so its contents describe a script called Other.
                string other = Path.Combine(editor.Root, "Other.vs");
                File.WriteAllText(other, File.ReadAllText(Path.Combine(scripts, "Common", "Helper.vs")).Replace("Helper", "Other"));
                // The private file dialog gets its file name preset, and ExpectFileDialog queues
                // it to be accepted when the menu item shows it.
                var fileDialog = Reflect.Field<OpenFileDialog>(explorer, "openFileDialog");
                fileDialog.FileName = other;
                Ui.ExpectFileDialog(fileDialog);
                Reflect.Field<RadMenuItem>(explorer, "miAddExistingCommonScript").PerformClick();
                // An added file is copied into the scenario's Common folder and also loaded as a
                // script.
                Assert.True(File.Exists(Path.Combine(scripts, "Common", "Other.vs")));
                Assert.True(MyInteractionHandler.Instance.IsScriptLoaded("Other"));
                Assert.Contains("Other", tree.Nodes["CommonScripts"].Nodes.Select(node => node.Text));

                string extra = Path.Combine(editor.Root, "Extra.vs");
                File.WriteAllText(extra, File.ReadAllText(Path.Combine(scripts, "Mission01", "Goal.vs")).Replace("Goal", "Extra"));
                fileDialog.FileName = extra;
                tree.SelectedNode = mission;
                Ui.ExpectFileDialog(fileDialog);
                Reflect.Field<RadMenuItem>(explorer, "miAddExistingObjectiveScript").PerformClick();
                Assert.True(File.Exists(Path.Combine(scripts, "Mission01", "Extra.vs")));
                Assert.Contains("Extra", mission.Nodes.Select(node => node.Text));

                // Each deletion is confirmed with Yes, after which the script is unloaded and its
                // node is removed from the tree, so the node ends up with no parent.
                foreach (var node in new[] { tree.Nodes["CommonScripts"].Nodes["Other"], mission.Nodes["Goal"] })
                {
                    tree.SelectedNode = node;
                    Ui.ExpectMessage(DialogResult.Yes);
                    Reflect.Field<RadMenuItem>(explorer, "miDeleteScript").PerformClick();
                    Assert.False(MyInteractionHandler.Instance.IsScriptLoaded(node.Name));
                    Assert.Null(node.Parent);
                }
                // Deleting a script also deletes its file from disk.
                Assert.False(File.Exists(Path.Combine(scripts, "Common", "Other.vs")));
                Assert.False(File.Exists(Path.Combine(scripts, "Mission01", "Goal.vs")));
                editor.Close();
            });
        }

        [Fact]
        public void ScriptEditorMakesEveryNodeKind()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                editor.StartPlugin();
                NewScenario(editor, "Nodes");
                var explorer = editor.Content<WindowScriptsExplorer>();
                Tree(explorer).SelectedNode = Tree(explorer).Nodes["CommonScripts"];
                // Helper is created first so that it is offered when the Script node asks which
                // script to call, and Main, created last, is the editor the nodes are added to.
                CreateScript(explorer, "miNewCommonScript", "Helper");
                CreateScript(explorer, "miNewCommonScript", "Main");
                var scriptEditor = MyInteractionHandler.Instance.ActiveScriptEditor;
                var graph = scriptEditor.GraphControl;

                // All dialog-free menu items plus the sequence item each add one node, which makes
                // 17 nodes.
                foreach (var item in MenuNodes.Concat(new[] { "addSequenceNode" }))
                    Reflect.Field<RadMenuItem>(scriptEditor, item).PerformClick();
                // The Script node asks for a target in a SelectionForm, and the form's single
                // ListBox is set to Helper before OK.
                Ui.Expect<Graph.SelectionForm>(DialogResult.OK, dialog => dialog.Controls.OfType<ListBox>().Single().SelectedItem = "Helper");
                Reflect.Field<RadMenuItem>(scriptEditor, "addScriptNode").PerformClick();
                // The new-list node also asks through a SelectionForm, which is accepted with its
                // default choice.
                Ui.Expect<Graph.SelectionForm>(DialogResult.OK);
                Reflect.Field<RadMenuItem>(scriptEditor, "addNewListNode").PerformClick();

                var picker = VisualScriptingTools.FunctionPicker;
                Reflect.Field<RadMenuItem>(scriptEditor, "addFunctionNode").PerformClick();
                // OnActivated is called by reflection so that the picker's tree is filled without
                // showing the window, and Return then adds the single function under
                // Notifications.
                Reflect.Call(picker, "OnActivated", System.EventArgs.Empty);
                var pickerTree = Reflect.Field<RadTreeView>(picker, "m_treeView");
                pickerTree.SelectedNode = pickerTree.Nodes["Sandbox.Game"].Nodes["Notifications"].Nodes.Single();
                Mouse.Key(picker, Keys.Return);

                var toolbox = editor.Content<WindowEventPicker>().TreeView;
                // Dropping toolbox entries adds one Sequence, one Event, one KeyEvent and one more
                // Function node.
                foreach (var entry in new[] { toolbox.Nodes["Nodes"].Nodes["Sequence"], toolbox.Nodes["Events"].Nodes["PlayerDied"],
                    toolbox.Nodes["Key Events"].Nodes["AreaTrigger_Entered"], toolbox.Nodes["Functions"].Nodes["Math"].Nodes["DistanceBetween"] })
                    Mouse.Drop(graph, entry);

                var input = Nodes<MyScriptNodeInputInteraction>(graph).Single();
                Ui.Expect<WindowParameterPicker>(DialogResult.OK, dialog => dialog.VariableName = "count");
                // Clicking the input node's last item opens the parameter picker, and naming the
                // parameter count adds it as an output of the script.
                Mouse.Click(graph, input.Node.Items.Last());
                Assert.Equal(new[] { "count" }, input.ObjectBuilder.OutputNames);

                // Each kind comes from the tag's type name with MyScriptNode and Interaction
                // stripped, so for example MyScriptNodeLogicGateInteraction becomes LogicGate.
                var kinds = graph.Nodes.Select(node => node.Tag.GetType().Name.Replace("MyScriptNode", "").Replace("Interaction", "")).OrderBy(x => x);
                // That makes 25 kinds: 17 from the menu loop, Script, NewList, the picked
                // Function, the four drops and the script's own Input. The six gates give six
                // LogicGate entries, while Sequence and Function each appear twice.
                Assert.Equal("Arithmetic Branching Comment Constant Event ForLoop Function Function Getter Input KeyEvent LogicGate LogicGate LogicGate LogicGate LogicGate LogicGate "
                    + "NewList Output Script Sequence Sequence Setter Switch Variable", string.Join(" ", kinds));
                // Each node must get its own NodeID, so the count of distinct IDs has to equal the
                // node count.
                Assert.Equal(graph.Nodes.Count(), graph.Nodes.Select(node => ((MyScriptNodeInteraction)node.Tag).NodeID).Distinct().Count());
                editor.Close();
            });
        }

        [Fact]
        public void NodesAreConnectedAndDisconnected()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                var script = NewCommonScript(editor, "Links");
                var graph = script.GraphControl;
                var input = Nodes<MyScriptNodeInputInteraction>(graph).Single();
                var notify = AddFunction(script, "ShowNotification", 900, 0);
                // The constant's value output is its last item, which the link below relies on.
                var text = (MyScriptNodeConstantInteraction)Add(script, "addConstantNode", 500, 300);

                // Connect drags from an output to an input, here linking the sequence flow from
                // the script's input node to the notification.
                Mouse.Connect(graph, input.GetSequenceFlowItem().Output, notify.GetSequenceFlowItem().Input);
                Mouse.Connect(graph, text.Node.Items.Last().Output, notify.GetItemFromParamName("message").Input);
                var call = (VRage.Game.MyObjectBuilder_FunctionScriptNode)notify.GetObjectBuilder();
                // Linking fills both object builders: the input's SequenceOutputID and the call's
                // SequenceInputID point at each other.
                Assert.Equal(notify.NodeID, input.ObjectBuilder.SequenceOutputID);
                Assert.Equal(input.NodeID, call.SequenceInputID);
                Assert.Equal(text.NodeID, call.InputParameterIDs.Single(id => id.OriginName == "message").NodeID);
                Assert.Equal(2, notify.Node.Connections.Count());

                var messageInput = notify.GetItemFromParamName("message").Input;
                // Dragging a linked input 400 pixels down into empty space takes the link off
                // without making a new one.
                Mouse.Drag(graph, Mouse.Center(messageInput), new System.Drawing.PointF(Mouse.Center(messageInput).X, Mouse.Center(messageInput).Y + 400));
                Assert.Empty(call.InputParameterIDs);
                Assert.Single(notify.Node.Connections);
                // The unlink shows up as an unsaved change.
                Assert.True(script.IsDirty);

                // Each switch option row keeps its own text and link, whatever order they are filled in.
                var choice = (MyScriptNodeSwitchInteraction)Add(script, "addSwitchNode", 500, 600);
                var count = Add(script, "addVariableNode", 100, 600);
                var next = AddFunction(script, "ShowNotification", 900, 600);
                Mouse.Connect(graph, count.GetItemFromParamName("Value").Output, choice.GetItemFromParamName("ValueInput").Input);
                // Each click on the switch's last item adds one option row, so two clicks create
                // rows named 0 and 1.
                Mouse.Click(graph, choice.Node.Items.Last());
                Mouse.Click(graph, choice.Node.Items.Last());
                // Row 1 is edited before row 0. The rows are still found by their first names
                // afterwards, and the saved options must follow row order with their own text.
                Edit(graph, (Graph.Items.NodeTextBoxItem)choice.GetItemFromParamName("1"), "2");
                Edit(graph, (Graph.Items.NodeTextBoxItem)choice.GetItemFromParamName("0"), "1");
                Mouse.Connect(graph, choice.GetItemFromParamName("0").Output, next.GetSequenceFlowItem().Input);
                Assert.Equal(new[] { "1", "2" }, choice.ObjectBuilder.Options.Select(option => option.Option));
                // Only row 0 is linked, so the first option stores the next node's ID and the
                // second stores -1.
                Assert.Equal(new[] { next.NodeID, -1 }, choice.ObjectBuilder.Options.Select(option => option.SequenceOutput));

                // Unlinking two gate inputs ahead of a linked one, then linking the free slots, keeps every link saved.
                var gate = (MyScriptNodeLogicGateInteraction)Add(script, "addAnd", 900, 1200);
                var nots = Enumerable.Range(0, 3).Select(i => Add(script, "addNot", 500, 1200 + 200 * i)).ToList();
                // The gate's free input slot is taken to be its second-to-last item, which is
                // re-read before every link because linking changes the item list.
                System.Func<Graph.NodeItem> lastSlot = () => gate.Node.Items.Reverse().ElementAt(1);
                foreach (var not in nots)
                    Mouse.Connect(graph, not.GetItemFromParamName("Output").Output, lastSlot().Input);
                // The first two input slots are unlinked by dragging each one 600 pixels to the
                // right, which leaves only the third Not linked.
                foreach (var slot in gate.Node.Items.Skip(1).Take(2).ToList())
                    Mouse.Drag(graph, Mouse.Center(slot.Input), new System.Drawing.PointF(Mouse.Center(slot.Input).X + 600, Mouse.Center(slot.Input).Y));
                Mouse.Connect(graph, nots[0].GetItemFromParamName("Output").Output, lastSlot().Input);
                Mouse.Connect(graph, nots[1].GetItemFromParamName("Output").Output, lastSlot().Input);
                // The remaining link moves to the front and the two new links follow in the order
                // they were made, so no saved input is lost or duplicated.
                Assert.Equal(new[] { nots[2].NodeID, nots[0].NodeID, nots[1].NodeID }, gate.ObjectBuilder.ValueInputs.Select(input => input.NodeID));
                editor.Close();
            });
        }

        [Fact]
        public void InvalidConnectionIsRefused()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                var script = NewCommonScript(editor, "Refused");
                var graph = script.GraphControl;
                var distance = AddFunction(script, "DistanceBetween", 900, 0);
                var count = (MyScriptNodeVariableInteraction)Add(script, "addVariableNode", 500, 300);
                var first = (MyScriptNodeArithmeticInteraction)Add(script, "addArithmeticNode", 500, 600);
                var second = (MyScriptNodeArithmeticInteraction)Add(script, "addArithmeticNode", 900, 600);

                // An int is not a Vector3D.
                Mouse.Connect(graph, count.GetItemFromParamName("Value").Output, distance.GetItemFromParamName("from").Input);
                // The int output cannot feed the Vector3D parameter, so no link is made on either
                // node.
                Assert.Empty(distance.Node.Connections);

                // A link back to where it came from would make a cycle.
                Mouse.Connect(graph, count.GetItemFromParamName("Value").Output, first.GetItemFromParamName("Input_A").Input);
                Mouse.Connect(graph, first.GetItemFromParamName("Output").Output, second.GetItemFromParamName("Input_A").Input);
                // This link would close a loop from first through second and back to first, so it
                // is refused.
                Mouse.Connect(graph, second.GetItemFromParamName("Output").Output, first.GetItemFromParamName("Input_B").Input);
                // The first node keeps only its Input_A link from count and its output link to
                // second, and its InputBID stays at the default.
                Assert.Equal(2, first.Node.Connections.Count());
                Assert.Equal(VRage.Game.MyVariableIdentifier.Default, ((VRage.Game.MyObjectBuilder_ArithmeticScriptNode)first.GetObjectBuilder()).InputBID);

                // An input takes one link.
                Mouse.Connect(graph, count.GetItemFromParamName("Value").Output, second.GetItemFromParamName("Input_A").Input);
                Assert.Single(second.GetItemFromParamName("Input_A").Input.Connectors);
                Assert.Equal(first.NodeID, ((VRage.Game.MyObjectBuilder_ArithmeticScriptNode)second.GetObjectBuilder()).InputAID.NodeID);
                editor.Close();
            });
        }

        [Fact]
        public void ValuesAreEditedWithValidation()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                var script = NewCommonScript(editor, "Values");
                var graph = script.GraphControl;
                var variable = (MyScriptNodeVariableInteraction)Add(script, "addVariableNode", 500, 0);
                var notify = AddFunction(script, "ShowNotification", 900, 0);
                var data = (VRage.Game.MyObjectBuilder_VariableScriptNode)variable.GetObjectBuilder();

                Edit(graph, Reflect.Field<Graph.Items.NodeTextBoxItem>(variable, "m_variableNameBox"), "speed");
                Edit(graph, Reflect.Field<Graph.Items.NodeTextBoxItem>(variable, "m_valueBox"), "12");
                // A value that is not a number is rejected, so the stored value stays 12.
                Edit(graph, Reflect.Field<Graph.Items.NodeTextBoxItem>(variable, "m_valueBox"), "fast");
                Assert.Equal("speed", data.VariableName);
                Assert.Equal("12", data.VariableValue);

                // The time parameter edits its value through a text box placed in the middle of a
                // composite item.
                var time = ((Graph.Items.NodeCompositeItem)notify.GetItemFromParamName("disappearTimeMs")).MiddleItems.OfType<Graph.Items.NodeTextBoxItem>().Single();
                Edit(graph, time, "5000");
                Edit(graph, time, "soon");
                // The rejected text soon leaves both the saved parameter value and the box's text
                // at 5000.
                Assert.Equal("5000", ((VRage.Game.MyObjectBuilder_FunctionScriptNode)notify.GetObjectBuilder()).InputParameterValues.Single(value => value.ParameterName == "disappearTimeMs").Value);
                Assert.Equal("5000", time.Text);
                editor.Close();
            });
        }

        [Fact]
        public void InvalidVariableNameIsRejected()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                var script = NewCommonScript(editor, "Names");
                var first = (MyScriptNodeVariableInteraction)Add(script, "addVariableNode", 500, 0);
                var second = (MyScriptNodeVariableInteraction)Add(script, "addVariableNode", 900, 0);
                string secondName = second.VariableName;

                // A name containing a space is rejected, and so is a copy of the first node's
                // name.
                Edit(script.GraphControl, Reflect.Field<Graph.Items.NodeTextBoxItem>(second, "m_variableNameBox"), "two words");
                Edit(script.GraphControl, Reflect.Field<Graph.Items.NodeTextBoxItem>(second, "m_variableNameBox"), first.VariableName);
                // After both rejected edits, the node's name and the box text are back to the name
                // it had before the edits.
                Assert.Equal(secondName, second.VariableName);
                Assert.Equal(secondName, Reflect.Field<Graph.Items.NodeTextBoxItem>(second, "m_variableNameBox").Text);
                // Each rejection writes its own message to the log.
                Assert.Contains(editor.Lines, line => line.EndsWith("Provided variable name is not valid."));
                Assert.Contains(editor.Lines, line => line.EndsWith("This variable already exists, try another name"));
                editor.Close();
            });
        }

        [Fact]
        public void NodesAreCopiedPastedDuplicatedDeletedCenteredAndSnapped()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                var script = NewCommonScript(editor, "Copies");
                var graph = script.GraphControl;
                var first = (MyScriptNodeArithmeticInteraction)Add(script, "addArithmeticNode", 500, 0);
                var second = (MyScriptNodeArithmeticInteraction)Add(script, "addArithmeticNode", 900, 0);
                var variable = Add(script, "addVariableNode", 500, 400);
                Mouse.Connect(graph, first.GetItemFromParamName("Output").Output, second.GetItemFromParamName("Input_A").Input);

                // Both arithmetic nodes are selected before the key presses, so copy, paste and
                // duplicate act on the linked pair.
                graph.FocusElement = new Graph.NodeSelection(new[] { first.Node, second.Node });
                Mouse.Key(graph, Keys.Control | Keys.C);
                Mouse.Key(graph, Keys.Control | Keys.V);
                Mouse.Key(graph, Keys.Control | Keys.D);
                var arithmetic = Nodes<MyScriptNodeArithmeticInteraction>(graph).ToList();
                // The two originals plus the pasted pair plus the duplicated pair give six nodes,
                // each with its own ID.
                Assert.Equal(6, arithmetic.Count);
                Assert.Equal(6, arithmetic.Select(node => node.NodeID).Distinct().Count());
                // A copy whose Input_A is linked must point at another copy and not at an
                // original, with exactly one connector.
                foreach (var copy in arithmetic.Skip(2).Where(node => ((VRage.Game.MyObjectBuilder_ArithmeticScriptNode)node.GetObjectBuilder()).InputAID.NodeID != -1))
                {
                    var source = ((VRage.Game.MyObjectBuilder_ArithmeticScriptNode)copy.GetObjectBuilder()).InputAID.NodeID;
                    Assert.Contains(source, arithmetic.Skip(2).Select(node => node.NodeID));
                    Assert.Single(copy.GetItemFromParamName("Input_A").Input.Connectors);
                }
                // One link per copied pair is kept, which gives two linked Input_A slots among the
                // four copies.
                Assert.Equal(2, arithmetic.Skip(2).Count(node => node.GetItemFromParamName("Input_A").Input.HasConnection));

                graph.FocusElement = variable.Node;
                // Delete acts when the key is released, hence up: true.
                Mouse.Key(graph, Keys.Delete, up: true);
                graph.FocusElement = Nodes<MyScriptNodeInputInteraction>(graph).Single().Node;
                Mouse.Key(graph, Keys.Delete, up: true);
                Assert.Empty(MyInteractionHandler.Instance.GetInteractionsOfType<MyScriptNodeVariableInteraction>());
                // The script's input node is refused by Delete and stays in the graph.
                Assert.Single(Nodes<MyScriptNodeInputInteraction>(graph));

                editor.Button("Center").PerformClick();
                var nodes = graph.Nodes.ToList();
                // Center moves the view so that the nodes' average position sits in the middle of
                // the graph. For example, nodes at x 500 and 900 average 700, so a 1000-wide graph
                // gives a translation of -200, checked to two decimals.
                Assert.Equal(-nodes.Average(node => node.Location.X) + graph.Bounds.Width / 2, graph.Translation.X, 2);
                Assert.Equal(-nodes.Average(node => node.Location.Y) + graph.Bounds.Height / 2, graph.Translation.Y, 2);
                bool snapping = graph.GridSnapping;
                editor.Button("Snap to Grid").PerformClick();
                Assert.Equal(!snapping, graph.GridSnapping);
                // The grid step is 8 with snapping on and 0 with it off.
                Assert.Equal(graph.GridSnapping ? 8 : 0, graph.SmallGridStep);
                editor.Close();
            });
        }

        [Fact]
        public void ScriptsAreSavedAndReopenedUnchanged()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                var script = NewCommonScript(editor, "Saved");
                var graph = script.GraphControl;
                var input = Nodes<MyScriptNodeInputInteraction>(graph).Single();
                var notify = AddFunction(script, "ShowNotification", 900, 0);
                var text = (MyScriptNodeConstantInteraction)Add(script, "addConstantNode", 500, 300);
                Add(script, "addSequenceNode", 500, 600);
                // y is increased before each add, so the menu nodes are placed from 1200 downwards
                // in steps of 300.
                int y = 900;
                foreach (var item in MenuNodes)
                    Add(script, item, 500, y += 300);
                Mouse.Connect(graph, input.GetSequenceFlowItem().Output, notify.GetSequenceFlowItem().Input);
                Mouse.Connect(graph, text.Node.Items.Last().Output, notify.GetItemFromParamName("message").Input);
                Edit(graph, Reflect.Field<Graph.Items.NodeTextBoxItem>(text, "m_valueBox"), "Hello");
                // Ctrl+S saves the active script and clears its dirty flag.
                editor.PressKey(Keys.Control | Keys.S);
                Assert.False(script.IsDirty);

                string scenario = Path.Combine(editor.ModsPath, "SavedScenario", "Scenarios", "SavedScenario");
                string[] files = { Path.Combine(scenario, "Scripts", "Common", "Saved.vs"), Path.Combine(scenario, "Scripts", "Mission01", "Mission01_Start.vs"), Path.Combine(scenario, "SavedScenario.scf") };
                Assert.True(VRage.ObjectBuilders.MyObjectBuilderSerializer.DeserializeXML(files[0], out VRage.Game.ObjectBuilders.VisualScripting.MyObjectBuilder_VSFiles saved));
                // The four nodes added by hand plus the 16 menu nodes make 20 saved nodes.
                Assert.Equal(4 + MenuNodes.Length, saved.VisualScript.Nodes.Count);
                Assert.Contains("<Value>Hello</Value>", File.ReadAllText(files[0]));
                // The Save button saves every file, including the scenario file and the untouched
                // Mission01_Start. The texts are captured afterwards for the comparison below.
                editor.Button("Save").PerformClick();
                var texts = files.Select(File.ReadAllText).ToList();
                Assert.Equal(3, VRage.ObjectBuilders.MyObjectBuilderSerializer.DeserializeXML(files[1], out saved) ? saved.VisualScript.Nodes.Count : 0);
                editor.Close(keepFiles: true);

                var reopened = new TestEditor(editor);
                var plugin = reopened.StartPlugin();
                OpenScenario(plugin, files[2]);
                MyInteractionHandler.Instance.Focus("Saved");
                // The reopened function node gets back both of its links.
                Assert.Equal(2, Nodes<MyScriptNodeFunctionInteraction>(MyInteractionHandler.Instance.ActiveScriptEditor.GraphControl).Single().Node.Connections.Count());
                MyInteractionHandler.Instance.Focus("Mission01_Start");
                reopened.Button("Save").PerformClick();
                // Loading and saving again must give exactly the same text in every file.
                Assert.Equal(texts, files.Select(File.ReadAllText));
                reopened.Close();
            });
        }

        [Fact]
        public void ClosingAsksToSaveChanges()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                var script = NewCommonScript(editor, "Closed");
                string file = MyInteractionHandler.Instance.GetScriptFilePath("Closed");
                string before = File.ReadAllText(file);
                Add(script, "addSequenceNode", 500, 0);

                // The script editor sits inside a HostWindow, and closing that window is what
                // triggers the save prompt.
                var host = (HostWindow)script.Parent;
                // Cancel keeps the window open, and No then closes it without saving, so the file
                // stays as it was.
                Ui.ExpectMessage(DialogResult.Cancel);
                host.Close();
                Assert.Contains(host, editor.Dock.DockWindows);
                Ui.ExpectMessage(DialogResult.No);
                host.Close();
                Assert.DoesNotContain(host, editor.Dock.DockWindows);
                Assert.Equal(before, File.ReadAllText(file));

                // Focus opens the closed script again, and the added node makes it unsaved once
                // more.
                MyInteractionHandler.Instance.Focus("Closed");
                Add(MyInteractionHandler.Instance.ActiveScriptEditor, "addSequenceNode", 900, 0);
                // Cancel in the prompt of Open keeps the scenario and its unsaved script.
                Ui.ExpectFile(MyInteractionHandler.Instance.CurrentScenarioFile);
                Ui.ExpectMessage(DialogResult.Cancel);
                editor.Button("Open").PerformClick();
                // Yes to the prompt of Close saves the script before the scenario closes, so the
                // file now holds the sequence node.
                Ui.ExpectMessage(DialogResult.Yes);
                editor.Button("Close").PerformClick();
                Assert.Contains("MyObjectBuilder_SequenceScriptNode", File.ReadAllText(file));
                Assert.Null(MyInteractionHandler.Instance.CurrentScenario);
                // After the close, the explorer's common scripts are empty and no script editor
                // windows are left in the dock.
                Assert.Empty(Tree(editor.Windows.Select(window => ((HostWindow)window).Content).OfType<WindowScriptsExplorer>().Single()).Nodes["CommonScripts"].Nodes);
                Assert.DoesNotContain(editor.Dock.DockWindows, window => window.Name.StartsWith("Script Editor"));
                editor.Close();
            });
        }

        [Fact]
        public void ScriptThatDependsOnAnotherLoadsIt()
        {
            Ui.Run(() =>
            {
                var editor = new TestEditor();
                var helper = NewCommonScript(editor, "Helper");
                var explorer = editor.Content<WindowScriptsExplorer>();
                Ui.Expect<WindowParameterPicker>(DialogResult.OK, dialog => dialog.VariableName = "count");
                // Helper gets an input parameter named count and is saved, so that callers can see
                // the parameter.
                Mouse.Click(helper.GraphControl, Nodes<MyScriptNodeInputInteraction>(helper.GraphControl).Single().Node.Items.Last());
                helper.Save();
                CreateScript(explorer, "miNewCommonScript", "Main");
                var main = MyInteractionHandler.Instance.ActiveScriptEditor;
                // Dropping Helper's tree node onto Main's graph adds a Script node carrying
                // Helper's count parameter.
                Mouse.Drop(main.GraphControl, Tree(explorer).Nodes["CommonScripts"].Nodes["Helper"]);
                var call = Nodes<MyScriptNodeScriptInteraction>(main.GraphControl).Single();
                Assert.NotNull(call.GetItemFromParamName("count"));
                main.Save();
                string mainFile = MyInteractionHandler.Instance.GetScriptFilePath("Main");
                // Main stores Helper as a path relative to the mod, and backslashes are changed to
                // slashes so the check holds on any separator.
                Assert.Contains("<string>Scenarios/HelperScenario/Scripts/Common/Helper.vs</string>", File.ReadAllText(mainFile).Replace('\\', '/'));
                editor.Close(keepFiles: true);

                var reopened = new TestEditor(editor);
                reopened.StartPlugin();
                // Loading Main loads Helper with it, and Helper's path is resolved under the
                // reopened editor's mods folder.
                MyInteractionHandler.Instance.Load(mainFile);
                Assert.True(MyInteractionHandler.Instance.IsScriptLoaded("Helper"));
                Assert.Equal(Path.Combine(reopened.ModsPath, "HelperScenario", "Scenarios", "HelperScenario", "Scripts", "Common", "Helper.vs"), MyInteractionHandler.Instance.GetScriptFilePath("Helper"));
                MyInteractionHandler.Instance.Focus("Main");
                call = Nodes<MyScriptNodeScriptInteraction>(MyInteractionHandler.Instance.ActiveScriptEditor.GraphControl).Single();
                // The reopened call node must find Helper and keep its count parameter.
                Assert.True(call.HasValidData);
                Assert.NotNull(call.GetItemFromParamName("count"));
                reopened.Close();
            });
        }

        /// <summary>
        /// Double-clicks the text item and types the text in the editing dialog.
        /// </summary>
        internal static void Edit(Graph.GraphControl graph, Graph.Items.NodeTextBoxItem item, string text)
        {
            // The answer is queued before the double-click, because the double-click is what opens
            // the dialog.
            Ui.Expect<Graph.TextEditForm>(DialogResult.OK, dialog => dialog.InputText = text);
            Mouse.DoubleClick(graph, item);
        }

        /// <summary>
        /// A scenario with a new common script, open in its editor.
        /// </summary>
        internal static WindowScriptEditor NewCommonScript(TestEditor editor, string name)
        {
            // This starts the plugin and creates a scenario named after the script with Scenario
            // added. The new script is created under Common and becomes the active editor.
            editor.StartPlugin();
            NewScenario(editor, name + "Scenario");
            var explorer = editor.Content<WindowScriptsExplorer>();
            Tree(explorer).SelectedNode = Tree(explorer).Nodes["CommonScripts"];
            CreateScript(explorer, "miNewCommonScript", name);
            return MyInteractionHandler.Instance.ActiveScriptEditor;
        }

        /// <summary>
        /// Adds a node from the editor's right-click menu, opened at the point.
        /// </summary>
        internal static MyScriptNodeInteraction Add(WindowScriptEditor script, string menuItem, int x, int y)
        {
            // The node is placed where the menu was opened, so setting this private field puts it
            // at x, y.
            Reflect.Set(script, "m_rightClickMousePosition", new System.Drawing.Point(x, y));
            Reflect.Field<RadMenuItem>(script, menuItem).PerformClick();
            // The new node is assumed to be the graph's last one, and its tag is the interaction
            // that is returned.
            return (MyScriptNodeInteraction)script.GraphControl.Nodes.Last().Tag;
        }

        /// <summary>
        /// This adds a function node at x, y by choosing the method in the function picker.
        /// </summary>
        internal static MyScriptNodeFunctionInteraction AddFunction(WindowScriptEditor script, string method, int x, int y)
        {
            Reflect.Set(script, "m_rightClickMousePosition", new System.Drawing.Point(x, y));
            Reflect.Field<RadMenuItem>(script, "addFunctionNode").PerformClick();
            var picker = VisualScriptingTools.FunctionPicker;
            Reflect.Call(picker, "OnActivated", System.EventArgs.Empty);
            var tree = Reflect.Field<RadTreeView>(picker, "m_treeView");
            // The first function with this text in any group under Sandbox.Game is chosen, and
            // First throws if none matches.
            tree.SelectedNode = tree.Nodes["Sandbox.Game"].Nodes.Cast<RadTreeNode>().SelectMany(group => group.Nodes).First(node => node.Text == method);
            Mouse.Key(picker, Keys.Return);
            return (MyScriptNodeFunctionInteraction)script.GraphControl.Nodes.Last().Tag;
        }

        /// <summary>
        /// The right-click menu's node items that need no dialog.
        /// </summary>
        private static readonly string[] MenuNodes = { "addVariableNode", "addArithmeticNode", "addBranchingNode", "addSwitchNode", "AddForLoopNode", "addOutputNode",
            "addVariableSetterNode", "addVariableGetterNode", "addConstantNode", "addAnd", "addOr", "addNot", "addXor", "addNand", "addNor", "addCommentNode" };

        /// <summary>
        /// Only nodes whose tag is of type T are returned, and nodes with other tags are skipped.
        /// </summary>
        internal static System.Collections.Generic.IEnumerable<T> Nodes<T>(Graph.GraphControl graph) => graph.Nodes.Select(node => node.Tag).OfType<T>();

        /// <summary>
        /// The explorer's tree is a private field named treeView.
        /// </summary>
        internal static RadTreeView Tree(WindowScriptsExplorer explorer) => Reflect.Field<RadTreeView>(explorer, "treeView");

        internal static void DoubleClick(RadTreeView tree, RadTreeNode node)
        {
            // The protected handler is invoked as a single left-button double-click on the node.
            typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0) });
        }

        /// <summary>
        /// This creates a script by clicking the given explorer menu item, with the name entered in
        /// the creator dialog.
        /// </summary>
        internal static void CreateScript(WindowScriptsExplorer explorer, string menuItem, string name)
        {
            Ui.Expect<WindowScriptCreator>(DialogResult.OK, dialog =>
            {
                // The name is typed and OK is pressed inside the dialog, and the dialog's result
                // is queued as OK.
                Reflect.Field<RadTextBox>(dialog, "m_nameBox").Text = name;
                Reflect.Field<RadButton>(dialog, "m_okButton").PerformClick();
            });
            Reflect.Field<RadMenuItem>(explorer, menuItem).PerformClick();
        }

        /// <summary>
        /// What the Open button does once its file dialog has given the scenario file.
        /// </summary>
        internal static void OpenScenario(global::VisualScriptingPlugin.VisualScriptingPlugin plugin, string file)
        {
            // The open step is done as two private calls: CloseAll first, then the OpenScenario
            // overload that takes a single string.
            typeof(global::VisualScriptingPlugin.VisualScriptingPlugin).GetMethod("CloseAll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);
            typeof(global::VisualScriptingPlugin.VisualScriptingPlugin).GetMethod("OpenScenario", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null).Invoke(plugin, new object[] { file });
        }

        /// <summary>
        /// This creates a scenario through the New button and its creation dialog.
        /// </summary>
        internal static void NewScenario(TestEditor editor, string name)
        {
            Ui.Expect<WindowNewScenario>(DialogResult.OK, dialog =>
            {
                // The name box and the Create button are found by name through all child controls,
                // and Single throws unless exactly one match exists.
                dialog.Controls.Find("txtScenarioName", true).Single().Text = name;
                ((Button)dialog.Controls.Find("btnCreate", true).Single()).PerformClick();
            });
            editor.Button("New").PerformClick();
        }
    }
}
