/*
 * Shows a sequence node with one incoming sequence connector and a list of step outputs. Each step
 * holds, in ObjectBuilder.SequenceOutputs, the ID of the node it triggers, or -1 when empty. The
 * item list and that ID list are parallel by index. Connecting the last step appends a new empty
 * one, and disconnecting trims trailing empty steps down to a single one. InitVisuals must run
 * first so that items exist for the saved steps.
 */
using Graph;
using Graph.Items;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using VRage.Game.ObjectBuilders.VisualScripting;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeSequenceInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// Parallel to ObjectBuilder.SequenceOutputs; every add or remove changes both lists at the
        /// same index so that step i keeps matching item i.
        /// </summary>
        private readonly List<NodeItem> m_sequenceOutputItems = new List<NodeItem>();
        private NodeItem m_sequenceInputItem;

        public new MyObjectBuilder_SequenceScriptNode ObjectBuilder { get { return (MyObjectBuilder_SequenceScriptNode)m_objectBuilder; } }

        public MyScriptNodeSequenceInteraction(VRage.Game.MyObjectBuilder_ScriptNode ob)
            : base(ob)
        { }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Tag = this;
            Node.ShowTitle = false;
            Node.BackgroundBrush = new SolidBrush(Color.White);

            m_sequenceInputItem = new NodeLabelItem("Sequence", isInput: true, isOutput: false);
            Node.AddItem(m_sequenceInputItem);

            for (var i = 0; i < ObjectBuilder.SequenceOutputs.Count; ++i)
            {
                // Steps built on load are labelled "Step_i", while steps appended later by
                // CheckAndExtendSequence are labelled "Seq_i".
                var item = new NodeLabelItem("Step_" + i, isInput: false, isOutput: true);
                m_sequenceOutputItems.Add(item);
                Node.AddItem(item);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            m_sequenceInputItem = null;
            m_sequenceOutputItems.Clear();
        }

        public override Type GetInputType(NodeConnector input)
        {
            return typeof(void);
        }

        public override Type GetOutputType(NodeConnector output)
        {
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

        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction)
                return;

            // Compares the exact connector, because this node has only one input, the sequence
            // item.
            if (connection.To == GetSequenceFlowItem().Input)
            {
                var interactionNode = reset ? null : connection.From.Node.Tag as MyScriptNodeInteraction;
                ObjectBuilder.SequenceInput = reset ? -1 : interactionNode.NodeID;
            }
            else if (connection.From.Node == Node)
            {
                // Finds the step by item identity and writes the target's ID, or -1 on reset, at
                // the same index.
                for (int i = 0; i < m_sequenceOutputItems.Count; i++)
                {
                    if (m_sequenceOutputItems[i] == connection.From.Item)
                    {
                        var interactionNode = reset ? null : connection.To.Node.Tag as MyScriptNodeInteraction;
                        ObjectBuilder.SequenceOutputs[i] = reset ? -1 : interactionNode.NodeID;
                    }
                }

                if (reset)
                {
                    CheckAndContractSequence();
                }
                else
                {
                    CheckAndExtendSequence();
                }
            }
        }

        private void CheckAndExtendSequence()
        {
            // A new empty step is added only when the last step is filled, which keeps exactly one
            // free slot at the end. For example, [5, -1] with step 1 connected to node 8 becomes
            // [5, 8] and then [5, 8, -1].
            if (ObjectBuilder.SequenceOutputs.Last() != -1)
            {
                var item = new NodeLabelItem("Seq_" + m_sequenceOutputItems.Count, isInput: false, isOutput: true);
                m_sequenceOutputItems.Add(item);
                Node.AddItem(item);
                ObjectBuilder.SequenceOutputs.Add(-1);
            }
        }

        private void CheckAndContractSequence()
        {
            // After this loop, i is the index of the last filled step, or -1 when every step is
            // empty.
            var i = m_sequenceOutputItems.Count - 1;
            for (; i >= 0; --i)
            {
                if (ObjectBuilder.SequenceOutputs[i] != -1)
                    break;
            }

            // Removes every step after index i + 1, leaving one empty slot after the last filled
            // step. For example, [5, -1, -1, -1] gives i = 0, removes indexes 3 and 2, and leaves
            // [5, -1]; an all-empty list shrinks to [-1].
            for (var j = ObjectBuilder.SequenceOutputs.Count - 1; j > i + 1; --j)
            {
                ObjectBuilder.SequenceOutputs.RemoveAt(j);
                Node.RemoveItem(m_sequenceOutputItems[j]);
                m_sequenceOutputItems.RemoveAt(j);
            }
        }

        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            return null;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            return null;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return m_sequenceInputItem;
        }

        public override void RecreateConnections()
        {
            for (int i = 0; i < ObjectBuilder.SequenceOutputs.Count; ++i)
            {
                // A step ID that no longer resolves is reset to -1 in place rather than removed,
                // so the indexes stay aligned with the items.
                if (ObjectBuilder.SequenceOutputs[i] != -1)
                {
                    var interactionNode = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceOutputs[i]);
                    if (interactionNode != null)
                    {
                        Container.Connect(m_sequenceOutputItems[i], interactionNode.GetSequenceFlowItem());
                    }
                    else
                    {
                        ObjectBuilder.SequenceOutputs[i] = -1;
                    }
                }
            }
        }


        public override VRage.Game.MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            var copy = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_SequenceScriptNode;
            if (copy != null)
            {
                // SequenceInput is remapped through idChangeMap when its node was copied too, like
                // the step outputs.
                int mappedInput;
                copy.SequenceInput = idChangeMap != null && idChangeMap.TryGetValue(ObjectBuilder.SequenceInput, out mappedInput)
                    ? mappedInput
                    : ObjectBuilder.SequenceInput;
                Copy(ObjectBuilder.SequenceOutputs, copy.SequenceOutputs, idChangeMap);
            }

            return copy;
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            if (!validIds.Contains(ObjectBuilder.SequenceInput))
            {
                ObjectBuilder.SequenceInput = -1;
            }

            // Invalid steps become -1 in place. Trimming runs only when visuals are loaded,
            // because CheckAndContractSequence also removes items from Node.
            for (var i = ObjectBuilder.SequenceOutputs.Count - 1; i >= 0; --i)
            {
                if (!validIds.Contains(ObjectBuilder.SequenceOutputs[i]))
                {
                    ObjectBuilder.SequenceOutputs[i] = -1;
                }
            }

            if (VisualsLoaded)
            {
                CheckAndContractSequence();
            }
        }
    }
}
