/*
 * Wraps one animation state-machine node object builder and keeps it in step with its graph-editor
 * Node. Property setters validate and write the data layer first, then update the GUI title,
 * location, brush or label. Renaming and removal walk the transitions of every state machine in
 * the owning controller, resolving slash-separated addresses through submachine nodes to find
 * references to this node. The subclass for nodes that embed another machine adds a property-grid
 * field whose converter offers only machines that create no cycle, a breadth-first cycle search,
 * and a recursive listing of the leaf node paths reachable through the embedding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using AnimationControllerPlugin.Utils;
using Graph;
using Graph.Items;
using VRage.Game.ObjectBuilders;
using VRage.Game.ObjectBuilders.Animation;

namespace AnimationControllerPlugin.DataInteraction
{
    public class MyStateNodeInteraction
    {
        /// <summary>
        /// Node object in GUI.
        /// </summary>
        public Node NodeInGui;
        /// <summary>
        /// Game Data object that is linked with this node.
        /// </summary>
        public readonly MyObjectBuilder_AnimationSMNode LinkToObjBuilder;
        /// <summary>
        /// Owner state machine object (not necessarily in GUI).
        /// </summary>
        public readonly MyStateMachineInteraction OwnerSM;
        /// <summary>
        /// Default node size in GUI.
        /// </summary>
        private readonly System.Drawing.SizeF m_defaultSize;

        #region Visual properties in Property Grid

        /// <summary>
        /// State machine node name (used in transition definitions with path e.g. MachineA/Machine2A/StateB)
        /// </summary>
        public string Name
        {
            get { return LinkToObjBuilder.Name; }
            set
            {
                // When the name is unchanged, validation and reference renaming are skipped, but
                // the GUI title below is still reassigned.
                if (LinkToObjBuilder.Name != value)
                {
                    if (value == null || value.Trim().Length == 0)
                        throw new ArgumentException("Name cannot be empty.");

                    // Uniqueness is checked only among nodes of the owning state machine, so the
                    // same name may exist in other machines.
                    if (OwnerSM.LinkToObjBuilder.Nodes.Any(objBuilderNode => objBuilderNode != LinkToObjBuilder && objBuilderNode.Name == value))
                        throw new ArgumentException("This name is already used");

                    // Must run before the assignment below, because reference matching compares
                    // address segments against the current Name; after the assignment the old
                    // references would no longer match and would keep the stale name.
                    RenameTransitionReferencesToThis(value);
                    LinkToObjBuilder.Name = value;
                }

                if (NodeInGui != null)
                {
                    NodeInGui.Title = value;
                }
            }
        }

        /// <summary>
        /// Node position in editor.
        /// </summary>
        public System.Drawing.Point Location
        {
            get
            {
                // A node with no stored editor position reports (0,0).
                if (!LinkToObjBuilder.EdPos.HasValue)
                    return new System.Drawing.Point();
                else
                    return new System.Drawing.Point(LinkToObjBuilder.EdPos.Value.X, LinkToObjBuilder.EdPos.Value.Y);
            }
            set
            {
                // The setter always stores EdPos, so a node that had no position gains one on its
                // first assignment.
                LinkToObjBuilder.EdPos = new VRageMath.Vector2I(value.X, value.Y);

                if (NodeInGui != null)
                {
                    NodeInGui.Location = value;
                }
            }
        }

        /// <summary>
        /// Node type. Embedded state machines are derived from this type.
        /// </summary>
        public MyObjectBuilder_AnimationSMNode.MySMNodeType Type
        {
            get { return LinkToObjBuilder.Type; }
            set
            {
                LinkToObjBuilder.Type = value;
                // The brush and label both depend on Type, so they are rebuilt after every change.
                RefreshGuiNode();
            }
        }

        [Description("Values set when the node is expanded.")]
        [Editor(typeof(VariableCollectionEditorForm), typeof(UITypeEditor))]
        public List<MyObjectBuilder_AnimationSMVariable> Variables
        {
            // Returns the object builder's own list, so the collection editor changes the data
            // layer in place.
            get { return LinkToObjBuilder.Variables; }
        }

        /// <summary>
        /// The base class reports "No"; the submachine subclass overrides this to "yes".
        /// </summary>
        [DisplayName("Embedded state m.")]
        public virtual string IsEmbeddedStateMachine { get { return "No"; } }

        #endregion

        #region Lifetime related methods

        /// <summary>
        /// The order matters: the label item is added as the first item, because later label
        /// lookups take Items.First; a white brush is assigned so RefreshGuiNode has a brush to
        /// dispose; the location comes from Location, which is (0,0) when EdPos is unset.
        /// </summary>
        public MyStateNodeInteraction(MyStateMachineInteraction owner, MyObjectBuilder_AnimationSMNode linkToObjBuilder)
        {
            OwnerSM = owner;
            LinkToObjBuilder = linkToObjBuilder;
            NodeInGui = new Node(linkToObjBuilder.Name, null);
            m_defaultSize = NodeInGui.ItemSize;
            var label = new NodeLabelItem("", true, true);
            NodeInGui.AddItem(label);
            NodeInGui.Location = Location;
            NodeInGui.BackgroundBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);

            // Without a graph control the node exists only as data and as an unattached Node
            // object.
            if (OwnerSM.GuiGraphControl != null)
                OwnerSM.GuiGraphControl.AddNode(NodeInGui);

            // GetDefaultBackgroundBrush is virtual, so during a subclass's construction this call
            // already uses the subclass override.
            RefreshGuiNode();
        }

        /// <summary>
        /// Each call returns a new brush that the caller owns; RefreshGuiNode disposes the previous
        /// brush before storing the new one.
        /// </summary>
        public virtual System.Drawing.SolidBrush GetDefaultBackgroundBrush()
        {
            switch (Type)
            {
                case MyObjectBuilder_AnimationSMNode.MySMNodeType.State:
                    return new System.Drawing.SolidBrush(System.Drawing.Color.White);
                case MyObjectBuilder_AnimationSMNode.MySMNodeType.State_Pass:
                    return new System.Drawing.SolidBrush(System.Drawing.Color.SlateGray);
                case MyObjectBuilder_AnimationSMNode.MySMNodeType.State_Any:
                    return new System.Drawing.SolidBrush(System.Drawing.Color.MediumPurple);
                case MyObjectBuilder_AnimationSMNode.MySMNodeType.State_AnyButTgt:
                    return new System.Drawing.SolidBrush(System.Drawing.Color.MediumPurple);
            }
            // Any node type outside the four listed cases raises an exception rather than falling
            // back to a colour.
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Copies the GUI title and location back into the object builder directly, bypassing the
        /// Name setter's validation and transition renaming. Float coordinates are truncated by the
        /// int cast, so a location of 12.7 is stored as 12.
        /// </summary>
        public void CommitVisualValues()
        {
            if (LinkToObjBuilder != null && NodeInGui != null)
            {
                LinkToObjBuilder.Name = NodeInGui.Title;
                LinkToObjBuilder.EdPos = new VRageMath.Vector2I((int)NodeInGui.Location.X, (int)NodeInGui.Location.Y);
            }
        }
        #endregion

        #region Support methods

        private void RefreshGuiNode()
        {
            if (NodeInGui != null)
            {
                // The old brush is disposed before replacement; the constructor guarantees that a
                // brush exists here.
                NodeInGui.BackgroundBrush.Dispose();
                NodeInGui.BackgroundBrush = GetDefaultBackgroundBrush();

                // The label is expected to be the first item, as added by the constructor; if it
                // is not a NodeLabelItem, only the brush is refreshed.
                NodeLabelItem label = NodeInGui.Items.FirstOrDefault() as NodeLabelItem;
                if (label != null)
                {
                    switch (Type)
                    {
                        case MyObjectBuilder_AnimationSMNode.MySMNodeType.State:
                            label.Text = "";
                            NodeInGui.ShowTitle = true;
                            break;
                        case MyObjectBuilder_AnimationSMNode.MySMNodeType.State_Pass:
                            label.Text = "<pass>";
                            NodeInGui.ShowTitle = true;
                            break;
                        // The "any" node types hide their title and show only a placeholder label.
                        case MyObjectBuilder_AnimationSMNode.MySMNodeType.State_Any:
                            label.Text = "<any>";
                            NodeInGui.ShowTitle = false;
                            break;
                        case MyObjectBuilder_AnimationSMNode.MySMNodeType.State_AnyButTgt:
                            label.Text = "<any except target>";
                            NodeInGui.ShowTitle = false;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        public override string ToString()
        {
            return "<Node> " + Name;
        }

        private static readonly char[] m_separator = new char[] {'/'};

        /// <summary>
        /// Rewrites both the From and To addresses of every transition in every state machine of
        /// the controller; machines with a null Transitions array are skipped.
        /// </summary>
        private void RenameTransitionReferencesToThis(string newNodeName)
        {
            MyObjectBuilder_AnimationControllerDefinition acObjBuilder = OwnerSM.OwnerAC.LinkToObjBuilder;

            foreach (var stateMachine in acObjBuilder.StateMachines)
            {
                if (stateMachine.Transitions != null)
                    foreach (var transition in stateMachine.Transitions)
                    {
                        transition.From = RenameOneTransitionReferenceToThis(transition.From, stateMachine, newNodeName);
                        transition.To = RenameOneTransitionReferenceToThis(transition.To, stateMachine, newNodeName);
                    }
            }
        }

        /// <summary>
        /// Resolves the address one segment at a time, starting in the machine that owns the
        /// transition and stepping into embedded machines through each node's StateMachineName.
        /// Example: a transition in Root has To "Sub/Walk", and Root's node Sub embeds Legs, which
        /// owns this node Walk. At i=0, Sub is found in Root but does not match, so the search
        /// moves to Legs. At i=1, Walk matches, and the result is "Sub/NewName".
        /// </summary>
        private string RenameOneTransitionReferenceToThis(string referenceAddress, MyObjectBuilder_AnimationSM stateMachineHavingTransition, string newNodeName)
        {
            MyObjectBuilder_AnimationSM stateMachineObjBuilder = OwnerSM.LinkToObjBuilder;
            MyObjectBuilder_AnimationControllerDefinition acObjBuilder = OwnerSM.OwnerAC.LinkToObjBuilder;

            // Empty segments are dropped, so "/Sub//Walk" resolves like "Sub/Walk", and a renamed
            // address is rejoined without them.
            string[] addressSplit = referenceAddress.Split(m_separator, StringSplitOptions.RemoveEmptyEntries);
            var ownerSM = stateMachineHavingTransition;
            for (int i = 0; i < addressSplit.Length; i++)
            {
                var node = ownerSM.Nodes.FirstOrDefault(x => x.Name == addressSplit[i]);
                if (node == null)
                    return referenceAddress; //Not found - doesn't reference this node.

                // Machines and nodes are matched by name. A match can occur at an intermediate
                // segment, so a path that passes through this node into its embedded machine is
                // rewritten as well.
                if (ownerSM.Name == stateMachineObjBuilder.Name && node.Name == Name) //Reference to this node found?
                {
                    addressSplit[i] = newNodeName;
                    return string.Join("/", addressSplit);
                }

                // If a non-final segment is a plain node without StateMachineName, the lookup
                // below normally finds no machine, and the address is returned unchanged.
                if (i < addressSplit.Length - 1)
                {
                    //More addressing follows - get another submachine...
                    ownerSM = acObjBuilder.StateMachines.FirstOrDefault(x => x.Name == node.StateMachineName);
                    if (ownerSM == null)
                        return referenceAddress;
                }
            }

            // Every segment resolved, but none of them was this node.
            return referenceAddress;
        }

        /// <summary>
        /// Removes this state machine node only from the data layer.
        /// Keeps related nodes in the GUI.
        /// </summary>
        public void Remove_OnlyDataLayer()
        {
            // Transitions are removed while this node is still in the owner's Nodes, because
            // address resolution looks nodes up there.
            RemoveTransitionsReferencingThis_OnlyDataLayer();

            OwnerSM.LinkToObjBuilder.Nodes = MyArrayUtils.RemoveElement(OwnerSM.LinkToObjBuilder.Nodes, LinkToObjBuilder);
        }

        /// <summary>
        /// A transition is treated as referencing this node if renaming to "" would change either
        /// address. For example, a To of "Walk" becomes "", so a transition into Walk is dropped.
        /// Only transitions whose From and To are both unchanged are kept.
        /// </summary>
        protected void RemoveTransitionsReferencingThis_OnlyDataLayer()
        {
            MyObjectBuilder_AnimationControllerDefinition acObjBuilder = OwnerSM.OwnerAC.LinkToObjBuilder;

            var keepTransitions = new List<MyObjectBuilder_AnimationSMTransition>(32);

            foreach (var stateMachine in acObjBuilder.StateMachines)
            {
                // One buffer is reused for every machine and is cleared before each one.
                keepTransitions.Clear();

                if (stateMachine.Transitions != null)
                    foreach (var transition in stateMachine.Transitions)
                    {
                        if (transition.From == RenameOneTransitionReferenceToThis(transition.From, stateMachine, "") &&
                            transition.To == RenameOneTransitionReferenceToThis(transition.To, stateMachine, ""))
                        {
                            keepTransitions.Add(transition);
                        }
                    }

                // Every machine receives a new array, so one that had null Transitions ends up
                // with an empty array.
                stateMachine.Transitions = keepTransitions.ToArray();
            }
        }

        #endregion
    }

    class MyStateNodeSubmachineInteraction : MyStateNodeInteraction
    {
        public MyStateNodeSubmachineInteraction(MyStateMachineInteraction owner, MyObjectBuilder_AnimationSMNode linkToObjBuilder) : base(owner, linkToObjBuilder)
        {
            // Embedded-machine nodes are drawn light sky blue; the override below returns the same
            // colour on later refreshes.
            NodeInGui.BackgroundBrush = new System.Drawing.SolidBrush(System.Drawing.Color.LightSkyBlue);
            try
            {
                // Assigning through the property setter reuses its validation and label refresh.
                // If no machine name is stored yet, the first machine that is neither the owner
                // nor cyclic is chosen.
                StateMachine = new MyEmbeddedStateMachineField { SMName = linkToObjBuilder.StateMachineName ?? FindFirstValidSM() };
            }
            catch (Exception)
            {
                // The base constructor has already added the node to the graph control, so it is
                // removed again before rethrowing; otherwise a failed construction would leave a
                // node without data in the graph.
                if (OwnerSM.GuiGraphControl != null)
                    OwnerSM.GuiGraphControl.RemoveNode(NodeInGui);

                throw;
            }
        }

        public override System.Drawing.SolidBrush GetDefaultBackgroundBrush()
        {
            return new System.Drawing.SolidBrush(System.Drawing.Color.LightSkyBlue);
        }

        [DisplayName("Embedded state m.")]
        public override string IsEmbeddedStateMachine { get { return "yes"; } }

        /// <summary>
        /// Represents state machine that must be embedded to this node.
        /// Uses <see cref="MyEmbeddedStateMachineField"/> struct to inform the property grid about type conversion.
        /// </summary>
        [TypeConverter(typeof(MyEmbeddedStateMachineFieldTypeConverter))]
        public MyEmbeddedStateMachineField StateMachine
        {
            // The getter builds a new struct each time and includes OwnerNode, which the type
            // converter needs to reach the controller's machine list.
            get { return new MyEmbeddedStateMachineField { OwnerNode = this, SMName = LinkToObjBuilder.StateMachineName }; }
            set
            {
                // An unchanged name skips validation and transition cleanup; only the label is
                // refreshed.
                if (LinkToObjBuilder.StateMachineName != value.SMName)
                {
                    if (value.SMName == null || value.SMName.Trim().Length == 0)
                        throw new ArgumentException("State machine name cannot be empty.");

                    // The message uses the field's ToString, which returns SMName.
                    if (OwnerSM.OwnerAC.LinkToObjBuilder.StateMachines.All(objBuilderSM => objBuilderSM.Name != value.SMName))
                        throw new ArgumentException("No state machine having name " + value + " found.");

                    if (FindCyclicReference(value.SMName))
                        throw new ArgumentException("Cyclic reference found.");

                    // After this, addresses that pass through this node resolve into the new
                    // machine.
                    LinkToObjBuilder.StateMachineName = value.SMName;

                    //Remove obsoleted transitions.
                    RemoveTransitionsReferencingThis_OnlyDataLayer();
                }

                if (NodeInGui != null)
                {
                    //Refresh label.
                    var label = NodeInGui.Items.First() as NodeLabelItem;
                    if (label != null)
                    {
                        // The label shows the embedded machine name in parentheses, or "(???)"
                        // when none is stored.
                        if (LinkToObjBuilder.StateMachineName != null)
                            label.Text = "(" + LinkToObjBuilder.StateMachineName + ")";
                        else
                            label.Text = "(???)";
                    }
                }
            }
        }

        public override string ToString()
        {
            return "<Node(SM)> " + Name;
        }

        public struct MyEmbeddedStateMachineField
        {
            public string SMName;
            public MyStateNodeSubmachineInteraction OwnerNode;

            public override string ToString()
            {
                return SMName;
            }
        }

        /// <summary>
        /// Both standard-values overrides return true, so the property grid offers a closed
        /// dropdown instead of free text.
        /// </summary>
        public class MyEmbeddedStateMachineFieldTypeConverter : TypeConverter
        {
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                // Without a property descriptor the current value cannot be read, so no list is
                // offered.
                if (context.PropertyDescriptor == null) return null;

                var value = context.PropertyDescriptor.GetValue(context.Instance);
                if (value is MyEmbeddedStateMachineField)
                {
                    MyEmbeddedStateMachineField f = (MyEmbeddedStateMachineField)value;
                    var list = new List<MyEmbeddedStateMachineField>();

                    foreach (var sm in f.OwnerNode.OwnerSM.OwnerAC.LinkToObjBuilder.StateMachines)
                    {
                        // The owner machine and any machine that would create an embedding cycle
                        // are left out of the dropdown.
                        if (f.OwnerNode.OwnerSM.Name == sm.Name || f.OwnerNode.FindCyclicReference(sm.Name))
                            continue;

                        var storage = new MyEmbeddedStateMachineField { SMName = sm.Name, OwnerNode = f.OwnerNode };
                        list.Add(storage);
                    }

                    return new StandardValuesCollection(list);
                }
                return null;
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                // Only string can be handled.
                if (sourceType == typeof(string)) return true;
                return base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                // Only string can be handled.
                string v = value as string;
                if (v != null)
                {
                    // OwnerNode stays null; the StateMachine setter reads only SMName, so this is
                    // enough for assignment.
                    return new MyEmbeddedStateMachineField { SMName = v, OwnerNode = null };
                }
                return base.ConvertFrom(context, culture, value);
            }
        }

        #region Support methods

        private string FindFirstValidSM()
        {
            var fst = OwnerSM.OwnerAC.LinkToObjBuilder.StateMachines.FirstOrDefault(sm => sm.Name != OwnerSM.LinkToObjBuilder.Name && !FindCyclicReference(sm.Name));

            // Construction fails when every machine is either the owner or would create a cycle,
            // for example in a controller whose only machine is the owner.
            if (fst == null)
                throw new Exception("No suitable state machine found to be used by this node.");

            return fst.Name;
        }

        /// <summary>
        /// Looks for cyclic reference. Note this function is dependent on the passed sumbachine name that is used instead of
        /// the embedded SM name used in the reference node.
        /// </summary>
        private bool FindCyclicReference(string startFromSM = null)
        {
            HashSet<string> stateMachineHashSet = new HashSet<string>();

            Queue<string> smNameQueue = new Queue<string>(32);
            smNameQueue.Enqueue(startFromSM ?? OwnerSM.Name);

            while (smNameQueue.Count > 0)
            {
                string smName = smNameQueue.Dequeue();
                // Names are marked as visited when dequeued, so cycles that do not involve the
                // owner still end the search.
                stateMachineHashSet.Add(smName);

                //Get State machine with name smName
                MyObjectBuilder_AnimationSM sm = OwnerSM.OwnerAC.LinkToObjBuilder.StateMachines.FirstOrDefault(sm1 => sm1.Name == smName);
                // Unknown machine names and machines without nodes contribute no further links.
                if (sm == null || sm.Nodes == null)
                    continue;

                foreach (MyObjectBuilder_AnimationSMNode node in sm.Nodes)
                {
                    if (node.StateMachineName != null && !stateMachineHashSet.Contains(node.StateMachineName))
                    {
                        smNameQueue.Enqueue(node.StateMachineName);

                        if (node.StateMachineName == OwnerSM.Name)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns slash paths to every plain node reachable through this node's embedded machine,
        /// prefixed with this node's name. For example, if the machine has Walk and a node Sub that
        /// embeds a machine with Run, the result is "ThisNode/Walk" and "ThisNode/Sub/Run".
        /// </summary>
        public string[] GetSubmachineNodes()
        {
            HashSet<string> stateMachineHashSet = new HashSet<string>();
            List<string> resultList = new List<string>();
            GetSubmachineNodesInternal(Name + "/", StateMachine.SMName, stateMachineHashSet, resultList);

            return resultList.ToArray();
        }

        /// <summary>
        /// Searches depth-first with one shared visited set, so a machine reachable by two paths is
        /// listed only under the first path found, and cycles end the recursion.
        /// </summary>
        private void GetSubmachineNodesInternal(string prefix, string currentStateMachineName, HashSet<string> visitedSM, List<string> resultList)
        {
            visitedSM.Add(currentStateMachineName);

            //Get State machine with name currentStateMachineName
            MyObjectBuilder_AnimationSM sm = OwnerSM.OwnerAC.LinkToObjBuilder.StateMachines.FirstOrDefault(sm1 => sm1.Name == currentStateMachineName);

            if (sm == null || sm.Nodes == null)
                return;

            foreach (MyObjectBuilder_AnimationSMNode node in sm.Nodes)
            {
                if (node.StateMachineName == null)
                {
                    resultList.Add(prefix + node.Name);
                }
                else if (!visitedSM.Contains(node.StateMachineName))
                {
                    GetSubmachineNodesInternal(prefix + node.Name + "/", node.StateMachineName, visitedSM, resultList);
                }
            }
        }

        #endregion
    }
}
