/*
 * Implements the graph-editor node that marks a script's entry point and declares its input
 * parameters. It has a sequence output label and one button per parameter; each button's output
 * carries that parameter's value. Parameters live in three parallel object-builder lists:
 * OutputNames, OuputTypes (type signatures) and OutputIDs (outgoing link identifiers). Index i of
 * each list describes the same parameter. Two dictionaries map each button to its name and each
 * name to its Type, for lookups from the graph side. Adding or removing a parameter updates all of
 * these together and reports a script signature change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game.VisualScripting;
using VRage.Game;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeInputInteraction : MyScriptNodeInteraction
    {
        NodeLabelItem m_sequenceLabel;
        /// <summary>
        /// The name is the key used to find a parameter's index in OutputNames.
        /// </summary>
        readonly Dictionary<NodeItem, string> m_itemsToParamNames = new Dictionary<NodeItem, string>();
        /// <summary>
        /// Names must be unique here, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        readonly Dictionary<string, Type> m_paramNamesToTypes = new Dictionary<string, Type>();
        WindowParameterPicker m_parameterPicker;
        NodeButtonItem m_addParametedButton;

        public virtual bool IsSequentialyDependent { get { return true; } }

        public MyObjectBuilder_InputScriptNode ObjectBuilder { get { return (MyObjectBuilder_InputScriptNode)m_objectBuilder; } }

        public override string ToString() { return "Input " + NodeID; }

        public MyScriptNodeInputInteraction(MyObjectBuilder_ScriptNode ob)
            : base(ob)
        {
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Title = "Input";
            Node.Tag = this;
            Node.BackgroundBrush = new SolidBrush(Color.Yellow);

            m_addParametedButton = new NodeButtonItem("Add Parameter");
            m_addParametedButton.Clicked += OnAddParameterButtonClicked;

            // Created with an output connector only; it carries execution flow rather than data
            // (GetOutputType returns void for it).
            Node.AddItem(m_sequenceLabel = new NodeLabelItem("", false, true));

            // This assumes OuputTypes has an entry for each name at the same index.
            for (int i = 0; i < ObjectBuilder.OutputNames.Count; i++)
            {
                Type type = MyVisualScriptingProxy.GetType(ObjectBuilder.OuputTypes[i]);
                var text = MyVisualScriptingProxy.ReadableName(type) + " " + ObjectBuilder.OutputNames[i];
                var button = new NodeButtonItem(text, false, true);

                button.DoubleClicked += ParameterButtonOnDoubleClicked;
                m_itemsToParamNames.Add(button, ObjectBuilder.OutputNames[i]);
                m_paramNamesToTypes.Add(ObjectBuilder.OutputNames[i], type);
                Node.AddItem(button);
            }

            // Added after the parameter buttons so it stays at the bottom of the node.
            Node.AddItem(m_addParametedButton);
        }

        public override void Dispose()
        {
            base.Dispose();
            m_sequenceLabel = null;
            m_addParametedButton = null;
            m_itemsToParamNames.Clear();
            m_paramNamesToTypes.Clear();
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            // If no button has this name, the default pair's Key, null, is returned.
            return m_itemsToParamNames.FirstOrDefault(pair => pair.Value == name).Key;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return m_sequenceLabel;
        }

        public override void RecreateConnections()
        {
            // -1 means the sequence output is unconnected.
            if (ObjectBuilder.SequenceOutputID != -1)
            {
                MyScriptNodeInteraction node = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceOutputID);

                if (node != null)
                {
                    Container.Connect(m_sequenceLabel, node.GetSequenceFlowItem());
                }
                else
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                        VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + ObjectBuilder.SequenceOutputID, VRageEditor.Managers.Logger.LogSeverity.Error);

                    // A target node that no longer exists is cleared here, so later saves drop the
                    // dangling reference.
                    ObjectBuilder.SequenceOutputID = -1;
                }
            }

            // Walks OutputIDs, reading the name at the same index from OutputNames, and relies on
            // the two lists being aligned.
            for (int i = 0; i < ObjectBuilder.OutputIDs.Count; i++)
                {
                var paramName = ObjectBuilder.OutputNames[i];
                NodeItem paramItem = m_itemsToParamNames.FirstOrDefault(pair => pair.Value == paramName).Key;

                // j advances only when the link is kept. A removed entry shifts the next one into
                // slot j, so it is still visited.
                for (int j = 0; j < ObjectBuilder.OutputIDs[i].Ids.Count; )
                {
                    var connection = ObjectBuilder.OutputIDs[i].Ids[j];
                    var node = MyInteractionHandler.Instance.TryGetInteractionByID(connection.NodeID);

                    if (node != null)
                    {
                        var connectionItem = node.GetItemFromParamName(connection.VariableName);
                        Container.Connect(paramItem, connectionItem);
                        ++j;
                    }
                    else
                    {
                        if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                            VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + connection.NodeID, VRageEditor.Managers.Logger.LogSeverity.Error);

                        ObjectBuilder.OutputIDs[i].Ids.RemoveAt(j);
                    }
                }
            }
        }

        public override Type GetOutputType(NodeConnector output)
        {
            // The sequence label has no parameter entry, so it must be checked before the
            // dictionary lookup, which would throw for it.
            if (output.Item == GetSequenceFlowItem()) return typeof(void);
            string paramName = m_itemsToParamNames[output.Item];
            return m_paramNamesToTypes[paramName];
        }

        public override void OnNodeConnected(NodeConnection connection)
        {
            WriteObjectBuilderData(connection, false);
        }

        public override void OnNodeDisconnected(NodeConnection connection)
        {
            WriteObjectBuilderData(connection, true);
        }

        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            return m_itemsToParamNames[connection.From.Item];
        }

        private void WriteObjectBuilderData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction)
                return;

            // Execution flow keeps a single target node ID, while each parameter keeps a list of
            // target identifiers.
            if (connection.From.Item == GetSequenceFlowItem())
            {
                var node = connection.To.Node.Tag as MyScriptNodeInteraction;
                // Disconnecting resets the field to -1, the same "unconnected" value
                // RecreateConnections checks for.
                ObjectBuilder.SequenceOutputID = reset ? -1 : node.NodeID;
            }
            else
            {
                var node = connection.To.Node.Tag as MyScriptNodeInteraction;
                string paramName = m_itemsToParamNames[connection.From.Item];

                for (int i = 0; i < ObjectBuilder.OutputNames.Count; i++)
                {
                    if (paramName == ObjectBuilder.OutputNames[i])
                    {
                        // Every name equal to paramName is updated. Names are unique, so this is
                        // one list.
                        VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputIDs[i].Ids, node, connection, reset);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a parameter. The button's links are cleared before it leaves the node, and the
        /// same index is removed from all three object-builder lists to keep them aligned.
        /// </summary>
        void ParameterButtonOnDoubleClicked(object sender, NodeItemEventArgs nodeItemEventArgs)
        {
            NodeButtonItem button = sender as NodeButtonItem;
            string paramName = m_itemsToParamNames[button];
            // The index must be read before the lists are changed.
            int index = ObjectBuilder.OutputNames.IndexOf(paramName);

            VisualScriptingTools.Clear(button.Output, Container);
            Node.RemoveItem(button);
            m_itemsToParamNames.Remove(button);
            m_paramNamesToTypes.Remove(paramName);

            ObjectBuilder.OuputTypes.RemoveAt(index);
            ObjectBuilder.OutputNames.RemoveAt(index);
            ObjectBuilder.OutputIDs.RemoveAt(index);

            MyInteractionHandler.Instance.ScriptSignatureChanged();
        }

        void OnAddParameterButtonClicked(object sender, NodeItemEventArgs nodeItemEventArgs)
        {
            if (m_parameterPicker == null)
                m_parameterPicker = new WindowParameterPicker();

            // Cleared beforehand so that closing the dialog without choosing leaves the name empty
            // and nothing is added.
            m_parameterPicker.VariableName = string.Empty;
            m_parameterPicker.ShowDialog(Container);

            // Removed and re-added around any new button so it stays below the parameters.
            Node.RemoveItem(m_addParametedButton);

            // Empty names and names already in OutputNames are rejected, which also keeps the
            // Dictionary.Add calls below from throwing.
            if (!string.IsNullOrEmpty(m_parameterPicker.VariableName) &&
                ObjectBuilder.OutputNames.All(x => x != m_parameterPicker.VariableName))
            {
                NodeButtonItem button = new NodeButtonItem(
                    MyVisualScriptingProxy.ReadableName(m_parameterPicker.Type) + " " + m_parameterPicker.VariableName,
                    false, true);
                button.DoubleClicked += ParameterButtonOnDoubleClicked;
                Node.AddItem(button);
                m_itemsToParamNames.Add(button, m_parameterPicker.VariableName);
                m_paramNamesToTypes.Add(m_parameterPicker.VariableName, m_parameterPicker.Type);

                ObjectBuilder.OutputNames.Add(m_parameterPicker.VariableName);
                // The type is stored as a signature string, the form InitVisuals reads back
                // through MyVisualScriptingProxy.GetType.
                ObjectBuilder.OuputTypes.Add(MyVisualScriptingProxy.Signature(m_paramNamesToTypes[m_parameterPicker.VariableName]));
                // Each new parameter starts with a default identifier list, keeping OutputIDs the
                // same length as OutputNames.
                ObjectBuilder.OutputIDs.Add(VisualScriptingTools.DefaultIdentifierList());

                MyInteractionHandler.Instance.ScriptSignatureChanged();
            }

            Node.AddItem(m_addParametedButton);
        }

        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            var ob = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_InputScriptNode;
            if (ob != null)
            {
                ob.Name = ObjectBuilder.Name;
                // New lists keep the copy from sharing the source's parameter lists.
                ob.OuputTypes = new List<string>(ObjectBuilder.OuputTypes);
                ob.OutputNames = new List<string>(ObjectBuilder.OutputNames);
                // The sequence target goes through Copy with idChangeMap, the same as the
                // parameter links.
                ob.SequenceOutputID = Copy(ObjectBuilder.SequenceOutputID, idChangeMap);
                Copy(ObjectBuilder.OutputIDs, ob.OutputIDs, idChangeMap);
            }

            return ob;
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            // An ID not in validIds, which includes a removed node, resets the sequence output to
            // unconnected.
            if (!validIds.Contains(ObjectBuilder.SequenceOutputID))
                ObjectBuilder.SequenceOutputID = -1;

            foreach (IdentifierList outputList in ObjectBuilder.OutputIDs)
            {
                RemoveInvalids(outputList, validIds);
            }
        }
    }
}
