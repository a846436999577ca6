/*
 * Drives the animation controller plug-in end to end through an AcHost. Buttons, private event
 * handlers and dialogs are triggered as a user would; then the plug-in's DataLayer.Controller, its
 * lists and graphs, the saved files and the static model registry are checked. Each test builds
 * its own host and disposes it, which resets the static content path and model registry; files are
 * written and opened under the host's ContentPath. Handlers reached by name run without the real
 * file dialogs, and any message box or editor dialog they open is answered by the handlers given
 * to AcHost.WithDialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AnimationControllerPlugin;
using AnimationControllerPlugin.DataInteraction;
using AnimationControllerPlugin.Utils;
using Graph;
using Graph.Items;
using VRage.Game.ObjectBuilders;
using VRage.Game.ObjectBuilders.Animation;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using VRageEditor;
using Xunit;

namespace VRage.Tests.AnimationController
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which these need since MyUsedMwms,
    /// MyPathUtils.CurrentContentPath, the clipboard and AcHost's dialog depth are process-wide
    /// state.
    /// </summary>
    [Collection("AnimationController")]
    public class AnimationControllerTests
    {
        /// <summary>
        /// Calls the plug-in's FileOk handler directly with a dialog object that only carries the
        /// file name, so no save dialog is shown; the target folder is created first and the
        /// absolute path returned.
        /// </summary>
        static string SaveAs(AcHost host, string relativePath)
        {
            string file = Path.Combine(host.ContentPath, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            AcHost.Call(host.Plugin, "dlgSaveFile_FileOk", new SaveFileDialog { FileName = file }, new CancelEventArgs());
            return file;
        }

        static void Open(AcHost host, string file, params Action<Form>[] dialogs)
        {
            // Opens through the open dialog's FileOk handler inside WithDialogs, because a failed
            // load reports through a dialog that must be answered; pass one handler per expected
            // dialog.
            AcHost.WithDialogs(() => AcHost.Call(host.Plugin, "dlgOpenFile_FileOk", new OpenFileDialog { FileName = file }, new CancelEventArgs()), dialogs);
        }

        static Node GuiNode(GraphControl graph, string title)
        {
            // Exactly one node must carry the title, otherwise Single fails the test here.
            return graph.Nodes.Single(x => x.Title == title);
        }

        static void PressOk(Form dialog)
        {
            // PerformClick runs the OK button's own click handler, rather than only setting
            // DialogResult.
            AcHost.Get<Button>(dialog, "btnOk").PerformClick();
        }

        /// <summary>
        /// A controller file in the content folder: one state machine with a state whose tree plays a
        /// track of each given model, and a layer with the given bone mask.
        /// </summary>
        static string WriteController(AcHost host, string boneMask, params string[] models)
        {
            // Each model becomes an unconnected track in the tree's Orphans, so the plug-in meets
            // every model path on load without a root child.
            var tree = new MyObjectBuilder_AnimationTree { Orphans = models.Select(x => (MyObjectBuilder_AnimationTreeNode)new MyObjectBuilder_AnimationTreeNodeTrack { PathToModel = x }).ToArray() };
            var controller = new MyObjectBuilder_AnimationControllerDefinition
            {
                Id = new SerializableDefinitionId(typeof(MyObjectBuilder_AnimationControllerComponent), "Hero"),
                StateMachines = new[] { new MyObjectBuilder_AnimationSM { Name = "Body", Nodes = new[] { new MyObjectBuilder_AnimationSMNode { Name = "Idle", AnimationTree = tree } } } },
                Layers = new[] { new MyObjectBuilder_AnimationLayer { Name = "Full", StateMachine = "Body", BoneMask = boneMask } }
            };
            var definitions = new MyObjectBuilder_Definitions();
            definitions.Definitions.Add(controller);
            // Always Animations\hero.sbc, so a test calls this once.
            string file = Path.Combine(host.ContentPath, "Animations", "hero.sbc");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Fails the test at once if serializing fails.
            Assert.True(MyObjectBuilderSerializer.SerializeXML(file, false, definitions));
            return file;
        }

        [Fact]
        public void NewOpenSaveSaveAsAndName()
        {
            using (var host = new AcHost())
            {
                var plugin = host.Plugin;
                // A new controller has subtype Unknown, shown in the window title.
                Assert.Equal("Animation State Machines (Unknown)", plugin.wndAnimationStateMachine.Text);

                // RenameController asks for a name in a TextEditForm; answering Walker renames the
                // controller's subtype and both window titles.
                AcHost.WithDialogs(() => AcHost.Call(plugin, "RenameController"), dialog =>
                {
                    ((TextEditForm)dialog).InputText = "Walker";
                    dialog.DialogResult = DialogResult.OK;
                });
                Assert.Equal("Walker", plugin.DataLayer.Controller.Id.SubtypeName);
                Assert.Equal("Animation State Machines (Walker)", plugin.wndAnimationStateMachine.Text);
                Assert.Equal("Animation Tree (Walker)", plugin.wndAnimationTree.Text);
                // Adds StateMachine1 so the saved file has a machine to rename later.
                AcHost.Click(host.SmWindow, "btnAddStateMachine");

                string file = SaveAs(host, Path.Combine("Animations", "walker.sbc"));
                // Saving under the host's ContentPath makes it the current content path.
                Assert.Equal(host.ContentPath, MyPathUtils.CurrentContentPath);
                Assert.Contains("xsi:type=\"MyObjectBuilder_AnimationControllerDefinition\"", File.ReadAllText(file));

                // The data is changed directly, and saving under the same name rewrites the same
                // file.
                plugin.DataLayer.Controller.StateMachines[0].Name = "Locomotion";
                plugin.SaveFileSameName();
                Assert.Contains("<Name>Locomotion</Name>", File.ReadAllText(file));

                // NewFile asks a question first; Yes discards the controller and clears the
                // content path.
                AcHost.WithDialogs(plugin.NewFile, dialog => dialog.DialogResult = DialogResult.Yes);
                Assert.Equal("Unknown", plugin.DataLayer.Controller.Id.SubtypeName);
                Assert.Empty(plugin.DataLayer.Controller.StateMachines);
                Assert.Null(MyPathUtils.CurrentContentPath);

                Open(host, file);
                Assert.Equal("Walker", plugin.DataLayer.Controller.Id.SubtypeName);
                Assert.Equal("Locomotion", plugin.DataLayer.Controller.StateMachines.Single().Name);
                // The list box holds the state machine names.
                Assert.Equal(new object[] { "Locomotion" }, AcHost.Get<ListBox>(host.SmWindow, "lstStateMachines").Items.Cast<object>());
                // Loads are logged with the full path.
                Assert.Contains("Loaded animation controller " + file + ".", host.Logs);

                // The game link never connects: debugging stays off and an update changes nothing.
                ((IVRageEditorPlugin)plugin).Update();
                Assert.False(plugin.AnimationControllerDebugging.IsEnabled);
            }
        }

        [Fact]
        public void FileWithSeveralOrNoDefinitionsIsReported()
        {
            using (var host = new AcHost())
            {
                // Two definitions in one file, and none at all, are each loading errors.
                var several = new MyObjectBuilder_Definitions();
                several.Definitions.Add(new MyObjectBuilder_AnimationControllerDefinition());
                several.Definitions.Add(new MyObjectBuilder_AnimationControllerDefinition());
                string severalFile = Path.Combine(host.ContentPath, "several.sbc"), noneFile = Path.Combine(host.ContentPath, "none.sbc");
                MyObjectBuilderSerializer.SerializeXML(severalFile, false, several);
                MyObjectBuilderSerializer.SerializeXML(noneFile, false, new MyObjectBuilder_Definitions());

                // The error shows one dialog, answered OK, and is logged with the Error prefix.
                Open(host, severalFile, dialog => dialog.DialogResult = DialogResult.OK);
                Assert.Equal("Error: Loading of animation controller definition failed: Animation controller currently does not support more than one controller in file.", host.Logs.Last());
                // A failed load keeps the controller being edited.
                Assert.Equal("Unknown", host.Plugin.DataLayer.Controller.Id.SubtypeName);
                Open(host, noneFile, dialog => dialog.DialogResult = DialogResult.OK);
                Assert.Equal("Error: Loading of animation controller definition failed: File does not contain any animation controller definitions.", host.Logs.Last());
                Assert.Equal("Unknown", host.Plugin.DataLayer.Controller.Id.SubtypeName);
            }
        }

        [Fact]
        public void LayersStateMachinesStatesSubmachinesAndTransitions()
        {
            using (var host = new AcHost())
            {
                var wnd = host.SmWindow;
                var controller = host.Plugin.DataLayer.Controller;
                var grid = AcHost.Get<PropertyGrid>(wnd, "propertiesSelected");
                var graph = AcHost.Get<GraphControl>(wnd, "graphControlStateMachine");
                var stateMachines = AcHost.Get<ListBox>(wnd, "lstStateMachines");
                var layers = AcHost.Get<ListBox>(wnd, "lstLayers");
                // Setting a property in code does not raise the grid's event, so this calls the
                // handler the grid would call after a user edit.
                Action propertyEdited = () => AcHost.Call(wnd, "propertiesSelected_PropertyValueChanged", grid, null);

                // Each add names the machine by count: StateMachine1, then StateMachine2.
                AcHost.Click(wnd, "btnAddStateMachine");
                AcHost.Click(wnd, "btnAddStateMachine");
                Assert.Equal(new[] { "StateMachine1", "StateMachine2" }, controller.StateMachines.Select(x => x.Name));

                AcHost.Click(wnd, "btnAddLayer");
                AcHost.Click(wnd, "btnAddLayer");
                // The newest layer, Layer2, is the one shown in the grid.
                var layer = (MyAnimationLayerInteraction)grid.SelectedObject;
                Assert.Equal("Layer2", layer.Name);
                layer.StateMachine = new MyAnimationLayerInteraction.MyStateMachineField { SMName = "StateMachine1" };
                layer.Mode = MyObjectBuilder_AnimationLayer.MyLayerMode.Add;
                propertyEdited();
                // Moving the selected Layer2 up puts it first in both the data and the list box.
                AcHost.Click(wnd, "btnMoveLayerUp");
                Assert.Equal(new[] { "Layer2", "Layer1" }, controller.Layers.Select(x => x.Name));
                Assert.Equal(new object[] { "Layer2", "Layer1" }, layers.Items.Cast<object>());
                // Selects the machine the selected layer runs, StateMachine1 at index 0.
                AcHost.Click(wnd, "btnShowStateMachine");
                Assert.Equal(0, stateMachines.SelectedIndex);
                // Removing asks for confirmation; Yes removes the selected Layer2.
                AcHost.WithDialogs(() => AcHost.Click(wnd, "btnRemoveLayer"), dialog => dialog.DialogResult = DialogResult.Yes);
                Assert.Equal("Layer1", controller.Layers.Single().Name);

                // State1 goes to StateMachine2; then StateMachine1 gets State1, State2 and a
                // submachine state, State3, which runs StateMachine2.
                stateMachines.SelectedIndex = 1;
                AcHost.Click(wnd, "btnAddState");
                stateMachines.SelectedIndex = 0;
                AcHost.Click(wnd, "btnAddState");
                AcHost.Click(wnd, "btnAddState");
                AcHost.Click(wnd, "btnNewSubmachineState");
                var machine = controller.StateMachines[0];
                Assert.Equal(new[] { "State1", "State2", "State3" }, machine.Nodes.Select(x => x.Name));
                Assert.Equal("StateMachine2", machine.Nodes[2].StateMachineName);
                // The graph shows only the selected StateMachine1.
                Assert.Equal(3, graph.Nodes.Count());

                // Connecting two plain states makes a transition at once.
                graph.Connect(GuiNode(graph, "State1").Items.First(), GuiNode(graph, "State2").Items.First());
                // A submachine state as target asks which inner state to enter: the dialog offers
                // State3/State1, StateMachine2's one state, written as submachine/state.
                AcHost.WithDialogs(() => graph.Connect(GuiNode(graph, "State2").Items.First(), GuiNode(graph, "State3").Items.First()), dialog =>
                {
                    Assert.Equal("State2", ((WindowSelectFromTo)dialog).GetSelectedNodeFrom());
                    Assert.Equal("State3/State1", ((WindowSelectFromTo)dialog).GetSelectedNodeTo());
                    PressOk(dialog);
                });
                Assert.Equal(new[] { "State1>State2", "State2>State3/State1" }, machine.Transitions.Select(x => x.From + ">" + x.To));

                // Focusing a node puts its state in the grid; the rename is carried to every
                // transition that names it, and the renamed node keeps the focus.
                graph.FocusElement = GuiNode(graph, "State2");
                ((MyStateNodeInteraction)grid.SelectedObject).Name = "Walk";
                propertyEdited();
                Assert.Equal(new[] { "State1>Walk", "Walk>State3/State1" }, machine.Transitions.Select(x => x.From + ">" + x.To));
                Assert.Same(GuiNode(graph, "Walk"), graph.FocusElement);

                var connection = GuiNode(graph, "State1").Connections.Single();
                // Focusing a connection puts its transition in the grid; setting Time 0.25 and
                // Priority 1 writes to the data and relabels the connection.
                graph.FocusElement = connection;
                var transition = (MyStateTransitionInteraction)grid.SelectedObject;
                transition.Time = 0.25;
                transition.Priority = 1;
                Assert.Equal("priority 1\n0.25s", connection.Name);
                Assert.Equal(1, machine.Transitions[0].Priority);

                // Deleting State1 also removes its transition State1>Walk.
                graph.FocusElement = GuiNode(graph, "State1");
                AcHost.Click(wnd, "btnDeleteState");
                Assert.Equal(new[] { "Walk", "State3" }, machine.Nodes.Select(x => x.Name));
                Assert.Equal("Walk>State3/State1", machine.Transitions.Select(x => x.From + ">" + x.To).Single());

                // Shows Layer1, the only layer left, in the grid and points it at StateMachine2.
                layers.SelectedIndex = 0;
                AcHost.Call(wnd, "lstLayers_MouseUp", layers, null);
                ((MyAnimationLayerInteraction)grid.SelectedObject).StateMachine = new MyAnimationLayerInteraction.MyStateMachineField { SMName = "StateMachine2" };
                stateMachines.SelectedIndex = 1;
                // Deleting StateMachine2 after confirmation leaves StateMachine1 and clears the
                // layer's machine, which named the deleted one.
                AcHost.WithDialogs(() => AcHost.Click(wnd, "btnDeleteStateMachine"), dialog => dialog.DialogResult = DialogResult.Yes);
                Assert.Equal("StateMachine1", controller.StateMachines.Single().Name);
                Assert.Null(controller.Layers.Single().StateMachine);
            }
        }

        [Fact]
        public void TransitionConditionsAndVariableList()
        {
            using (var host = new AcHost())
            {
                var wnd = host.SmWindow;
                var grid = AcHost.Get<PropertyGrid>(wnd, "propertiesSelected");
                var graph = AcHost.Get<GraphControl>(wnd, "graphControlStateMachine");
                AcHost.Click(wnd, "btnAddStateMachine");
                AcHost.Click(wnd, "btnAddState");
                AcHost.Click(wnd, "btnAddState");
                var machine = host.Plugin.DataLayer.Controller.StateMachines[0];

                // The collection editor creates each variable by asking for its name; with no
                // variables yet the name list is empty and speed is typed in.
                var collectionEditor = new VariableCollectionEditorForm(typeof(List<MyObjectBuilder_AnimationSMVariable>));
                object variable = null;
                AcHost.WithDialogs(() => variable = AcHost.Call(collectionEditor, "CreateInstance", typeof(MyObjectBuilder_AnimationSMVariable)), dialog =>
                {
                    Assert.Empty(AcHost.Get<ComboBox>(dialog, "cmbVariables").Items);
                    AcHost.Get<ComboBox>(dialog, "cmbVariables").Text = "speed";
                    PressOk(dialog);
                });
                // Adding speed to State1's variables is what makes it offered as a name later.
                machine.Nodes[0].Variables.Add((MyObjectBuilder_AnimationSMVariable)variable);
                // A new variable's value starts at 0.
                Assert.Equal("speed = 0", variable.ToString());

                graph.Connect(GuiNode(graph, "State1").Items.First(), GuiNode(graph, "State2").Items.First());
                graph.FocusElement = GuiNode(graph, "State1").Connections.Single();
                var transition = (MyStateTransitionInteraction)grid.SelectedObject;
                // Double-clicking the focused transition opens its conditions dialog; the left
                // value is edited through its property editor, whose dialog is answered by a
                // nested WithDialogs and lists speed.
                AcHost.WithDialogs(() => AcHost.Call(wnd, "graphControlStateMachine_DoubleClick", graph, EventArgs.Empty), dialog =>
                {
                    AcHost.Click(dialog, "btnAddCondition");
                    var condition = (MyConditionInteraction)AcHost.Get<PropertyGrid>(dialog, "propertiesCondition").SelectedObject;
                    condition.ValueLeft = (string)AcHost.EditProperty(condition, "ValueLeft", list =>
                    {
                        var names = AcHost.Get<ComboBox>(list, "cmbVariables");
                        Assert.Equal(new object[] { "speed" }, names.Items.Cast<object>());
                        names.SelectedIndex = 0;
                        PressOk(list);
                    });
                    condition.Operation = MyObjectBuilder_AnimationSMCondition.MyOperationType.Greater;
                    condition.ValueRight = "0.5";
                    PressOk(dialog);
                });
                // One condition: speed > 0.5.
                Assert.Equal("speed > 0.5", machine.Transitions[0].Conditions.Single().ToString());

                // Adds a second conjunction with the condition crouch, right value 1 and the
                // operation left as it starts, shown as ==. The editor's result must be assigned
                // back; ToLongString joins conjunctions with a new line and or.
                var edited = AcHost.EditProperty(transition, "Conditions", dialog =>
                {
                    AcHost.Click(dialog, "btnAddConjunction");
                    AcHost.Click(dialog, "btnAddCondition");
                    var condition = (MyConditionInteraction)AcHost.Get<PropertyGrid>(dialog, "propertiesCondition").SelectedObject;
                    condition.ValueLeft = "crouch";
                    condition.ValueRight = "1";
                    PressOk(dialog);
                });
                transition.Conditions = (MyConditionsEditing)edited;
                Assert.Equal("speed > 0.5\n or crouch == 1", transition.Conditions.ToLongString());

                // Cancel drops the removal made in the dialog, so both conjunctions remain.
                var unchanged = AcHost.EditProperty(transition, "Conditions", dialog =>
                {
                    AcHost.Click(dialog, "btnRemoveConjunction");
                    dialog.DialogResult = DialogResult.Cancel;
                });
                transition.Conditions = (MyConditionsEditing)unchanged;
                Assert.Equal(2, machine.Transitions[0].Conditions.Length);

                // crouch is offered now too, though only used in a condition, listed as crouch,
                // speed; Cancel makes CreateInstance return null.
                AcHost.WithDialogs(() => variable = AcHost.Call(collectionEditor, "CreateInstance", typeof(MyObjectBuilder_AnimationSMVariable)), dialog =>
                {
                    Assert.Equal(new object[] { "crouch", "speed" }, AcHost.Get<ComboBox>(dialog, "cmbVariables").Items.Cast<object>());
                    dialog.DialogResult = DialogResult.Cancel;
                });
                Assert.Null(variable);
            }
        }

        [Fact]
        public void AnimationTreeNodesWithModelAndClipPicker()
        {
            using (var host = new AcHost())
            {
                // A model with bones Root and Spine and clips Idle and Walk, under Models.
                host.WriteModel(Path.Combine("Models", "hero.mwm"), new[] { "Root", "Spine" }, "Idle", "Walk");
                AcHost.Click(host.SmWindow, "btnAddStateMachine");
                AcHost.Click(host.SmWindow, "btnAddState");
                // Saved before the tree is edited, so the content path is set and the model can be
                // given as a path under it.
                string file = SaveAs(host, Path.Combine("Animations", "hero.sbc"));
                var tree = host.TreeWindow;
                // The tree window lists every state as machine/state and selects the only one.
                tree.ReloadFromData(reloadSMNodeList: true);
                Assert.Equal("StateMachine1/State1", AcHost.Get<ListBox>(tree, "lstAllStates").SelectedItem);
                // Adds one node of each kind; the list keeps the root first and the rest in the
                // order added.
                foreach (var menuItem in new[] { "menuItemAddNodeTrack_Click", "menuItemAddNodeMix_Click", "menuItemAddNodeDynamicTrack_Click", "iKTargetToolStripMenuItem_Click" })
                    AcHost.Call(tree, menuItem, null, EventArgs.Empty);
                var nodes = AcHost.Get<List<MyAnimTreeNodeInteraction>>(tree, "m_interTreeNodes");
                Assert.Equal(new[] { "<Root>", "<Track>", "<Mix1D>", "<DynamicTrack>", "<IkTarget>" }, nodes.Select(x => x.ToString()));
                var root = nodes[0];
                var track = (MyAnimTreeNodeTrackInteraction)nodes[1];
                var mix = (MyAnimTreeNodeMix1DInteraction)nodes[2];

                // Raises the file item's FilenameChanged as picking a file would, with an absolute
                // path; the handler leaves Cancel false, and the test sets the name itself. The
                // clip list is then filled from the model's clips.
                var pathItem = AcHost.Get<NodeSelectFileItem>(track, "m_itemPathToModel");
                var picked = new AcceptFilenameChangedEventArgs(Path.Combine(host.ContentPath, "Models", "hero.mwm"));
                AcHost.Raise(pathItem, "FilenameChanged", picked);
                Assert.False(picked.Cancel);
                pathItem.Filename = picked.Filename;
                var clipItem = AcHost.Get<NodeDropDownItem>(track, "m_itemClipName");
                Assert.Equal(new[] { "Idle", "Walk" }, clipItem.Items);
                // Double-clicking the clip item shows a dialog with one combo box; index 1 picks
                // Walk.
                AcHost.WithDialogs(() => AcHost.Call(clipItem, "OnDoubleClick", PointF.Empty), dialog =>
                {
                    dialog.Controls.OfType<ComboBox>().Single().SelectedIndex = 1;
                    dialog.DialogResult = DialogResult.OK;
                });

                var graph = AcHost.Get<GraphControl>(tree, "graphControlTree");
                // Root output to the mix's first input connector, then the mix's first child
                // connector to the track; the offsets give where those connectors start among the
                // mix's items.
                graph.Connect(root.NodeInGui.Items.First().Output, mix.NodeInGui.Items.Skip(mix.InputConnectorOffset).First().Input);
                graph.Connect(mix.NodeInGui.Items.Skip(mix.ChildConnectorsOffset).First().Output, track.NodeInGui.Items.First().Input);
                var parameterItem = AcHost.Get<NodeTextBoxItem>(mix, "m_itemParameterName");
                // Double-clicking the parameter item asks for a variable name; speed is typed in.
                AcHost.WithDialogs(() => AcHost.Call(parameterItem, "OnDoubleClick", PointF.Empty), dialog =>
                {
                    AcHost.Get<ComboBox>(dialog, "cmbVariables").Text = "speed";
                    PressOk(dialog);
                });
                // The mouse-up handler writes the graph back to the state's tree data.
                AcHost.Call(tree, "graphControlTree_MouseUp", graph, null);

                // Root child is the mix, its first child the track with a path relative to
                // ContentPath and clip Walk; the unconnected nodes are kept as orphans.
                var animationTree = host.Plugin.DataLayer.Controller.StateMachines[0].Nodes[0].AnimationTree;
                var mixOb = (MyObjectBuilder_AnimationTreeNodeMix1D)animationTree.Child;
                var trackOb = (MyObjectBuilder_AnimationTreeNodeTrack)mixOb.Children[0].Node;
                Assert.Equal("speed", mixOb.ParameterName);
                Assert.Equal("Models\\hero.mwm", trackOb.PathToModel);
                Assert.Equal("Walk", trackOb.AnimationName);
                Assert.Equal(new[] { "MyObjectBuilder_AnimationTreeNodeDynamicTrack", "MyObjectBuilder_AnimationTreeNodeIkTarget" }, animationTree.Orphans.Select(x => x.GetType().Name));

                // After saving and reopening, nodes are listed in tree order, root, mix, track,
                // then the orphans, and the track's clip list and choice are restored from the
                // model.
                host.Plugin.SaveFileSameName();
                Open(host, file);
                nodes = AcHost.Get<List<MyAnimTreeNodeInteraction>>(tree, "m_interTreeNodes");
                Assert.Equal(new[] { "<Root>", "<Mix1D>", "<Track>", "<DynamicTrack>", "<IkTarget>" }, nodes.Select(x => x.ToString()));
                Assert.Equal(new[] { "Idle", "Walk" }, AcHost.Get<NodeDropDownItem>(nodes[2], "m_itemClipName").Items);
                Assert.Equal(1, AcHost.Get<NodeDropDownItem>(nodes[2], "m_itemClipName").SelectedIndex);
            }
        }

        [Fact]
        public void CopyPasteStateMachineAndTreeParts()
        {
            using (var host = new AcHost())
            {
                var wnd = host.SmWindow;
                var graph = AcHost.Get<GraphControl>(wnd, "graphControlStateMachine");
                AcHost.Click(wnd, "btnAddStateMachine");
                AcHost.Click(wnd, "btnAddState");
                AcHost.Click(wnd, "btnAddState");
                graph.Connect(GuiNode(graph, "State1").Items.First(), GuiNode(graph, "State2").Items.First());
                var machine = host.Plugin.DataLayer.Controller.StateMachines[0];

                // Selecting all nodes and pressing Ctrl+C puts the state machine XML on the
                // clipboard.
                graph.FocusElement = new NodeSelection(graph.Nodes);
                AcHost.Call(wnd, "graphControlStateMachine_KeyDown", graph, new KeyEventArgs(Keys.Control | Keys.C));
                Assert.Contains("<MyObjectBuilder_AnimationSM", Clipboard.GetText());
                // Ctrl+V in the same machine adds copies with _1 appended, since the names are
                // taken, along with the transition between them.
                AcHost.Call(wnd, "graphControlStateMachine_KeyDown", graph, new KeyEventArgs(Keys.Control | Keys.V));
                Assert.Equal(new[] { "State1", "State2", "State1_1", "State2_1" }, machine.Nodes.Select(x => x.Name));
                Assert.Equal(new[] { "State1>State2", "State1_1>State2_1" }, machine.Transitions.Select(x => x.From + ">" + x.To));
                Assert.Equal(4, graph.Nodes.Count());

                // Deleting the pasted node removes its own transition only, not the one selected before.
                graph.FocusElement = GuiNode(graph, "State1").Connections.Single();
                // Focus moves from the original State1's connection to the pasted node before it
                // is removed.
                graph.FocusElement = GuiNode(graph, "State1_1");
                graph.RemoveNode(GuiNode(graph, "State1_1"));
                Assert.Equal(new[] { "State1>State2" }, machine.Transitions.Select(x => x.From + ">" + x.To));

                var tree = host.TreeWindow;
                var states = AcHost.Get<ListBox>(tree, "lstAllStates");
                // Builds State1's tree: root to a mix, mix to a track.
                tree.ReloadFromData(reloadSMNodeList: true);
                AcHost.Call(tree, "menuItemAddNodeMix_Click", null, EventArgs.Empty);
                AcHost.Call(tree, "menuItemAddNodeTrack_Click", null, EventArgs.Empty);
                var nodes = AcHost.Get<List<MyAnimTreeNodeInteraction>>(tree, "m_interTreeNodes");
                var treeGraph = AcHost.Get<GraphControl>(tree, "graphControlTree");
                var mix = (MyAnimTreeNodeMix1DInteraction)nodes[1];
                treeGraph.Connect(nodes[0].NodeInGui.Items.First().Output, mix.NodeInGui.Items.First().Input);
                treeGraph.Connect(mix.NodeInGui.Items.Skip(mix.ChildConnectorsOffset).First().Output, nodes[2].NodeInGui.Items.First().Input);

                // Copies mix and track, switches to State2 and pastes; the pasted mix becomes
                // State2's root child with the track under it, as new objects, and the window
                // shows State2's tree.
                treeGraph.FocusElement = new NodeSelection(new[] { nodes[1].NodeInGui, nodes[2].NodeInGui });
                AcHost.Call(tree, "WindowAnimationTree_KeyDown", tree, new KeyEventArgs(Keys.Control | Keys.C));
                states.SelectedItem = "StateMachine1/State2";
                AcHost.Call(tree, "WindowAnimationTree_KeyDown", tree, new KeyEventArgs(Keys.Control | Keys.V));
                var pasted = (MyObjectBuilder_AnimationTreeNodeMix1D)machine.Nodes[1].AnimationTree.Child;
                Assert.IsType<MyObjectBuilder_AnimationTreeNodeTrack>(pasted.Children[0].Node);
                Assert.NotSame(machine.Nodes[0].AnimationTree.Child, pasted);
                Assert.Equal(new[] { "<Root>", "<Mix1D>", "<Track>" }, AcHost.Get<List<MyAnimTreeNodeInteraction>>(tree, "m_interTreeNodes").Select(x => x.ToString()));

                // Copying only the track and pasting it again keeps State2's child and adds the
                // track as its one orphan.
                treeGraph.FocusElement = AcHost.Get<List<MyAnimTreeNodeInteraction>>(tree, "m_interTreeNodes")[2].NodeInGui;
                AcHost.Call(tree, "WindowAnimationTree_KeyDown", tree, new KeyEventArgs(Keys.Control | Keys.C));
                AcHost.Call(tree, "WindowAnimationTree_KeyDown", tree, new KeyEventArgs(Keys.Control | Keys.V));
                Assert.IsType<MyObjectBuilder_AnimationTreeNodeTrack>(machine.Nodes[1].AnimationTree.Orphans.Single());
            }
        }

        [Fact]
        public void PasteIntoAnotherMachineLeavesTheSourceAlone()
        {
            using (var host = new AcHost())
            {
                var wnd = host.SmWindow;
                var graph = AcHost.Get<GraphControl>(wnd, "graphControlStateMachine");
                var stateMachines = AcHost.Get<ListBox>(wnd, "lstStateMachines");
                AcHost.Click(wnd, "btnAddStateMachine");
                AcHost.Click(wnd, "btnAddState");
                AcHost.Click(wnd, "btnAddState");
                graph.Connect(GuiNode(graph, "State1").Items.First(), GuiNode(graph, "State2").Items.First());
                AcHost.Click(wnd, "btnAddStateMachine");
                AcHost.Click(wnd, "btnAddState");
                var source = host.Plugin.DataLayer.Controller.StateMachines[0];
                var target = host.Plugin.DataLayer.Controller.StateMachines[1];

                // Copies State1 of the first machine, selects the second and pastes; State1 is
                // taken there, so the copy becomes State1_1, while the first machine keeps its
                // nodes and transition.
                stateMachines.SelectedIndex = 0;
                graph.FocusElement = GuiNode(graph, "State1");
                AcHost.Call(wnd, "graphControlStateMachine_KeyDown", graph, new KeyEventArgs(Keys.Control | Keys.C));
                stateMachines.SelectedIndex = 1;
                AcHost.Call(wnd, "graphControlStateMachine_KeyDown", graph, new KeyEventArgs(Keys.Control | Keys.V));

                Assert.Equal(new[] { "State1", "State1_1" }, target.Nodes.Select(x => x.Name));
                Assert.Equal(new[] { "State1", "State2" }, source.Nodes.Select(x => x.Name));
                Assert.Equal(new[] { "State1>State2" }, source.Transitions.Select(x => x.From + ">" + x.To));
            }
        }

        [Fact]
        public void ForeignClipboardTextPastesNothing()
        {
            using (var host = new AcHost())
            {
                var wnd = host.SmWindow;
                var graph = AcHost.Get<GraphControl>(wnd, "graphControlStateMachine");
                AcHost.Click(wnd, "btnAddStateMachine");
                AcHost.Click(wnd, "btnAddState");
                var tree = host.TreeWindow;
                tree.ReloadFromData(reloadSMNodeList: true);
                AcHost.Call(tree, "menuItemAddNodeTrack_Click", null, EventArgs.Empty);
                var machine = host.Plugin.DataLayer.Controller.StateMachines[0];

                // Two texts the state machine graph must refuse: plain text and the XML of an
                // animation tree; after each paste the machine still has only State1 and no
                // transitions.
                var tracks = new MemoryStream();
                MyObjectBuilderSerializer.SerializeXML(tracks, new MyObjectBuilder_AnimationTree { Child = new MyObjectBuilder_AnimationTreeNodeTrack() });
                foreach (var text in new[] { "Idle -> Walk, not a state machine", System.Text.Encoding.UTF8.GetString(tracks.ToArray()) })
                {
                    Clipboard.SetText(text);
                    AcHost.Call(wnd, "graphControlStateMachine_KeyDown", graph, new KeyEventArgs(Keys.Control | Keys.V));
                    Assert.Equal("State1", machine.Nodes.Single().Name);
                    Assert.Null(machine.Transitions);
                }
                // The tree window refuses XML holding no tree; the track added earlier stays an
                // orphan and no root child appears.
                Clipboard.SetText("<Definitions />");
                AcHost.Call(tree, "WindowAnimationTree_KeyDown", tree, new KeyEventArgs(Keys.Control | Keys.V));
                Assert.Null(machine.Nodes[0].AnimationTree.Child);
                Assert.Single(machine.Nodes[0].AnimationTree.Orphans);
            }
        }

        [Fact]
        public void BoneMaskOfALayer()
        {
            using (var host = new AcHost())
            {
                // The model has Root, Spine and Head; the controller's layer masks Tail, which is
                // not in the model.
                host.WriteModel(Path.Combine("Models", "hero.mwm"), new[] { "Root", "Spine", "Head" }, "Idle");
                Open(host, WriteController(host, "Tail", "Models\\hero.mwm"));
                var wnd = host.SmWindow;
                var grid = AcHost.Get<PropertyGrid>(wnd, "propertiesSelected");
                // Shows the first layer in the grid; its mask affects one bone.
                AcHost.Call(wnd, "lstLayers_MouseUp", null, null);
                var layer = (MyAnimationLayerInteraction)grid.SelectedObject;
                Assert.Equal("<Affects 1 bone>", layer.BoneMask.ToString());

                // The editor lists model bones plus masked ones, sorted: Head, Root, Spine, Tail,
                // with Tail checked; checking index 2, Spine, saves the mask as Spine Tail, names
                // separated by a space.
                layer.BoneMask = (MyBoneMaskNames)AcHost.EditProperty(layer, "BoneMask", dialog =>
                {
                    var bones = AcHost.Get<CheckedListBox>(dialog, "lstBones");
                    Assert.Equal(new object[] { "Head", "Root", "Spine", "Tail" }, bones.Items.Cast<object>());
                    Assert.Equal(new object[] { "Tail" }, bones.CheckedItems.Cast<object>());
                    bones.SetItemChecked(2, true);
                    PressOk(dialog);
                });
                Assert.Equal("Spine Tail", host.Plugin.DataLayer.Controller.Layers[0].BoneMask);

                // Unselecting every bone stores no mask at all rather than an empty one.
                layer.BoneMask = (MyBoneMaskNames)AcHost.EditProperty(layer, "BoneMask", dialog =>
                {
                    AcHost.Click(dialog, "btnUnselectAll");
                    PressOk(dialog);
                });
                Assert.Null(host.Plugin.DataLayer.Controller.Layers[0].BoneMask);
                Assert.Equal("<No mask>", layer.BoneMask.ToString());
            }
        }

        [Fact]
        public void UsedModelsList()
        {
            using (var host = new AcHost())
            {
                host.WriteModel(Path.Combine("Models", "hero.mwm"), new[] { "Root" }, "Idle", "Walk");
                host.WriteModel(Path.Combine("Models", "Npc", "guard.mwm"), new[] { "Root" }, "Patrol");
                // Three tracks, the third naming a model file that does not exist. Opening
                // registers the two files found; in ordinal order Npc sorts before hero, because N
                // comes before h.
                Open(host, WriteController(host, null, "Models\\hero.mwm", "Models\\Npc\\guard.mwm", "Models\\missing.mwm"));

                Assert.Equal(host.ContentPath, MyPathUtils.CurrentContentPath);
                Assert.Equal(new[] { "Models\\Npc\\guard.mwm", "Models\\hero.mwm" }, MyUsedMwms.Models.Keys.OrderBy(x => x, StringComparer.Ordinal));
                Assert.Equal(new[] { "Idle", "Walk" }, MyUsedMwms.FetchModelAnimations("Models\\hero.mwm"));
                Assert.Equal(new[] { "Patrol" }, MyUsedMwms.FetchModelAnimations("Models\\Npc\\guard.mwm"));
                // The missing model has no entry and no clips.
                Assert.Null(MyUsedMwms.FetchModelAnimations("Models\\missing.mwm"));
                Assert.Equal(2, MyUsedMwms.Models.Count);

                // NewFile after Yes empties the registry.
                AcHost.WithDialogs(host.Plugin.NewFile, dialog => dialog.DialogResult = DialogResult.Yes);
                Assert.Empty(MyUsedMwms.Models);
            }
        }
    }
}
