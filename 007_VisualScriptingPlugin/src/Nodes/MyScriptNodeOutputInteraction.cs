/*
 * Shows the script's output node: one sequence input plus one named, typed parameter input for
 * each entry in ObjectBuilder.Inputs. Double-clicking "Add Parameter" opens a shared picker dialog
 * to add a parameter, and double-clicking a parameter's button removes it. Both paths update the
 * node items, the object builder and the two lookup maps, then notify MyInteractionHandler.
 * m_itemsToTypesAndNames maps each parameter button to its type and name. m_paramNamesToData maps
 * names to the same serialization objects held in ObjectBuilder.Inputs, so a write through it
 * changes the builder. WriteConnectionData stores the sequence source in SequenceInputID and each
 * parameter source in that parameter's Input identifier.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.Game.VisualScripting;


namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeOutputInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// A single picker dialog is shared by all output nodes; it is created by the first
        /// InitVisuals call.
        /// </summary>
        private static WindowParameterPicker m_parameterPicker;

        /// <summary>
        /// Keyed by each parameter's button item; names stay unique because of the checks in
        /// AddParam and AddParamButtonOnDoubleClicked.
        /// </summary>
        private readonly Dictionary<NodeItem, Tuple<Type, string>> m_itemsToTypesAndNames = new Dictionary<NodeItem, Tuple<Type, string>>();
        /// <summary>
        /// The values are the same objects that ObjectBuilder.Inputs holds, so a change made
        /// through this map appears in the builder.
        /// </summary>
        private readonly Dictionary<string, MyInputParameterSerializationData> m_paramNamesToData = new Dictionary<string, MyInputParameterSerializationData>();
        private NodeLabelItem m_sequenceLabel;
        private NodeButtonItem m_addParamButton;

        public MyScriptNodeOutputInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
            // Dictionary.Add throws if two saved inputs share a name.
            foreach (MyInputParameterSerializationData inputData in ObjectBuilder.Inputs)
                m_paramNamesToData.Add(inputData.Name, inputData);
        }

        public new MyObjectBuilder_OutputScriptNode ObjectBuilder => (MyObjectBuilder_OutputScriptNode) m_objectBuilder;
        public override bool IsSequentialyDependent => true;

        public Dictionary<string, MyInputParameterSerializationData> ParamNamesToData => m_paramNamesToData;

        public override string ToString() => "Output " + NodeID + ": ";

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Title = "Output";
            Node.Tag = this;
            
            Node.BackgroundBrush = new SolidBrush(Color.Yellow);

            // The sequence label has no text and only an input connector; GetSequenceFlowItem
            // returns it.
            Node.AddItem(m_sequenceLabel = new NodeLabelItem("", true, false));
            // Parameter buttons built from saved data get the same double-click handler, so
            // saved parameters can be removed by double-click too.
            foreach (MyInputParameterSerializationData inputData in ObjectBuilder.Inputs)
            {
                Type type = MyVisualScriptingProxy.GetType(inputData.Type);
                NodeButtonItem paramButton = new NodeButtonItem(MyVisualScriptingProxy.ReadableName(type) + " " + inputData.Name, true, false);
                
                m_itemsToTypesAndNames.Add(paramButton, new Tuple<Type, string>(type, inputData.Name));
                paramButton.DoubleClicked += ParamOnDoubleClicked;
                Node.AddItem(paramButton);
            }

            m_addParamButton = new NodeButtonItem("Add Parameter");
            m_addParamButton.DoubleClicked += AddParamButtonOnDoubleClicked;
            Node.AddItem(m_addParamButton);
            
            if(m_parameterPicker == null)
                m_parameterPicker = new WindowParameterPicker();
        }

        public override void Dispose()
        {
            base.Dispose();
            
            // Both maps are cleared and the item references dropped; the shared static picker is
            // kept.
            m_itemsToTypesAndNames.Clear();
            m_paramNamesToData.Clear();

            m_sequenceLabel = null;
            m_addParamButton = null;
        }

        private void AddParamButtonOnDoubleClicked(object o, NodeItemEventArgs nodeItemEventArgs)
        {
            // Cleared first, so closing the dialog without a choice leaves an empty name and
            // nothing is added.
            m_parameterPicker.VariableName = String.Empty;
            // ShowDialog blocks until the picker closes, so VariableName and Type are read only
            // after the user has chosen.
            m_parameterPicker.ShowDialog(Container);
            if (!String.IsNullOrEmpty(m_parameterPicker.VariableName))
            {
                // A name already used by a parameter is ignored and the handler is not notified.
                if (m_itemsToTypesAndNames.All(x => x.Value.Item2 != m_parameterPicker.VariableName))
                {
                    Type parameterType = m_parameterPicker.Type;
                    AddParam(m_parameterPicker.VariableName, parameterType);

                    MyInteractionHandler.Instance.NewInputAddedToOutputNode(m_parameterPicker.VariableName, parameterType);
                }
            }
        }

        private void ParamOnDoubleClicked(object o, NodeItemEventArgs nodeItemEventArgs)
        {
            if (o is NodeButtonItem nodeButtonItem)
            {
                // Only parameter buttons are in the map; any other item does nothing here.
                if (!m_itemsToTypesAndNames.ContainsKey(nodeButtonItem))
                    return;

                string variableName = m_itemsToTypesAndNames[nodeButtonItem].Item2;
                RemoveParam(variableName);

                MyInteractionHandler.Instance.InputRemovedFromOutputNode(variableName);
            }
        }

        public void AddParam(string name, Type type)
        {
            // The add button is removed and re-added at the end, so it stays below any new
            // parameter button.
            Node.RemoveItem(m_addParamButton);

            // An empty or duplicate name only moves the add button back to the end.
            if (!String.IsNullOrEmpty(name))
            {
                if (m_itemsToTypesAndNames.All(x => x.Value.Item2 != name))
                {
                    NodeButtonItem paramButton = new NodeButtonItem(MyVisualScriptingProxy.ReadableName(type) + " " + name, true, false);
                    m_itemsToTypesAndNames.Add(paramButton, new Tuple<Type, string>(type, name));

                    paramButton.DoubleClicked += ParamOnDoubleClicked;
                    Node.AddItem(paramButton);

                    // A new parameter starts with MyVariableIdentifier.Default, the same value
                    // RemoveInvalidConnections sets when a source node is no longer valid.
                    ObjectBuilder.Inputs.Add(new MyInputParameterSerializationData
                    {
                        Input = MyVariableIdentifier.Default, Type = MyVisualScriptingProxy.Signature(type), Name = name
                    });
                    // Last() is the entry just appended, so the name map and the builder share
                    // that object.
                    m_paramNamesToData.Add(name, ObjectBuilder.Inputs.Last());
                    
                    MyInteractionHandler.Instance.ScriptSignatureChanged();
                }
            }

            Node.AddItem(m_addParamButton);
        }

        public void RemoveParam(string name)
        {
            int index;
            // Linear search by name; when the name is absent, index ends equal to Count and
            // nothing is removed.
            for (index = 0; index < ObjectBuilder.Inputs.Count; index++)
            {
                if (ObjectBuilder.Inputs[index].Name == name)
                    break;
            }

            if (index == ObjectBuilder.Inputs.Count)
                return;

            NodeItem item = m_itemsToTypesAndNames.FirstOrDefault(interaction => interaction.Value.Item2 == name).Key;
            m_itemsToTypesAndNames.Remove(item);
            
            ObjectBuilder.Inputs.RemoveAt(index);
            m_paramNamesToData.Remove(name);

            // An existing link into the parameter is disconnected before its item is taken off the
            // node.
            if (item.Input.HasConnection)
            {
                NodeConnection connection = item.Input.Connectors.First();
                Container.Disconnect(connection);
            }

            Node.RemoveItem(item);
        }

        public override Type GetInputType(NodeConnector input)
        {
            // The sequence label has type void; any other input is looked up as a parameter
            // button.
            if (ReferenceEquals(input.Item, GetSequenceFlowItem()))
                return typeof(void);

            return m_itemsToTypesAndNames[input.Item].Item1;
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
            // On a reset no source node is needed, so inter stays null. For the sequence label,
            // SequenceInputID then holds the source node's ID, or -1 after a disconnect.
            MyScriptNodeInteraction inter = reset ? null : connection.From.Node.Tag as MyScriptNodeInteraction;
            //We are in custom data
            if (ReferenceEquals(connection.To.Item, m_sequenceLabel))
                ObjectBuilder.SequenceInputID = reset ? -1 : inter.NodeID;
            else
            {
                // The parameter's identifier is written by ref into the Input field of its
                // serialization object, which is the same object held in ObjectBuilder.Inputs.
                string actionName = m_itemsToTypesAndNames[connection.To.Item].Item2;
                VisualScriptingTools.WriteConnectionIdentifierValue(ref m_paramNamesToData[actionName].Input, inter, connection, reset);
            }
        }

        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            // Items that are not parameter buttons give an empty string rather than null.
            if (m_itemsToTypesAndNames.ContainsKey(connection.To.Item))
                return m_itemsToTypesAndNames[connection.To.Item].Item2;
            return String.Empty;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            // Linear scan by parameter name; returns null when no parameter has that name.
            foreach (KeyValuePair<NodeItem,Tuple<Type,string>> keyValuePair in m_itemsToTypesAndNames)
            {
                if (keyValuePair.Value.Item2 == name)
                   return keyValuePair.Key;
            }
            return null;
        }

        public override NodeItem GetSequenceFlowItem() => m_sequenceLabel;

        public override void RecreateConnections()
        {
        }
        
        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            MyObjectBuilder_OutputScriptNode output = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_OutputScriptNode;
            if (output != null)
            {
                // The sequence source ID and every parameter identifier are remapped through
                // idChangeMap.
                output.SequenceInputID = Copy(ObjectBuilder.SequenceInputID, idChangeMap);
                Copy(ObjectBuilder.Inputs, output.Inputs, idChangeMap);
            }

            return output;
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            // Stale links are cleared rather than removed: a sequence source outside validIds
            // becomes -1, and each parameter whose source node is not valid gets
            // MyVariableIdentifier.Default.
            if (!validIds.Contains(ObjectBuilder.SequenceInputID))
                ObjectBuilder.SequenceInputID = -1;
            foreach (MyInputParameterSerializationData input in ObjectBuilder.Inputs)
            {
                if (!validIds.Contains(input.Input.NodeID))
                    input.Input = MyVariableIdentifier.Default;
            }
        }
    }
}
