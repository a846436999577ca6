/*
 * Lets the user edit the animation tree of one state, chosen from a list of every state across the
 * controller's state machines. ReloadFromData rebuilds the graph's nodes from the plugin's data
 * layer through an interaction factory. Graph events for node removal, connection changes and node
 * creation then write back into the selected state's AnimationTree object builder, and most of
 * them reload afterwards. The list shows "stateMachine/node" strings, and GetSelectedSMNode parses
 * the current selection back into an object builder, so every data edit depends on a valid list
 * selection. Two flags keep programmatic graph changes from re-entering this loop.
 */
using AnimationControllerPlugin.DataInteraction;
using AnimationControllerPlugin.Utils;
using Graph;
using Graph.Compatibility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VRage.Game.ObjectBuilders;
using VRage.Game;

namespace AnimationControllerPlugin
{
    public partial class WindowAnimationTree : Form
    {
        /// <summary>
        /// Gives access to the data layer, logger, debugging helper and the state machine window;
        /// all controller data is read through it.
        /// </summary>
        private readonly AnimationControllerPlugin m_animationControllerPlugin;
        
        /// <summary>
        /// Set while ReloadFromData removes and creates graph nodes. Without it, NodeRemoved would
        /// delete each node's builder from the data during a reload, and the list's selection
        /// change would start a nested reload.
        /// </summary>
        private bool m_disableCallbacks = false;
        /// <summary>
        /// Set by DeleteSelectedNodes around a batch removal, so each NodeRemoved's reload returns
        /// at once and only one reload runs at the end.
        /// </summary>
        private bool m_disableReloading = false;
        /// <summary>
        /// Pairs each GUI node with its object builder; handlers find entries by reference equality
        /// on NodeInGui. The whole list is replaced on every reload.
        /// </summary>
        private List<MyAnimTreeNodeInteraction> m_interTreeNodes = new List<MyAnimTreeNodeInteraction>(16);

        public MyAnimationControllerDebugging AnimationControllerDebugging { get { return m_animationControllerPlugin.AnimationControllerDebugging; } }

        const string WND_ANIMATION_TREE_DEFAULT_CAPTION = "Animation Tree ({0})";

        public WindowAnimationTree(AnimationControllerPlugin animationControllerPlugin)
        {
            m_animationControllerPlugin = animationControllerPlugin;

            InitializeComponent();
        }

        private void GameWindow_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Turns off the straight-from-center, short fancy and widening arrow options of the
        /// renderer's default style, repeated on each paint.
        /// </summary>
        private void graphControlTree_Paint(object sender, PaintEventArgs e)
        {
            GraphRenderer.DefaultStyle.Arrow.StraightLinesFromCenter = false;
            GraphRenderer.DefaultStyle.Arrow.FancyShortArrows = false;
            GraphRenderer.DefaultStyle.Arrow.WidenAtEnd = false;
        }

        /// <summary>
        /// Returns without changes while reloading is disabled or no controller is loaded;
        /// reloadSMNodeList also rebuilds the state list before the tree is rebuilt.
        /// </summary>
        public void ReloadFromData(bool reloadSMNodeList)
        {
            if (m_disableReloading) return;

            VRage.Game.ObjectBuilders.MyObjectBuilder_AnimationControllerDefinition animationController = m_animationControllerPlugin.DataLayer.Controller;
            if (animationController == null)
                return;

            // Must come before the removals below, because RemoveNode raises NodeRemoving and
            // NodeRemoved, and those handlers would otherwise edit the data.
            m_disableCallbacks = true;

            ReloadControllerName();

            //delete current graphical nodes
            foreach (MyAnimTreeNodeInteraction treeNodeI in m_interTreeNodes)
                graphControlTree.RemoveNode(treeNodeI.NodeInGui);
            // If no state is selected below, the list stays empty and the graph shows nothing.
            m_interTreeNodes.Clear();

            // Runs while callbacks are off, so changing SelectedIndex here does not trigger a
            // nested reload; the selection it leaves is the one read next.
            if (reloadSMNodeList)
                ReloadSMNodeList();

            //create new graphical nodes from scratch
            string ownerStateMachineName;
            // The owner state machine name is passed on so the created nodes know which state they
            // belong to.
            VRage.Game.ObjectBuilders.MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode(out ownerStateMachineName);
            if (smNode != null)
            {
                MyAnimTreeNodeInteractionFactory interFactory = new MyAnimTreeNodeInteractionFactory();
                m_interTreeNodes = interFactory.CreateInteractionNodes(smNode.AnimationTree, graphControlTree, ownerStateMachineName, smNode.Name);
            }

            // Re-enabled before focus is cleared, so later user edits reach the handlers again.
            m_disableCallbacks = false;
            //new nodes can be added to selection, we don't want that

            graphControlTree.FocusElement = null;
        }

        /// <summary>
        /// Lists only nodes whose StateMachineName is null, as "sm/node", sorted. The controller is
        /// not null-checked here; ReloadFromData checks it before calling. The old selection is
        /// restored by position, not by name: with index 3 and a new list of 2 items, index 1 is
        /// chosen; with no previous selection (-1) and a non-empty list, index 0 is chosen.
        /// </summary>
        private void ReloadSMNodeList()
        {
            MyObjectBuilder_AnimationControllerDefinition animationController = m_animationControllerPlugin.DataLayer.Controller;

            int selectedIndex = lstAllStates.SelectedIndex;

            List<string> stateMachineNodeNames = new List<string>(512);
            if (animationController.StateMachines != null)
            {
                foreach (var sm in animationController.StateMachines)
                {
                    if (sm.Nodes != null)
                    {
                        foreach (var node in sm.Nodes)
                        {
                            if (node.StateMachineName == null) //is a State (not and AnimationSubSM)
                                stateMachineNodeNames.Add(sm.Name + "/" + node.Name);
                        }
                    }
                }
            }

            stateMachineNodeNames.Sort();

            lstAllStates.Items.Clear();
            foreach (string smNodeName in stateMachineNodeNames)
                lstAllStates.Items.Add(smNodeName);

            if (selectedIndex >= 0 && selectedIndex < lstAllStates.Items.Count)
            {
                lstAllStates.SelectedIndex = selectedIndex;
            }
            else if(lstAllStates.Items.Count > 0)
            {
                if (selectedIndex < 0)
                    lstAllStates.SelectedIndex = 0;
                else if (selectedIndex >= lstAllStates.Items.Count)
                    lstAllStates.SelectedIndex = lstAllStates.Items.Count - 1;
            }
        }

        /// <summary>
        /// Splits the selected text on '/' without empty parts and needs exactly two pieces, e.g.
        /// "Walk/Idle" gives machine "Walk" and node "Idle". The first machine with that name is
        /// used; ownerStateMachineName stays null unless the machine is found. Returns null when
        /// nothing is selected, no controller is loaded or no name matches.
        /// </summary>
        MyObjectBuilder_AnimationSMNode GetSelectedSMNode(out string ownerStateMachineName)
        {
            ownerStateMachineName = null;

            MyObjectBuilder_AnimationControllerDefinition animationController = m_animationControllerPlugin.DataLayer.Controller;
            if (lstAllStates.SelectedIndex == -1 || animationController == null)
                return null;

            //note!: this can break when path happens to contain '/' character
            string sStateMachineSlashNodeName = lstAllStates.GetItemText(lstAllStates.SelectedItem);
            string[] nameWithout = sStateMachineSlashNodeName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (nameWithout.Length != 2)
                return null;

            MyObjectBuilder_AnimationSM stateMachine = animationController.StateMachines.FirstOrDefault((sm) => sm.Name == nameWithout[0]);

            if (stateMachine == null) return null;
            ownerStateMachineName = stateMachine.Name;
            return stateMachine.Nodes.FirstOrDefault((node) => node.Name == nameWithout[1]);
        }

        /// <summary>
        /// Same lookup for callers that don't need the owner state machine name.
        /// </summary>
        MyObjectBuilder_AnimationSMNode GetSelectedSMNode()
        {
            string selectedStateNodeSM;
            return GetSelectedSMNode(out selectedStateNodeSM);
        }

        /// <summary>
        /// Resets zoom to 1. If the content is wider or taller than the control, it puts the
        /// content's top-left 32 px inside the view, e.g. bounds at (100,50) give translation
        /// (-68,-18). Otherwise it centers the content: bounds (0,0,200,100) in a 513x698 control
        /// give (256.5-100, 349-50) = (156.5, 299).
        /// </summary>
        public void AlignGraphView()
        {
            RectangleF contentBounds = graphControlTree.GetContentBounds();
            if (contentBounds.Width > graphControlTree.Width || contentBounds.Height > graphControlTree.Height)
            {
                PointF newTranslation = contentBounds.Location;
                newTranslation.X = -newTranslation.X + 32; newTranslation.Y = -newTranslation.Y + 32;
                graphControlTree.SetZoomAndTranslation(1, newTranslation);
            }
            else
            {
                PointF contentCenter = new PointF() { X = contentBounds.Location.X + contentBounds.Width / 2, Y = contentBounds.Location.Y + contentBounds.Height / 2 };
                PointF visibleCenter = new PointF() { X = graphControlTree.Width / 2f, Y = graphControlTree.Height / 2f };
                PointF newTranslation = new PointF() { X = visibleCenter.X - contentCenter.X, Y = visibleCenter.Y - contentCenter.Y };
                graphControlTree.SetZoomAndTranslation(1, newTranslation);
            }
        }

        /// <summary>
        /// Rebuilds only the tree for the new state; rebuilding the list here would reset the
        /// selection being handled.
        /// </summary>
        private void lstAllStates_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_disableCallbacks) return;

            ReloadFromData(false);
            AlignGraphView();
        }

        /// <summary>
        /// Cancels removal of the root node only; a GUI node without an interaction entry is not
        /// treated as root, so its removal goes ahead.
        /// </summary>
        private void graphControlTree_NodeRemoving(object sender, AcceptNodeEventArgs e)
        {
            if (m_disableCallbacks) return;

            //can't remove root node
            MyAnimTreeNodeInteraction node = m_interTreeNodes.FirstOrDefault((nodeInter) => nodeInter.NodeInGui == e.Node);
            if (node is MyAnimTreeNodeRootInteraction)
                e.Cancel = true;
        }

        /// <summary>
        /// Removes the node's builder from the tree's Orphans array and rebuilds the graph from the
        /// data; during a batch delete the reload is a no-op until the batch ends.
        /// </summary>
        private void graphControlTree_NodeRemoved(object sender, NodeEventArgs e)
        {
            if (m_disableCallbacks) return;

            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode == null) return;

            MyAnimTreeNodeInteraction node = m_interTreeNodes.FirstOrDefault((nodeInter) => nodeInter.NodeInGui == e.Node);
            if (node == null) return; //something went wrong

            smNode.AnimationTree.Orphans = MyArrayUtils.RemoveElement(smNode.AnimationTree.Orphans, node.LinkToObjBuilder);

            ReloadFromData(false);
        }

        /// <summary>
        /// Writes each node's on-screen state, such as a dragged position, back to its builder
        /// after any mouse release. This handler has no m_disableCallbacks check.
        /// </summary>
        private void graphControlTree_MouseUp(object sender, MouseEventArgs e)
        {
            if(m_interTreeNodes != null)
                foreach (MyAnimTreeNodeInteraction treeNode in m_interTreeNodes)
                    treeNode.CommitVisualValues();
        }

        /// <summary>
        /// Rejects a new connection if either connector already has one, so each output and each
        /// input has at most one link.
        /// </summary>
        private void graphControlTree_ConnectionAdding(object sender, AcceptNodeConnectionEventArgs e)
        {
            if (m_disableCallbacks) return;

            if (e.Connection.From.Connectors.Any() || e.Connection.To.Connectors.Any())
            {
                e.Cancel = true;
                return;
            }

            // Breadth-first walk over everything reachable from the source node once the new link
            // exists. Any node reached twice, including the source, cancels the link. For example,
            // with C already a child of A, linking C to A queues A, then A's child C, which is
            // already visited, so the link is refused.
            HashSet<Node> allTreeNodes = new HashSet<Node>();
            allTreeNodes.Add(e.Connection.From.Node);

            //bridge will create by means of the new connection, check for cycles
            Queue<Node> treeGraphNodesFromTo = new Queue<Node>();
            foreach (NodeItem nodeItem in e.Connection.From.Node.Items)
                foreach (NodeConnection nodeC in nodeItem.Output.Connectors)
                    treeGraphNodesFromTo.Enqueue(nodeC.To.Node);
            treeGraphNodesFromTo.Enqueue(e.Connection.To.Node);

            while (treeGraphNodesFromTo.Count > 0) //check from "outside toward connections"
            {
                Node currTreeNode = treeGraphNodesFromTo.Dequeue();

                //we got a cycle
                if (allTreeNodes.Contains(currTreeNode))
                {
                    e.Cancel = true;
                    return;
                }

                allTreeNodes.Add(currTreeNode);
                foreach (NodeItem nodeItem in currTreeNode.Items)
                    foreach (NodeConnection nodeC in nodeItem.Output.Connectors)
                        treeGraphNodesFromTo.Enqueue(nodeC.To.Node);
            }
        }

        /// <summary>
        /// The connection is already in the graph here; ConnectChildNode records it in the tree
        /// data. First throws if either GUI node has no interaction entry. No reload follows.
        /// </summary>
        private void graphControlTree_ConnectionAdded(object sender, AcceptNodeConnectionEventArgs e)
        {
            if (m_disableCallbacks) return;

            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode == null) return;

            NodeConnector connectorFrom = e.Connection.From; //pose node output
            NodeConnector connectorTo = e.Connection.To; //pose node input

            MyAnimTreeNodeInteraction treeNodeFrom = m_interTreeNodes.First((x) => x.NodeInGui == connectorFrom.Node);
            MyAnimTreeNodeInteraction treeNodeTo = m_interTreeNodes.First((x) => x.NodeInGui == connectorTo.Node);

            treeNodeFrom.ConnectChildNode(connectorFrom, treeNodeTo, smNode.AnimationTree); //actual connection is performed here
        }

        /// <summary>
        /// Mirrors ConnectionAdded: DisconnectChildNode removes the link from the tree data, and
        /// connections dropped during a reload are ignored by the guard.
        /// </summary>
        private void graphControlTree_ConnectionRemoved(object sender, NodeConnectionEventArgs e)
        {
            if (m_disableCallbacks) return;

            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode == null) return;
            
            NodeConnector connectorFrom = e.From; //pose node output
            NodeConnector connectorTo = e.To; //pose node input

            MyAnimTreeNodeInteraction treeNodeFrom = m_interTreeNodes.First((x) => x.NodeInGui == connectorFrom.Node);
            MyAnimTreeNodeInteraction treeNodeTo = m_interTreeNodes.First((x) => x.NodeInGui == connectorTo.Node);
            treeNodeFrom.DisconnectChildNode(connectorFrom, treeNodeTo, smNode.AnimationTree);
        }

        /// <summary>
        /// Opens the node-type menu only when a state is selected; otherwise it only logs a
        /// warning.
        /// </summary>
        private void btnNewNode_Click(object sender, EventArgs e)
        {
            Point menuLocation = new Point(btnNewNode.Location.X, btnNewNode.Location.Y + btnNewNode.Height);

            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode != null)
                menuNewNode.Show(btnNewNode, menuLocation);
            else
                m_animationControllerPlugin.LogManager.AddLog("Cannot create tree node, no state is selected.", VRageEditor.Managers.Logger.LogSeverity.Warn);
        }

        /// <summary>
        /// Each add-menu handler creates an empty builder of its type and hands it to AddTreeNode
        /// once a state is selected.
        /// </summary>
        private void menuItemAddNodeTrack_Click(object sender, EventArgs e)
        {
            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode != null)
            {
                MyObjectBuilder_AnimationTreeNodeTrack trackNodeObjBuilder = new MyObjectBuilder_AnimationTreeNodeTrack();
                AddTreeNode(trackNodeObjBuilder);
            }
        }

        private void menuItemAddNodeMix_Click(object sender, EventArgs e)
        {
            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode != null)
            {
                MyObjectBuilder_AnimationTreeNodeMix1D mixNodeObjBuilder = new MyObjectBuilder_AnimationTreeNodeMix1D();
                // A new mix node starts with two empty child slots.
                mixNodeObjBuilder.Children = new MyParameterAnimTreeNodeMapping[2];
                AddTreeNode(mixNodeObjBuilder);
            }
        }

        private void menuItemAddNodeAdd_Click(object sender, EventArgs e)
        {
            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode != null)
            {
                MyObjectBuilder_AnimationTreeNodeAdd addNodeObjBuilder = new MyObjectBuilder_AnimationTreeNodeAdd();
                AddTreeNode(addNodeObjBuilder);
            }
        }

        private void menuItemAddNodeDynamicTrack_Click(object sender, EventArgs e)
        {
            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode != null)
            {
                MyObjectBuilder_AnimationTreeNodeDynamicTrack dynamicTrackNodeObjBuilder = new MyObjectBuilder_AnimationTreeNodeDynamicTrack();
                AddTreeNode(dynamicTrackNodeObjBuilder);
            }
        }

        /// <summary>
        /// Callers ensure a state is selected. The center of the visible area is turned into graph
        /// coordinates and truncated to integers, e.g. a 513x698 client area gives screen point
        /// (256.5, 349) before unprojection. The node is appended as an orphan, creating the tree
        /// first if needed, and the reload builds its GUI node.
        /// </summary>
        private void AddTreeNode(MyObjectBuilder_AnimationTreeNode nodeObjBuilder)
        {
            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();

            PointF showCenter = new PointF(0.5f * graphControlTree.ClientRectangle.Width, 0.5f * graphControlTree.ClientRectangle.Height);
            PointF nodeCenter = graphControlTree.UnprojectPoint(showCenter);
            nodeObjBuilder.EdPos = new VRageMath.Vector2I((int)nodeCenter.X, (int)nodeCenter.Y);

            if (smNode.AnimationTree == null)
                smNode.AnimationTree = new MyObjectBuilder_AnimationTree();

            smNode.AnimationTree.Orphans = MyArrayUtils.AddElement(smNode.AnimationTree.Orphans, nodeObjBuilder);
            ReloadFromData(false);
        }

        private void btnDeleteNode_Click(object sender, EventArgs e)
        {
            DeleteSelectedNodes();
        }

        /// <summary>
        /// A single node is removed through the graph, so NodeRemoving and NodeRemoved handle the
        /// root check, the data and the reload.
        /// </summary>
        private void DeleteSelectedNodes()
        {
            IElement element = graphControlTree.FocusElement;
            if (element != null && element.ElementType == ElementType.Node)
            {
                graphControlTree.RemoveNode(element as Node);
            }
            else if (element != null && element.ElementType == ElementType.NodeSelection)
            {
                NodeSelection nodeSelection = element as NodeSelection;
                if(nodeSelection != null)
                {
                    // Removal works on a copy of the selected nodes rather than on the selection's
                    // own collection.
                    List<Node> nodesToBeRemoved = new List<Node>(nodeSelection.Nodes);
                    m_disableReloading = true;
                    graphControlTree.RemoveNodes(nodesToBeRemoved); //the loop in Graph Framework will continue, but, all the nodeItem callbacks will be disable, so removal of the last node wont reset the scene
                    m_disableReloading = false;

                    
                    ReloadFromData(false);
                }
            }
        }

        /// <summary>
        /// Falls back to "unnamed" when the controller's subtype name is null or empty. The caption
        /// is set on the plugin's window reference, not directly on this.
        /// </summary>
        public void ReloadControllerName()
        {
            string editedControllerName = m_animationControllerPlugin.DataLayer.Controller.Id.SubtypeName;
            m_animationControllerPlugin.wndAnimationTree.Text = string.Format(WND_ANIMATION_TREE_DEFAULT_CAPTION, !string.IsNullOrEmpty(editedControllerName) ? editedControllerName : "unnamed");
        }

        /// <summary>
        /// Selects by exact text match; the index change triggers the list handler's reload and
        /// alignment. With no match the selection stays as it was.
        /// </summary>
        public void SelectAnimationTree(string stateMachine, string nodeName)
        {
            string fullName = stateMachine + "/" + nodeName;
    
            for(int iState = 0; iState < lstAllStates.Items.Count; iState++)
            {
                if(lstAllStates.GetItemText(lstAllStates.Items[iState]) == fullName)
                {
                    lstAllStates.SelectedIndex = iState;
                    return;
                }
            }
        }

        /// <summary>
        /// Double-clicking the root asks the plugin to show the owning state in its state machine.
        /// First throws if the GUI node has no interaction entry.
        /// </summary>
        private void graphControlTree_NodeDoubleClick(object sender, NodeEventArgs e)
        {
            MyAnimTreeNodeInteraction node = m_interTreeNodes.First((nodeInter) => nodeInter.NodeInGui == e.Node);
            if (node is MyAnimTreeNodeRootInteraction) //double-click on root node, move to referenced state
            {
                string ownerStateMachine;
                VRage.Game.ObjectBuilders.MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode(out ownerStateMachine);
                m_animationControllerPlugin.GoToStateMachineNode(ownerStateMachine, smNode.Name);
            }
        }

        /// <summary>
        /// The form has KeyPreview on, so these keys are seen before the graph gets them, and the
        /// plugin's global handler runs first. Ctrl+X copies and then deletes through the same path
        /// as the Delete key.
        /// </summary>
        private void WindowAnimationTree_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            m_animationControllerPlugin.GlobalKeyDown(sender, e);

            if (e.Control && e.KeyCode == Keys.C)
            {
                CopySelectedTreeNodes();
            }
            else if (e.Control && e.KeyCode == Keys.V)
            {
                PasteNodes();
            }
            else if (e.Control && e.KeyCode == Keys.X)
            {
                CopySelectedTreeNodes();
                DeleteSelectedNodes();
            }
            else if (e.KeyCode == Keys.Delete)
            {
                DeleteSelectedNodes();
            }
        }

        /// <summary>
        /// Creates the tree if missing so the clipboard always has a target, then reloads to show
        /// the pasted nodes.
        /// </summary>
        private void PasteNodes()
        {
            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode == null) return;

            if (smNode.AnimationTree == null)
                smNode.AnimationTree = new MyObjectBuilder_AnimationTree();

            MyAnimationTreeClipboard.Paste(smNode.AnimationTree);
            ReloadFromData(false);
        }

        /// <summary>
        /// Needs a selected state with an existing tree and at least one selected tree node.
        /// </summary>
        private void CopySelectedTreeNodes()
        {
            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode == null || smNode.AnimationTree == null)
                return;

            MyObjectBuilder_AnimationTreeNode[] selectedLayoutNodes = GetSelectedTreeNodes();
            if (selectedLayoutNodes == null) return;

            MyAnimationTreeClipboard.Copy(smNode.AnimationTree, selectedLayoutNodes);
        }

        /// <summary>
        /// Maps the focused graph element to builders: one node gives a one-element array, and a
        /// selection gives one builder per selected node. Null is returned for no focus, an empty
        /// selection or any other element type.
        /// </summary>
        private MyObjectBuilder_AnimationTreeNode[] GetSelectedTreeNodes()
        {
            if (graphControlTree.FocusElement == null)
                return null;

            if (graphControlTree.FocusElement.ElementType == ElementType.Node)
            {
                MyAnimTreeNodeInteraction selectedTreeNodeInter = m_interTreeNodes.First((x) => x.NodeInGui == graphControlTree.FocusElement);
                return new MyObjectBuilder_AnimationTreeNode[] { selectedTreeNodeInter.LinkToObjBuilder }; //only one can be selected anyway
            }
            else if (graphControlTree.FocusElement.ElementType == ElementType.NodeSelection)
            {
                NodeSelection nodeSelection = (NodeSelection)graphControlTree.FocusElement;

                List<MyObjectBuilder_AnimationTreeNode> selectedTreeNodesObjBuilders = new List<MyObjectBuilder_AnimationTreeNode>();
                foreach (var guiNode in nodeSelection.Nodes)
                {
                    MyAnimTreeNodeInteraction node = m_interTreeNodes.First((x) => x.NodeInGui == guiNode);
                    selectedTreeNodesObjBuilders.Add(node.LinkToObjBuilder);
                }

                if (selectedTreeNodesObjBuilders.Count <= 0)
                    return null;

                return selectedTreeNodesObjBuilders.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Highlights only when a state is selected, but always repaints the graph.
        /// </summary>
        public void HighlightActiveNodes()
        {
            string ownerStateMachine;
            VRage.Game.ObjectBuilders.MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode(out ownerStateMachine);
            if (smNode != null)
                AnimationControllerDebugging.HighlightTreeNodes(ownerStateMachine, smNode.Name, m_interTreeNodes);

            graphControlTree.Refresh();
        }

        private void graphControlTree_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void iKTargetToolStripMenuItem_Click(object sender, EventArgs e)
        {

            MyObjectBuilder_AnimationSMNode smNode = GetSelectedSMNode();
            if (smNode != null)
            {
                MyObjectBuilder_AnimationTreeNodeIkTarget ikNodeObjBuilder = new MyObjectBuilder_AnimationTreeNodeIkTarget();
                AddTreeNode(ikNodeObjBuilder);
            }
        }
    }
}
