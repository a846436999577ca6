/*
 * Implements a cast node. One item carries the instance input and the cast result output, and a
 * drop-down item carries the sequence-flow connectors on both sides. Link events store the peer
 * IDs in the cast builder through WriteConnectionData. RecreateConnections rebuilds the value
 * output links and the sequence output link from those IDs. The input is typed object, and the
 * output type comes from m_castType.
 */
using System;
using System.Collections.Generic;
using Graph;
using Graph.Items;
using VRage.Game;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using VisualScriptingPlugin.Utils;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeCastInteraction : MyScriptNodeInteraction
    {
        private NodeTwoSideLabelItem m_inputOutputLabelItem;
        private NodeDropDownItem m_typeDropDownItem;
        private Type m_castType;
        List<Type> m_supportedTypes;

        /// <summary>
        /// The base builder is cast on every access, so the node must have been built with a cast
        /// builder.
        /// </summary>
        public MyObjectBuilder_CastScriptNode ObjectBuilder { get { return (MyObjectBuilder_CastScriptNode)m_objectBuilder; } }

        public virtual bool IsSequentialyDependent
        {
            get { return true; }
        }


        public MyScriptNodeCastInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Title = "Cast";
            Node.Tag = this;
            m_supportedTypes = null;


            m_inputOutputLabelItem = new NodeTwoSideLabelItem("Instance", "Output", true, true);
            // The drop-down starts with no items and no selection. It also serves as the sequence
            // connector on both sides, as GetSequenceFlowItem shows.
            m_typeDropDownItem = new NodeDropDownItem(null, -1, true, true);

            m_typeDropDownItem.SelectionChanged += TypeDropDownItemOnSelectionChanged;

            Node.AddItem(m_typeDropDownItem);
            Node.AddItem(m_inputOutputLabelItem);
        }

        private void TypeDropDownItemOnSelectionChanged(object sender, AcceptNodeSelectionChangedEventArgs args)
        {

        }

        /// <summary>
        /// The drop-down connector is the void sequence input, and the instance input accepts any
        /// object.
        /// </summary>
        public override Type GetInputType(NodeConnector input)
        {
            return input.Item == m_typeDropDownItem ? typeof(void) : typeof(object);
        }

        public override Type GetOutputType(NodeConnector output)
        {
            // The drop-down connector is the void sequence output, and the value output reports
            // m_castType.
            return output.Item == m_typeDropDownItem ? typeof(void) : m_castType;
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
        /// For outgoing links, a drop-down link sets SequenceOuputID and a value link goes into
        /// OuputIDs. For incoming links, a drop-down link sets SequenceInputID and a value link
        /// sets InputID. A peer whose Tag is not a script node is ignored. On reset, -1 is written
        /// or reset is passed on.
        /// </summary>
        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction)
                return;

            if (connection.From.Node == Node)
            {
                MyScriptNodeInteraction other = connection.To.Node.Tag as MyScriptNodeInteraction;

                if (other == null)
                    return;

                if (connection.From.Item == m_typeDropDownItem)
                    ObjectBuilder.SequenceOuputID = reset ? -1 : other.NodeID;
                else if (connection.From.Item == m_inputOutputLabelItem)
                    VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OuputIDs, other, connection, reset);
            }
            else
            {
                MyScriptNodeInteraction other = connection.From.Node.Tag as MyScriptNodeInteraction;

                if (other == null)
                    return;

                if (connection.To.Item == m_typeDropDownItem)
                    ObjectBuilder.SequenceInputID = reset ? -1 : other.NodeID;
                else if (connection.To.Item == m_inputOutputLabelItem)
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref ObjectBuilder.InputID, other, connection, reset);
            }
        }

        /// <summary>
        /// Unlike the other nodes, an unmatched link gives an empty string rather than null.
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            if (connection.From.Item == m_inputOutputLabelItem)
                return "Output";
            if (connection.To.Item == m_inputOutputLabelItem)
                return "Input";
            return string.Empty;
        }

        /// <summary>
        /// Every name, including an unknown one, maps to the single value item.
        /// </summary>
        public override NodeItem GetItemFromParamName(string name)
        {
            return m_inputOutputLabelItem;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return m_typeDropDownItem;
        }

        /// <summary>
        /// Value targets that cannot be found are skipped without changing the builder. Unlike the
        /// other nodes, no input IDs are checked here.
        /// </summary>
        public override void RecreateConnections()
        {
            foreach (var connection in ObjectBuilder.OuputIDs)
            {
                if (connection.NodeID != -1)
                {
                    MyScriptNodeInteraction other = MyInteractionHandler.Instance.TryGetInteractionByID(connection.NodeID);

                    if (other == null)
                        continue;

                    var outputNode = other.GetItemFromParamName(connection.VariableName);
                    Container.Connect(m_inputOutputLabelItem, outputNode);
                }
            }

            if (ObjectBuilder.SequenceOuputID != -1)
            {
                // If the sequence target is missing, the method returns early; since this is the
                // last step, nothing else is skipped.
                MyScriptNodeInteraction other = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceOuputID);

                if (other == null)
                    return;

                var outputNode = other.GetSequenceFlowItem();
                Container.Connect(m_typeDropDownItem, outputNode);
            }
        }
    }
}
