/*
 * Shows a boolean logic gate in the graph editor and keeps its object builder's ValueInputs and
 * ValueOutputs matched to the connections drawn. InitVisuals builds a title button that shows the
 * operation, an "Out" label and a column of inputs tagged "In_n". For every operation except NOT,
 * a spare empty input is kept at the end so another operand can be wired. Connecting to the last
 * input grows the column through AddNewInput, and disconnecting or pasting trims surplus empty
 * inputs through TryToShrinkInputs. WriteConnectionData records each link, and RecreateConnections
 * rebuilds output links from the saved identifiers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.Game.VisualScripting;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeLogicGateInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// Input items in display order; the item at position i carries the tag "In_i", which is
        /// also the OriginName stored for it in ValueInputs.
        /// </summary>
        private readonly List<NodeItem> m_inputItems = new List<NodeItem>();
        private NodeItem m_outputLabel;
        private NodeItem m_titleItem;

        public MyScriptNodeLogicGateInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
        }

        public new MyObjectBuilder_LogicGateScriptNode ObjectBuilder => (MyObjectBuilder_LogicGateScriptNode) m_objectBuilder;

        public override void InitVisuals(GraphControl graph)
        {
            base.InitVisuals(graph);

            Node.ShowTitle = false;
            Node.Tag = this;

            Node.BackgroundBrush = new SolidBrush(Color.IndianRed);
            m_titleItem = new NodeButtonItem(ObjectBuilder.Operation.ToString());
            Node.AddItem(m_titleItem);
            m_outputLabel = new NodeLabelItem("Out", false, true);
            Node.AddItem(m_outputLabel);

            // NOT takes exactly one operand, so it gets a single input and never grows a spare.
            if (ObjectBuilder.Operation == MyObjectBuilder_LogicGateScriptNode.LogicOperation.NOT)
            {
                AddNewInput();
                return;
            }

            // Creates one input per saved value input plus one spare: with 2 saved inputs the loop
            // runs for i = 0, 1, 2 and creates In_0, In_1 and In_2.
            for (int i = 0; i <= ObjectBuilder.ValueInputs.Count; i++)
                AddNewInput();
        }

        public override void AfterPaste()
        {
            TryToShrinkInputs();
        }

        private void AddNewInput()
        {
            NodeLabelItem it = new NodeLabelItem("In", true, false);
            // The tag uses the input count before adding, so tags run In_0, In_1, ... in order and
            // match the names GetItemFromParamName looks up.
            it.Tag = "In_" + m_inputItems.Count;
            m_inputItems.Add(it);
            // The position equals the new input count, so each new input goes right after the
            // previous one, one slot past its list index.
            Node.InsertItem(m_inputItems.Count, it);
        }

        public override Type GetInputType(NodeConnector input) => typeof(bool);

        public override Type GetOutputType(NodeConnector output) => typeof(bool);

        private void TryToShrinkInputs()
        {
            // Trims from the end while the last two inputs are both unconnected, which leaves one
            // empty spare, and stops at the first pair where either is wired. Example: In_0 wired,
            // In_1 and In_2 empty: In_2 is removed, then In_1 stays because In_0 is wired. Only
            // trailing items go, so the remaining tags stay contiguous, and the loop bound i > 0
            // keeps at least one input.
            for (int i = m_inputItems.Count - 1; i > 0; i--)
            {
                if (!m_inputItems[i].Input.HasConnection && !m_inputItems[i - 1].Input.HasConnection)
                {
                    Node.RemoveItem(m_inputItems[i]);
                    m_inputItems.RemoveAt(i);
                }
                else
                    break;
            }
        }

        public override void OnNodeConnected(NodeConnection connection)
        {
            WriteConnectionData(connection, false);
            // A link into the last input means no empty spare is left, so one more input is added.
            if (ObjectBuilder.Operation != MyObjectBuilder_LogicGateScriptNode.LogicOperation.NOT &&
                ReferenceEquals(connection.To.Item, m_inputItems.Last()))
                AddNewInput();
        }

        public override void OnNodeDisconnected(NodeConnection connection)
        {
            WriteConnectionData(connection, true);
            // Runs after the reset, so the input that was just freed can be removed along with
            // other empty ones behind it.
            TryToShrinkInputs();
        }

        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            // While object-builder interaction is disabled, connection changes are not written to
            // ValueInputs or ValueOutputs.
            if (DisableObjectBuilderInteraction)
                return;
            // Links leaving the Out label are stored in ValueOutputs, keyed by the interaction of
            // the target node.
            if (ReferenceEquals(connection.From.Item, m_outputLabel))
            {
                //We are in custom data
                MyScriptNodeInteraction inter = connection.To.Node.Tag as MyScriptNodeInteraction;
                VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.ValueOutputs, inter, connection, reset);
            }
            else if (connection.To.Node == Node)
            {
                // Links arriving at one of this gate's inputs are keyed by that input's tag.
                string inputName = connection.To.Item.Tag as string;
                if (!reset)
                {
                    MyScriptNodeInteraction inter = connection.From.Node.Tag as MyScriptNodeInteraction;
                    // Each input holds at most one identifier: an entry with the same OriginName
                    // is overwritten, otherwise a new one is appended.
                    int index = ObjectBuilder.ValueInputs.FindIndex(ident => ident.OriginName == inputName);
                    MyVariableIdentifier newIdentifier = new MyVariableIdentifier
                    {
                        NodeID = inter.NodeID, OriginName = inputName, OriginType = MyVisualScriptingProxy.Signature(typeof(bool)), VariableName = inter.GetParamNameFromConnection(connection)
                    };
                    if (index == -1)
                        ObjectBuilder.ValueInputs.Add(newIdentifier);
                    else
                        ObjectBuilder.ValueInputs[index] = newIdentifier;
                }
                else
                {
                    // A reset drops every entry stored for that input name.
                    ObjectBuilder.ValueInputs.RemoveAll(ident => ident.OriginName == inputName);
                }
            }
        }

        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            // Gives the name the other side stores: "Output" for links leaving this gate,
            // otherwise the tag of the target item, such as "In_1".
            return connection.From.Node == Node ? "Output" : connection.To.Item.Tag as string;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            if (name == "Output")
                return m_outputLabel;
            // Returns null when no input has that tag.
            return m_inputItems.Find(item => (string) item.Tag == name);
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return null;
        }

        public override void RecreateConnections()
        {
            int i = 0;
            // The index advances only after a successful reconnect, because RemoveAt shifts later
            // entries down and the same index must be checked again. Entries are dropped when
            // their NodeID is -1, when the node no longer exists, or when that node has no item
            // with the saved VariableName. A warning is logged for the last two cases unless
            // messages are suppressed.
            while (i < ObjectBuilder.ValueOutputs.Count)
            {
                MyVariableIdentifier identifier = ObjectBuilder.ValueOutputs[i];
                if (identifier.NodeID == -1)
                {
                    ObjectBuilder.ValueOutputs.RemoveAt(i);
                    continue;
                }

                MyScriptNodeInteraction interaction = MyInteractionHandler.Instance.TryGetInteractionByID(identifier.NodeID);
                if (interaction == null)
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                        VisualScriptingTools.Log.AddLog($"Removing Output connection from Logic gate {NodeID} node of id {identifier.NodeID} was not found.",
                            VRageEditor.Managers.Logger.LogSeverity.Warning);
                    ObjectBuilder.ValueOutputs.RemoveAt(i);
                    continue;
                }

                NodeItem item = interaction.GetItemFromParamName(identifier.VariableName);
                if (item == null)
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                        VisualScriptingTools.Log.AddLog(
                            $"Removing Output connection from Logic gate {NodeID} item {identifier.VariableName} in node of id {identifier.NodeID} was not found.",
                            VRageEditor.Managers.Logger.LogSeverity.Warning);
                    ObjectBuilder.ValueOutputs.RemoveAt(i);
                    continue;
                }

                Container.Connect(m_outputLabel, item);
                i++;
            }
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            RemoveInvalids(ObjectBuilder.ValueInputs, validIds);
            RemoveInvalids(ObjectBuilder.ValueOutputs, validIds);
        }

        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            // The identifiers of both lists are passed through Copy with idChangeMap, and the
            // gate's operation is carried over.
            MyObjectBuilder_LogicGateScriptNode output = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_LogicGateScriptNode;
            if (output != null)
            {
                Copy(ObjectBuilder.ValueInputs, output.ValueInputs, idChangeMap);
                Copy(ObjectBuilder.ValueOutputs, output.ValueOutputs, idChangeMap);
                output.Operation = ObjectBuilder.Operation;
            }

            return output;
        }
    }
}
