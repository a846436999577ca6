/*
 * Builds the Toolbox tree once, in the constructor, and tags each leaf with what a drop should
 * create: a ScriptNodeData for plain and logic gate nodes, a FieldInfo for events and a MethodInfo
 * for functions. Group nodes hold a node Type or null in Tag, and for events the parent group's
 * Type tells whether a plain or a key event node is made. Dragging any item starts a copy drag
 * that carries the RadTreeNode itself, so the script editor reads both tags from it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.Game.VisualScripting;
using VisualScriptingPlugin.Nodes;

namespace VisualScriptingPlugin
{
    /// <summary>
    /// What a Toolbox entry creates when dropped on a script: a node of this type (a logic gate
    /// with this operation).
    /// </summary>
    public class ScriptNodeData
    {
        public Type ScriptNodeInteractionType { get; set; }
        /// <summary>
        /// Used only when ScriptNodeInteractionType is the logic gate type; other entries leave it
        /// at the enum's default value.
        /// </summary>
        public MyObjectBuilder_LogicGateScriptNode.LogicOperation LogicGateOperation { get; set; }
    }

    /// <summary>
    /// The Toolbox: node kinds, the logic providers' events and functions, dragged onto a script
    /// editor. An event's group node carries the node type its events make.
    /// </summary>
    public class WindowEventPicker : RadForm
    {
        private readonly RadTreeView m_treeView = new RadTreeView { Dock = DockStyle.Fill };

        public RadTreeView TreeView => m_treeView;

        public WindowEventPicker()
        {
            Text = "Toolbox";
            Controls.Add(m_treeView);
            // The drag data is the tree node itself, not its Tag, so the drop target can reach the
            // node's parent group.
            m_treeView.ItemDrag += (sender, e) => DoDragDrop(e.Item, DragDropEffects.Copy);

            var nodes = AddGroup("Nodes", null);
            foreach (var kind in new[]
            {
                Tuple.Create("Variable", typeof(MyScriptNodeVariableInteraction)), Tuple.Create("Constant", typeof(MyScriptNodeConstantInteraction)),
                Tuple.Create("Getter", typeof(MyScriptNodeGetterInteraction)), Tuple.Create("Setter", typeof(MyScriptNodeSetterInteraction)),
                Tuple.Create("Arithmetic", typeof(MyScriptNodeArithmeticInteraction)), Tuple.Create("Branch", typeof(MyScriptNodeBranchingInteraction)),
                Tuple.Create("Switch", typeof(MyScriptNodeSwitchInteraction)), Tuple.Create("For Loop", typeof(MyScriptNodeForLoopInteraction)),
                Tuple.Create("Sequence", typeof(MyScriptNodeSequenceInteraction)), Tuple.Create("New List", typeof(MyScriptNodeNewListInteraction)),
                Tuple.Create("Output", typeof(MyScriptNodeOutputInteraction)), Tuple.Create("Script", typeof(MyScriptNodeScriptInteraction)),
                Tuple.Create("Comment", typeof(MyScriptNodeCommentInteraction)), Tuple.Create("Localization", typeof(MyScriptNodeLocalizationInteraction)),
            })
                nodes.Nodes.Add(new RadTreeNode(kind.Item1) { Tag = new ScriptNodeData { ScriptNodeInteractionType = kind.Item2 } });
            // GetValues returns one entry for each named member, so names sharing a value would
            // repeat; Distinct keeps one, and its label is the upper-case name that ToString
            // gives.
            foreach (var operation in Enum.GetValues(typeof(MyObjectBuilder_LogicGateScriptNode.LogicOperation)).Cast<MyObjectBuilder_LogicGateScriptNode.LogicOperation>().Distinct())
                nodes.Nodes.Add(new RadTreeNode(operation.ToString().ToUpper()) { Tag = new ScriptNodeData { ScriptNodeInteractionType = typeof(MyScriptNodeLogicGateInteraction), LogicGateOperation = operation } });

            var events = AddGroup("Events", typeof(MyScriptNodeEventInteraction));
            var keyEvents = AddGroup("Key Events", typeof(MyScriptNodeKeyEventInteraction));
            foreach (var field in MyVisualScriptingProxy.GetEvents().OrderBy(field => field.Name))
            {
                // Each event's field type has to carry VisualScriptingEvent; an event goes under
                // Key Events if any of its IsKey flags is true, and otherwise under Events.
                bool keyed = field.FieldType.GetCustomAttribute<VisualScriptingEvent>().IsKey.Contains(true);
                (keyed ? keyEvents : events).Nodes.Add(new RadTreeNode(field.Name) { Tag = field });
            }

            var functions = AddGroup("Functions", null);
            foreach (var method in MyVisualScriptingProxy.GetMethods().OrderBy(method => method.Name))
            {
                // Methods that report no group are collected under "Other".
                string groupName = MyVisualScriptingProxy.MethodGroup(method) ?? "Other";
                // The indexer finds an existing child group by name, and a new group is made the
                // first time a name appears; because methods are sorted by name, groups appear in
                // the order of their first method.
                var group = functions.Nodes[groupName] ?? AddGroup(groupName, null, functions);
                group.Nodes.Add(new RadTreeNode(method.Name) { Tag = method });
            }
        }

        /// <summary>
        /// Tag holds the node type for the group's children, or null; with no parent the group goes
        /// at the top level of the tree.
        /// </summary>
        private RadTreeNode AddGroup(string name, Type nodeType, RadTreeNode parent = null)
        {
            var group = new RadTreeNode(name) { Tag = nodeType };
            if (parent == null)
                m_treeView.Nodes.Add(group);
            else
                parent.Nodes.Add(group);
            return group;
        }
    }
}
