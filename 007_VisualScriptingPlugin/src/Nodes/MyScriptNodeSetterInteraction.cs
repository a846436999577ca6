/*
 * Edits a variable-setter script node in a graph editor. It binds the node to one declared
 * variable picked from a drop-down and stores the chosen name, a typed-in value and the connection
 * ids in the node's object builder. The value is shown either as an editable text box or as a
 * label that accepts an incoming value connection. The node subscribes to the bound variable's
 * NameChanged, TypeChanged and Removed events, and moves those subscriptions when the selection
 * changes. InitVisuals must run before any handler or Dispose can use the item fields. A
 * disconnected value input sets a flag, and the next container Paint swaps the label back to the
 * text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRageEditor.Managers.Logger;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeSetterInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// The drop-down is also the sequence-flow item. Both the incoming and the outgoing
        /// sequence connections attach to it, and WriteConnectionData tells them apart by whether
        /// the connection starts or ends here.
        /// </summary>
        private NodeDropDownItem m_variableNameBox;
        /// <summary>
        /// Holds a literal value. It is on the node only when no value connection exists and the
        /// bound type is not a class. Typed text reaches VariableValue only after the bound
        /// variable's Validator accepts it.
        /// </summary>
        private NodeTextBoxItem m_valueBox;
        /// <summary>
        /// Replaces the text box when the value comes from a connection or the bound type is a
        /// class. GetItemFromParamName returns this item for every name.
        /// </summary>
        private NodeLabelItem m_valueLabel;
        /// <summary>
        /// The variable whose three events currently point at this node's handlers. It is null when
        /// nothing is selected or after the variable is removed.
        /// </summary>
        private MyScriptNodeVariableInteraction m_boundVariableInteraction;
        /// <summary>
        /// Set when a connection into the label is removed. ControllerOnPaint reads it on the next
        /// repaint, restores the text box unless the bound type is a class, and then clears it.
        /// </summary>
        private bool m_performSwitchToValueBox;

        protected MyObjectBuilder_VariableSetterScriptNode ObjectBuilder => (MyObjectBuilder_VariableSetterScriptNode) m_objectBuilder;

        public virtual bool IsSequentialyDependent => true;


        /// <summary>
        /// For example, node 5 bound to "counter" prints "Setter 5: counter".
        /// </summary>
        public override string ToString()
        {
            return "Setter " + NodeID + ": " + ObjectBuilder.VariableName;
        }

        public MyScriptNodeSetterInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            // IndexOf gives -1 when the stored name is not among the declared variables.
            var variableNameList = MyInteractionHandler.Instance.DeclaredVariables.Select(variable => variable.VariableName).ToArray();
            int selectedIndex = variableNameList.ToList().IndexOf(ObjectBuilder.VariableName);


            Node.Title = "Setter";
            Node.Tag = this;
            Node.BackgroundBrush = new SolidBrush(Color.CornflowerBlue);

            // The first variable with a matching name is bound. With no match, the field stays
            // null and no events are subscribed.
            m_boundVariableInteraction =
                MyInteractionHandler.Instance.DeclaredVariables.FirstOrDefault(variable => variable.VariableName == ObjectBuilder.VariableName);

            if (m_boundVariableInteraction != null)
            {
                m_boundVariableInteraction.NameChanged += BoundVariableInteractionOnNameChanged;
                m_boundVariableInteraction.TypeChanged += BoundVariableInteractionOnTypeChanged;
                m_boundVariableInteraction.Removed += BoundVariableInteractionOnRemoved;
            }

            selectedIndex = selectedIndex >= 0 ? selectedIndex : -1;
            m_variableNameBox = new NodeDropDownItem(variableNameList, selectedIndex, true, true);
            m_variableNameBox.SelectionChanged += VariableNameBoxOnSelectionChanged;
            m_variableNameBox.DoubleClicked += VariableNameBoxOnDoubleClicked;

            // The text box starts with the value stored in the builder, so a reloaded node shows
            // its saved literal.
            m_valueBox = new NodeTextBoxItem(ObjectBuilder.VariableValue, true, false);
            m_valueBox.TextChanged += ValueBoxOnTextChanged;

            m_valueLabel = new NodeLabelItem("value", true, false);

            Node.AddItem(m_variableNameBox);

            // The label is chosen when a value connection is stored (NodeID other than -1) or the
            // bound type is a reference type. For example, a string variable has IsClass true and
            // gets the label, while an int variable with no connection gets the text box.
            if (ObjectBuilder.ValueInputID.NodeID != -1
                || (m_boundVariableInteraction != null && m_boundVariableInteraction.Type.IsClass))
            {
                Node.AddItem(m_valueLabel);
            }
            else
            {
                Node.AddItem(m_valueBox);
            }

            // This subscription is what lets the deferred switch in ControllerOnPaint run at all.
            Container.Paint += ControllerOnPaint;

            // When the stored name was not found and variables exist, the first one is
            // preselected.
            if (selectedIndex < 0 && variableNameList.Length > 0)
            {
                m_variableNameBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Unsubscribes from the container and the bound variable before base disposal, so objects
        /// that outlive this node stop invoking its handlers. The Container check covers a node
        /// whose visuals were never initialised.
        /// </summary>
        public override void Dispose()
        {
            if (Container != null)
            {
                Container.Paint -= ControllerOnPaint;
            }

            if (m_boundVariableInteraction != null)
            {
                m_boundVariableInteraction.NameChanged -= BoundVariableInteractionOnNameChanged;
                m_boundVariableInteraction.TypeChanged -= BoundVariableInteractionOnTypeChanged;
                m_boundVariableInteraction.Removed -= BoundVariableInteractionOnRemoved;
            }

            base.Dispose();

            m_variableNameBox = null;
            m_valueBox = null;
            m_valueLabel = null;
            m_boundVariableInteraction = null;
        }

        private void ControllerOnPaint(object sender, PaintEventArgs paintEventArgs)
        {
            // A class-typed variable keeps the label, so the pending request is dropped without
            // touching the items.
            if (m_performSwitchToValueBox)
            {
                if (m_boundVariableInteraction != null && m_boundVariableInteraction.Type.IsClass)
                {
                    m_performSwitchToValueBox = false;
                }
            }

            if (m_performSwitchToValueBox)
            {
                // The swap happens on the next repaint rather than inside the disconnect callback
                // that set the flag.
                Node.RemoveItem(m_valueLabel);
                Node.AddItem(m_valueBox);
                m_performSwitchToValueBox = false;
            }
        }

        private void VariableNameBoxOnDoubleClicked(object o, NodeItemEventArgs nodeItemEventArgs)
        {
            // Rebuilds the drop-down from the current declared variables, so variables added or
            // renamed elsewhere appear.
            var newVariables =
                MyInteractionHandler.Instance.DeclaredVariables.Select(variable => variable.VariableName).ToList();

            int selectedIndex = -1;

            if (m_boundVariableInteraction != null)
            {
                string boundVariableName = m_boundVariableInteraction.VariableName;
                selectedIndex = newVariables.IndexOf(boundVariableName);
            }

            var array = newVariables.ToArray();
            if (m_variableNameBox.Items != array)
            {
                m_variableNameBox.Items = array;
                // The bound variable is reselected only if it still appears in the fresh list.
                if (selectedIndex != -1 && selectedIndex < array.Length)
                {
                    m_variableNameBox.SelectedIndex = selectedIndex;
                }
            }
        }

        private void VariableNameBoxOnSelectionChanged(object sender, AcceptNodeSelectionChangedEventArgs args)
        {
            // While builder interaction is disabled, selection changes leave both the binding and
            // the builder untouched.
            if (DisableObjectBuilderInteraction)
            {
                return;
            }

            var oldInteraction = m_boundVariableInteraction;

            // A negative index clears the binding, and nothing further is looked up.
            if (args.Index < 0)
            {
                m_boundVariableInteraction = null;
                ObjectBuilder.VariableName = string.Empty;
                return;
            }

            // Items is null after the bound variable was removed, and there is then nothing to
            // index.
            if (m_variableNameBox.Items == null)
            {
                return;
            }

            var newInteraction =
                MyInteractionHandler.Instance.DeclaredVariables.FirstOrDefault(variable =>
                    variable.VariableName == m_variableNameBox.Items[args.Index]);

            // The new variable is subscribed before the old one is unsubscribed. If the same
            // variable is picked again, each handler is added once and removed once, leaving a
            // single subscription of each.
            if (newInteraction != null)
            {
                m_boundVariableInteraction = newInteraction;
                m_boundVariableInteraction.NameChanged += BoundVariableInteractionOnNameChanged;
                m_boundVariableInteraction.TypeChanged += BoundVariableInteractionOnTypeChanged;
                m_boundVariableInteraction.Removed += BoundVariableInteractionOnRemoved;
                ObjectBuilder.VariableName = m_variableNameBox.Items[args.Index];
            }
            else
            {
                // Cancelling rejects the selection. The previous binding and the stored name stay
                // as they were.
                args.Cancel = true;
                VisualScriptingTools.Log.AddLog("Variable does not exist.", LogSeverity.Warning);
                return;
            }

            if (oldInteraction != null)
            {
                oldInteraction.NameChanged -= BoundVariableInteractionOnNameChanged;
                oldInteraction.TypeChanged -= BoundVariableInteractionOnTypeChanged;
                oldInteraction.Removed -= BoundVariableInteractionOnRemoved;
            }

            if (m_boundVariableInteraction.Type.IsClass)
            {
                // Both items are removed before the label is added, so the label appears exactly
                // once whichever item was showing.
                Node.RemoveItem(m_valueBox);
                Node.RemoveItem(m_valueLabel);
                Node.AddItem(m_valueLabel);
            }
            else
            {
                // A value type keeps the label while a value connection exists on either item. The
                // text box returns only when nothing is connected.
                if (m_valueLabel.Input.HasConnection || m_valueBox.Input.HasConnection)
                {
                    return;
                }

                Node.RemoveItem(m_valueLabel);
                Node.AddItem(m_valueBox);
            }
        }

        private void BoundVariableInteractionOnRemoved()
        {
            // Unsubscribes before the reference is nulled, because the variable object is no
            // longer reachable from this node afterwards.
            m_boundVariableInteraction.NameChanged -= BoundVariableInteractionOnNameChanged;
            m_boundVariableInteraction.TypeChanged -= BoundVariableInteractionOnTypeChanged;
            m_boundVariableInteraction.Removed -= BoundVariableInteractionOnRemoved;
            m_boundVariableInteraction = null;
            m_variableNameBox.Items = null;
            // The binding is dropped even while builder interaction is disabled; only the name and
            // selection reset are skipped.
            if (DisableObjectBuilderInteraction)
            {
                return;
            }

            ObjectBuilder.VariableName = string.Empty;
            m_variableNameBox.SelectedIndex = 0;
        }

        private void BoundVariableInteractionOnNameChanged(string newName)
        {
            // The rename is written into the builder and into the displayed list entry in place,
            // so the selection index stays the same.
            ObjectBuilder.VariableName = newName;
            m_variableNameBox.Items[m_variableNameBox.SelectedIndex] = newName;
        }

        private void BoundVariableInteractionOnTypeChanged(Type type)
        {
            // A type change matters here only when a value connection is stored, because an
            // unconnected text value is not rechecked.
            if (ObjectBuilder.ValueInputID.NodeID == -1)
            {
                return;
            }

            var node = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.ValueInputID.NodeID);

            // The stored id points to a node that no longer exists, so it is reset to the default
            // identifier.
            if (node == null)
            {
                VisualScriptingTools.Log.AddLog(
                    $"Removing corrupted connection to node {ObjectBuilder.ValueInputID}",
                    LogSeverity.Error);
                ObjectBuilder.ValueInputID = MyVariableIdentifier.Default;

                return;
            }

            // Reads the source node's output type for the first connection on the label, which is
            // where value connections end after SwitchValueBoxToLabel.
            var oldType = node.GetOutputType(m_valueLabel.Input.Connectors.First().From);

            // If IsAssignable rejects the pair, the stored id is cleared and the graph edge is
            // removed together.
            if (!MyInteractionHandler.IsAssignable(type, oldType))
            {
                ObjectBuilder.ValueInputID = MyVariableIdentifier.Default;
                Container.Disconnect(m_valueLabel.Input.Connectors.First());
            }
        }

        private void ValueBoxOnTextChanged(object sender, AcceptNodeTextChangedEventArgs args)
        {
            if (DisableObjectBuilderInteraction)
            {
                return;
            }

            // With no bound variable there is no Validator, so every edit is rejected.
            if (m_boundVariableInteraction == null)
            {
                args.Cancel = true;
                return;
            }

            if (!m_boundVariableInteraction.Validator.Validate(args.Text))
            {
                args.Cancel = true;
                return;
            }

            // The builder stores the raw validated text, not a converted value.
            ObjectBuilder.VariableValue = args.Text;
        }


        public override Type GetInputType(NodeConnector input)
        {
            // The sequence input on the drop-down carries no data. Every other input takes the
            // bound variable's type, or null when unbound.
            if (input.Item == m_variableNameBox)
            {
                return typeof(void);
            }
            return m_boundVariableInteraction?.Type;
        }

        public override Type GetOutputType(NodeConnector output)
        {
            // The node's only output is sequence flow.
            return typeof(void);
        }


        public override void OnNodeConnected(NodeConnection connection)
        {
            WriteConnectionData(connection, false);
        }

        public override void OnNodeDisconnected(NodeConnection connection)
        {
            WriteConnectionData(connection, true);
        }

        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            // After SwitchValueBoxToLabel, value connections end on m_valueLabel, so both items
            // are named here.
            if (connection.To.Node == Node && (connection.To.Item == m_valueBox || connection.To.Item == m_valueLabel))
            {
                return "Value";
            }

            return null;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            return m_valueLabel;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return m_variableNameBox;
        }

        public override void RecreateConnections()
        {
            // Only the outgoing sequence edge is drawn here. A missing target is logged, unless
            // suppressed, and the stored id is reset to -1.
            if (ObjectBuilder.SequenceOutputID != -1)
            {
                var target = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceOutputID);

                if (target != null)
                {
                    Container.Connect(m_variableNameBox, target.GetSequenceFlowItem());
                }
                else
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                    {
                        VisualScriptingTools.Log.AddLog(
                            $"Removing corrupted connection to node {ObjectBuilder.SequenceOutputID}",
                            LogSeverity.Error);
                    }
                    ObjectBuilder.SequenceOutputID = -1;
                }
            }

            // The two stored input ids are passed by reference, so CheckAndRemoveInvalid can reset
            // them in the builder.
            VisualScriptingTools.CheckAndRemoveInvalid(ref ObjectBuilder.SequenceInputID, "Setter Node " + NodeID);
            VisualScriptingTools.CheckAndRemoveInvalid(ref ObjectBuilder.ValueInputID, "Setter Node " + NodeID);
        }

        /// <summary>
        /// Routes a connection to the builder field that matches its endpoint item. With reset
        /// true, the field is cleared instead of written.
        /// </summary>
        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction)
            {
                return;
            }

            MyScriptNodeInteraction connectedNode;

            // A connection leaving the drop-down is the outgoing sequence link. Everything else
            // ends at one of this node's items.
            if (connection.From.Item == m_variableNameBox)
            {
                // On reset, connectedNode is null and its NodeID is never read.
                connectedNode = reset ? null : connection.To.Node.Tag as MyScriptNodeInteraction;
                ObjectBuilder.SequenceOutputID = reset ? -1 : connectedNode.NodeID;
            }
            else
            {
                connectedNode = reset ? null : connection.From.Node.Tag as MyScriptNodeInteraction;

                if (connection.To.Item == m_valueBox)
                {
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref ObjectBuilder.ValueInputID, connectedNode, connection, reset);

                    // A new connection into the text box replaces it with the label, so the value
                    // input becomes a label connector.
                    if (!reset)
                    {
                        SwitchValueBoxToLabel(connection);
                    }
                }
                else if (connection.To.Item == m_variableNameBox)
                {
                    ObjectBuilder.SequenceInputID = reset ? -1 : connectedNode.NodeID;
                }
                else if (connection.To.Item == m_valueLabel)
                {
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref ObjectBuilder.ValueInputID, connectedNode, connection, reset);

                    // Removing a label connection only requests the switch, which
                    // ControllerOnPaint carries out.
                    if (reset)
                    {
                        m_performSwitchToValueBox = true;
                    }
                }
            }
        }

        private void SwitchValueBoxToLabel(NodeConnection connection)
        {
            // Returns when the text box is already gone, so a repeated call changes nothing.
            if (!Node.Items.Contains(m_valueBox))
            {
                return;
            }

            // The source item is captured before Disconnect, so the same source can be reconnected
            // to the label.
            var from = connection.From.Item;

            Container.Disconnect(connection);
            Node.RemoveItem(m_valueBox);
            Node.AddItem(m_valueLabel);
            Container.Connect(from, m_valueLabel);
        }

        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            // The result is null when the base copy is not a setter builder. In that case no
            // fields are copied.
            var output = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_VariableSetterScriptNode;

            if (output != null)
            {
                output.VariableName = ObjectBuilder.VariableName;
                output.VariableValue = ObjectBuilder.VariableValue;

                // Copy maps each stored id through idChangeMap, so the copied node links to the
                // copied targets.
                output.SequenceOutputID = Copy(ObjectBuilder.SequenceOutputID, idChangeMap);
                output.SequenceInputID = Copy(ObjectBuilder.SequenceInputID, idChangeMap);
                output.ValueInputID = Copy(ObjectBuilder.ValueInputID, idChangeMap);
            }

            return output;
        }

        /// <summary>
        /// Any stored id missing from validIds is reset. For example, with validIds {3, 7} and
        /// SequenceOutputID 9, the output id becomes -1.
        /// </summary>
        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            if (!validIds.Contains(ObjectBuilder.SequenceOutputID))
            {
                ObjectBuilder.SequenceOutputID = -1;
            }

            if (!validIds.Contains(ObjectBuilder.SequenceInputID))
            {
                ObjectBuilder.SequenceInputID = -1;
            }

            if (!validIds.Contains(ObjectBuilder.ValueInputID.NodeID))
            {
                ObjectBuilder.ValueInputID = MyVariableIdentifier.Default;
            }
        }
    }
}
