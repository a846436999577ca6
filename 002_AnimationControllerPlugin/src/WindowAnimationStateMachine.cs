/*
 * Lets the user edit an animation controller's state machines and layers. The two list boxes pick
 * a state machine and a layer from the controller definition held by the plugin's data layer, the
 * graph control draws the chosen machine's nodes and transitions, and the property grid edits
 * whatever was last picked. ReloadFromData is the central step: it rebuilds the interaction
 * wrappers from the object builders and refills two dictionaries that map node names and from/to
 * name pairs to those wrappers, and every graph handler uses them to find the data behind a GUI
 * element. Most edits write into the object builder arrays and then call ReloadFromData to rebuild
 * the view, with m_disableCallbacks keeping the graph and list events raised by that rebuild from
 * being treated as user edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AnimationControllerPlugin.DataInteraction;
using AnimationControllerPlugin.Utils;
using Graph;
using VRage.Game.ObjectBuilders;
using VRageMath;
using MyPairFromTo = AnimationControllerPlugin.Utils.MyPairFromTo;
using AnimationControllerPlugin.Properties;

namespace AnimationControllerPlugin
{
    public partial class WindowAnimationStateMachine : Form
    {
        /// <summary>
        /// Source of the data layer, log manager, debugging helper and window navigation used
        /// throughout the form.
        /// </summary>
        private readonly AnimationControllerPlugin m_animationControllerPlugin;

        /// <summary>
        /// Passed through from the plugin; HighlightActiveNodes uses it to mark the nodes that are
        /// currently active.
        /// </summary>
        public MyAnimationControllerDebugging AnimationControllerDebugging
        {
            get { return m_animationControllerPlugin.AnimationControllerDebugging; }
        }

        /// <summary>
        /// Wrappers for the whole controller, the selected layer and the selected state machine.
        /// ReloadFromData creates new ones each time, and the layer and state machine wrappers are
        /// null when their list has no selection.
        /// </summary>
        private MyAnimationControllerInteraction m_interAnimationController;
        private MyAnimationLayerInteraction m_interAnimationLayer;
        private MyStateMachineInteraction m_interStateMachine;

        /// <summary>
        /// Keyed by the node builder's Name, while the graph handlers look nodes up by the GUI
        /// node's Title, so those lookups only succeed when the two are equal.
        /// </summary>
        private readonly Dictionary<string, MyStateNodeInteraction> m_interAllVisibleNodes;
        /// <summary>
        /// Keyed by the top-level node names at each end, so each ordered pair of visible nodes
        /// maps to at most one transition wrapper.
        /// </summary>
        private readonly Dictionary<MyPairFromTo, MyStateTransitionInteraction> m_interAllVisibleTransitions;

        /// <summary>
        /// True while the form itself rebuilds the graph or reorders lists. The graph and list
        /// handlers return early while it is set, so changes made by the rebuild are not written
        /// back into the data.
        /// </summary>
        private bool m_disableCallbacks;
        /// <summary>
        /// The transition wrapper last focused in the graph. ConnectionRemoved deletes transition
        /// data only when the removed connection is this one.
        /// </summary>
        private MyStateTransitionInteraction m_lastSelectedTransition;
        /// <summary>
        /// Builder of a transition whose connection was just removed. The next ConnectionAdded
        /// reuses it, so an existing connection moved to other nodes keeps its settings; mouse up
        /// and a completed add both clear it.
        /// </summary>
        private MyObjectBuilder_AnimationSMTransition m_transitionBackupObjBuilder;

        public WindowAnimationStateMachine(AnimationControllerPlugin animationControllerPlugin)
        {
            // The dictionaries are created before InitializeComponent wires up the event handlers
            // that read them.
            m_interAllVisibleNodes = new Dictionary<string, MyStateNodeInteraction>();
            m_interAllVisibleTransitions = new Dictionary<MyPairFromTo, MyStateTransitionInteraction>();

            m_animationControllerPlugin = animationControllerPlugin;
            InitializeComponent();
        }

        private void GameWindow_Load(object sender, EventArgs e)
        {
            // The first load fills both list boxes and draws the selected state machine.
            ReloadFromData(true, true);
        }

        /// <summary>
        /// The arguments choose whether the list boxes are refilled from the builder arrays. The
        /// selected list indexes are then used as indexes into those arrays, so each list must be
        /// in the same order as its array.
        /// </summary>
        public void ReloadFromData(bool reloadStateMachinesList, bool reloadLayersList)
        {
            // The flag stays set for the whole rebuild, so graph events raised by removing the old
            // GUI nodes and creating new ones do not reach the data-editing handlers.
            m_disableCallbacks = true;

            ReloadControllerName();

            // - - - - - - - - -

            MyObjectBuilder_AnimationControllerDefinition objBuilder = m_animationControllerPlugin.DataLayer.Controller;

            // The lists are refilled before their indexes are read, because refilling can move the
            // selection to 0 or -1.
            if (reloadStateMachinesList) { ReloadStateMachinesList(); }
            if (reloadLayersList) { ReloadLayersList(); }

            int selectedSmIndex = lstStateMachines.SelectedIndex;
            MyObjectBuilder_AnimationSM stateMachineObjBuilder = (selectedSmIndex != -1 ? objBuilder.StateMachines[selectedSmIndex] : null);

            int selectedLayerIndex = lstLayers.SelectedIndex;
            MyObjectBuilder_AnimationLayer layerObjBuilder = (selectedLayerIndex != -1 ? objBuilder.Layers[selectedLayerIndex] : null);

            // The old GUI nodes are removed through their wrappers before the dictionary is
            // cleared, because after clearing nothing refers to them any more.
            foreach (MyStateNodeInteraction node in m_interAllVisibleNodes.Values)
            {
                graphControlStateMachine.RemoveNode(node.NodeInGui);
            }

            m_interAllVisibleNodes.Clear();
            m_interAllVisibleTransitions.Clear();

            // All wrappers are rebuilt here, so any wrapper still held elsewhere, such as the
            // property grid's selected object, refers to the previous set; callers that need a
            // selection afterwards assign the new wrapper again.
            m_interAnimationController = new MyAnimationControllerInteraction(objBuilder);
            m_interStateMachine = (selectedSmIndex != -1 ? new MyStateMachineInteraction(m_interAnimationController, stateMachineObjBuilder, graphControlStateMachine) : null);
            m_interAnimationLayer = (selectedLayerIndex != -1 ? new MyAnimationLayerInteraction(m_interAnimationController, layerObjBuilder, selectedLayerIndex) : null);

            if (stateMachineObjBuilder != null)
            {
                if (stateMachineObjBuilder.Nodes != null)
                {
                    foreach (MyObjectBuilder_AnimationSMNode node in stateMachineObjBuilder.Nodes)
                    {
                        MyStateNodeInteraction nodeInter;
                        // A node with a non-null StateMachineName is a submachine node that refers
                        // to another state machine, and it gets the submachine wrapper.
                        if (node.StateMachineName != null)
                        {
                            nodeInter = new MyStateNodeSubmachineInteraction(m_interStateMachine, node);
                        }
                        else
                        {
                            nodeInter = new MyStateNodeInteraction(m_interStateMachine, node);
                        }

                        // Dictionary.Add throws on a duplicate key, so node names must be unique
                        // within one state machine.
                        m_interAllVisibleNodes.Add(node.Name, nodeInter);
                    }
                }

                if (stateMachineObjBuilder.Transitions != null)
                {
                    foreach (MyObjectBuilder_AnimationSMTransition transition in stateMachineObjBuilder.Transitions)
                    {
                        char[] splitOptions = new char[] {'/'};
                        // An endpoint can name a node inside a submachine as "outer/inner"; only
                        // the part before the first '/' selects the visible node. For example
                        // "Run/Start" resolves to "Run", and a name with no '/' is used whole.
                        string transitionFrom = transition.From.Split(splitOptions, 2)[0];
                        string transitionTo = transition.To.Split(splitOptions, 2)[0];

                        MyStateNodeInteraction nodeFrom, nodeTo;
                        m_interAllVisibleNodes.TryGetValue(transitionFrom, out nodeFrom); // Only need to check if we got the object. If we didnt find it, everything is broken.
                        m_interAllVisibleNodes.TryGetValue(transitionTo, out nodeTo);

                        // A transition whose endpoints do not both resolve to visible nodes gets
                        // no wrapper and is not drawn, but it stays in the builder.
                        if (nodeFrom != null && nodeTo != null)
                        {
                            MyStateTransitionInteraction transitionInter = new MyStateTransitionInteraction(m_interStateMachine, transition, nodeFrom, nodeTo);
                            // The indexer is used instead of Add, so when several transitions link
                            // the same pair of visible nodes, the last one in the builder array is
                            // the one kept.
                            m_interAllVisibleTransitions[new MyPairFromTo(transitionFrom, transitionTo)] = transitionInter;
                        }
                    }
                }
            }

            // Clears the graph focus so that no removed GUI element is left focused.
            graphControlStateMachine.FocusElement = (IElement)null;

            m_disableCallbacks = false;
            // Cleared after the rebuild because the previous value belonged to the discarded
            // wrapper set.
            m_lastSelectedTransition = null;
        }

        public void ReloadStateMachinesList()
        {
            MyObjectBuilder_AnimationControllerDefinition objBuilder = m_animationControllerPlugin.DataLayer.Controller;

            // Returns with the list unchanged when the data layer holds no controller.
            if (objBuilder == null) { return; }

            // The handler is detached while the items are replaced, so clearing and reselecting
            // does not call ReloadFromData again in the middle of a reload.
            lstStateMachines.SelectedIndexChanged -= lstStateMachines_SelectedIndexChanged;

            int index = lstStateMachines.SelectedIndex;

            lstStateMachines.Items.Clear();
            if (objBuilder.StateMachines != null) { foreach (MyObjectBuilder_AnimationSM machine in objBuilder.StateMachines) { lstStateMachines.Items.Add(machine.Name); } }

            // The previous index is kept if it is still valid, otherwise the first item is chosen,
            // otherwise nothing. For example, index 3 with only two machines left selects index 0.
            if (index >= 0 && index < lstStateMachines.Items.Count) { lstStateMachines.SelectedIndex = index; }
            else if (lstStateMachines.Items.Count > 0) { lstStateMachines.SelectedIndex = 0; }
            else { lstStateMachines.SelectedIndex = -1; }

            lstStateMachines.SelectedIndexChanged += lstStateMachines_SelectedIndexChanged;
        }

        private void ReloadLayersList()
        {
            MyObjectBuilder_AnimationControllerDefinition objBuilder = m_animationControllerPlugin.DataLayer.Controller;

            if (objBuilder == null) { return; }

            // Same detach-refill-reselect pattern as ReloadStateMachinesList, applied to the
            // layers list and the controller's Layers array.
            lstLayers.SelectedIndexChanged -= lstLayers_SelectedIndexChanged;

            int index = lstLayers.SelectedIndex;

            lstLayers.Items.Clear();
            if (objBuilder.Layers != null) { foreach (MyObjectBuilder_AnimationLayer layer in objBuilder.Layers) { lstLayers.Items.Add(layer.Name); } }

            if (index >= 0 && index < lstLayers.Items.Count) { lstLayers.SelectedIndex = index; }
            else if (lstLayers.Items.Count > 0) { lstLayers.SelectedIndex = 0; }
            else { lstLayers.SelectedIndex = -1; }

            lstLayers.SelectedIndexChanged += lstLayers_SelectedIndexChanged;
        }

        private void UpdatePropertyGridCaption()
        {
            // Shows the selected object's ToString text, or a placeholder when the grid is empty.
            lblSelectedObject.Text = (propertiesSelected.SelectedObject != null ? propertiesSelected.SelectedObject.ToString() : "<no selected object>");
        }

        private void MoveSelectedLayer(int direction) // Moves up if direction < 0, moves down if direction > 0
        {
            // Does nothing when the target position would fall outside the list, such as moving
            // the top layer up or the bottom layer down.
            if (lstLayers.SelectedIndex + direction >= 0 && lstLayers.SelectedIndex + direction < lstLayers.Items.Count)
            {
                // The builder array and the list items are swapped at the same two positions so
                // that they stay in the same order. For example, index 2 with direction -1 swaps
                // entries 2 and 1 and then selects 1.
                m_disableCallbacks = true;

                int id = lstLayers.SelectedIndex;

                MyObjectBuilder_AnimationLayer temp = m_interAnimationController.LinkToObjBuilder.Layers[id];
                m_interAnimationController.LinkToObjBuilder.Layers[id] = m_interAnimationController.LinkToObjBuilder.Layers[id + direction];
                m_interAnimationController.LinkToObjBuilder.Layers[id + direction] = temp;

                object tempI = lstLayers.Items[id];
                lstLayers.Items[id] = lstLayers.Items[id + direction];
                lstLayers.Items[id + direction] = tempI;

                // The flag is cleared before the final selection change so that
                // lstLayers_SelectedIndexChanged runs ReloadFromData and rebuilds the layer
                // wrapper with its new index.
                m_disableCallbacks = false;

                lstLayers.SelectedIndex = id + direction;
            }
        }

        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        public void UnselectAnyObjects()
        {
            // Empties the property grid; its SelectedObjectsChanged handler then shows the
            // placeholder caption.
            propertiesSelected.SelectedObject = null;
        }

        public void AlignGraphView()
        {
            // At zoom 1, content larger than the control in either dimension is placed with its
            // top-left corner 32 pixels inside the view; otherwise the content is centred.
            RectangleF bounds = graphControlStateMachine.GetContentBounds();
            if (bounds.Width > graphControlStateMachine.Width || bounds.Height > graphControlStateMachine.Height)
            {
                PointF location = bounds.Location;
                location.X = -location.X + 32;
                location.Y = -location.Y + 32;

                graphControlStateMachine.SetZoomAndTranslation(1f, location);
            }
            else
            {
                // Centring example: bounds at (100,50) with size 200x100 in a 500x400 control give
                // a content centre of (200,100), a view centre of (250,200) and a translation of
                // (50,100).
                PointF boundsCenter = new PointF() { X = bounds.Location.X + bounds.Width / 2, Y = bounds.Location.Y + bounds.Height / 2 };
                PointF screenCenter = new PointF() { X = graphControlStateMachine.Width / 2f, Y = graphControlStateMachine.Height / 2f };
                PointF offset = new PointF() { X = screenCenter.X - boundsCenter.X, Y = screenCenter.Y - boundsCenter.Y };

                graphControlStateMachine.SetZoomAndTranslation(1f, offset);
            }
        }

        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        public void ReloadControllerName()
        {
            // The caption is written to the plugin's wndAnimationStateMachine window, using
            // "unnamed" when the controller's subtype name is null or empty.
            string name = m_animationControllerPlugin.DataLayer.Controller.Id.SubtypeName;
            m_animationControllerPlugin.wndAnimationStateMachine.Text = string.Format(WND_ANIMATION_SM_DEFAULT_CAPTION, !String.IsNullOrEmpty(name) ? name : "unnamed");
        }

        /// <summary>
        /// {0} is replaced by the controller's subtype name.
        /// </summary>
        const string WND_ANIMATION_SM_DEFAULT_CAPTION = "Animation State Machines ({0})";

        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
        // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -

        public void SelectStateMachine(string stateMachineName)
        {
            // The list is refilled first so that newly added machines can be found. The first
            // entry whose display text matches is selected, which reloads and centres the graph
            // through the selection handler; if no entry matches, the selection stays where the
            // refill put it.
            ReloadStateMachinesList();

            for (int i = 0; i < lstStateMachines.Items.Count; i++)
            {
                if (lstStateMachines.GetItemText(lstStateMachines.Items[i]) == stateMachineName)
                {
                    lstStateMachines.SelectedIndex = i;
                    break;
                }
            }
        }

        public void SelectNode(string nodeName)
        {
            MyStateNodeInteraction node;
            // Names that are not visible in the current state machine are ignored.
            if (m_interAllVisibleNodes.TryGetValue(nodeName, out node))
            {
                graphControlStateMachine.FocusElement = node.NodeInGui;
            }
        }

        private void graphControlStateMachine_Paint(object sender, PaintEventArgs e)
        {
            // Runs on every paint and changes the renderer's shared default arrow style: a copy is
            // adjusted, written back, and straight lines from node centres are then enabled on it.
            GraphStyle.ArrowStyle arrowStyle = GraphRenderer.DefaultStyle.Arrow;
            arrowStyle.FancyShortArrows = false;
            arrowStyle.WidenAtEnd = false;
            arrowStyle.MinWidth = 40;
            GraphRenderer.DefaultStyle.Arrow = arrowStyle;
            GraphRenderer.DefaultStyle.Arrow.StraightLinesFromCenter = true;
        }

        private void graphControlStateMachine_FocusChanged(object sender, ElementEventArgs e)
        {
            // Maps the focused GUI element to its wrapper for the property grid. A lookup that
            // finds nothing leaves the grid empty.
            if (e.Element == null)
            {
                propertiesSelected.SelectedObject = null;
            }
            else if (e.Element.ElementType == ElementType.Node)
            {
                Node element = (Node) e.Element;
                MyStateNodeInteraction selectedNode;
                m_interAllVisibleNodes.TryGetValue(element.Title, out selectedNode);
                propertiesSelected.SelectedObject = selectedNode;
            }
            else if (e.Element.ElementType == ElementType.Connection)
            {
                NodeConnection element = (NodeConnection) e.Element;
                MyStateTransitionInteraction selectedTransition;
                // Connections are looked up by the titles of their end nodes, matching the
                // top-level pair keys built in ReloadFromData.
                MyPairFromTo fromTo = new MyPairFromTo(element.From.Node.Title, element.To.Node.Title);
                m_interAllVisibleTransitions.TryGetValue(fromTo, out selectedTransition);
                propertiesSelected.SelectedObject = (selectedTransition);

                // Recorded so that ConnectionRemoved can tell whether the user removed this
                // transition. Focusing a node does not change it.
                m_lastSelectedTransition = selectedTransition;
            }
            else
            {
                propertiesSelected.SelectedObject = null;
            }
        }

        private void graphControlStateMachine_MouseUp(object sender, MouseEventArgs e) // Checks for node movement, so we can save any node position changes.
        {
            // The mouse button is released, so any connection drag is over and a saved backup
            // builder will not be reused.
            m_transitionBackupObjBuilder = null;

            foreach (MyStateNodeInteraction node in m_interAllVisibleNodes.Values)
            {
                // Every node writes its current GUI position back to its builder, so moved nodes
                // are saved no matter which node was dragged.
                node.CommitVisualValues();
            }

            // Refreshes the grid so that it shows the newly committed values.
            propertiesSelected.Refresh();
        }

        private void lstStateMachines_SelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // Ignored while the form is rebuilding; otherwise the graph is rebuilt for the newly
            // selected machine without refilling the lists, then centred.
            if (m_disableCallbacks) { return; }

            ReloadFromData(false, false);
            AlignGraphView();
        }

        private void lstStateMachines_MouseUp(object sender, MouseEventArgs e)
        {
            // Clicking the list shows the selected machine's wrapper, which the selection handler
            // has already rebuilt.
            propertiesSelected.SelectedObject = lstStateMachines.SelectedIndex >= 0 ? m_interStateMachine : null;
        }

        private void lstLayers_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebuilds so that m_interAnimationLayer wraps the newly selected layer; the graph
            // shows the same machine as before.
            if (m_disableCallbacks) { return; }

            ReloadFromData(false, false);
        }

        private void lstLayers_MouseUp(object sender, MouseEventArgs e)
        {
            // Shows the selected layer's wrapper in the grid, or nothing when no layer is
            // selected.
            propertiesSelected.SelectedObject = lstLayers.SelectedIndex >= 0 ? m_interAnimationLayer : null;
        }

        /// <summary>
        /// Editing a property can rename things, and the reload below replaces every wrapper. So
        /// the edited object is first identified by list index, node name or from/to pair, and the
        /// matching new wrapper is put back in the grid afterwards. The exact type is compared,
        /// which is why the submachine node type has its own branch.
        /// </summary>
        private void propertiesSelected_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            Type selectedType = propertiesSelected.SelectedObject.GetType();

            string selectedNodeName = null;
            MyPairFromTo selectedTransitionFromTo = new MyPairFromTo();
            int selectedListIndex = 0;

            if (selectedType == typeof (MyStateMachineInteraction))
            {
                selectedNodeName = null;
                selectedListIndex = lstStateMachines.SelectedIndex;
            }
            else if (selectedType == typeof (MyAnimationLayerInteraction))
            {
                selectedNodeName = null;
                selectedListIndex = lstLayers.SelectedIndex;
            }
            else if (selectedType == typeof (MyStateNodeInteraction))
            {
                // This runs after the value has changed, so a renamed node is found under its new
                // name.
                selectedNodeName = ((MyStateNodeInteraction) propertiesSelected.SelectedObject).Name;
            }
            else if (selectedType == typeof (MyStateNodeSubmachineInteraction))
            {
                selectedNodeName = ((MyStateNodeInteraction)propertiesSelected.SelectedObject).Name;
            }
            else if (selectedType == typeof (MyStateTransitionInteraction))
            {
                MyStateTransitionInteraction sel = (MyStateTransitionInteraction) propertiesSelected.SelectedObject;

                // The key uses the names of the wrapper's end nodes, with null standing in for a
                // missing end.
                string selFrom = (sel.NodeInteractionFrom != null ? sel.NodeInteractionFrom.Name : null);
                string selTo = (sel.NodeInteractionTo != null ? sel.NodeInteractionTo.Name : null);

                selectedTransitionFromTo = new MyPairFromTo(selFrom, selTo);
            }

            // Both lists are refilled so that renamed machines or layers show their new names.
            ReloadFromData(true, true);
            graphControlStateMachine.Invalidate();
            UpdatePropertyGridCaption();

            if (selectedType == typeof (MyStateMachineInteraction))
            {
                // Reselects the list entry, then shows the freshly built wrapper instead of the
                // discarded one.
                lstStateMachines.SelectedIndex = selectedListIndex;
                propertiesSelected.SelectedObject = m_interStateMachine;
            }
            else if (selectedType == typeof (MyAnimationLayerInteraction))
            {
                lstLayers.SelectedIndex = selectedListIndex;
                propertiesSelected.SelectedObject = m_interAnimationLayer;
            }
            else if (selectedType == typeof (MyStateNodeInteraction))
            {
                if (selectedNodeName != null)
                {
                    // The indexer throws if no node with this name exists after the reload.
                    propertiesSelected.SelectedObject = m_interAllVisibleNodes[selectedNodeName];
                    graphControlStateMachine.FocusElement = ((MyStateNodeInteraction)propertiesSelected.SelectedObject).NodeInGui;
                }
            }
            else if (selectedType == typeof(MyStateNodeSubmachineInteraction))
            {
                if (selectedNodeName != null)
                {
                    propertiesSelected.SelectedObject = m_interAllVisibleNodes[selectedNodeName];
                    graphControlStateMachine.FocusElement = ((MyStateNodeInteraction)propertiesSelected.SelectedObject).NodeInGui;
                }
            }
            else if (selectedType == typeof (MyStateTransitionInteraction))
            {
                // Throws if the reload produced no transition for this pair of nodes.
                propertiesSelected.SelectedObject = m_interAllVisibleTransitions[selectedTransitionFromTo];
                graphControlStateMachine.FocusElement = ((MyStateTransitionInteraction) propertiesSelected.SelectedObject).TransitionInGui;
            }
        }

        private void propertiesSelected_SelectedObjectsChanged(object sender, EventArgs e)
        {
            UpdatePropertyGridCaption();
        }

        private void btnNewStateMachine_Click(object sender, EventArgs e)
        {

        }

        private void pnlRight_Paint(object sender, PaintEventArgs e)
        {

        }

        private void btnShowStateMachine_Click(object sender, EventArgs e)
        {
            MyObjectBuilder_AnimationControllerDefinition objBuilder = m_animationControllerPlugin.DataLayer.Controller;
            // Logs an error and stops when there is no controller, no selected layer or no state
            // machine array.
            if (objBuilder == null || m_interAnimationLayer == null || m_interAnimationLayer.LayerIndex == -1 || objBuilder.StateMachines == null)
            {
                m_animationControllerPlugin.LogManager.AddLog("Cannot find the used state machine.", VRageEditor.Managers.Logger.LogSeverity.Error);
                return;
            }

            for (int i = 0; i < objBuilder.StateMachines.Length; i++)
            {
                // Matches the layer's state machine by name; selecting the entry makes the
                // selection handler load and centre that machine.
                if (objBuilder.StateMachines[i].Name == m_interAnimationLayer.StateMachine.SMName)
                {
                    lstStateMachines.SelectedIndex = i;
                    return;
                }
            }

            m_animationControllerPlugin.LogManager.AddLog("Cannot find the used state machine.", VRageEditor.Managers.Logger.LogSeverity.Error);
        }

        private void btnAddState_Click(object sender, EventArgs e)
        {
            // New states can only be added to a selected state machine.
            if (m_interStateMachine == null)
            {
                m_animationControllerPlugin.LogManager.AddLog("Cannot add state, no state machine is selected.", VRageEditor.Managers.Logger.LogSeverity.Error);
                return;
            }

            RectangleF area = graphControlStateMachine.GetContentBounds();

            // The new node is placed at the centre of the current content bounds. For example,
            // bounds (0,0) with size 400x200 put it at (200,100).
            MyObjectBuilder_AnimationSMNode objBuilder = new MyObjectBuilder_AnimationSMNode()
            {
                Name = m_interStateMachine.GenerateNodeName(),
                EdPos = new Vector2I((int)(area.X + 0.5f*area.Width), (int)(area.Y + 0.5f*area.Height)),
                AnimationTree = null,
                StateMachineName = null
            };
            // AddElement's result is stored back, because the builder's Nodes array is replaced
            // rather than grown.
            m_interStateMachine.LinkToObjBuilder.Nodes = MyArrayUtils.AddElement(m_interStateMachine.LinkToObjBuilder.Nodes, objBuilder);

            MyStateNodeInteraction selectedNode = new MyStateNodeInteraction(m_interStateMachine, objBuilder);
            // The new node is registered and shown in the grid without a full ReloadFromData.
            m_interAllVisibleNodes.Add(objBuilder.Name, selectedNode);

            propertiesSelected.SelectedObject = selectedNode;
        }

        private void btnDeleteState_Click(object sender, EventArgs e)
        {
            if (m_interStateMachine == null)
            {
                return;
            }

            // Both node wrapper types pass this cast; transitions and other objects are ignored.
            MyStateNodeInteraction selected = propertiesSelected.SelectedObject as MyStateNodeInteraction;

            if (selected != null)
            {
                // Only the builder data is changed here, and the reload then removes the GUI node
                // together with its wrapper.
                selected.Remove_OnlyDataLayer();
                ReloadFromData(false, false);
            }
        }

        private void btnNewSubmachineState_Click(object sender, EventArgs e)
        {
            if (m_interStateMachine == null)
            {
                m_animationControllerPlugin.LogManager.AddLog("Cannot add state, no state machine is selected.", VRageEditor.Managers.Logger.LogSeverity.Error);
                return;
            }

            RectangleF area = graphControlStateMachine.GetContentBounds();

            // Same placement as btnAddState_Click, but StateMachineName is left at the builder's
            // default.
            MyObjectBuilder_AnimationSMNode objBuilder = new MyObjectBuilder_AnimationSMNode()
            {
                Name = m_interStateMachine.GenerateNodeName(),
                EdPos = new Vector2I((int)(area.X + 0.5f * area.Width), (int)(area.Y + 0.5f * area.Height)),
                AnimationTree = null
            };
            m_interStateMachine.LinkToObjBuilder.Nodes = MyArrayUtils.AddElement(m_interStateMachine.LinkToObjBuilder.Nodes, objBuilder);

            try
            {
                MyStateNodeSubmachineInteraction selectedNode = new MyStateNodeSubmachineInteraction(m_interStateMachine, objBuilder);
                m_interAllVisibleNodes.Add(objBuilder.Name, selectedNode);
                propertiesSelected.SelectedObject = selectedNode;
            }
            catch (Exception ex)
            {
                // If the submachine wrapper cannot be built, the node is taken out of the builder
                // again, so the data does not keep a node without a wrapper, and the message is
                // logged.
                m_interStateMachine.LinkToObjBuilder.Nodes = MyArrayUtils.RemoveElement(m_interStateMachine.LinkToObjBuilder.Nodes, objBuilder);
                m_animationControllerPlugin.LogManager.AddLog(ex.Message, VRageEditor.Managers.Logger.LogSeverity.Error);
            }
        }

        // - - - - - - - - - - - - - - - - - - - - - - - -

        private void graphControlStateMachine_ConnectionAdded(object sender, AcceptNodeConnectionEventArgs e)
        {
            // Runs when the user draws a connection. Both end wrappers are looked up by GUI title,
            // and a connection whose ends are not both known nodes is ignored. Setting e.Cancel
            // rejects the connection.
            if (m_disableCallbacks) { return; }

            MyStateNodeInteraction nodeFrom, nodeTo;

            m_interAllVisibleNodes.TryGetValue(e.Connection.From.Node.Title, out nodeFrom);
            m_interAllVisibleNodes.TryGetValue(e.Connection.To.Node.Title, out nodeTo);

            if (nodeFrom != null && nodeTo != null)
            {
                // Reusing the backup builder lets a connection moved to other nodes keep the
                // settings of the transition it replaced.
                MyObjectBuilder_AnimationSMTransition transitionObjBuilder = (m_transitionBackupObjBuilder ?? new MyObjectBuilder_AnimationSMTransition());

                string[] selectableNodesFrom = null, selectableNodesTo = null;

                if (nodeFrom.LinkToObjBuilder.StateMachineName != null)
                {
                    // A transition to or from a submachine node needs a node inside it as its end.
                    // A submachine with none to offer cancels the connection.
                    selectableNodesFrom = ((MyStateNodeSubmachineInteraction)nodeFrom).GetSubmachineNodes();
                    if (selectableNodesFrom.Length == 0)
                    {
                        m_animationControllerPlugin.LogManager.AddLog("Cannot add transition: Source submachine node contains no suitable nodes.", VRageEditor.Managers.Logger.LogSeverity.Info);
                        e.Cancel = true;
                        return;
                    }
                }

                if (nodeTo.LinkToObjBuilder.StateMachineName != null)
                {
                    selectableNodesTo = ((MyStateNodeSubmachineInteraction)nodeTo).GetSubmachineNodes();
                    if (selectableNodesTo.Length == 0)
                    {
                        m_animationControllerPlugin.LogManager.AddLog("Cannot add transition: Target submachine node contains no suitable nodes.", VRageEditor.Managers.Logger.LogSeverity.Info);
                        e.Cancel = true;
                        return;
                    }
                }

                // The dialog appears only when at least one end is a submachine node; a plain end
                // is offered as its own name.
                if (selectableNodesFrom != null || selectableNodesTo != null)
                {
                    // Create the 'Select FromTo for Transition' window. That window will either ask the user to select from what subnodes the transition should lead to/from, or - if it leads to a single state - show a text
                    // instead of a combobox.
                    WindowSelectFromTo windowSelFromTo = new WindowSelectFromTo();
                    windowSelFromTo.AddNodesToLists(selectableNodesFrom ?? new[] {nodeFrom.Name}, selectableNodesTo ?? new[] {nodeTo.Name});
                    // A reused builder's previous From and To are preselected in the dialog.
                    windowSelFromTo.TrySelect(transitionObjBuilder.From, transitionObjBuilder.To);

                    // Cancel if not confirmed
                    if (windowSelFromTo.ShowDialog() == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }

                    transitionObjBuilder.From = windowSelFromTo.GetSelectedNodeFrom();
                    transitionObjBuilder.To = windowSelFromTo.GetSelectedNodeTo();
                }
                else
                {
                    // Between two plain nodes the endpoints are just the node names.
                    transitionObjBuilder.From = nodeFrom.Name;
                    transitionObjBuilder.To = nodeTo.Name;
                }

                // The builder is appended to the state machine's transition array, and the result
                // is stored back in place of the old array.
                m_interStateMachine.LinkToObjBuilder.Transitions = MyArrayUtils.AddElement(m_interStateMachine.LinkToObjBuilder.Transitions, transitionObjBuilder);

                MyStateTransitionInteraction transitionInter = new MyStateTransitionInteraction(m_interStateMachine, transitionObjBuilder, nodeFrom, nodeTo);
                // The key uses the top-level GUI titles even when From or To point inside a
                // submachine. Add throws if that pair already has a transition.
                m_interAllVisibleTransitions.Add(new MyPairFromTo(e.Connection.From.Node.Title, e.Connection.To.Node.Title), transitionInter);

                m_transitionBackupObjBuilder = null;
                m_lastSelectedTransition = null;
            }
        }

        private void graphControlStateMachine_ConnectionRemoved(object sender, NodeConnectionEventArgs e)
        {
            // Only the last-focused transition has its data removed, and its builder is kept for a
            // possible reconnection by ConnectionAdded. Any other removed connection leaves the
            // data untouched.
            if (m_disableCallbacks) { return; }

            MyStateTransitionInteraction removedTransition;
            m_interAllVisibleTransitions.TryGetValue(new MyPairFromTo(e.From.Node.Title, e.To.Node.Title), out removedTransition);

            if (m_lastSelectedTransition != null && removedTransition == m_lastSelectedTransition)
            {
                m_transitionBackupObjBuilder = m_lastSelectedTransition.LinkToObjBuilder;

                m_interAllVisibleTransitions.Remove(new MyPairFromTo(e.From.Node.Title, e.To.Node.Title));
                m_interStateMachine.LinkToObjBuilder.Transitions = MyArrayUtils.RemoveElement(m_interStateMachine.LinkToObjBuilder.Transitions, m_lastSelectedTransition.LinkToObjBuilder);

                m_lastSelectedTransition = null;
            }
        }

        private void graphControlStateMachine_NodeRemoved(object sender, NodeEventArgs e)
        {
            // During a rebuild the form removes GUI nodes itself, and the flag keeps those
            // removals from deleting data.
            if (m_disableCallbacks) { return; }

            string fromTitle = e.Node.Title;

            if (fromTitle != null && m_interAllVisibleNodes.ContainsKey(fromTitle))
            {
                // The builder data is deleted through the wrapper before the wrapper is dropped,
                // then the graph is rebuilt from the changed data.
                m_interAllVisibleNodes[fromTitle].Remove_OnlyDataLayer();
                m_interAllVisibleNodes.Remove(fromTitle);

                ReloadFromData(false, false);
            }
        }

        // - - - - - - - - - - - - - - - - - -

        private void btnAddLayer_Click(object sender, EventArgs e)
        {
            // The new layer is appended by copying the array into a list and back.
            if (m_interAnimationController == null) { return; }

            string newNodeName = m_interAnimationController.GenerateLayerName();

            MyObjectBuilder_AnimationLayer objBuilder = new MyObjectBuilder_AnimationLayer() { Name = newNodeName };

            List<MyObjectBuilder_AnimationLayer> newLayerArray = m_interAnimationController.LinkToObjBuilder.Layers.ToList();
            newLayerArray.Add(objBuilder);
            m_interAnimationController.LinkToObjBuilder.Layers = newLayerArray.ToArray();

            ReloadFromData(false, true);
            // Selecting the last entry runs the selection handler, which builds
            // m_interAnimationLayer for the new layer before it is shown in the grid.
            lstLayers.SelectedIndex = lstLayers.Items.Count - 1;
            if (lstLayers.SelectedIndex != -1)
            {
                propertiesSelected.SelectedObject = m_interAnimationLayer;
            }
        }

        private void btnMoveLayerUp_Click(object sender, EventArgs e)
        {
            // MoveSelectedLayer leaves the selection on the moved layer, and the wrapper shown
            // here was rebuilt by that selection change.
            MoveSelectedLayer(-1);
            if (lstLayers.SelectedIndex != -1)
            {
                propertiesSelected.SelectedObject = propertiesSelected.SelectedObject = m_interAnimationLayer;
            }
        }

        private void btnMoveLayerDown_Click(object sender, EventArgs e)
        {
            MoveSelectedLayer(1);
            if (lstLayers.SelectedIndex != -1)
            {
                propertiesSelected.SelectedObject = propertiesSelected.SelectedObject = m_interAnimationLayer;
            }
        }

        private void btnRemoveLayer_Click(object sender, EventArgs e)
        {
            // Nothing changes unless the user confirms.
            if (MessageBox.Show("Delete selected animation layer?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No) { return; }

            if (lstLayers.SelectedIndex != -1 && m_interAnimationController != null)
            {
                // The list index is used directly on the builder array, which relies on both
                // having the same order.
                MyObjectBuilder_AnimationLayer target = m_interAnimationController.LinkToObjBuilder.Layers[lstLayers.SelectedIndex];

                List<MyObjectBuilder_AnimationLayer> newLayerArray = m_interAnimationController.LinkToObjBuilder.Layers.ToList();
                newLayerArray.Remove(target);
                m_interAnimationController.LinkToObjBuilder.Layers = newLayerArray.ToArray();

                // When the removed layer was last, its index becomes invalid and ReloadLayersList
                // selects the first layer. For example, deleting index 2 of three layers leaves
                // index 0 selected.
                ReloadFromData(false, true);

                if (lstLayers.SelectedIndex != -1)
                {
                    propertiesSelected.SelectedObject = m_interAnimationLayer;
                }
            }
        }

        // - - - - - - - - - - - - - - - - - -

        private void btnAddStateMachine_Click(object sender, EventArgs e)
        {
            // Same append-and-select pattern as btnAddLayer_Click, applied to the controller's
            // StateMachines array.
            if (m_interAnimationController == null) { return; }

            string newStateMachineName = m_interAnimationController.GenerateStateMachineName();

            MyObjectBuilder_AnimationSM objBuilder = new MyObjectBuilder_AnimationSM() { Name = newStateMachineName };

            List<MyObjectBuilder_AnimationSM> newSmArray = m_interAnimationController.LinkToObjBuilder.StateMachines.ToList();
            newSmArray.Add(objBuilder);
            m_interAnimationController.LinkToObjBuilder.StateMachines = newSmArray.ToArray();

            ReloadFromData(true, false);
            lstStateMachines.SelectedIndex = lstStateMachines.Items.Count - 1;
            if (lstStateMachines.SelectedIndex != -1)
            {
                propertiesSelected.SelectedObject = m_interStateMachine;
            }
        }

        private void btnDeleteStateMachine_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Delete selected state machine?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No) { return; }

            if (lstStateMachines.SelectedIndex != -1 && m_interAnimationController != null)
            {
                MyObjectBuilder_AnimationSM target = m_interAnimationController.LinkToObjBuilder.StateMachines[lstStateMachines.SelectedIndex];

                // Layers that used the deleted machine by name have that reference set to null, so
                // none of them names a machine that is gone.
                foreach (MyObjectBuilder_AnimationLayer layer in m_interAnimationController.LinkToObjBuilder.Layers)
                {
                    if (layer.StateMachine == target.Name) { layer.StateMachine = null; }
                }

                List<MyObjectBuilder_AnimationSM> newStateMachineArray = m_interAnimationController.LinkToObjBuilder.StateMachines.ToList();
                newStateMachineArray.Remove(target);
                m_interAnimationController.LinkToObjBuilder.StateMachines = newStateMachineArray.ToArray();

                // Only the state machine list is refilled; the layers keep their entries.
                ReloadFromData(true, false);

                if (lstStateMachines.SelectedIndex != -1)
                {
                    propertiesSelected.SelectedObject = propertiesSelected.SelectedObject = m_interStateMachine;
                }
            }
        }

        // - - - - - - - - - - - - - - - - - -

        private void graphControlStateMachine_NodeDoubleClick(object sender, NodeEventArgs e)
        {
            Node node = e.Node;

            // The indexer throws if the double-clicked node's title has no wrapper.
            MyStateNodeInteraction nodeInter = m_interAllVisibleNodes[node.Title];

            if (nodeInter.LinkToObjBuilder.StateMachineName != null)
            {
                for (int i = 0; i < lstStateMachines.Items.Count; i++)
                {
                    if (lstStateMachines.GetItemText(lstStateMachines.Items[i]) == ((MyStateNodeSubmachineInteraction)nodeInter).StateMachine.SMName)
                    {
                        // Selecting a machine runs the selection handler, which rebuilds the
                        // graph, so m_interStateMachine is already the submachine's wrapper when
                        // it is shown in the grid.
                        lstStateMachines.SelectedIndex = i;
                        propertiesSelected.SelectedObject = m_interStateMachine;
                    }
                }
            }
            else
            {
                // A plain state opens the plugin's animation tree view for this node of its owning
                // machine.
                m_animationControllerPlugin.GoToAnimationTree(nodeInter.OwnerSM.Name, nodeInter.Name);
            }
        }

        private void lstLayers_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking a layer has the same effect as the button that shows the layer's
            // state machine.
            btnShowStateMachine_Click(sender, e);
        }

        private void WindowAnimationStateMachine_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so the form sees key presses before its controls and forwards all
            // of them to the plugin's global handler.
            m_animationControllerPlugin.GlobalKeyDown(sender, e);
        }

        private void graphControlStateMachine_KeyDown(object sender, KeyEventArgs e)
        {
            // Focuses the grid row of the property called Name and sends F4 to it. First throws if
            // the selected node exposes no property with that name.
            if (e.KeyCode == Keys.F2 && propertiesSelected.SelectedObject is MyStateNodeInteraction) // F2 -> rename selected node
            {
                GridItem nameProperty = propertiesSelected.EnumerateAllItems().First(item => item.PropertyDescriptor != null && item.PropertyDescriptor.Name == "Name");
                propertiesSelected.Focus();
                nameProperty.Select();
                SendKeys.SendWait("{F4}");
            }

            if (e.Control && e.KeyCode == Keys.C)
            {
                // Ctrl+C copies and Ctrl+V pastes; both are checked on every key press,
                // independently of F2.
                CopySelectedNodes();
            }

            if (e.Control && e.KeyCode == Keys.V)
            {
                PasteNodes();
            }
        }

        private void CopySelectedNodes()
        {
            MyStateNodeInteraction[] nodes = GetSelectedNodes();
            // With no focused node or node selection there is nothing to copy.
            if (nodes == null) { return; }

            // Passes every visible transition along with the selected nodes.
            MyAnimationStateMachineClipboard.Copy(m_interStateMachine, nodes, m_interAllVisibleTransitions.Values.ToArray());
        }

        private void PasteNodes()
        {
            if (m_interStateMachine == null)
            {
                return;
            }

            // Pastes into the current machine's builder, passing the owning controller's builder
            // as well, then rebuilds the graph to show the pasted data.
            MyAnimationStateMachineClipboard.Paste(m_interStateMachine.LinkToObjBuilder, m_interStateMachine.OwnerAC.LinkToObjBuilder);
            ReloadFromData(false, false);
        }

        /// <summary>
        /// Gets selected VISUAL states.
        /// </summary>
        private MyStateNodeInteraction[] GetSelectedNodes()
        {
            // Returns one node for a single focused node and all its nodes for a multi-node
            // selection; any other focus, or none, gives null.
            if (graphControlStateMachine.FocusElement == null) { return null; }

            if (graphControlStateMachine.FocusElement.ElementType == ElementType.Node)
            {
                // First throws if a focused GUI node has no wrapper in the dictionary.
                MyStateNodeInteraction node = m_interAllVisibleNodes.Values.First(x => x.NodeInGui == graphControlStateMachine.FocusElement);
                return new[] {node};
            }
            else if (graphControlStateMachine.FocusElement.ElementType == ElementType.NodeSelection)
            {
                NodeSelection selection = (NodeSelection) graphControlStateMachine.FocusElement;
                List<MyStateNodeInteraction> collectedNodes = new List<MyStateNodeInteraction>();

                foreach (Node guiNode in selection.Nodes)
                {
                    MyStateNodeInteraction interNode = m_interAllVisibleNodes.Values.First(x => x.NodeInGui == guiNode);
                    collectedNodes.Add(interNode);
                }

                if (collectedNodes.Count <= 0) { return null; }

                return collectedNodes.ToArray();
            }

            return null;
        }

        private void tooltip_Popup(object sender, PopupEventArgs e)
        {

        }

        /// <summary>
        /// Element for which the tooltip was last updated, so the tooltip is only changed when the
        /// hovered element changes.
        /// </summary>
        private IElement lastElement;

        private void graphControlStateMachine_MouseMove(object sender, MouseEventArgs e)
        {
            IElement hovered = graphControlStateMachine.HoverElement;
            // Hovering over a node leaves both the tooltip and lastElement as they are; only empty
            // space and connections are handled.
            if (hovered == null || hovered is NodeConnection)
            {
                if (lastElement != hovered)
                {
                    if (hovered == null)
                    {
                        tooltip.SetToolTip(graphControlStateMachine, null);
                    }
                    else
                    {
                        foreach (KeyValuePair<MyPairFromTo, MyStateTransitionInteraction> trans in this.m_interAllVisibleTransitions)
                        {
                            if (trans.Value.TransitionInGui == hovered)
                            {
                                // Shows the hovered transition's conditions in long form; empty
                                // space clears the tooltip.
                                tooltip.SetToolTip(graphControlStateMachine, trans.Value.Conditions.ToLongString());
                            }
                        }
                    }
                    lastElement = hovered;

                }
            }
        }

        public void HighlightActiveNodes()
        {
            // The debugging helper marks nodes through the wrappers, and Refresh repaints the
            // graph at once so the marks appear.
            AnimationControllerDebugging.HighlightStateNodes(this.m_interAllVisibleNodes);
            graphControlStateMachine.Refresh();
        }

        private void graphControlStateMachine_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the graph opens the condition editor only when a transition is
            // selected in the grid.
            MyStateTransitionInteraction transition = propertiesSelected.SelectedObject as MyStateTransitionInteraction;
            if (transition != null)
            {
                MyConditionsEditing conds = transition.Conditions;
                WindowEditTransitionConditions window = new WindowEditTransitionConditions();
                window.SetConditions(conds.Conditions);
                window.SetFromTo(conds.Transition.NodeInteractionFrom.Name, conds.Transition.NodeInteractionTo.Name);
                // Changes are kept only on OK. The edited conditions are assigned back to the
                // transition's Conditions property rather than only changed in place.
                if (window.ShowDialog() == DialogResult.OK)
                {
                    conds.Conditions = window.GetConditions();
                    transition.Conditions = conds;
                }
            }
        }
    }
}
