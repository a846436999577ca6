/*
 * Shows a node that calls another script inside this graph: it takes that script's entry node
 * outputs as its inputs and that script's exit node inputs as its outputs. ReloadSignature finds
 * the named script's nodes through MyInteractionHandler, and LoadInputsAndOutputs builds one
 * two-sided row per index. Each row item maps to its resolved type and parameter name, and the
 * name-keyed maps point at the serialized entries in ObjectBuilder.Inputs and Outputs. Connect and
 * disconnect events write neighbour node IDs into those entries, and RecreateConnections reads
 * them back to rebuild graph links. InitVisuals must run first, because it creates the label item
 * used as the sequence connector and fills the maps.
 */
using Graph;
using Graph.Items;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.VisualScripting;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeScriptInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// Maps each row item that has an input side to the parameter's resolved type and name.
        /// GetInputType, WriteConnectionData and GetParamNameFromConnection index this map
        /// directly, so looking up a connector whose item is missing here throws.
        /// </summary>
        private readonly Dictionary<NodeItem, Tuple<Type, string>> m_itemsToInputs = new Dictionary<NodeItem, Tuple<Type, string>>();
        private readonly Dictionary<NodeItem, Tuple<Type, string>> m_itemsToOutputs = new Dictionary<NodeItem, Tuple<Type, string>>();
        /// <summary>
        /// Each value is the same object that sits in ObjectBuilder.Outputs, reached by name. The
        /// ref use of a field through the input map's indexer only compiles for reference types, so
        /// writes through these maps change the serialized data.
        /// </summary>
        private readonly Dictionary<string, MyOutputParameterSerializationData> m_outputNamesToData = new Dictionary<string, MyOutputParameterSerializationData>();
        private readonly Dictionary<string, MyInputParameterSerializationData> m_inputNamesToData = new Dictionary<string, MyInputParameterSerializationData>();

        private NodeLabelItem m_scriptLabelItem;

        /// <summary>
        /// Set by the constructor when the script name is non-empty, cleared by InitVisuals, and
        /// set again once ReloadSignature finishes loading.
        /// </summary>
        private bool m_dataValid;

        public override bool IsSequentialyDependent { get { return true; } }

        public override bool HasValidData { get { return m_dataValid; } }

        public MyObjectBuilder_ScriptScriptNode ObjectBuilder { get { return (MyObjectBuilder_ScriptScriptNode)m_objectBuilder; } }

        public override string ToString()
        {
            return "Script " + NodeID + ": " + ObjectBuilder.Name;
        }

        public MyScriptNodeScriptInteraction(MyObjectBuilder_ScriptNode ob)
            : base(ob)
        {
            // A node with no script name starts invalid; a named one is provisionally valid until
            // its visuals are built.
            if (!string.IsNullOrEmpty(ObjectBuilder.Name))
            {
                m_dataValid = true;
            }
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Title = "Script";
            Node.Tag = this;
            Node.BackgroundBrush = new SolidBrush(Color.Yellow);

            // Cleared first so that HasValidData reads true only once ReloadSignature has
            // completed; if loading throws, the flag stays false.
            m_dataValid = false;

            // One label is both input and output, so it carries sequence flow in and out;
            // GetSequenceFlowItem returns it.
            m_scriptLabelItem = new NodeLabelItem(ObjectBuilder.Name, isInput: true, isOutput: true);
            Node.AddItem(m_scriptLabelItem);

            // With init true the teardown is skipped: no rows exist yet, and the saved Inputs and
            // Outputs keep their connection data, which LoadInputsAndOutputs then matches by name.
            ReloadSignature(init: true);
        }

        public override void Dispose()
        {
            base.Dispose();
            m_itemsToInputs.Clear();
            m_itemsToOutputs.Clear();
            m_outputNamesToData.Clear();
            m_inputNamesToData.Clear();
            m_scriptLabelItem = null;
        }

        public void ReloadSignature(bool init = false)
        {
            // Only the first entry (input) interaction and the first exit (output) interaction of
            // that script are used. The exit one may be null, and LoadInputsAndOutputs then
            // creates no output rows.
            var allScriptNodes = MyInteractionHandler.Instance.GetScriptNodes(ObjectBuilder.Name);
            var inputNodeInteraction = allScriptNodes.FirstOrDefault(interactionNode => interactionNode is MyScriptNodeInputInteraction) as MyScriptNodeInputInteraction;
            var outputNodeInteraction = allScriptNodes.FirstOrDefault(interactionNode => interactionNode is MyScriptNodeOutputInteraction) as MyScriptNodeOutputInteraction;
            if (!init)
            {
                foreach (var input in m_itemsToInputs.Keys)
                {
                    // Each connector is cleared before its item is removed, which detaches its
                    // links from the container. On a reload the serialized lists are emptied as
                    // well, so all saved links are dropped and every row is rebuilt with fresh,
                    // unconnected entries.
                    input.Input.Clear(Container);
                    input.Output.Clear(Container);
                    Node.RemoveItem(input);
                }
                foreach (var output in m_itemsToOutputs.Keys)
                {
                    output.Input.Clear(Container);
                    output.Output.Clear(Container);
                    Node.RemoveItem(output);
                }

                m_itemsToInputs.Clear();
                m_itemsToOutputs.Clear();
                ObjectBuilder.Inputs.Clear();
                ObjectBuilder.Outputs.Clear();
                m_inputNamesToData.Clear();
                m_outputNamesToData.Clear();
            }

            LoadInputsAndOutputs(inputNodeInteraction, outputNodeInteraction);

            m_dataValid = true;
        }

        private void LoadInputsAndOutputs(MyScriptNodeInputInteraction inputNode, MyScriptNodeOutputInteraction outputNode)
        {
            var inputNameList = inputNode.ObjectBuilder.OutputNames;
            var outputNameList = new List<string>();
            // Short type names are used only for the display text; the full serialized type string
            // is read again per row further down.
            var inputTypeNames = inputNode.ObjectBuilder.OuputTypes.Select(typeName => MyVisualScriptingProxy.GetType(typeName).Name).ToList();
            var outputTypes = new List<Type>();
            if (outputNode != null)
            {
                foreach (var createdInput in outputNode.ObjectBuilder.Inputs)
                {
                    outputNameList.Add(createdInput.Name);
                    outputTypes.Add(MyVisualScriptingProxy.GetType(createdInput.Type));
                }
            }

            //sync lists
            for (var i = 0; i < inputNameList.Count || i < outputNameList.Count; ++i)
            {
                // Row i pairs entry output i with exit input i. When the counts differ, the
                // shorter side gets an empty label and no connector. For example, 3 entry outputs
                // and 1 exit input give three rows, and only the first of them has an output
                // connector.
                var inputDisplayName = string.Empty;
                var outpurDisplayName = string.Empty;
                if (i < inputNameList.Count)
                {
                    // Inputs read "Type name" on the left and outputs read "name Type" on the
                    // right, so each type sits at the outer edge of the node.
                    inputDisplayName = inputTypeNames[i] + " " + inputNameList[i];
                }

                if (i < outputNameList.Count)
                {
                    outpurDisplayName = outputNameList[i] + " " + outputTypes[i].Name;
                }

                // The empty-text checks decide which sides get a connector, and the same tests
                // below decide which maps the item joins.
                var newItem = new NodeTwoSideLabelItem(inputDisplayName, outpurDisplayName, !string.IsNullOrEmpty(inputDisplayName), !string.IsNullOrEmpty(outpurDisplayName));
                if (!string.IsNullOrEmpty(inputDisplayName))
                {
                    var type = MyVisualScriptingProxy.GetType(inputNode.ObjectBuilder.OuputTypes[i]);
                    m_itemsToInputs.Add(newItem, new Tuple<Type, string>(type, inputNameList[i]));
                    // If a saved entry with this name already exists, it is reused so that its
                    // connection data survives loading. Otherwise a new unconnected entry is
                    // appended and registered by name.
                    if (ObjectBuilder.Inputs.All(param => param.Name != inputNameList[i]))
                    {
                        ObjectBuilder.Inputs.Add(new MyInputParameterSerializationData()
                        {
                            Type = inputNode.ObjectBuilder.OuputTypes[i],
                            Name = inputNameList[i],
                        });
                        m_inputNamesToData[inputNameList[i]] = ObjectBuilder.Inputs.Last();
                    }
                    else
                    {
                        // This picks the saved entry by name, so the saved Inputs order does not
                        // need to match the entry node outputs.
                        m_inputNamesToData[inputNameList[i]] = ObjectBuilder.Inputs.First(param => param.Name == inputNameList[i]);
                    }
                }

                if (!string.IsNullOrEmpty(outpurDisplayName))
                {
                    var type = outputTypes[i];
                    m_itemsToOutputs.Add(newItem, new Tuple<Type, string>(type, outputNameList[i]));
                    if (ObjectBuilder.Outputs.All(param => param.Name != outputNameList[i]))
                    {
                        // The serialized type string comes from the exit node's ParamNamesToData,
                        // because outputTypes holds only resolved Type objects.
                        var serializedOutputType = outputNode.ParamNamesToData[outputNameList[i]].Type;
                        ObjectBuilder.Outputs.Add(new MyOutputParameterSerializationData()
                        {
                            Type = serializedOutputType,
                            Name = outputNameList[i],
                        });

                        m_outputNamesToData.Add(outputNameList[i], ObjectBuilder.Outputs.Last());
                    }
                    else
                    {
                        // As with inputs, the saved entry is taken by name, so the saved Outputs
                        // order need not match the exit node inputs. A duplicate output
                        // name makes Add throw.
                        m_outputNamesToData.Add(outputNameList[i], ObjectBuilder.Outputs.First(param => param.Name == outputNameList[i]));
                    }
                }

                // When Node is null, the rows are still recorded in the maps and object builder
                // but are not shown.
                Node?.AddItem(newItem);
            }

            // Removes saved inputs whose names are no longer entry outputs. The index advances
            // only when nothing is removed, so no entry is skipped. For example, saved [a, b, c]
            // against names [a, c] removes b and leaves [a, c].
            for (var i = 0; i < ObjectBuilder.Inputs.Count;)
            {
                if (!inputNameList.Contains(ObjectBuilder.Inputs[i].Name))
                {
                    ObjectBuilder.Inputs.RemoveAt(i);
                }
                else
                    ++i;
            }

            // Outputs are checked the same way against the exit node's input names. With no exit
            // node, that list is empty and every saved output is removed.
            for (var i = 0; i < ObjectBuilder.Outputs.Count;)
            {
                if (!outputNameList.Contains(ObjectBuilder.Outputs[i].Name))
                {
                    ObjectBuilder.Outputs.RemoveAt(i);
                }
                else
                    ++i;
            }
        }

        public override Type GetInputType(NodeConnector input)
        {
            // The label item is the sequence connector and is typed void; any other connector must
            // belong to a parameter row.
            if (input.Item == GetSequenceFlowItem())
                return typeof(void);

            return m_itemsToInputs[input.Item].Item1;
        }

        public override Type GetOutputType(NodeConnector output)
        {
            if (output.Item == GetSequenceFlowItem())
                return typeof(void);

            return m_itemsToOutputs[output.Item].Item1;
        }

        public override void OnNodeConnected(NodeConnection connection)
        {
            WriteConnectionData(connection, false);
        }

        public override void OnNodeDisconnected(NodeConnection connection)
        {
            WriteConnectionData(connection, true);
        }

        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction)
                return;

            // Whether this node is the target or the source decides which side's serialized data
            // is updated.
            if (connection.To.Node == Node)
            {
                // On reset the neighbour is passed as null, together with reset set to true, so
                // the writers clear instead of storing an ID.
                var fromInteractionNode = reset ? null : connection.From.Node.Tag as MyScriptNodeInteraction;
                if (connection.To.Item == GetSequenceFlowItem())
                {
                    // -1 is the "no sequence link" value that RecreateConnections and
                    // RemoveInvalidConnections also test for.
                    ObjectBuilder.SequenceInput = reset ? -1 : fromInteractionNode.NodeID;
                }
                else
                {
                    var inputParameterName = m_itemsToInputs[connection.To.Item].Item2;
                    // An input stores a single identifier, so the latest connection overwrites it.
                    // Outputs store a list of Ids, because one output can feed several nodes.
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref m_inputNamesToData[inputParameterName].Input, fromInteractionNode, connection, reset);
                }
            }
            else if (connection.From.Node == Node)
            {
                var toInteractionNode = connection.To.Node.Tag as MyScriptNodeInteraction;
                if (connection.From.Item == GetSequenceFlowItem())
                {
                    ObjectBuilder.SequenceOutput = reset ? -1 : toInteractionNode.NodeID;
                }
                else
                {
                    var outputParameterName = m_itemsToOutputs[connection.From.Item].Item2;
                    VisualScriptingTools.WriteConnectionIdentifierValueToList(m_outputNamesToData[outputParameterName].Outputs.Ids, toInteractionNode, connection, reset);
                }
            }
        }

        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            // Returns null when the connection touches neither side of this node.
            if (connection.To.Node == Node)
            {
                return m_itemsToInputs[connection.To.Item].Item2;
            }

            if (connection.From.Node == Node)
            {
                return m_itemsToOutputs[connection.From.Item].Item2;
            }

            return null;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            // Inputs are searched first, so if an input and an output share a name, the input row
            // is returned.
            foreach (var item in m_itemsToInputs)
            {
                if (item.Value.Item2 == name)
                    return item.Key;
            }

            foreach (var item in m_itemsToOutputs)
            {
                if (item.Value.Item2 == name)
                    return item.Key;
            }

            return null;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return m_scriptLabelItem;
        }

        public override void RecreateConnections()
        {
            // Only outgoing links are rebuilt here: the sequence output and each output's saved
            // targets. SequenceInput and Inputs are not read.
            if (ObjectBuilder.SequenceOutput != -1)
            {
                var interactionNode = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceOutput);
                Container.Connect(GetSequenceFlowItem(), interactionNode.GetSequenceFlowItem());
            }

            foreach (var output in ObjectBuilder.Outputs)
            {
                foreach (var variableId in output.Outputs.Ids)
                {
                    // Each saved target is reconnected from the row whose parameter name matches
                    // the serialized output name; the target item is found by variable name on
                    // that node.
                    foreach (var item in m_itemsToOutputs)
                    {
                        if (item.Value.Item2 == output.Name)
                        {
                            var interactionNode = MyInteractionHandler.Instance.TryGetInteractionByID(variableId.NodeID);
                            var sourceItem = item.Key;
                            var targetItem = interactionNode.GetItemFromParamName(variableId.VariableName);
                            Container.Connect(sourceItem, targetItem);
                        }
                    }
                }
            }
        }


        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            var copy = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_ScriptScriptNode;
            if (copy != null)
            {
                copy.Name = ObjectBuilder.Name;
                copy.Path = ObjectBuilder.Path;

                // Both sequence IDs and the parameter lists go through the inherited Copy helpers
                // together with idChangeMap.
                copy.SequenceInput = Copy(ObjectBuilder.SequenceInput, idChangeMap);
                copy.SequenceOutput = Copy(ObjectBuilder.SequenceOutput, idChangeMap);
                Copy(ObjectBuilder.Inputs, copy.Inputs, idChangeMap);
                Copy(ObjectBuilder.Outputs, copy.Outputs, idChangeMap);
            }

            return copy;
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            // A link whose node ID is not in validIds is cleared. Sequence links become -1, inputs
            // become MyVariableIdentifier.Default, and output ID lists are filtered by
            // RemoveInvalids.
            if (!validIds.Contains(ObjectBuilder.SequenceInput))
            {
                ObjectBuilder.SequenceInput = -1;
            }

            if (!validIds.Contains(ObjectBuilder.SequenceOutput))
            {
                ObjectBuilder.SequenceOutput = -1;
            }


            foreach (var input in ObjectBuilder.Inputs)
            {
                if (!validIds.Contains(input.Input.NodeID))
                {
                    input.Input = MyVariableIdentifier.Default;
                }
            }

            foreach (var output in ObjectBuilder.Outputs)
            {
                RemoveInvalids(output.Outputs, validIds);
            }
        }
    }
}
