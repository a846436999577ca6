/*
 * Implements a binary-operation node for the visual script editor. It shows an operator drop-down
 * and two operand rows, and it keeps the chosen operator and the node's links in an arithmetic
 * object builder. InitVisuals builds the items and selects the stored operator. Picking a
 * different operator writes it back and drops the Input B link and every output link. Connect and
 * disconnect events record the peer IDs in the builder through WriteConnectionData, and
 * RecreateConnections rebuilds the output links from those IDs after loading. Types come from the
 * operands: comparison operators give bool, "+" with a string operand gives string, and otherwise
 * the operand's type is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Graph;
using Graph.Items;
using VRage.Game;
using VisualScriptingPlugin.Utils;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeArithmeticInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// An operator's position in this array is its drop-down index.
        /// SelectOperationFromObjectBuilder falls back to index 0, which is "+", when the stored
        /// text is not found.
        /// </summary>
        private static readonly string[] ALLOWED_OPERATIONS = new string[] {"+", "-", "/", "*",
                                                                            "==", "!=", "<", ">", ">=", "<="};

        /// <summary>
        /// The pattern is unanchored, so it matches any operator containing one of these pieces.
        /// For example, "&lt;=" matches through "&lt;" and "&gt;=" matches through "&gt;". None of
        /// "+", "-", "/" or "*" contain them, so those operators stay non-boolean.
        /// </summary>
        private static readonly string BoolOperationPattern = "(==|!=|<|>|>=|=<)";

        private NodeDropDownItem m_operationDropDown;
        /// <summary>
        /// A single item holds the Input B connector and the node's only output connector, so Input
        /// B and the output share one parameter item.
        /// </summary>
        private NodeTwoSideLabelItem m_inputBAndOutput;
        private NodeTwoSideLabelItem m_inputA;

        /// <summary>
        /// The base builder is cast on every access, so the node must have been built with an
        /// arithmetic builder, or this throws InvalidCastException.
        /// </summary>
        protected MyObjectBuilder_ArithmeticScriptNode ObjectBuilder { get { return (MyObjectBuilder_ArithmeticScriptNode) m_objectBuilder; } }

        #region Unity

        public override string ToString()
        {
            return "Arithmetic" + NodeID + ": " + ObjectBuilder.Operation;
        }

        public MyScriptNodeArithmeticInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
        }

        /// <summary>
        /// The item references are cleared only after the base class has disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            m_operationDropDown = null;
            m_inputA = null;
            m_inputBAndOutput = null;
        }

        #endregion

        #region Visual Scripting

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Title = "Arithmetic";
            Node.Tag = this;

            m_inputA = new NodeTwoSideLabelItem("Input A", "", true, false);
            m_inputBAndOutput = new NodeTwoSideLabelItem("Input B", "Output", true, true);
            m_operationDropDown = new NodeDropDownItem(ALLOWED_OPERATIONS, 0, false, false);
            
            // This runs before the handler is attached, so selecting the stored operator does not
            // trigger the link-dropping handler.
            SelectOperationFromObjectBuilder();

            m_operationDropDown.SelectionChanged += OperationDropDownOnSelectionChanged;

            // Items are added in this order: the operator, then Input A, then Input B with the
            // output.
            Node.AddItem(m_operationDropDown);
            Node.AddItem(m_inputA);
            Node.AddItem(m_inputBAndOutput);
        }

        /// <summary>
        /// Stores the chosen operator text, then removes the Input B link and every link leaving
        /// the output. The output type can change with the operator; for example, switching "+" to
        /// "==" turns the output into bool, and this step keeps links typed for the old operator
        /// from lingering.
        /// </summary>
        private void OperationDropDownOnSelectionChanged(object sender, AcceptNodeSelectionChangedEventArgs args)
        {
            ObjectBuilder.Operation = m_operationDropDown.Items[args.Index];

            if (m_inputBAndOutput.Input.Connectors.FirstOrDefault() != null)
                Container.Disconnect(m_inputBAndOutput.Input.Connectors.First());

            // The links are copied to an array first, so the loop does not walk the connector
            // collection that Disconnect changes.
            NodeConnection[] connections = m_inputBAndOutput.Output.Connectors.ToArray();

            for (int i = 0; i < connections.Length; i++)
                Container.Disconnect(connections[i]);
        }

        /// <summary>
        /// The input type comes from the other operand's link: for Input A that is Input B's link,
        /// and for any other connector it is Input A's link. If that link is missing, the result
        /// is null, even when the queried input is linked.
        /// </summary>
        public override Type GetInputType(NodeConnector input)
        {
            //Decide type by checking input connectors
            if (m_inputA.Input.HasConnection || m_inputBAndOutput.Input.HasConnection)
            {
                // Starts from Input B's link and is replaced by Input A's link unless the query is
                // for Input A itself.
                NodeConnection c = m_inputBAndOutput.Input.Connectors.FirstOrDefault();

                if (m_inputA.Input != input)
                    c = m_inputA.Input.Connectors.FirstOrDefault();

                if (c != null)
                {
                    //The item will decide the type
                    MyScriptNodeInteraction other = c.From.Node.Tag as MyScriptNodeInteraction;

                    // A constant source is typed as string whatever its own output type is.
                    if (other is MyScriptNodeConstantInteraction)
                        return typeof(string);
                    else if (other != null)
                        return other.GetOutputType(c.From);
                }
                    
            }

            return null;
        }

        public override Type GetOutputType(NodeConnector output)
        {
            // Reads the drop-down rather than the builder; the selection handler keeps the two in
            // step.
            string op = m_operationDropDown.Items[m_operationDropDown.SelectedIndex];
            
            // For example, "==", "<" or ">=" return bool before any operand is looked at.
            if (Regex.IsMatch(op, BoolOperationPattern))
                return typeof(bool);

            // Only "+" can yield string. For example, a string linked on Input A and an int on
            // Input B give string; with no string operand, the method falls through to the operand
            // type.
            if (op == "+")
            {
                Type inputA = null;
                Type inputB = null;

                if (m_inputA.Input.HasConnection)
                {
                    NodeConnection c1 = m_inputA.Input.Connectors.FirstOrDefault();

                    var node = c1.From.Node.Tag as MyScriptNodeInteraction;

                    if (node != null)
                        inputA = node.GetOutputType(c1.From);
                }

                if (m_inputBAndOutput.Input.HasConnection)
                {
                    NodeConnection c = m_inputBAndOutput.Input.Connectors.FirstOrDefault();

                    var node = c.From.Node.Tag as MyScriptNodeInteraction;

                    if (node != null)
                        inputB = node.GetOutputType(c.From);
                }

                if (inputA == typeof(string) || inputB == typeof(string))
                    return typeof(string);
            }

            // The output connector is not Input A's connector, so this resolves through Input A's
            // link.
            return GetInputType(output);
        }

        /// <summary>
        /// A new link is written into the builder.
        /// </summary>
        public override void OnNodeConnected(NodeConnection connection)
        {
            WriteConnectionData(connection, false);
        }

        /// <summary>
        /// A removed link is cleared from the builder by passing reset as true.
        /// </summary>
        public override void OnNodeDisconnected(NodeConnection connection)
        {
            WriteConnectionData(connection, true);
        }

        /// <summary>
        /// Names this node's end of a link. An outgoing link from the Input B/Output item is
        /// "Output", and any other outgoing link gives null. An incoming link is "Input_A" when it
        /// lands on Input A, and "Input_B" for any other item.
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            string paramName;

            //The connection goes from us
            if (connection.From.Node == Node)
            {
                //If its the output its the only thing we know
                if (connection.From.Item == m_inputBAndOutput)
                {
                    paramName = "Output";
                }
                else
                    return null;
            }
            else
            {
                //Decide which input this connection goes to
                if (connection.To.Item == m_inputA)
                    paramName = "Input_A";
                else
                    paramName = "Input_B";
            }

            return paramName;
        }

        /// <summary>
        /// Inverse of GetParamNameFromConnection. "Output" and "Input_B" both map to the shared
        /// item, and an unknown name gives null.
        /// </summary>
        public override NodeItem GetItemFromParamName(string name)
        {
            switch (name)
            {
                case "Output":
                    return m_inputBAndOutput;
                case "Input_A":
                    return m_inputA;
                case "Input_B":
                    return m_inputBAndOutput;
                    
                default:
                {
                    return null;
                }
            }
        }
        #endregion

        /// <summary>
        /// The node has no sequence-flow connector and only passes values.
        /// </summary>
        public override NodeItem GetSequenceFlowItem()
        {
            return null;
        }

        /// <summary>
        /// Only outgoing links are rebuilt, from OutputNodeIDs. InputAID and InputBID are not
        /// connected here; they are only passed to CheckAndRemoveInvalid.
        /// </summary>
        public override void RecreateConnections()
        {
            //For each output node link our input into theirs
            for (int i = 0; i < ObjectBuilder.OutputNodeIDs.Count(); i++)
            {
                var connection = ObjectBuilder.OutputNodeIDs[i];
                MyScriptNodeInteraction other =  MyInteractionHandler.Instance.TryGetInteractionByID(connection.NodeID);

                // An entry with ID -1, or with no live node, is logged and removed. The index is
                // stepped back so the element shifted into slot i is still visited; for example,
                // removing index 2 of 5 moves the old index 3 to index 2.
                if (connection.NodeID == -1 || other == null)
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                        VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + connection.NodeID);
                    ObjectBuilder.OutputNodeIDs.RemoveAt(i);
                    i--;
                    continue;
                }

                var outputNode = other.GetItemFromParamName(connection.VariableName);

                // If the target does not know the stored parameter name, the entry stays in the
                // list but no link is drawn.
                if (outputNode != null)
                    Container.Connect(m_inputBAndOutput, outputNode);
            }

            VisualScriptingTools.CheckAndRemoveInvalid(ref ObjectBuilder.InputAID, "Arithmetic node " + NodeID);
            VisualScriptingTools.CheckAndRemoveInvalid(ref ObjectBuilder.InputBID, "Arithmetic node " + NodeID);
        }

        /// <summary>
        /// Mirrors a link into the builder. Outgoing links go into the OutputNodeIDs list. Incoming
        /// links go into InputAID or InputBID, chosen by the target connector. The reset flag is
        /// passed on so a disconnect clears the entry instead of writing it.
        /// </summary>
        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            // While DisableObjectBuilderInteraction is set, the builder is not changed at all.
            if (DisableObjectBuilderInteraction)
                return;


            MyScriptNodeInteraction other;

            if (connection.From.Node == Node)
            {
                other = connection.To.Node.Tag as MyScriptNodeInteraction;
                VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputNodeIDs, other, connection, reset);
            }
            else if (connection.To.Node == Node)
            {
                other = connection.From.Node.Tag as MyScriptNodeInteraction;

                if (connection.To == m_inputA.Input)
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref ObjectBuilder.InputAID, other, connection, reset);
                else if (connection.To == m_inputBAndOutput.Input)
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref ObjectBuilder.InputBID, other, connection, reset);
            }
        }

        /// <summary>
        /// Searches by exact text. When nothing matches, index 0 is selected and
        /// ObjectBuilder.Operation keeps its unmatched text, because the handler is not attached
        /// yet.
        /// </summary>
        private void SelectOperationFromObjectBuilder()
        {
            for (int i = 0; i < ALLOWED_OPERATIONS.Length; i++)
                if (ALLOWED_OPERATIONS[i] == ObjectBuilder.Operation)
                {
                    m_operationDropDown.SelectedIndex = i;
                    return;
                }

            //Default if something shady has been passed
            m_operationDropDown.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the arithmetic fields onto the base copy. The link IDs go through Copy with
        /// idChangeMap, while Type, Operation, ValueA and ValueB are copied as they are. If the
        /// base copy is not an arithmetic builder, the cast gives null and null is returned.
        /// </summary>
        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            var ob = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_ArithmeticScriptNode;

            if (ob != null)
            {
                ob.InputAID = Copy(ObjectBuilder.InputAID, idChangeMap);
                ob.InputBID = Copy(ObjectBuilder.InputBID, idChangeMap);
                ob.Type = ObjectBuilder.Type;
                ob.Operation = ObjectBuilder.Operation;
                ob.ValueA = ObjectBuilder.ValueA;
                ob.ValueB = ObjectBuilder.ValueB;

                Copy(ObjectBuilder.OutputNodeIDs, ob.OutputNodeIDs, idChangeMap);
            }
            return ob;
        }

        /// <summary>
        /// Resets any input whose node ID is missing from validIds to MyVariableIdentifier.Default,
        /// and prunes the output list through RemoveInvalids.
        /// </summary>
        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            if (!validIds.Contains(ObjectBuilder.InputAID.NodeID))
                ObjectBuilder.InputAID = MyVariableIdentifier.Default;
            if (!validIds.Contains(ObjectBuilder.InputBID.NodeID))
                ObjectBuilder.InputBID = MyVariableIdentifier.Default;

            RemoveInvalids(ObjectBuilder.OutputNodeIDs, validIds);
        }
    }
}
