/*
 * Shows a localization script node. It reads the resource name and default localization file for
 * the builder's ResourceId, displays the message ID, and creates one string input for each '{' in
 * that message's text. Double-clicking the disabled message-ID box opens a picker; choosing a
 * message updates the builder and calls RefreshInputs, which grows or shrinks the inputs and
 * ParameterInputs together so their indices stay aligned. Connection events write incoming links
 * into ParameterInputs by input index and outgoing links into ValueOutputs. RecreateConnections
 * redraws only the outgoing links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.ObjectBuilders;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.Game.VisualScripting;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeLocalizationInteraction : MyScriptNodeInteraction
    {
        public MyObjectBuilder_LocalizationScriptNode ObjectBuilder
        {
            get { return (MyObjectBuilder_LocalizationScriptNode) m_objectBuilder; }
        }

        /// <summary>
        /// Index i of this list matches ObjectBuilder.ParameterInputs[i]; WriteConnectionData and
        /// RefreshInputs both depend on that alignment.
        /// </summary>
        private readonly List<NodeItem> m_inputParameterItems = new List<NodeItem>();

        private string m_resourceName;
        /// <summary>
        /// Null when the resource has no default file; then double-clicking does nothing and
        /// RefreshInputs adds no inputs.
        /// </summary>
        private MyObjectBuilder_Localization m_localizationFileData;
        private NodeTextBoxItem m_messageIdItem;
        private NodeItem m_outputLabelItem;

        public MyScriptNodeLocalizationInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);
            Node.Tag = this;
            Node.ShowTitle = true;
            Node.Title = "Localization";
            m_resourceName = VisualScriptingTools.LocalizationManager.GetResourceName(ObjectBuilder.ResourceId);
            m_localizationFileData = VisualScriptingTools.LocalizationManager.GetDefaultFileById(ObjectBuilder.ResourceId);
            // Disabled so it can't be typed into; the ID changes only through the dialog.
            m_messageIdItem = new NodeTextBoxItem(ObjectBuilder.MessageId, input: false, drawBelow: false) { Enabled = false };
            m_outputLabelItem = new NodeLabelItem("result", input: false, drawBelow: true);
            m_messageIdItem.DoubleClicked += MessageIdItemOnDoubleClicked;

            var resourceNameLabel = new NodeLabelItem("Resource: " + (m_resourceName ?? ""));
            var contextLabel = new NodeLabelItem("Context:   " + ObjectBuilder.Context );

            Node.AddItem(new NodeCompositeItem(resourceNameLabel, null));
            Node.AddItem(new NodeCompositeItem(contextLabel, null));
            // The message ID and the result output share one composite row, and output links
            // attach to that composite (see GetItemFromParamName).
            Node.AddItem(new NodeCompositeItem(m_messageIdItem, m_outputLabelItem));

            RefreshInputs();
        }

        private void MessageIdItemOnDoubleClicked(object sender, NodeItemEventArgs nodeItemEventArgs)
        {
            if (m_localizationFileData != null)
            {
                var dialog = new LocalizationNodeCustomDialog(m_localizationFileData, ObjectBuilder.MessageId);
                var result = dialog.ShowDialog();

                // Any other dialog result leaves the message ID and the inputs unchanged.
                if (result == DialogResult.OK)
                {
                    ObjectBuilder.MessageId = dialog.SelectedMessageId;
                    m_messageIdItem.Text = dialog.SelectedMessageId;
                    RefreshInputs();
                }
            }
        }

        /// <summary>
        /// Counts every opening brace, so "Hi {0}, {1}" gives 2 and "{0} {0}" also gives 2.
        /// </summary>
        private int GetParameterCount(string text)
        {
            int count = 0;
            foreach (var c in text)
            {
                if (c == '{') count++;
            }
            return count;
        }

        private void RefreshInputs()
        {
            // Empty when no file is loaded; if the text is empty, the block below is skipped and
            // the existing inputs stay as they are.
            string messageString = m_localizationFileData == null ? "" : m_localizationFileData.Entries.FirstOrDefault(x => x.Key == ObjectBuilder.MessageId).Value;

            if (!String.IsNullOrEmpty(messageString))
            {
                int parameterCount = GetParameterCount(messageString);

                // Removes inputs from the end down to the new count, disconnecting each one first:
                // with 3 inputs and a count of 1, indices 2 and then 1 are removed.
                for (int i = m_inputParameterItems.Count - 1; i > parameterCount - 1; i--)
                {
                    if (m_inputParameterItems[i].Input.HasConnection)
                    {
                        var connection = m_inputParameterItems[i].Input.Connectors.FirstOrDefault();
                        Container.Disconnect(connection);
                    }
                    Node.RemoveItem(m_inputParameterItems[i]);
                    m_inputParameterItems.RemoveAt(i);
                    // The builder entry at the same index goes too, keeping the lists aligned.
                    ObjectBuilder.ParameterInputs.RemoveAt(i);
                }

                // Adds only the missing inputs, each paired with an empty identifier until it is
                // connected.
                for (int i = m_inputParameterItems.Count; i < parameterCount; i++)
                {
                    var parameterItem = new NodeLabelItem("Param " + i, input: true, drawBelow: false)
                    {
                        Tag = "Param_" + (i - 1)
                    };
                    m_inputParameterItems.Add(parameterItem);
                    Node.AddItem(parameterItem);

                    ObjectBuilder.ParameterInputs.Add(new MyVariableIdentifier());
                }
            }
        }

        public override Type GetInputType(NodeConnector input)
        {
            // Every connector on this node carries a string.
            return typeof (String);
        }

        public override Type GetOutputType(NodeConnector output)
        {
            return typeof (String);
        }

        public override void OnNodeConnected(NodeConnection connection)
        {
            WriteConnectionData(connection, false);
        }

        public override void OnNodeDisconnected(NodeConnection connection)
        {
            WriteConnectionData(connection, true);
        }

        /// <summary>
        /// Outgoing links go to ValueOutputs. Incoming links replace the ParameterInputs entry at
        /// the input's index, and a disconnect resets it to an empty identifier.
        /// </summary>
        public void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (connection.From.Node == Node)
            {
                var nodeInteraction = connection.To.Node.Tag as MyScriptNodeInteraction;
                VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.ValueOutputs, nodeInteraction, connection, reset);
            }
            else
            {
                // Position of the target input; the builder entry at that index is overwritten,
                // and on reset it becomes an empty identifier.
                var boxIndex = m_inputParameterItems.IndexOf(connection.To.Item);

                var nodeInteraction = connection.From.Node.Tag as MyScriptNodeInteraction;
                // OriginName is the input's Tag, and VariableName is asked from the source node
                // for this connection.
                var msbIdentifier = new MyVariableIdentifier
                {
                    NodeID = nodeInteraction.NodeID,
                    OriginName = connection.To.Item.Tag as string,
                    VariableName = nodeInteraction.GetParamNameFromConnection(connection),
                    OriginType = MyVisualScriptingProxy.Signature(typeof(String))
                };

                ObjectBuilder.ParameterInputs[boxIndex] = reset ? new MyVariableIdentifier() : msbIdentifier;
            }
        }

        /// <summary>
        /// The source side always reports "Output"; otherwise the target input's Tag is returned.
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            if (connection.From.Node == Node)
            {
                return "Output";
            }
            return connection.To.Item.Tag as string;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            // "Output" maps to the composite row holding the result label, the same item
            // RecreateConnections links from.
            if (name == "Output") return m_outputLabelItem.ParentItem;

            foreach (var inputParameterItem in m_inputParameterItems)
            {
                // Returns the first input whose Tag equals the name, or null when none does.
                if ((string)inputParameterItem.Tag == name) return inputParameterItem;
            }

            return null;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            // This node has no sequence connector.
            return null;
        }

        public override void RecreateConnections()
        {
            // Only ValueOutputs is read here. Entries with -1, IDs that resolve to no node, and
            // unknown parameter names are skipped but left in the list.
            foreach (var connectionDef in ObjectBuilder.ValueOutputs)
            {
                if (connectionDef.NodeID != -1)
                {
                    var node = MyInteractionHandler.Instance.TryGetInteractionByID(connectionDef.NodeID);
                    if (node != null)
                    {
                        var item = node.GetItemFromParamName(connectionDef.VariableName);
                        if (item != null)
                        {
                            Container.Connect(m_outputLabelItem.ParentItem, item);
                        }
                    }
                }
            }
        }

        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            // Both identifier lists are copied with IDs remapped through idChangeMap, and the
            // message, context and resource fields are copied directly.
            var copy = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_LocalizationScriptNode;
            if (copy != null)
            {
                Copy(ObjectBuilder.ParameterInputs, copy.ParameterInputs, idChangeMap);
                Copy(ObjectBuilder.ValueOutputs, copy.ValueOutputs, idChangeMap);
                copy.MessageId = ObjectBuilder.MessageId;
                copy.Context = ObjectBuilder.Context;
                copy.ResourceId = ObjectBuilder.ResourceId;
            }
            return copy;
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            // Prunes entries whose node IDs are not in validIds from both the input and output
            // lists.
            RemoveInvalids(ObjectBuilder.ParameterInputs, validIds);
            RemoveInvalids(ObjectBuilder.ValueOutputs, validIds);
        }
    }
}
