/*
 * Implements a conditional branch node. It has one sequence input, two sequence outputs for the
 * true and false paths, and a bool Comparator input. Link events go through WriteConnectionData,
 * which stores the peer node IDs in the branching builder, with -1 meaning unlinked.
 * RecreateConnections reconnects the two sequence outputs from those IDs after loading and clears
 * any ID whose node is gone. GetObjectBuilderCopy and RemoveInvalidConnections keep the same four
 * IDs consistent when nodes are copied or deleted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Graph;
using Graph.Items;
using VRage.Game;
using VisualScriptingPlugin.Utils;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeBranchingInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// Sequence input. GetSequenceFlowItem hands this item to other nodes so they can link
        /// their flow outputs to it.
        /// </summary>
        private NodeLabelItem m_sequenceControlLabel;
        private NodeLabelItem m_trueSequenceOutputLabel;
        private NodeLabelItem m_falseSequenceOutputLabel;
        /// <summary>
        /// Value input that carries the branch condition.
        /// </summary>
        private NodeLabelItem m_comparatorLabel;

        public override string ToString()
        {
            return "Branching " + NodeID;
        }

        /// <summary>
        /// The base builder is cast on every access, so the node must have been built with a
        /// branching builder.
        /// </summary>
        protected MyObjectBuilder_BranchingScriptNode ObjectBuilder { get { return (MyObjectBuilder_BranchingScriptNode) m_objectBuilder; } }

        public MyScriptNodeBranchingInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.ShowTitle = false;
            Node.Tag = this;
            Node.BackgroundBrush = new SolidBrush(Color.WhiteSmoke);

            m_sequenceControlLabel = new NodeLabelItem("Branch", true, false);
            m_trueSequenceOutputLabel = new NodeLabelItem("if True", false, true);
            m_falseSequenceOutputLabel = new NodeLabelItem("if False", false, true);

            m_comparatorLabel = new NodeLabelItem("Comparator", true, false);
            
            Node.AddItem(m_sequenceControlLabel);
            Node.AddItem(m_trueSequenceOutputLabel);
            Node.AddItem(m_falseSequenceOutputLabel);
          
            Node.AddItem(m_comparatorLabel);
        }

        public override void Dispose()
        {
            base.Dispose();
            m_sequenceControlLabel = null;
            m_trueSequenceOutputLabel = null;
            m_falseSequenceOutputLabel = null;
            m_comparatorLabel = null;
        }

        /// <summary>
        /// Only the sequence label is void; any other input, which here means the Comparator, is
        /// bool.
        /// </summary>
        public override Type GetInputType(NodeConnector input)
        {
            return input.Item == m_sequenceControlLabel ? typeof(void) : typeof(bool);
        }

        public override Type GetOutputType(NodeConnector output)
        {
            // Both outputs carry flow only, so every output is void.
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

        /// <summary>
        /// Only an incoming Comparator link has a parameter name. Sequence links and all outgoing
        /// links give null, because they are stored as plain node IDs rather than named
        /// identifiers.
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            if (connection.To.Node == Node)
            {
                if (connection.To.Item == m_comparatorLabel)
                    return "Comparator";
            }
            return null;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            if (name == "Comparator")
                return m_comparatorLabel;

            return null;
        }

        /// <summary>
        /// Other nodes' flow outputs connect to this label.
        /// </summary>
        public override NodeItem GetSequenceFlowItem()
        {
            return m_sequenceControlLabel;
        }

        /// <summary>
        /// Only the outgoing sequence links are reconnected here. Each target is looked up by ID
        /// and joined through its sequence-flow item. An ID whose node cannot be found is logged,
        /// unless messages are suppressed, and is reset to -1. The Comparator and sequence input
        /// IDs are only checked by CheckAndRemoveInvalid.
        /// </summary>
        public override void RecreateConnections()
        {
            if (ObjectBuilder.SequenceTrueOutputID != -1)
            {
                var trueTarget = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceTrueOutputID);
                if (trueTarget != null)
                {
                    trueTarget.GetSequenceFlowItem();
                    Container.Connect(m_trueSequenceOutputLabel, trueTarget.GetSequenceFlowItem());

                }
                else
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                        VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + ObjectBuilder.SequenceTrueOutputID);
                    ObjectBuilder.SequenceTrueOutputID = -1;

                }
            }

            if (ObjectBuilder.SequnceFalseOutputID != -1)
            {
                var falseTarget = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequnceFalseOutputID);
                if (falseTarget != null)
                {
                    falseTarget.GetSequenceFlowItem();
                    Container.Connect(m_falseSequenceOutputLabel, falseTarget.GetSequenceFlowItem());

                }
                else
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                        VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + ObjectBuilder.SequnceFalseOutputID);
                    ObjectBuilder.SequnceFalseOutputID = -1;

                }
            }

            VisualScriptingTools.CheckAndRemoveInvalid(ref ObjectBuilder.InputID, "Branching Node " + NodeID);
            VisualScriptingTools.CheckAndRemoveInvalid(ref ObjectBuilder.SequenceInputID, "Branching Node " + NodeID);
        }

        /// <summary>
        /// Outgoing links are sorted by source label and incoming links by target label. On a
        /// connect the peer's NodeID is written; on a reset the matching sequence ID becomes -1, or
        /// the Comparator identifier is cleared through WriteConnectionIdentifierValue.
        /// </summary>
        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction)
                return;

            #region Sequence Control
            //Sequence Control and Outputs

            if (connection.From.Node == Node)
            {
                MyScriptNodeInteraction other = connection.To.Node.Tag as MyScriptNodeInteraction;

                // Each output stores one ID, so a newer link from the same output overwrites the
                // older one.
                if (connection.From.Item == m_trueSequenceOutputLabel)
                    ObjectBuilder.SequenceTrueOutputID = reset ? -1 : other.NodeID;
                else if (connection.From.Item == m_falseSequenceOutputLabel)
                    ObjectBuilder.SequnceFalseOutputID = reset ? -1 : other.NodeID;
            }
            else if (connection.To.Node == Node)
            {
                if (connection.To.Item == m_sequenceControlLabel)
                {
                    // On a reset, the peer is not looked up, because only -1 is written.
                    MyScriptNodeInteraction other = reset ? null : connection.From.Node.Tag as MyScriptNodeInteraction;
                    ObjectBuilder.SequenceInputID = reset ? -1 : other.NodeID;
                    
                }
                
                   
                #endregion

                //This node is the one getting the condition connection
                else if (connection.To.Item == m_comparatorLabel)
                {
                    MyScriptNodeInteraction other = connection.From.Node.Tag as MyScriptNodeInteraction;
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref ObjectBuilder.InputID, other, connection, reset);
                }

            }
        }

        /// <summary>
        /// The Comparator and both sequence output IDs are mapped through idChangeMap. The sequence
        /// input ID is mapped the same way.
        /// </summary>
        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            var ob = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_BranchingScriptNode;

            if (ob != null)
            {
                ob.InputID = Copy(ObjectBuilder.InputID, idChangeMap);
                ob.SequenceInputID = Copy(ObjectBuilder.SequenceInputID, idChangeMap);
                ob.SequenceTrueOutputID = Copy(ObjectBuilder.SequenceTrueOutputID, idChangeMap);
                ob.SequnceFalseOutputID = Copy(ObjectBuilder.SequnceFalseOutputID, idChangeMap);
            }

            return ob;
        }

        /// <summary>
        /// The Comparator identifier falls back to MyVariableIdentifier.Default, and the three
        /// sequence IDs fall back to -1 when their node is not in validIds. An ID that is already
        /// -1 is set to -1 again, so it is unchanged.
        /// </summary>
        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            if (!validIds.Contains(ObjectBuilder.InputID.NodeID))
                ObjectBuilder.InputID = MyVariableIdentifier.Default;

            if (!validIds.Contains(ObjectBuilder.SequenceInputID))
                ObjectBuilder.SequenceInputID = -1;
            if (!validIds.Contains(ObjectBuilder.SequenceTrueOutputID))
                ObjectBuilder.SequenceTrueOutputID = -1;
            if (!validIds.Contains(ObjectBuilder.SequnceFalseOutputID))
                ObjectBuilder.SequnceFalseOutputID = -1;
        }
    }
}
