/*
 * Keeps a four-group tree (mission scripts, mission state machines, objective scripts, common
 * scripts) in step with the scripts that the MyInteractionHandler singleton knows about. Scripts
 * loaded by the handler arrive through its ScriptLoaded event and are added unselected. Scripts
 * the user creates are first registered with CreateScript and added to the tree, selected, only if
 * that call succeeds. Each script node stores its ScriptType in Tag. The context menu, delete,
 * rename and drag handlers read that Tag, and group and mission nodes have no Tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VisualScriptingPlugin.Nodes;

namespace VisualScriptingPlugin
{
    public partial class WindowScriptsExplorer : RadForm
    {
        public event Action<string> CurrentScriptChanged;

        /// <summary>
        /// Names of the four top-level nodes built in InitializeComponent. Lookups by these strings
        /// fail if either side is renamed.
        /// </summary>
        private readonly string m_scriptsNode = "CommonScripts";
        private readonly string m_missionScriptsNode = "MissionScripts";
        private readonly string m_objectiveScriptsNode = "ObjectiveScripts";
        private readonly string m_stateMachinesNode = "MissionStateMachines";

        public WindowScriptsExplorer()
        {
            InitializeComponent();
            // The menu items get no Click handlers in the designer, so they are all attached here.
            // The "Add New Objective Script" item is routed to miAddStateMachineScript_Click.
            MyInteractionHandler.Instance.ScriptLoaded += OnScriptLoaded;
            miAddLevelScripts.Click += miAddLevelScripts_Click;
            miNewCommonScript.Click += miAddScript_Click;
            miNewMission.Click += miAddMission_Click;
            miNewObjectiveScript.Click += miAddStateMachineScript_Click;
            miAddExistingCommonScript.Click += miAddExistingCommonScript_Click;
            miAddExistingObjectiveScript.Click += miAddExistingObjectiveScript_Click;
            miDeleteScript.Click += miDeleteScript_Click;
            miRenameScript.Click += miRenameScript_Click;
        }

        private void OnScriptLoaded(string scriptName, string missionName, MyInteractionHandler.ScriptType scriptType)
        {
            // ScriptType values not listed here are ignored. Loaded scripts are added with
            // selected false, so loading does not move the selection.
            switch (scriptType)
            {
                case MyInteractionHandler.ScriptType.Common:
                    AddCommonScript(scriptName, false);
                    break;
                case MyInteractionHandler.ScriptType.Mission:
                    AddMissionScript(scriptName, false);
                    break;
                case MyInteractionHandler.ScriptType.Objective:
                    AddObjectiveScript(scriptName, missionName, false);
                    break;
                case MyInteractionHandler.ScriptType.StateMachine:
                    AddStateMachine(scriptName);
                    break;
            }
        }

        /// <summary>
        /// Empties the four groups but keeps the group nodes themselves, so the name lookups used
        /// elsewhere keep working.
        /// </summary>
        public void Clear()
        {
            treeView.Nodes[m_missionScriptsNode].Nodes.Clear();
            treeView.Nodes[m_scriptsNode].Nodes.Clear();
            treeView.Nodes[m_objectiveScriptsNode].Nodes.Clear();
            treeView.Nodes[m_stateMachinesNode].Nodes.Clear();
        }

        /// <summary>
        /// Adds no selection flag, unlike the other Add methods. ImageIndex 1 is the image keyed
        /// "StateMachine_16x.png" in the designer's image list.
        /// </summary>
        public void AddStateMachine(string stateMachineName)
        {
            RadTreeNode stateMachine = treeView.Nodes[m_stateMachinesNode];
            stateMachine.Nodes.Add(new RadTreeNode(stateMachineName)
            {
                Name = stateMachineName,
                ImageIndex = 1,
                Tag = MyInteractionHandler.ScriptType.StateMachine
            });
            stateMachine.Expand();
        }

        /// <summary>
        /// Does not check for a node with the same name; callers reject duplicates through
        /// CreateScript before calling this.
        /// </summary>
        internal void AddCommonScript(string name, bool selected = true)
        {
            RadTreeNode parent = treeView.Nodes[m_scriptsNode];
            parent.Nodes.Add(new RadTreeNode(name)
            {
                Name = name,
                Selected = selected,
                ImageIndex = 3,
                Tag = MyInteractionHandler.ScriptType.Common
            });
            parent.Expand();
        }

        internal void AddMissionScript(string name, bool selected = true)
        {
            RadTreeNode parent = treeView.Nodes[m_missionScriptsNode];
            parent.Nodes.Add(new RadTreeNode(name)
            {
                Name = name,
                Selected = selected,
                ImageIndex = 0,
                Tag = MyInteractionHandler.ScriptType.Mission
            });
            parent.Expand();
        }

        /// <summary>
        /// With a null or empty missionName the script goes directly under the objective group.
        /// Otherwise it goes under a per-mission node, which is created on first use and has no Tag
        /// or image.
        /// </summary>
        internal void AddObjectiveScript(string name, string missionName, bool selected = true)
        {
            RadTreeNode parent = treeView.Nodes[m_objectiveScriptsNode];
            if (!string.IsNullOrEmpty(missionName))
            {
                // The lookup is by missionName, so later scripts of the same mission share the
                // node. For example, loading "a" and then "b" with mission "m1" gives one "m1"
                // node holding both.
                if (!parent.Nodes.Contains(missionName))
                {
                    RadTreeNode missionNode = new RadTreeNode(missionName);
                    parent.Nodes.Add(missionNode);
                    parent.Expand();
                    parent = missionNode;
                }
                else
                    parent = parent.Nodes[missionName];
            }

            parent.Nodes.Add(new RadTreeNode(name)
            {
                Name = name,
                Selected = selected,
                ImageIndex = 2,
                Tag = MyInteractionHandler.ScriptType.Objective
            });
            parent.Expand();
        }

        private void m_scriptsExplorerTreeView_NodeMouseClick(object sender, RadTreeViewEventArgs e)
        {
        }

        /// <summary>
        /// The dialog runs with the state-machine file type, but the script is registered and shown
        /// as an Objective script.
        /// </summary>
        private void miAddStateMachineScript_Click(object sender, EventArgs e)
        {
            WindowScriptCreator newScriptNode = new WindowScriptCreator();
            newScriptNode.FileType = ScenarioFileType.StateMachineScript;

            if (newScriptNode.ShowDialog() == DialogResult.OK)
            {
                // Only a selected direct child of the objective group, such as a mission node,
                // supplies a mission name. Any other selection files the script directly under the
                // group.
                string objectiveName = null;
                if (treeView.SelectedNode != null)
                {
                    var parent = treeView.SelectedNode.Parent;
                    if (parent != null && parent.Name == m_objectiveScriptsNode)
                    {
                        objectiveName = treeView.SelectedNode.Name;
                    }
                }
                // A false result from CreateScript is reported as a name clash, and the tree is
                // left unchanged.
                if (!MyInteractionHandler.Instance.CreateScript(newScriptNode.ScriptName, MyInteractionHandler.ScriptType.Objective, objectiveName))
                {
                    MessageBox.Show("Item with the same name already exists.");
                    return;
                }
                AddObjectiveScript(newScriptNode.ScriptName, objectiveName);
            }
        }

        private void miAddScript_Click(object sender, EventArgs e)
        {
            WindowScriptCreator newScriptNode = new WindowScriptCreator();
            newScriptNode.FileType = ScenarioFileType.Script;
            if (newScriptNode.ShowDialog() == DialogResult.OK)
            {
                if (!MyInteractionHandler.Instance.CreateScript(newScriptNode.ScriptName, MyInteractionHandler.ScriptType.Common)) {
                    MessageBox.Show("Item with the same name already exists.");
                    return; 
                }
                AddCommonScript(newScriptNode.ScriptName);
            }
        }

        /// <summary>
        /// Creates a Mission-type script and adds it to the mission scripts group.
        /// </summary>
        private void miAddLevelScripts_Click(object sender, EventArgs e)
        {
            WindowScriptCreator scriptCreator = new WindowScriptCreator();
            scriptCreator.FileType = ScenarioFileType.LevelScript;
            if (scriptCreator.ShowDialog() == DialogResult.OK)
            {
                if (!MyInteractionHandler.Instance.CreateScript(scriptCreator.ScriptName, MyInteractionHandler.ScriptType.Mission))
                {
                    MessageBox.Show("Item with the same name already exists.");
                    return;
                }
                AddMissionScript(scriptCreator.ScriptName);
            }
        }

        /// <summary>
        /// Every item is disabled while no scenario is open. New and existing common scripts need
        /// the common group itself to be the clicked node. Objective items need a node whose parent
        /// is the objective group. Delete and rename need a Common or Objective Tag.
        /// </summary>
        private void treeView_ContextMenuOpening(object sender, TreeViewContextMenuOpeningEventArgs e)
        {
            bool enabled = (MyInteractionHandler.Instance.CurrentScenario != null);
            miNewCommonScript.Enabled = enabled && (e.Node != null && e.Node.Name == m_scriptsNode);
            miAddLevelScripts.Enabled = enabled;
            miNewObjectiveScript.Enabled = miAddExistingObjectiveScript.Enabled = enabled && e.Node != null && e.Node.Parent != null && e.Node.Parent.Name == m_objectiveScriptsNode;
            miNewMission.Enabled = enabled;
            miAddExistingCommonScript.Enabled = enabled && e.Node != null  && e.Node.Name == m_scriptsNode;
            miDeleteScript.Enabled = miRenameScript.Enabled = enabled && e.Node != null && e.Node.Tag != null && ((MyInteractionHandler.ScriptType)e.Node.Tag == MyInteractionHandler.ScriptType.Common || (MyInteractionHandler.ScriptType)e.Node.Tag == MyInteractionHandler.ScriptType.Objective);
            // miAddLevelScripts and miNewMission both equal enabled, so the menu is cancelled
            // exactly when no scenario is open. For example, with a scenario open, right-clicking
            // any node still shows the menu.
            e.Cancel = !miNewCommonScript.Enabled && !miAddLevelScripts.Enabled && !miNewObjectiveScript.Enabled && !miNewMission.Enabled;
        }

        /// <summary>
        /// Only passes the dialog's values to CreateMission; nothing is added to the tree here.
        /// </summary>
        private void miAddMission_Click(object sender, EventArgs e)
        {
            WindowNewMission newMission = new WindowNewMission();
            if (newMission.ShowDialog() == DialogResult.OK)
            {
                MyInteractionHandler.Instance.CreateMission(newMission.MissionName, newMission.WorldFile, newMission.LoadingImage, newMission.LoadingText);
            }
        }

        private void miAddExistingCommonScript_Click(object sender, EventArgs e)
        {
            // The filter is set on each use because this dialog is shared with the objective
            // handler. Multiselect is on, so each chosen file is passed separately.
            openFileDialog.Filter = "Script files (*.vs)|*.vs";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                foreach (var fName in openFileDialog.FileNames)
                {
                    MyInteractionHandler.Instance.AddExistingCommonScript(fName);
                }
            }
        }

        private void miAddExistingObjectiveScript_Click(object sender, EventArgs e)
        {
            openFileDialog.Filter = "Script files (*.vs)|*.vs";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                foreach (var fName in openFileDialog.FileNames)
                {
                    // The mission name comes from the current selection, so it is the same for
                    // every file in one batch.
                    string objectiveName = null;
                    if (treeView.SelectedNode != null)
                    {
                        var parent = treeView.SelectedNode.Parent;
                        if (parent != null && parent.Name == m_objectiveScriptsNode)
                        {
                            objectiveName = treeView.SelectedNode.Name;
                        }
                    }
                    MyInteractionHandler.Instance.AddExistingObjectiveScript(fName, objectiveName);
                }
            }
        }

        private void miDeleteScript_Click(object sender, EventArgs e)
        {
            // The Tag cast assumes a script node. The context menu only enables this item for
            // Common or Objective Tags.
            if (treeView.SelectedNode != null)
            {
                var scriptType = (MyInteractionHandler.ScriptType)treeView.SelectedNode.Tag;
                string scriptName = treeView.SelectedNode.Name;
                var loaded = MyInteractionHandler.Instance.IsScriptLoaded(scriptName);
                // Anything but Yes, including Cancel or closing the box, leaves everything as it
                // was.
                if (RadMessageBox.Show("Are you sure?", "Delete " + scriptName, MessageBoxButtons.YesNoCancel) != DialogResult.Yes)
                    return;

                // If the handler reports the script as not loaded, only the tree node is removed
                // and no file is deleted. A StateMachine node is also removed without touching its
                // file.
                if (loaded)
                {
                    string filePath = MyInteractionHandler.Instance.GetScriptFilePath(scriptName);
                    switch (scriptType)
                    {
                        case MyInteractionHandler.ScriptType.Objective:
                            MyInteractionHandler.Instance.Close(scriptName);
                            File.Delete(filePath);
                            break;
                        case MyInteractionHandler.ScriptType.StateMachine:
                            break;
                        case MyInteractionHandler.ScriptType.Common:
                            // The dependency check runs only after the user has confirmed, and it
                            // aborts before anything is closed or removed.
                            if (MyInteractionHandler.Instance.IsScriptDependency(scriptName))
                            {
                                RadMessageBox.Show("This script is used in other scripts. You can not delete it.", "Error", MessageBoxButtons.OK);
                                return;
                            }
                            MyInteractionHandler.Instance.Close(scriptName);
                            File.Delete(filePath);
                            break;
                    }
                }
                treeView.SelectedNode.Remove();
            }
        }

        private void miRenameScript_Click(object sender, EventArgs e)
        {
            if (treeView.SelectedNode == null)
                return;
            // The dialog uses the script file type for Common scripts and the state-machine type
            // for every other script type.
            var scriptType = (MyInteractionHandler.ScriptType)treeView.SelectedNode.Tag;
            string scriptName = treeView.SelectedNode.Name;
            WindowScriptCreator rename = new WindowScriptCreator { Text = "Rename " + scriptName };
            rename.FileType = scriptType == MyInteractionHandler.ScriptType.Common ? ScenarioFileType.Script : ScenarioFileType.StateMachineScript;
            if (rename.ShowDialog() != DialogResult.OK)
                return;
            // A clash is detected only against scripts the handler has loaded, not against files
            // already on disk.
            if (MyInteractionHandler.Instance.IsScriptLoaded(rename.ScriptName))
            {
                MessageBox.Show("Item with the same name already exists.");
                return;
            }

            // The script is saved under the new name beside its old file, which is removed, and
            // loaded again from there; ScriptLoaded puts it back in the tree.
            string filePath = MyInteractionHandler.Instance.GetScriptFilePath(scriptName);
            // The new file sits in the old file's folder with a ".vs" extension. For example,
            // renaming "dir/a.vs" to "b" gives "dir/b.vs".
            string newFilePath = Path.Combine(Path.GetDirectoryName(filePath), rename.ScriptName + ".vs");
            // Makes the script active so that SaveScript writes it. If saving fails, the method
            // returns with the old file and node untouched.
            MyInteractionHandler.Instance.Switch(scriptName, scriptType);
            if (!MyInteractionHandler.Instance.SaveScript(newFilePath))
                return;
            MyInteractionHandler.Instance.Close(scriptName);
            File.Delete(filePath);
            treeView.SelectedNode.Remove();
            MyInteractionHandler.Instance.Load(newFilePath);
        }

        private void treeView_NodeMouseDown(object sender, RadTreeViewMouseEventArgs e)
        {
            // The test is on the currently selected node rather than e.Node. A drag starts only on
            // a single left press, and the pressed node is passed as Copy data.
            if (treeView.SelectedNode != null && treeView.SelectedNode.Tag != null && (MyInteractionHandler.ScriptType)treeView.SelectedNode.Tag == MyInteractionHandler.ScriptType.Common)
            {
                if(e.OriginalEventArgs.Clicks == 1 && e.OriginalEventArgs.Button == MouseButtons.Left)
                    DoDragDrop(e.Node, DragDropEffects.Copy);
            }
        }

        private void treeView_NodeMouseDoubleClick(object sender, RadTreeViewEventArgs e)
        {
            if (e.Node.Parent != null)
            {
                // Objective scripts count only at two levels below their group, under a mission
                // node. Group nodes and mission nodes are never treated as scripts.
                var isScript = e.Node.Parent.Name == m_missionScriptsNode || e.Node.Parent.Name == m_scriptsNode || (e.Node.Parent.Parent != null && e.Node.Parent.Parent.Name == m_objectiveScriptsNode) || e.Node.Parent.Name == m_stateMachinesNode;
                if (isScript)
                {
                    // The node's Text is compared with the active name. For script nodes, Text and
                    // Name are both set to the script name. Focus is skipped when the node is
                    // already active.
                    if (MyInteractionHandler.Instance.ActiveScriptName != e.Node.Text)
                        MyInteractionHandler.Instance.Focus(e.Node.Text);
                    // The event fires on every double-click on a script, even when it was already
                    // active, and carries the handler's active name.
                    if (CurrentScriptChanged != null)
                        CurrentScriptChanged(MyInteractionHandler.Instance.ActiveScriptName);
                }
            }

        }
    }
}
