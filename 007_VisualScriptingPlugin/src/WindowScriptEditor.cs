/*
 * Hosts an editable node graph for one visual script and turns mouse, keyboard, context-menu and
 * drag-and-drop input into nodes that MyVisualNodeFactory builds and MyInteractionHandler.Instance
 * registers. The graph control's events pass through this form first: ConnectionAdding accepts or
 * rejects each link by endpoint types, and the Added and Removed handlers forward the change to
 * the node interactions. The mouse fields carry state from MouseDown through MouseMove to MouseUp
 * and MouseClick. A drag that starts on an output connector and is released on empty canvas opens
 * a function picker and wires the new node to the dragged item. IsDirty is set by edits and
 * recomputed from the result of Save.
 */
#region Using directives

using Graph;
using Graph.Compatibility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VRageMath;
using Logger = VRageEditor.Managers.Logger;
using VRage.Game.ObjectBuilders.VisualScripting;
using System.Reflection;
using System.Runtime.CompilerServices;
using Telerik.WinControls.UI.Docking;
using Telerik.WinControls.UI;
using VisualScriptingPlugin.Nodes;
using VisualScriptingPlugin.Utils;
using VRage;
using VRage.Utils;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.VisualScripting;

#endregion

namespace VisualScriptingPlugin
{
    public class WindowScriptEditor : RadForm, IGraphOwner, ISavableForm
    {
        public event Action<string> CurrentScriptChanged;

        /// <summary>
        /// When true, NodeRemoving, NodeRemoved and ConnectionRemoved return at once. Graph changes
        /// then neither cancel protected nodes, remove interactions from the handler, notify
        /// interactions of disconnection nor mark the script dirty. The constructor starts it as
        /// false.
        /// </summary>
        public bool SudoInteractionRemoval
        {
            get;
            set;
        }

        public GraphControl GraphControl => graphControl_workspace;
        public string ScriptName { get; private set; }

        /// <summary>
        /// Node additions, removals and accepted connections set this to true. Save sets it to the
        /// negation of the save result, so it clears only when saving succeeds.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// Distance in control pixels the pointer must move while a button is held before the
        /// gesture counts as a drag. For example, a press at (100,100) and a move to (103,104)
        /// gives a length of exactly 5, which is not greater than 5, so it is still a click. A move
        /// to (104,104) gives about 5.66 and counts as a drag.
        /// </summary>
        private static readonly float MIN_CONSIDERED_DRAGG_DISTANCE = 5;

        /// <summary>
        /// Output type of the connector the current drag started from. It is null when no output
        /// drag is in progress. MouseUp uses it to restrict the function picker, and any key
        /// pressed without modifiers also clears it.
        /// </summary>
        private Type m_dragType;
        /// <summary>
        /// ConnectionAdded sets this when the drag ends on a compatible connector, so MouseUp does
        /// not also open the picker. MouseUp resets it after every release.
        /// </summary>
        private bool m_connectionAdded;
        /// <summary>
        /// Item whose output connector began the drag. It becomes the source of the connections
        /// MouseUp creates automatically.
        /// </summary>
        private NodeItem m_dragItem;
        /// <summary>
        /// Set once a held-button move passes the drag threshold. The next MouseClick clears it
        /// instead of opening the context menu, so only one click is swallowed per drag.
        /// </summary>
        private bool m_draggOccuredCancelRightClick;
        private bool m_mouseDown;
        /// <summary>
        /// Position of the last button press, in graph-control client coordinates.
        /// </summary>
        private Vector2 m_mouseDownPosition;
        /// <summary>
        /// Last right-click position in control coordinates. It is kept after the menu closes
        /// because CreateNodeAtToolStripLocation places menu-created nodes here.
        /// </summary>
        private Point m_rightClickMousePosition;

        public WindowScriptEditor(string scriptName)
        {
            // ScriptName is assigned before InitializeComponent, so it is already set if
            // designer-triggered events read it.
            ScriptName = scriptName;
            SudoInteractionRemoval = false;
            InitializeComponent();
        }

        private void Clear()
        {
        }

        #region Event Handlers

        /// <summary>
        /// MouseClick fires after MouseUp, so the drag flag set in MouseMove is still visible here.
        /// A right click without a drag shows the context menu at the pointer. Any click that
        /// follows a drag only resets the flag.
        /// </summary>
        private void graphControl_workspace_MouseClick(object sender, MouseEventArgs e)
        {
            if (!m_draggOccuredCancelRightClick)
            {
                if (e.Button == MouseButtons.Right)
                {
                    m_rightClickMousePosition = new Point(e.X, e.Y);
                    graphRightClickMenu.Show(graphControl_workspace, m_rightClickMousePosition);
                }
            }
            else
            {
                m_draggOccuredCancelRightClick = false;
            }
        }

        private void addVariableNode_Click(object sender, EventArgs e)
        {
            // The sender is the menu item, which lets CreateNodeAtToolStripLocation recognise a
            // menu invocation and use the saved right-click position.
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeVariableInteraction), sender);
        }

        private void graphControl_workspace_NodeAdded(object sender, AcceptNodeEventArgs e)
        {
        }

        private void graphControl_workspace_NodeRemoved(object sender, NodeEventArgs e)
        {
            // The Ctrl+Shift+Alt+C shortcut disables the control before CloseAll, so nodes removed
            // while closing the script skip interaction removal and do not mark it dirty.
            if (!graphControl_workspace.Enabled)
                return;

            if (SudoInteractionRemoval)
                return;

            // Graph nodes without a script interaction tag are not tracked by the handler and are
            // ignored.
            MyScriptNodeInteraction interaction = e.Node.Tag as MyScriptNodeInteraction;
            if (interaction == null)
                return;

            MyInteractionHandler.Instance.RemoveInteraction(interaction);
            IsDirty = true;
        }

        private void addFunctionNode_Click(object sender, EventArgs e)
        {
            // The picker is a shared instance from VisualScriptingTools. A null RestrainType
            // leaves the method list unfiltered.
            WindowFunctionPicker dialog = VisualScriptingTools.FunctionPicker;
            dialog.RestrainType = null;
            // The lambda captures sender so the node is created only when the user confirms a
            // method, at the right-click position saved when the menu opened.
            dialog.Picked += () =>
            {
                CreateNodeAtToolStripLocation(typeof(MyScriptNodeFunctionInteraction), sender, dialog.MethodInfo);
            };
            dialog.Location = Cursor.Position;
            dialog.Show(this);
        }

        /// <summary>
        /// Depth-first walk that follows outgoing connections from the connection's target and
        /// reports true if it reaches the source node. For example, with A→B already linked, adding
        /// B→A has From=B and To=A. A's output A→B has To=B, which equals the initial node, so it
        /// returns true. A self-link returns true immediately. The walk keeps no visited set, so it
        /// ends only while the reachable graph is acyclic, which this check keeps true for links
        /// made in the editor.
        /// </summary>
        private bool IsCreatingCycle(NodeConnection connection, Node initialNode = null)
        {
            if (initialNode == null)
                initialNode = connection.From.Node;

            if (connection.To.Node == initialNode)
                return true;

            foreach (NodeItem item in connection.To.Node.Items)
            {
                foreach (var cur_conn in item.Output.Connectors)
                {
                    if (IsCreatingCycle(cur_conn, initialNode))
                        return true;
                }
            }

            return false;
        }

        private void graphControl_workspace_ConnectionAdding(object sender, AcceptNodeConnectionEventArgs e)
        {
            // An input connector may hold only one connection. A second link into an occupied
            // input is rejected.
            if (e.Connection.To.HasConnection)
                e.Cancel = true;

            // Tags are read before any type checks because every later rule depends on the kind of
            // interaction at each end.
            var fromInteraction = e.Connection.From.Node.Tag as MyScriptNodeInteraction;
            var toInteraction = e.Connection.To.Node.Tag as MyScriptNodeInteraction;

            if (IsCreatingCycle(e.Connection))
            {
                e.Cancel = true;
            }

            //Sequence flow item must be source of a connection
            if (fromInteraction.GetSequenceFlowItem() != null && e.Connection.From.Item == fromInteraction.GetSequenceFlowItem() &&                     //must be sequence flow item and not already connected...
                e.Connection.From.Item.Output.HasConnection)
            {
                // A sequence-flow output that is already wired cannot start a second connection.
                // The method returns early, so no type rules are applied.
                e.Cancel = true;
                return;
            }

            // Each interaction maps its own connector to a CLR type. A null input type means the
            // input is untyped and is handled specially below.
            Type fromType = fromInteraction.GetOutputType(e.Connection.From);
            Type toType = toInteraction.GetInputType(e.Connection.To);
            // Constants are checked against a fixed set of types instead of the general
            // assignability test, and the method always returns inside this branch. An untyped
            // target accepts a constant.
            if (fromInteraction is MyScriptNodeConstantInteraction)
            {
                if (toType != null)
                {
                    // Ref parameters accept the same set as by-value inputs except long. For
                    // example, a constant into a long parameter is accepted, but the same constant
                    // into a ref long is cancelled. Any enum, by ref or not, is accepted.
                    if (toType.IsByRef)
                    {
                        if (toType != typeof(float).MakeByRefType() &&
                            toType != typeof(int).MakeByRefType() &&
                            toType != typeof(string).MakeByRefType() &&
                            toType != typeof(bool).MakeByRefType() &&
                            toType != typeof(VRageMath.Color).MakeByRefType() &&
                            toType != typeof(Vector3D).MakeByRefType() &&
                            !toType.IsEnum)
                            e.Cancel = true;
                    }
                    else
                    {
                        if (toType != typeof(float) &&
                            toType != typeof(int) &&
                            toType != typeof(string) &&
                            toType != typeof(bool) &&
                            toType != typeof(VRageMath.Color) &&
                            toType != typeof(Vector3D) &&
                            toType != typeof(long) &&
                            !toType.IsEnum)
                            e.Cancel = true;
                    }
                }
                // e.Cancel is only ever set to true in this method, so a rejection found earlier
                // still holds, and only accepted links mark the script dirty.
                IsDirty |= !e.Cancel;
                return;
            }

            if (toInteraction is MyScriptNodeSwitchInteraction)
            {
                // When the switch input has no declared type, the feeding output must be a string,
                // an int or an enum. With a typed input the switch accepts the link here without
                // an assignability check.
                if (toType == null && fromType != typeof(string) && fromType != typeof(int) && !fromType.IsEnum)
                    e.Cancel = true;
                IsDirty |= !e.Cancel;
                return;
            }

            // Arithmetic inputs take any non-void value when untyped, and any string source is
            // accepted. Typed, non-string cases fall through to the general assignability rule
            // below.
            if (toInteraction is MyScriptNodeArithmeticInteraction)
            {
                if (fromType == typeof(void))
                {
                    e.Cancel = true;    //make it impossible to connect void to arithmetic
                    return;
                }

                if (toType == null || fromType == typeof(string))
                {
                    IsDirty |= !e.Cancel;
                    return;
                }
            }

            // General rule: the source type must be assignable to the target type, as decided by
            // MyInteractionHandler.IsAssignable (target type first, source second).
            if (!MyInteractionHandler.IsAssignable(toType, fromType))
                e.Cancel = true;

            // A void (execution-flow) output that already has a connection cannot gain another, so
            // each flow output drives at most one successor.
            if (fromType == typeof(void) && e.Connection.From.HasConnection)
                e.Cancel = true;
            IsDirty |= !e.Cancel;
        }

        /// <summary>
        /// Runs after the link is accepted. Both endpoint interactions are told, flow links are
        /// recoloured, and m_connectionAdded is set so the MouseUp that ends this drag does not
        /// open the function picker.
        /// </summary>
        private void graphControl_workspace_ConnectionAdded(object sender, AcceptNodeConnectionEventArgs e)
        {
            MyScriptNodeInteraction fromNode = e.Connection.From.Node.Tag as MyScriptNodeInteraction;
            MyScriptNodeInteraction toNode = e.Connection.To.Node.Tag as MyScriptNodeInteraction;

            if (fromNode != null)
                fromNode.OnNodeConnected(e.Connection);

            if (toNode != null)
                toNode.OnNodeConnected(e.Connection);

            NodeItem flowItem = toNode.GetSequenceFlowItem();
            //Check its a flow item connection and change color so its clear

            if (e.Connection.To == null || e.Connection.From == null)
                return;

            // Links entering a node's sequence-flow item are drawn white so execution flow stands
            // out from data links.
            if (flowItem != null && flowItem == e.Connection.To.Item)
            {
                e.Connection.UseCustomColor = true;
                e.Connection.CustomColor = System.Drawing.Color.White;
            }
            m_connectionAdded = true;
        }

        private void addArithmeticNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeArithmeticInteraction), sender);
        }

        private void graphControl_workspace_ConnectionRemoving(object sender, AcceptNodeConnectionEventArgs e)
        {
        }

        /// <summary>
        /// Notifies both endpoint interactions that the link has gone, then marks the script dirty.
        /// </summary>
        private void graphControl_workspace_ConnectionRemoved(object sender, NodeConnectionEventArgs e)
        {
            if (SudoInteractionRemoval)
                return;

            MyScriptNodeInteraction fromNode = e.From.Node.Tag as MyScriptNodeInteraction;
            MyScriptNodeInteraction toNode = e.To.Node.Tag as MyScriptNodeInteraction;

            // From and To are restored on the connection before the callbacks so
            // OnNodeDisconnected can inspect both endpoints. They are cleared again afterwards so
            // the removed connection does not keep pointing at connectors.
            e.Connection.From = e.From;
            e.Connection.To = e.To;

            if (fromNode != null)
                fromNode.OnNodeDisconnected(e.Connection);

            if (toNode != null)
                toNode.OnNodeDisconnected(e.Connection);

            e.Connection.From = null;
            e.Connection.To = null;
            IsDirty = true;
        }

        private void addBranchingNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeBranchingInteraction), sender);
        }

        /// <summary>
        /// MouseMove also fires with no button held, so every test is gated by m_mouseDown.
        /// </summary>
        private void graphControl_workspace_MouseMove(object sender, MouseEventArgs e)
        {
            float dist = (new Vector2(e.X, e.Y) - m_mouseDownPosition).Length();
            if (m_mouseDown && dist > MIN_CONSIDERED_DRAGG_DISTANCE)
            {
                m_draggOccuredCancelRightClick = true;
            }

            // The drag source is captured only once per press, because m_dragType must still be
            // null. Only an output connector gives a type and an item. Dragging a node, an input
            // or the canvas leaves both null.
            if (m_mouseDown && m_dragType == null && graphControl_workspace.DragElement != null)
            {
                if (graphControl_workspace.DragElement.ElementType == ElementType.Output)
                {
                    var output = graphControl_workspace.DragElement as NodeOutputConnector;
                    MyScriptNodeInteraction interaction = output.Node.Tag as MyScriptNodeInteraction;
                    m_dragType = interaction.GetOutputType(output);
                    m_dragItem = output.Item;
                }
                else
                {
                    m_dragType = null;
                    m_dragItem = null;
                }
            }
        }

        /// <summary>
        /// The press position is recorded for every button, so right-drags also count toward the
        /// drag threshold that suppresses the context menu.
        /// </summary>
        private void graphControl_workspace_MouseDown(object sender, MouseEventArgs e)
        {
            m_mouseDown = true;
            m_mouseDownPosition.X = e.X;
            m_mouseDownPosition.Y = e.Y;
        }

        private void graphControl_workspace_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a left release that ends an output drag without forming a connection opens the
            // picker. The drop point is converted to graph coordinates now, before the user
            // chooses a method.
            if (e.Button == MouseButtons.Left)
            {
                if (!m_connectionAdded && m_dragType != null)
                {
                    PointF position = graphControl_workspace.UnprojectPoint(e.Location);

                    WindowFunctionPicker dialog = VisualScriptingTools.FunctionPicker;
                    dialog.RestrainType = m_dragType;

                    // The fields are copied because the reset at the end of this method runs
                    // before the user picks a method, and the Picked callback would otherwise see
                    // null.
                    Type storedDragType = m_dragType;
                    NodeItem storedDragItem = m_dragItem;
                    dialog.Location = Cursor.Position;

                    dialog.Picked += () =>
                    {
                        MyScriptNodeFunctionInteraction interaction = MyVisualNodeFactory.CreateNode(typeof(MyScriptNodeFunctionInteraction), position, graphControl_workspace, dialog.MethodInfo) as MyScriptNodeFunctionInteraction;
                        if (interaction != null)
                        {
                            MyInteractionHandler.Instance.AddInteraction(interaction);
                            // A void drag type means the drag began on an execution-flow output,
                            // so the new node's sequence-flow item is the target.
                            if (storedDragType == typeof(void))
                            {
                                NodeItem flowItem = interaction.GetSequenceFlowItem();
                                if (flowItem != null)
                                    graphControl_workspace.Connect(storedDragItem, flowItem);
                            }
                            else
                            {
                                // The dragged value becomes the call target if the method is an
                                // instance method whose declaring type accepts it, or an extension
                                // method whose first parameter accepts it.
                                if ((!interaction.MethodInfo.IsStatic && interaction.MethodInfo.DeclaringType.IsAssignableFrom(storedDragType)) ||
                                    interaction.MethodInfo.IsDefined(typeof(ExtensionAttribute), false) && interaction.MethodInfo.GetParameters()[0].ParameterType.IsAssignableFrom(storedDragType))
                                {
                                    NodeItem instanceItem = interaction.InstanceItem.ParentItem;

                                    graphControl_workspace.Connect(storedDragItem, instanceItem);
                                }

                                // The dragged value is also wired to the first parameter whose
                                // type accepts it, found by name through GetItemFromParamName. If
                                // no parameter matches, nothing more is connected.
                                var param = interaction.MethodInfo.GetParameters().FirstOrDefault((ParameterInfo p) => p.ParameterType.IsAssignableFrom(storedDragType));
                                if (param != null)
                                {
                                    NodeItem paramItem = interaction.GetItemFromParamName(param.Name);
                                    if (paramItem != null)
                                        graphControl_workspace.Connect(storedDragItem, paramItem);
                                }
                            }
                            // The new node and its connections are committed to the handler's
                            // visuals once all connections are made.
                            MyInteractionHandler.Instance.CommitVisuals();
                        }
                    };

                    dialog.Show(this);
                }
            }

            // All per-gesture state is cleared on every button release, whatever the button, so
            // the next press starts fresh.
            m_dragType = null;
            m_dragItem = null;
            m_mouseDown = false;
            m_connectionAdded = false;
        }

        private void addEventNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeEventInteraction), sender);
        }

        #endregion Event Handlers

        private void addVariableSetterNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeSetterInteraction), sender);
        }

        /// <summary>
        /// Cursor.Position is in screen coordinates. PointToClient converts it to form coordinates,
        /// which match the graph control's because the control is docked to fill the form at (0,0).
        /// The result is not registered with the handler; callers do that.
        /// </summary>
        private MyScriptNodeInteraction CreateNodeAtCursorPosition(Type nodeType, params object[] args)
        {
            Point mousePosition = PointToClient(Cursor.Position);
            PointF gridMousePosition = graphControl_workspace.UnprojectPoint(mousePosition);
            return MyVisualNodeFactory.CreateNode(nodeType, gridMousePosition, graphControl_workspace, args);
        }

        /// <summary>
        /// Nodes are created only when the sender is a menu item, at the saved right-click point.
        /// Any other sender does nothing. A null from the factory is logged as critical and leaves
        /// IsDirty unchanged.
        /// </summary>
        private void CreateNodeAtToolStripLocation(Type nodeType, object toolStrip, params object[] args)
        {
            if (toolStrip is RadMenuItem)
            {
                PointF position = graphControl_workspace.UnprojectPoint(m_rightClickMousePosition);
                MyScriptNodeInteraction interaction = MyVisualNodeFactory.CreateNode(nodeType, position, graphControl_workspace, args);
                if (interaction != null)
                {
                    MyInteractionHandler.Instance.AddInteraction(interaction);
                    IsDirty = true;
                }
                else
                    VisualScriptingTools.Log.AddLog("Failed to create node of type: " + nodeType.Name, Logger.LogSeverity.Critical);
            }
        }

        /// <summary>
        /// The graph library's static default arrow style is reset on every paint, so the editor
        /// always draws plain arrows whatever other code sets.
        /// </summary>
        private void graphControl_workspace_Paint(object sender, PaintEventArgs e)
        {
            GraphRenderer.DefaultStyle.Arrow.StraightLinesFromCenter = false;
            GraphRenderer.DefaultStyle.Arrow.FancyShortArrows = false;
            GraphRenderer.DefaultStyle.Arrow.WidenAtEnd = false;
        }

        private void AddTriggerNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeTriggerInteraction), sender);
        }

        private void addCastNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeCastInteraction), sender);
        }

        private void addInputNode_Click(object sender, EventArgs e)
        {
            // Input nodes are refused for any script type other than Common, and at most one may
            // exist per script.
            if (MyInteractionHandler.Instance.ActiveScriptType != MyInteractionHandler.ScriptType.Common)
            {
                VisualScriptingTools.Log.AddLog("Input nodes are allowed for Normal scripts only.", Logger.LogSeverity.Warning);
                return;
            }

            if (MyInteractionHandler.Instance.HasInput)
            {
                VisualScriptingTools.Log.AddLog("Script already contains an input node.", Logger.LogSeverity.Warning);
                return;
            }

            CreateNodeAtToolStripLocation(typeof(MyScriptNodeInputInteraction), sender);
        }

        private void addOutputNode_Click(object sender, EventArgs e)
        {
            if (MyInteractionHandler.Instance.ActiveScriptType != MyInteractionHandler.ScriptType.Common)
            {
                VisualScriptingTools.Log.AddLog("Output nodes are allowed for common scripts only.", Logger.LogSeverity.Warning);
                return;
            }

            // If the script already has an output node, a copy of it with a fresh id is placed 10
            // units right and down instead of a blank one. For example, an output at (200,50)
            // yields a copy at (210,60).
            if (MyInteractionHandler.Instance.Output != null)
            {
                MyObjectBuilder_ScriptNode builder = MyInteractionHandler.Instance.Output.GetObjectBuilderCopy(MyVisualNodeFactory.AllocateId(), null);

                builder.Position.X += 10;
                builder.Position.Y += 10;
                MyScriptNodeInteraction interaction = MyVisualNodeFactory.CreateNode(builder);
                interaction.InitVisuals(graphControl_workspace);
                MyInteractionHandler.Instance.AddInteraction(interaction);
            }
            else
                CreateNodeAtToolStripLocation(typeof(MyScriptNodeOutputInteraction), sender);
        }

        private void addScriptNode_Click(object sender, EventArgs e)
        {
            AddScriptNode(sender);
        }

        /// <summary>
        /// Opens a modal list of loaded script names at the cursor. It proceeds only if the dialog
        /// returns OK or Yes and an entry is selected. SelectedIndex -1 aborts.
        /// </summary>
        private void AddScriptNode(object sender)
        {
            SelectionForm dialog = new SelectionForm();
            dialog.Text = "Script selection";
            dialog.Items = MyInteractionHandler.Instance.LoadedScriptNames;
            dialog.StartPosition = FormStartPosition.Manual;
            dialog.Location = Cursor.Position;
            DialogResult result = dialog.ShowDialog();
            if (result != DialogResult.OK && result != DialogResult.Yes || dialog.SelectedIndex == -1)
                return;

            // The chosen name is passed to the factory as the node's construction argument.
            string scriptName = dialog.Items[dialog.SelectedIndex];

            CreateNodeAtToolStripLocation(typeof(MyScriptNodeScriptInteraction), sender, scriptName);
        }

        private void addVariableGetterNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeGetterInteraction), sender);
        }

        private void addConstantNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeConstantInteraction), sender);
        }

        private void addKeyEventNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeKeyEventInteraction), sender);
        }

        private void AddForLoopNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeForLoopInteraction), sender);
        }

        private void addSequenceNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeSequenceInteraction), sender);
        }

        private void addLocalizationNode_Click(object sender, EventArgs e)
        {
            // The resource id and context chosen in the modal dialog become the localization
            // node's arguments. Cancelling creates nothing.
            LocalizationNodeCreationDialog form = new LocalizationNodeCreationDialog();
            if (form.ShowDialog() == DialogResult.OK)
                CreateNodeAtToolStripLocation(typeof(MyScriptNodeLocalizationInteraction), sender, form.Id.ResourceId, form.SelectedContext);
        }

        private void addNewListNode_Click(object sender, EventArgs e)
        {
            // The dialog's items are built from this array in the same order, so SelectedIndex
            // maps directly back to a type. Index 0 (float) is preselected.
            Type[] types = new Type[] { typeof(float), typeof(int), typeof(string), typeof(MyEntity) };
            SelectionForm dialog = new SelectionForm();
            dialog.Items = types.Select((type) => MyVisualScriptingProxy.ReadableName(type)).ToArray();
            dialog.SelectedIndex = 0;
            dialog.Text = "Select List type";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                CreateNodeAtToolStripLocation(typeof(MyScriptNodeNewListInteraction), sender, types[dialog.SelectedIndex]);
            }
        }

        private void addSwitchNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeSwitchInteraction), sender);
        }

        private void addAnd_Click(object sender, EventArgs e)
        {
            // All six logic-gate entries create the same node type and differ only in the
            // operation passed to the factory.
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeLogicGateInteraction), sender, MyObjectBuilder_LogicGateScriptNode.LogicOperation.And);
        }

        private void addOr_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeLogicGateInteraction), sender, MyObjectBuilder_LogicGateScriptNode.LogicOperation.Or);
        }

        private void addNot_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeLogicGateInteraction), sender, MyObjectBuilder_LogicGateScriptNode.LogicOperation.Not);
        }

        private void addXor_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeLogicGateInteraction), sender, MyObjectBuilder_LogicGateScriptNode.LogicOperation.Xor);
        }

        private void addNand_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeLogicGateInteraction), sender, MyObjectBuilder_LogicGateScriptNode.LogicOperation.Nand);
        }

        private void addNor_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeLogicGateInteraction), sender, MyObjectBuilder_LogicGateScriptNode.LogicOperation.Nor);
        }

        private void addCommentNode_Click(object sender, EventArgs e)
        {
            CreateNodeAtToolStripLocation(typeof(MyScriptNodeCommentInteraction), sender);
        }

        private void graphControl_workspace_NodeDoubleClick(object sender, NodeEventArgs e)
        {
            // Double clicks are forwarded to the handler with the graph node, not its interaction.
            MyInteractionHandler.Instance.OnInteractionDoubleClicked(e.Node);
        }

        private void graphControl_workspace_KeyDown(object sender, KeyEventArgs e)
        {
            // The modifier state is mirrored into VisualScriptingTools statics on every key press
            // and release so other parts of the plugin can read it.
            VisualScriptingTools.ControlDown = e.Control;
            VisualScriptingTools.AltDown = e.Alt;
            VisualScriptingTools.ShiftDown = e.Shift;

            if (e.Control)
            {
                if (e.Shift)
                {
                    // Ctrl+Shift+Alt+C disables the graph control first, so NodeRemoved ignores
                    // the removals CloseAll triggers, then clears every loaded script.
                    if (e.Alt && e.KeyCode == Keys.C)
                    {
                        graphControl_workspace.Enabled = false;
                        CloseAll();
                    }
                }
                else if (!e.Alt)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.C:
                            MyInteractionHandler.Instance.CopySelection();
                            break;

                        case Keys.W:
                            // Ctrl+W closes the editor only when the form is hosted in a docking
                            // HostWindow.
                            HostWindow window = Parent as HostWindow;
                            if (window != null)
                                window.Close();
                            break;

                        case Keys.V:
                            Point mousePosition = PointToClient(Cursor.Position);
                            PointF gridMousePosition = graphControl_workspace.UnprojectPoint(mousePosition);
                            MyInteractionHandler.Instance.PasteSelection(new Vector2(gridMousePosition.X, gridMousePosition.Y));
                            break;

                        // Ctrl+D duplicates the selection: it copies, then pastes at the cursor's
                        // graph position.
                        case Keys.D:
                            MyInteractionHandler.Instance.CopySelection();

                            Point mousePos = PointToClient(Cursor.Position);
                            PointF gridMousePos = graphControl_workspace.UnprojectPoint(mousePos);
                            MyInteractionHandler.Instance.PasteSelection(new Vector2(gridMousePos.X, gridMousePos.Y));
                            break;
                    }
                }
            }
            else if (e.Shift)
            {
                if (!e.Alt)
                {
                    switch (e.KeyCode)
                    {
                        case Keys.D:
                            break;

                        case Keys.F:
                            WindowFunctionPicker dialog = VisualScriptingTools.FunctionPicker;
                            dialog.RestrainType = null;

                            dialog.Location = Cursor.Position;
                            dialog.Picked += () =>
                            {
                                // The node position comes from the dialog's location when a method
                                // is picked. It was set to the screen cursor position, so
                                // PointToClient converts it to form coordinates first.
                                PointF pos = graphControl_workspace.UnprojectPoint(PointToClient(dialog.Location));
                                MyScriptNodeInteraction functionNode = MyVisualNodeFactory.CreateNode(typeof(MyScriptNodeFunctionInteraction), pos, graphControl_workspace, dialog.MethodInfo);
                                if (functionNode != null)
                                    MyInteractionHandler.Instance.AddInteraction(functionNode);
                            };

                            dialog.Show(this);
                            break;

                        case Keys.A:
                            // The Shift shortcuts create and register nodes at the pointer. Cases
                            // share the interaction local declared in the first case.
                            MyScriptNodeInteraction interaction = CreateNodeAtCursorPosition(typeof(MyScriptNodeArithmeticInteraction));
                            if (interaction != null)
                                MyInteractionHandler.Instance.AddInteraction(interaction);
                            break;

                        case Keys.B:
                            interaction = CreateNodeAtCursorPosition(typeof(MyScriptNodeBranchingInteraction));
                            if (interaction != null)
                                MyInteractionHandler.Instance.AddInteraction(interaction);
                            break;

                        case Keys.C:
                            interaction = CreateNodeAtCursorPosition(typeof(MyScriptNodeConstantInteraction));
                            if (interaction != null)
                                MyInteractionHandler.Instance.AddInteraction(interaction);
                            break;

                        case Keys.E:
                            interaction = CreateNodeAtCursorPosition(typeof(MyScriptNodeSequenceInteraction));
                            if (interaction != null)
                                MyInteractionHandler.Instance.AddInteraction(interaction);
                            break;

                        case Keys.W:
                            interaction = CreateNodeAtCursorPosition(typeof(MyScriptNodeSwitchInteraction));
                            if (interaction != null)
                                MyInteractionHandler.Instance.AddInteraction(interaction);
                            break;
                    }
                }
            }
            else if (!e.Alt)
            {
                // Pressing a key without modifiers abandons a pending output drag, so the next
                // MouseUp will not open the function picker.
                m_dragType = null;
            }
        }

        /// <summary>
        /// Static so it can be called without an editor instance. It clears the interaction handler
        /// and the script explorer window together.
        /// </summary>
        public static void CloseAll()
        {
            MyInteractionHandler.Instance.Clear();
            ((WindowScriptsExplorer)VisualScriptingTools.ScriptExplorerWindow.Content).Clear();
        }

        private void graphControl_workspace_NodeRemoving(object sender, AcceptNodeEventArgs e)
        {
            if (SudoInteractionRemoval)
                return;

            // Input and interface-method nodes cannot be deleted by the user. Setting
            // SudoInteractionRemoval beforehand lets code remove them.
            if (e.Node.Tag is MyScriptNodeInputInteraction || e.Node.Tag is MyScriptNodeInterfaceMethodInteraction)
                e.Cancel = true;
        }

        /// <summary>
        /// Keeps the handler's selection in step with the graph focus. A focused node replaces the
        /// selection with its single interaction, a rubber-band selection replaces it with every
        /// tagged node, and other element types leave it unchanged.
        /// </summary>
        private void graphControl_workspace_FocusChanged(object sender, ElementEventArgs e)
        {
            if (e.Element == null)
                return;

            if (e.Element.ElementType == ElementType.Node)
            {
                Node node = e.Element as Node;
                if (node == null)
                    return;

                MyScriptNodeInteraction interaction = node.Tag as MyScriptNodeInteraction;
                if (interaction != null)
                {
                    MyInteractionHandler.Instance.SelectedInteractions.Clear();
                    MyInteractionHandler.Instance.SelectedInteractions.Add(interaction);
                }
            }
            else if (e.Element.ElementType == ElementType.Selection)
            {
                NodeSelection selection = e.Element as NodeSelection;
                if (selection == null)
                    return;

                MyInteractionHandler.Instance.SelectedInteractions.Clear();
                foreach (Node node in selection.Nodes)
                {
                    MyScriptNodeInteraction interaction = node.Tag as MyScriptNodeInteraction;
                    if (interaction != null)
                    {
                        MyInteractionHandler.Instance.SelectedInteractions.Add(interaction);
                    }
                }
            }
        }

        /// <summary>
        /// Releasing a key refreshes the mirrored modifier flags so they do not stay set.
        /// </summary>
        private void graphControl_workspace_KeyUp(object sender, KeyEventArgs e)
        {
            VisualScriptingTools.ControlDown = e.Control;
            VisualScriptingTools.AltDown = e.Alt;
            VisualScriptingTools.ShiftDown = e.Shift;
        }

        public void Save(bool promptForNewPath = false, string missionName = null)
        {
            // A file dialog is shown only when a new path is requested and no mission name is
            // given. Cancelling it leaves IsDirty unchanged. Otherwise the handler saves under
            // missionName, which may be null.
            if (promptForNewPath && string.IsNullOrEmpty(missionName))
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.DefaultExt = "*.vs";
                dialog.Filter = "Visual Script files (*.vs)|*.vs|All files (*.*)|*.*";
                dialog.InitialDirectory = VRage.FileSystem.MyFileSystem.ContentPath;
                dialog.FileName = MyInteractionHandler.Instance.ActiveScriptName + ".vs";
                if (dialog.ShowDialog() == DialogResult.OK)
                    IsDirty = !MyInteractionHandler.Instance.SaveScript(dialog.FileName);
            }
            else
            {
                IsDirty = !MyInteractionHandler.Instance.Save(missionName);
            }
        }

        /// <summary>
        /// Handles items dragged from a tree. The node's Tag decides what is created, checked in
        /// order, with later matches replacing earlier ones. The drop point arrives in screen
        /// coordinates and is converted to graph coordinates.
        /// </summary>
        private void graphControl_workspace_DragDrop(object sender, DragEventArgs e)
        {
            RadTreeNode dragNode = e.Data.GetData(typeof(RadTreeNode)) as RadTreeNode;

            if (dragNode != null)
            {
                Point clientPosition = PointToClient(new Point(e.X, e.Y));
                PointF gridMousePosition = graphControl_workspace.UnprojectPoint(clientPosition);
                MyScriptNodeInteraction interaction = null;

                FieldInfo fieldInfo = dragNode.Tag as FieldInfo;
                if (fieldInfo != null)
                {
                    // For a dragged field, the node type to build is taken from the parent tree
                    // node's Tag, and the field is passed as the factory argument.
                    Type dataType = dragNode.Parent.Tag as Type;
                    if (dataType != null)
                    {
                        interaction = MyVisualNodeFactory.CreateNode(dataType, gridMousePosition, graphControl_workspace, fieldInfo);
                    }
                }

                MethodInfo methodInfo = dragNode.Tag as MethodInfo;
                if (methodInfo != null)
                {
                    interaction = MyVisualNodeFactory.CreateNode(typeof(MyScriptNodeFunctionInteraction), gridMousePosition, graphControl_workspace, methodInfo);
                }

                ScriptNodeData data = dragNode.Tag as ScriptNodeData;
                if (data != null)
                {
                    interaction = MyInteractionHandler.CreateNode(graphControl_workspace, ref gridMousePosition, data);
                }

                // A tree node tagged with a script type creates a script-reference node, but only
                // if a script with that tree node's name is loaded.
                if(dragNode.Tag != null && dragNode.Tag is MyInteractionHandler.ScriptType && MyInteractionHandler.Instance.IsScriptLoaded(dragNode.Name))
                {
                    interaction = MyVisualNodeFactory.CreateNode(typeof(MyScriptNodeScriptInteraction), gridMousePosition, graphControl_workspace, dragNode.Name);
                }

                if (interaction != null)
                    MyInteractionHandler.Instance.AddInteraction(interaction);
            }
        }

        private void graphControl_workspace_DragEnter(object sender, DragEventArgs e)
        {
            // Every drag entering the canvas is offered as a copy. Unsupported payloads are
            // filtered out in DragDrop.
            e.Effect = DragDropEffects.Copy;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // Visuals are committed to the handler after the form and its components are released.
            MyInteractionHandler.Instance.CommitVisuals();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WindowScriptEditor));
            Graph.Compatibility.AlwaysCompatible alwaysCompatible1 = new Graph.Compatibility.AlwaysCompatible();
            this.menuLabel_Nodes = new Telerik.WinControls.UI.RadMenuHeaderItem();
            this.toolStripSeparator1 = new Telerik.WinControls.UI.RadMenuSeparatorItem();
            this.addVariableNode = new Telerik.WinControls.UI.RadMenuItem();
            this.addArithmeticNode = new Telerik.WinControls.UI.RadMenuItem();
            this.addFunctionNode = new Telerik.WinControls.UI.RadMenuItem();
            this.addBranchingNode = new Telerik.WinControls.UI.RadMenuItem();
            this.graphRightClickMenu = new Telerik.WinControls.UI.RadContextMenu(this.components);
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.addSwitchNode = new Telerik.WinControls.UI.RadMenuItem();
            this.AddForLoopNode = new Telerik.WinControls.UI.RadMenuItem();
            this.addSequenceNode = new Telerik.WinControls.UI.RadMenuItem();
            this.toolStripSeparator3 = new Telerik.WinControls.UI.RadMenuSeparatorItem();
            this.addOutputNode = new Telerik.WinControls.UI.RadMenuItem();
            this.addScriptNode = new Telerik.WinControls.UI.RadMenuItem();
            this.toolStripSeparator2 = new Telerik.WinControls.UI.RadMenuSeparatorItem();
            this.addNewListNode = new Telerik.WinControls.UI.RadMenuItem();
            this.addVariableSetterNode = new Telerik.WinControls.UI.RadMenuItem();
            this.addVariableGetterNode = new Telerik.WinControls.UI.RadMenuItem();
            this.addConstantNode = new Telerik.WinControls.UI.RadMenuItem();
            this.addLogicGate = new Telerik.WinControls.UI.RadMenuItem();
            this.addAnd = new Telerik.WinControls.UI.RadMenuItem();
            this.addOr = new Telerik.WinControls.UI.RadMenuItem();
            this.addNand = new Telerik.WinControls.UI.RadMenuItem();
            this.addNor = new Telerik.WinControls.UI.RadMenuItem();
            this.addXor = new Telerik.WinControls.UI.RadMenuItem();
            this.addNot = new Telerik.WinControls.UI.RadMenuItem();
            this.addCommentNode = new Telerik.WinControls.UI.RadMenuItem();
            this.addLocalizationNode = new Telerik.WinControls.UI.RadMenuItem();
            this.graphControl_workspace = new Graph.GraphControl();
            this.radContextMenuManager = new Telerik.WinControls.UI.RadContextMenuManager();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            //
            // menuLabel_Nodes
            //
            this.menuLabel_Nodes.AccessibleDescription = "Nodes";
            this.menuLabel_Nodes.AccessibleName = "Nodes";
            this.menuLabel_Nodes.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.menuLabel_Nodes.Enabled = false;
            this.menuLabel_Nodes.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.menuLabel_Nodes.Name = "menuLabel_Nodes";
            this.menuLabel_Nodes.Text = "Nodes";
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // addVariableNode
            //
            this.addVariableNode.AccessibleDescription = "Variable";
            this.addVariableNode.AccessibleName = "Variable";
            this.addVariableNode.Image = ((System.Drawing.Image)(resources.GetObject("addVariableNode.Image")));
            this.addVariableNode.ImageIndex = 9;
            this.addVariableNode.Name = "addVariableNode";
            this.addVariableNode.Text = "Variable";
            this.addVariableNode.Click += new System.EventHandler(this.addVariableNode_Click);
            //
            // addArithmeticNode
            //
            this.addArithmeticNode.AccessibleDescription = "Arithmetic";
            this.addArithmeticNode.AccessibleName = "Arithmetic";
            this.addArithmeticNode.Image = ((System.Drawing.Image)(resources.GetObject("addArithmeticNode.Image")));
            this.addArithmeticNode.ImageIndex = 3;
            this.addArithmeticNode.Name = "addArithmeticNode";
            this.addArithmeticNode.Text = "Arithmetic";
            this.addArithmeticNode.Click += new System.EventHandler(this.addArithmeticNode_Click);
            //
            // addFunctionNode
            //
            this.addFunctionNode.AccessibleDescription = "Function";
            this.addFunctionNode.AccessibleName = "Function";
            this.addFunctionNode.Name = "addFunctionNode";
            this.addFunctionNode.Text = "Function";
            this.addFunctionNode.Click += new System.EventHandler(this.addFunctionNode_Click);
            //
            // addBranchingNode
            //
            this.addBranchingNode.AccessibleDescription = "Branching";
            this.addBranchingNode.AccessibleName = "Branching";
            this.addBranchingNode.Image = ((System.Drawing.Image)(resources.GetObject("addBranchingNode.Image")));
            this.addBranchingNode.ImageIndex = 2;
            this.addBranchingNode.Name = "addBranchingNode";
            this.addBranchingNode.Text = "Branch";
            this.addBranchingNode.Click += new System.EventHandler(this.addBranchingNode_Click);
            //
            // graphRightClickMenu
            //
            this.graphRightClickMenu.ImageList = this.imageList;
            this.graphRightClickMenu.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.menuLabel_Nodes,
            this.toolStripSeparator1,
            this.addArithmeticNode,
            this.addSwitchNode,
            this.addBranchingNode,
            this.AddForLoopNode,
            this.addSequenceNode,
            this.addFunctionNode,
            this.toolStripSeparator3,
            this.addOutputNode,
            this.addScriptNode,
            this.toolStripSeparator2,
            this.addVariableNode,
            this.addNewListNode,
            this.addVariableSetterNode,
            this.addVariableGetterNode,
            this.addConstantNode,
            this.addLogicGate,
            this.addCommentNode,
            this.addLocalizationNode});
            //
            // imageList
            //
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "WPFPageFunction_16x.png");
            this.imageList.Images.SetKeyName(1, "Event_orange_16x_exp.png");
            this.imageList.Images.SetKeyName(2, "Branch_16x.png");
            this.imageList.Images.SetKeyName(3, "Calculator_16x.png");
            this.imageList.Images.SetKeyName(4, "BranchRelationship_16x.png");
            this.imageList.Images.SetKeyName(5, "Loop_16x.png");
            this.imageList.Images.SetKeyName(6, "Sequence_16x.png");
            this.imageList.Images.SetKeyName(7, "Output_16x.png");
            this.imageList.Images.SetKeyName(8, "script.png");
            this.imageList.Images.SetKeyName(9, "LocalVariable_16x.png");
            this.imageList.Images.SetKeyName(10, "ListView_16x.png");
            this.imageList.Images.SetKeyName(11, "SetField_16x.png");
            this.imageList.Images.SetKeyName(12, "GetDynamicValueProperties_16x.png");
            this.imageList.Images.SetKeyName(13, "Constant_16x.png");
            this.imageList.Images.SetKeyName(14, "Comment_16x.png");
            this.imageList.Images.SetKeyName(15, "Localize_16x.png");
            //
            // addSwitchNode
            //
            this.addSwitchNode.AccessibleDescription = "Switch";
            this.addSwitchNode.AccessibleName = "Switch";
            this.addSwitchNode.Image = ((System.Drawing.Image)(resources.GetObject("addSwitchNode.Image")));
            this.addSwitchNode.ImageIndex = 4;
            this.addSwitchNode.Name = "addSwitchNode";
            this.addSwitchNode.Text = "Switch";
            this.addSwitchNode.Click += new System.EventHandler(this.addSwitchNode_Click);
            //
            // AddForLoopNode
            //
            this.AddForLoopNode.AccessibleDescription = "For Loop";
            this.AddForLoopNode.AccessibleName = "For Loop";
            this.AddForLoopNode.Image = ((System.Drawing.Image)(resources.GetObject("AddForLoopNode.Image")));
            this.AddForLoopNode.ImageIndex = 5;
            this.AddForLoopNode.Name = "AddForLoopNode";
            this.AddForLoopNode.Text = "For Loop";
            this.AddForLoopNode.Click += new System.EventHandler(this.AddForLoopNode_Click);
            //
            // addSequenceNode
            //
            this.addSequenceNode.AccessibleDescription = "Sequence";
            this.addSequenceNode.AccessibleName = "Sequence";
            this.addSequenceNode.Image = ((System.Drawing.Image)(resources.GetObject("addSequenceNode.Image")));
            this.addSequenceNode.ImageIndex = 6;
            this.addSequenceNode.Name = "addSequenceNode";
            this.addSequenceNode.Text = "Sequence";
            this.addSequenceNode.Click += new System.EventHandler(this.addSequenceNode_Click);
            //
            // toolStripSeparator3
            //
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // addOutputNode
            //
            this.addOutputNode.AccessibleDescription = "Output";
            this.addOutputNode.AccessibleName = "Output";
            this.addOutputNode.Image = ((System.Drawing.Image)(resources.GetObject("addOutputNode.Image")));
            this.addOutputNode.ImageIndex = 7;
            this.addOutputNode.Name = "addOutputNode";
            this.addOutputNode.Text = "Output";
            this.addOutputNode.Click += new System.EventHandler(this.addOutputNode_Click);
            //
            // addScriptNode
            //
            this.addScriptNode.AccessibleDescription = "Script";
            this.addScriptNode.AccessibleName = "Script";
            this.addScriptNode.Image = ((System.Drawing.Image)(resources.GetObject("addScriptNode.Image")));
            this.addScriptNode.ImageIndex = 8;
            this.addScriptNode.Name = "addScriptNode";
            this.addScriptNode.Text = "Script";
            this.addScriptNode.Click += new System.EventHandler(this.addScriptNode_Click);
            //
            // toolStripSeparator2
            //
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // addNewListNode
            //
            this.addNewListNode.AccessibleDescription = "New List";
            this.addNewListNode.AccessibleName = "New List";
            this.addNewListNode.Image = ((System.Drawing.Image)(resources.GetObject("addNewListNode.Image")));
            this.addNewListNode.ImageIndex = 10;
            this.addNewListNode.Name = "addNewListNode";
            this.addNewListNode.Text = "New List";
            this.addNewListNode.Click += new System.EventHandler(this.addNewListNode_Click);
            //
            // addVariableSetterNode
            //
            this.addVariableSetterNode.AccessibleDescription = "Setter";
            this.addVariableSetterNode.AccessibleName = "Setter";
            this.addVariableSetterNode.Image = ((System.Drawing.Image)(resources.GetObject("addVariableSetterNode.Image")));
            this.addVariableSetterNode.ImageIndex = 11;
            this.addVariableSetterNode.Name = "addVariableSetterNode";
            this.addVariableSetterNode.Text = "Setter";
            this.addVariableSetterNode.Click += new System.EventHandler(this.addVariableSetterNode_Click);
            //
            // addVariableGetterNode
            //
            this.addVariableGetterNode.AccessibleDescription = "Getter";
            this.addVariableGetterNode.AccessibleName = "Getter";
            this.addVariableGetterNode.Image = ((System.Drawing.Image)(resources.GetObject("addVariableGetterNode.Image")));
            this.addVariableGetterNode.ImageIndex = 12;
            this.addVariableGetterNode.Name = "addVariableGetterNode";
            this.addVariableGetterNode.Text = "Getter";
            this.addVariableGetterNode.Click += new System.EventHandler(this.addVariableGetterNode_Click);
            //
            // addConstantNode
            //
            this.addConstantNode.AccessibleDescription = "Constant";
            this.addConstantNode.AccessibleName = "Constant";
            this.addConstantNode.Image = ((System.Drawing.Image)(resources.GetObject("addConstantNode.Image")));
            this.addConstantNode.ImageIndex = 13;
            this.addConstantNode.Name = "addConstantNode";
            this.addConstantNode.Text = "Constant";
            this.addConstantNode.Click += new System.EventHandler(this.addConstantNode_Click);
            //
            // addLogicGate
            //
            this.addLogicGate.AccessibleDescription = "Logic Gate";
            this.addLogicGate.AccessibleName = "Logic Gate";
            this.addLogicGate.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.addAnd,
            this.addOr,
            this.addNand,
            this.addNor,
            this.addXor,
            this.addNot});
            this.addLogicGate.Name = "addLogicGate";
            this.addLogicGate.Text = "Logic Gate";
            //
            // addAnd
            //
            this.addAnd.AccessibleDescription = "AND";
            this.addAnd.AccessibleName = "AND";
            this.addAnd.Name = "addAnd";
            this.addAnd.Text = "AND";
            this.addAnd.Click += new System.EventHandler(this.addAnd_Click);
            //
            // addOr
            //
            this.addOr.AccessibleDescription = "OR";
            this.addOr.AccessibleName = "OR";
            this.addOr.Name = "addOr";
            this.addOr.Text = "OR";
            this.addOr.Click += new System.EventHandler(this.addOr_Click);
            //
            // addNand
            //
            this.addNand.AccessibleDescription = "NAND";
            this.addNand.AccessibleName = "NAND";
            this.addNand.Name = "addNand";
            this.addNand.Text = "NAND";
            this.addNand.Click += new System.EventHandler(this.addNand_Click);
            //
            // addNor
            //
            this.addNor.AccessibleDescription = "NOR";
            this.addNor.AccessibleName = "NOR";
            this.addNor.Name = "addNor";
            this.addNor.Text = "NOR";
            this.addNor.Click += new System.EventHandler(this.addNor_Click);
            //
            // addXor
            //
            this.addXor.AccessibleDescription = "XOR";
            this.addXor.AccessibleName = "XOR";
            this.addXor.Name = "addXor";
            this.addXor.Text = "XOR";
            this.addXor.Click += new System.EventHandler(this.addXor_Click);
            //
            // addNot
            //
            this.addNot.AccessibleDescription = "NOT";
            this.addNot.AccessibleName = "NOT";
            this.addNot.Name = "addNot";
            this.addNot.Text = "NOT";
            this.addNot.Click += new System.EventHandler(this.addNot_Click);
            //
            // addCommentNode
            //
            this.addCommentNode.AccessibleDescription = "Comment";
            this.addCommentNode.AccessibleName = "Comment";
            this.addCommentNode.Image = ((System.Drawing.Image)(resources.GetObject("addCommentNode.Image")));
            this.addCommentNode.ImageIndex = 14;
            this.addCommentNode.Name = "addCommentNode";
            this.addCommentNode.Text = "Comment";
            this.addCommentNode.Click += new System.EventHandler(this.addCommentNode_Click);
            //
            // addLocalizationNode
            //
            this.addLocalizationNode.AccessibleDescription = "Localization";
            this.addLocalizationNode.AccessibleName = "Localization";
            this.addLocalizationNode.Image = ((System.Drawing.Image)(resources.GetObject("addLocalizationNode.Image")));
            this.addLocalizationNode.ImageIndex = 15;
            this.addLocalizationNode.Name = "addLocalizationNode";
            this.addLocalizationNode.Text = "Localization";
            this.addLocalizationNode.Click += new System.EventHandler(this.addLocalizationNode_Click);
            //
            // graphControl_workspace
            //
            this.graphControl_workspace.AllowDrop = true;
            this.graphControl_workspace.AllowNodeCollapse = false;
            this.graphControl_workspace.BackColor = System.Drawing.Color.DimGray;
            this.graphControl_workspace.CompatibilityStrategy = alwaysCompatible1;
            this.graphControl_workspace.ConnectorSafeBounds = 0;
            this.graphControl_workspace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphControl_workspace.FocusElement = null;
            this.graphControl_workspace.GridSnapping = false;
            this.graphControl_workspace.HighlightCompatible = true;
            this.graphControl_workspace.LargeGridStep = 0;
            this.graphControl_workspace.LargeStepGridColor = System.Drawing.Color.LightGray;
            this.graphControl_workspace.Location = new System.Drawing.Point(0, 0);
            this.graphControl_workspace.MinimumSize = new System.Drawing.Size(20, 20);
            this.graphControl_workspace.Name = "graphControl_workspace";
            this.graphControl_workspace.SelectionMode = Graph.GraphControl.GraphSelectionMode.Multiple;
            this.graphControl_workspace.ShowLabels = false;
            this.graphControl_workspace.Size = new System.Drawing.Size(1057, 616);
            this.graphControl_workspace.SmallGridStep = 0;
            this.graphControl_workspace.SmallStepGridColor = System.Drawing.Color.Gray;
            this.graphControl_workspace.TabIndex = 0;
            this.graphControl_workspace.Text = "test";
            this.graphControl_workspace.FocusChanged += new System.EventHandler<Graph.ElementEventArgs>(this.graphControl_workspace_FocusChanged);
            this.graphControl_workspace.NodeAdded += new System.EventHandler<Graph.AcceptNodeEventArgs>(this.graphControl_workspace_NodeAdded);
            this.graphControl_workspace.NodeRemoving += new System.EventHandler<Graph.AcceptNodeEventArgs>(this.graphControl_workspace_NodeRemoving);
            this.graphControl_workspace.NodeRemoved += new System.EventHandler<Graph.NodeEventArgs>(this.graphControl_workspace_NodeRemoved);
            this.graphControl_workspace.ConnectionAdding += new System.EventHandler<Graph.AcceptNodeConnectionEventArgs>(this.graphControl_workspace_ConnectionAdding);
            this.graphControl_workspace.ConnectionAdded += new System.EventHandler<Graph.AcceptNodeConnectionEventArgs>(this.graphControl_workspace_ConnectionAdded);
            this.graphControl_workspace.ConnectionRemoving += new System.EventHandler<Graph.AcceptNodeConnectionEventArgs>(this.graphControl_workspace_ConnectionRemoving);
            this.graphControl_workspace.ConnectionRemoved += new System.EventHandler<Graph.NodeConnectionEventArgs>(this.graphControl_workspace_ConnectionRemoved);
            this.graphControl_workspace.NodeDoubleClick += new System.EventHandler<Graph.NodeEventArgs>(this.graphControl_workspace_NodeDoubleClick);
            this.graphControl_workspace.DragDrop += new System.Windows.Forms.DragEventHandler(this.graphControl_workspace_DragDrop);
            this.graphControl_workspace.DragEnter += new System.Windows.Forms.DragEventHandler(this.graphControl_workspace_DragEnter);
            this.graphControl_workspace.Paint += new System.Windows.Forms.PaintEventHandler(this.graphControl_workspace_Paint);
            this.graphControl_workspace.KeyDown += new System.Windows.Forms.KeyEventHandler(this.graphControl_workspace_KeyDown);
            this.graphControl_workspace.KeyUp += new System.Windows.Forms.KeyEventHandler(this.graphControl_workspace_KeyUp);
            this.graphControl_workspace.MouseClick += new System.Windows.Forms.MouseEventHandler(this.graphControl_workspace_MouseClick);
            this.graphControl_workspace.MouseDown += new System.Windows.Forms.MouseEventHandler(this.graphControl_workspace_MouseDown);
            this.graphControl_workspace.MouseMove += new System.Windows.Forms.MouseEventHandler(this.graphControl_workspace_MouseMove);
            this.graphControl_workspace.MouseUp += new System.Windows.Forms.MouseEventHandler(this.graphControl_workspace_MouseUp);
            //
            // WindowScriptEditor
            //
            this.AllowDrop = true;
            this.ClientSize = new System.Drawing.Size(1057, 616);
            this.Controls.Add(this.graphControl_workspace);
            this.Name = "WindowScriptEditor";
            this.RootElement.ApplyShapeToControl = true;
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code

        /// <summary>
        /// Container for designer-created components such as the context menu and image list.
        /// Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private Telerik.WinControls.UI.RadMenuHeaderItem menuLabel_Nodes;
        private Telerik.WinControls.UI.RadMenuSeparatorItem toolStripSeparator1;
        private Telerik.WinControls.UI.RadMenuItem addVariableNode;
        private Telerik.WinControls.UI.RadMenuItem addArithmeticNode;
        private Telerik.WinControls.UI.RadMenuItem addFunctionNode;
        private Telerik.WinControls.UI.RadMenuItem addBranchingNode;
        /// <summary>
        /// Context menu opened in MouseClick on a right click. Its items call the add*_Click
        /// handlers.
        /// </summary>
        private Telerik.WinControls.UI.RadContextMenu graphRightClickMenu;
        private Telerik.WinControls.UI.RadMenuItem addVariableSetterNode;
        private Telerik.WinControls.UI.RadMenuItem addOutputNode;
        private Telerik.WinControls.UI.RadMenuItem addScriptNode;
        /// <summary>
        /// The graph canvas. The designer docks it to fill the form and routes its node,
        /// connection, mouse, key and drag events to this form's handlers.
        /// </summary>
        private Graph.GraphControl graphControl_workspace;
        private Telerik.WinControls.UI.RadMenuItem addVariableGetterNode;
        private Telerik.WinControls.UI.RadMenuSeparatorItem toolStripSeparator2;
        private Telerik.WinControls.UI.RadMenuSeparatorItem toolStripSeparator3;
        private Telerik.WinControls.UI.RadMenuItem addConstantNode;
        private Telerik.WinControls.UI.RadMenuItem addSequenceNode;
        private Telerik.WinControls.UI.RadMenuItem AddForLoopNode;
        private Telerik.WinControls.UI.RadMenuItem addLogicGate;
        private Telerik.WinControls.UI.RadMenuItem addAnd;
        private Telerik.WinControls.UI.RadMenuItem addOr;
        private Telerik.WinControls.UI.RadMenuItem addNot;
        private Telerik.WinControls.UI.RadMenuItem addXor;
        private Telerik.WinControls.UI.RadMenuItem addNand;
        private Telerik.WinControls.UI.RadMenuItem addNor;
        private Telerik.WinControls.UI.RadMenuItem addCommentNode;
        private Telerik.WinControls.UI.RadMenuItem addLocalizationNode;
        private Telerik.WinControls.UI.RadMenuItem addSwitchNode;
        private Telerik.WinControls.UI.RadMenuItem addNewListNode;
        private Telerik.WinControls.UI.RadContextMenuManager radContextMenuManager;
        private System.Windows.Forms.ImageList imageList;
    }
}
