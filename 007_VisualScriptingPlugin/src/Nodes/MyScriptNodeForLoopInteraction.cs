/*
 * Implements a for-loop node for the visual scripting editor. It builds a node with a sequence
 * input, three integer rows (first, increment, last) and three outputs (body, counter, finished),
 * and mirrors text edits and wire changes into the serialized for-loop object builder. InitVisuals
 * has to run before most other members, since they dereference the item fields it assigns.
 * Connections are written into the builder by WriteConnectionData on connect and cleared on
 * disconnect. RecreateConnections later rebuilds the outgoing wires from those stored IDs, while
 * RemoveInvalidConnections and GetObjectBuilderCopy keep the IDs consistent when nodes are deleted
 * or duplicated.
 */
using System;
using System.Collections.Generic;
using Graph.Items;
using System.ComponentModel;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.ObjectBuilders.VisualScripting;
using Logger = VRageEditor.Managers.Logger;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeForLoopInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// Execution-flow input; every node wired into it is recorded by ID in SequenceInputs.
        /// </summary>
        private Graph.NodeItem m_sequenceInputItem;
        /// <summary>
        /// Output labels: Body maps to the single SequenceBody ID, Counter to the
        /// CounterValueOutputs list (it can fan out), and Finished to the single SequenceOutput ID.
        /// </summary>
        private Graph.NodeItem m_sequenceBodyItem;
        private Graph.NodeItem m_counterValueItem;
        private Graph.NodeItem m_sequenceFinishedItem;

        /// <summary>
        /// The editable defaults for the three integer inputs; each box's ParentItem is the row the
        /// code treats as the connectable input, so the box is hidden while that input is wired.
        /// </summary>
        private NodeTextBoxItem m_firstIndexTextBoxItem;
        private NodeTextBoxItem m_lastIndexTextBoxItem;
        private NodeTextBoxItem m_incrementTextBoxItem;

        /// <summary>
        /// Integer-only validator shared by the three TextChanged handlers; it is created at the
        /// end of InitVisuals.
        /// </summary>
        private MyStringValidator m_validator;

        /// <summary>
        /// Casts the base builder, so an instance built from a non-for-loop builder would throw
        /// InvalidCastException when this property is read.
        /// </summary>
        public new MyObjectBuilder_ForLoopScriptNode ObjectBuilder { get { return (MyObjectBuilder_ForLoopScriptNode)m_objectBuilder; } }

        public MyScriptNodeForLoopInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {

        }
        public override void InitVisuals(Graph.GraphControl container)
        {
            base.InitVisuals(container);
            Node.ShowTitle = false;
            Node.Tag = this;
            // Items created with flags (true, false) sit on the left of the node and those with
            // (false, true) on the right, matching how GetInputType and GetOutputType treat them
            // as inputs and outputs.
            m_sequenceInputItem = new NodeButtonItem("For Loop", true, false);
            m_sequenceBodyItem = new NodeLabelItem("Body", false, true);
            m_counterValueItem = new NodeLabelItem("Counter", false, true);
            m_sequenceFinishedItem = new NodeLabelItem("Finished", false, true);

            var firstIndexInputLabel = new NodeLabelItem("First          = ", true, false);
            var incrementInputLabel = new NodeLabelItem("Increment = ", true, false);
            var lastIndexInputLabel = new NodeLabelItem("Last           = ", true, false);

            // Each box starts from the stored string, so a reloaded graph shows the values saved
            // earlier.
            m_firstIndexTextBoxItem = new NodeTextBoxItem(ObjectBuilder.FirstIndexValue);
            m_firstIndexTextBoxItem.TextChanged += FirstIndexTextBoxItemOnTextChanged;

            m_incrementTextBoxItem = new NodeTextBoxItem(ObjectBuilder.IncrementValue);
            m_incrementTextBoxItem.TextChanged += IncrementTextBoxItemOnTextChanged;

            m_lastIndexTextBoxItem = new NodeTextBoxItem(ObjectBuilder.LastIndexValue);
            m_lastIndexTextBoxItem.TextChanged += LastIndexTextBoxItemOnTextChanged;

            Node.AddItem(m_sequenceInputItem);
            // Each composite row pairs a left input label with a right output label and puts the
            // text box in the middle. For example, the first row carries both the First Index
            // input and the Body output, which is why lookups compare against ParentItem rather
            // than the label or box itself.
            var item = new NodeCompositeItem(firstIndexInputLabel, m_sequenceBodyItem);
            item.AddMiddleItem(m_firstIndexTextBoxItem);
            Node.AddItem(item);
            item = new NodeCompositeItem(incrementInputLabel, m_counterValueItem);
            item.AddMiddleItem(m_incrementTextBoxItem);
            Node.AddItem(item);
            item = new NodeCompositeItem(lastIndexInputLabel, m_sequenceFinishedItem);
            item.AddMiddleItem(m_lastIndexTextBoxItem);
            Node.AddItem(item);
            m_validator = new MyStringValidator() { IsInteger = true };
        }

        /// <summary>
        /// Cancels any edit that is not an integer, so the builder keeps its last accepted string;
        /// typing "5a" over "5" leaves IncrementValue as "5". The other two handlers follow the
        /// same rule for their own fields.
        /// </summary>
        private void IncrementTextBoxItemOnTextChanged(object sender, AcceptNodeTextChangedEventArgs args)
        {
            if(!m_validator.Validate(args.Text))
            {
                args.Cancel = true;
                return;
            }
            ObjectBuilder.IncrementValue = args.Text;
        }
        private void LastIndexTextBoxItemOnTextChanged(object sender, AcceptNodeTextChangedEventArgs args)
        {
            if (!m_validator.Validate(args.Text))
            {
                args.Cancel = true;
                return;
            }
            ObjectBuilder.LastIndexValue = args.Text;
        }

        private void FirstIndexTextBoxItemOnTextChanged(object sender, AcceptNodeTextChangedEventArgs args)
        {
            if (!m_validator.Validate(args.Text))
            {
                args.Cancel = true;
                return;
            }
            ObjectBuilder.FirstIndexValue = args.Text;
        }

        /// <summary>
        /// Sequence connectors are typed void to mark execution flow, while the three value rows
        /// accept int; any other item returns null.
        /// </summary>
        public override Type GetInputType(Graph.NodeConnector input)
        {
            if (input.Item == m_sequenceInputItem)
            {
                return typeof(void);
            }
            if (input.Item == m_firstIndexTextBoxItem.ParentItem || input.Item == m_lastIndexTextBoxItem.ParentItem || input.Item == m_incrementTextBoxItem.ParentItem)
            {
                return typeof(int);
            }
            return null;
        }

        /// <summary>
        /// Body and Finished are void flow outputs, and Counter exposes the current loop value as
        /// int.
        /// </summary>
        public override Type GetOutputType(Graph.NodeConnector output)
        {
            if (output.Item == m_sequenceBodyItem.ParentItem || output.Item == m_sequenceFinishedItem.ParentItem)
            {
                return typeof(void);
            }
            if (output.Item == m_counterValueItem.ParentItem)
            {
                return typeof(int);
            }
            return null;
        }

        /// <summary>
        /// The builder is updated first; then, if the wire ends on one of this node's value rows,
        /// the text box is hidden because the value now comes from the connected node.
        /// </summary>
        public override void OnNodeConnected(Graph.NodeConnection connection)
        {
            WriteConnectionData(connection, false);
            if (connection.To.Node == Node)
            {
                var item = connection.To.Item;
                if (item == m_firstIndexTextBoxItem.ParentItem)
                {
                    m_firstIndexTextBoxItem.Visible = false;
                }
                if (item == m_lastIndexTextBoxItem.ParentItem)
                {
                    m_lastIndexTextBoxItem.Visible = false;
                }
                if (item == m_incrementTextBoxItem.ParentItem)
                {
                    m_incrementTextBoxItem.Visible = false;
                }
            }
        }
        public override void OnNodeDisconnected(Graph.NodeConnection connection)
        {
            WriteConnectionData(connection, true);
            // The text box reappears only when the connector has no remaining connection, so
            // removing one of several wires keeps it hidden.
            if (connection.To.Node == Node && !connection.To.HasConnection)
            {
                var item = connection.To.Item;
                if (item == m_firstIndexTextBoxItem.ParentItem)
                {
                    m_firstIndexTextBoxItem.Visible = true;
                }
                if (item == m_lastIndexTextBoxItem.ParentItem)
                {
                    m_lastIndexTextBoxItem.Visible = true;
                }
                if (item == m_incrementTextBoxItem.ParentItem)
                {
                    m_incrementTextBoxItem.Visible = true;
                }
            }
        }

        /// <summary>
        /// Records (reset false) or clears (reset true) one connection in the builder, branching on
        /// whether this node is the source or the target. It does nothing when
        /// DisableObjectBuilderInteraction is set or when the other node's Tag is not a
        /// MyScriptNodeInteraction.
        /// </summary>
        private void WriteConnectionData(Graph.NodeConnection connection, bool reset)
        {
            if(DisableObjectBuilderInteraction)
                return;

            if (connection.From.Node == Node)
            {
                var i = connection.To.Node.Tag as MyScriptNodeInteraction;
                if (i == null)
                {
                    return;
                }
                if (connection.From.Item == m_sequenceFinishedItem.ParentItem)
                {
                    // Single-target outputs keep one NodeID, with -1 meaning unconnected; a new
                    // connection overwrites the previous ID.
                    ObjectBuilder.SequenceOutput = reset ? -1 : i.NodeID;
                    return;
                }
                if (connection.From.Item == m_sequenceBodyItem.ParentItem)
                {
                    ObjectBuilder.SequenceBody = reset ? -1 : i.NodeID;
                    return;
                }
                if (connection.From.Item == m_counterValueItem.ParentItem)
                {
                    // Counter may feed several inputs, so the helper adds or removes an identifier
                    // in the list instead of overwriting a single value.
                    VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.CounterValueOutputs, i, connection, reset);
                    return;
                }
            }
            else
            {
                var i = connection.From.Node.Tag as MyScriptNodeInteraction;
                if (i == null)
                {
                    return;
                }
                if (connection.To.Item == m_sequenceInputItem)
                {
                    // SequenceInputs may hold several source IDs; on disconnect, List.Remove drops
                    // only the first matching entry.
                    if (reset)
                        ObjectBuilder.SequenceInputs.Remove(i.NodeID);
                    else
                        ObjectBuilder.SequenceInputs.Add(i.NodeID);
                    return;
                }
                if (connection.To.Item == m_firstIndexTextBoxItem.ParentItem)
                {
                    // The identifier is copied into a local, passed by ref, and then assigned
                    // back, because C# cannot pass a property by ref.
                    var id = ObjectBuilder.FirstIndexValueInput;
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref id, i, connection, reset);
                    ObjectBuilder.FirstIndexValueInput = id;
                    return;
                }
                if (connection.To.Item == m_lastIndexTextBoxItem.ParentItem)
                {
                    var id = ObjectBuilder.LastIndexValueInput;
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref id, i, connection, reset);
                    ObjectBuilder.LastIndexValueInput = id;
                    return;
                }
                if (connection.To.Item == m_incrementTextBoxItem.ParentItem)
                {
                    var id = ObjectBuilder.IncrementValueInput;
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref id, i, connection, reset);
                    ObjectBuilder.IncrementValueInput = id;
                    return;
                }
            }
        }

        /// <summary>
        /// The returned names are the strings GetItemFromParamName accepts, so a stored
        /// identifier's VariableName can later be turned back into a connector item. Sequence
        /// connections have no name and return null.
        /// </summary>
        public override string GetParamNameFromConnection(Graph.NodeConnection connection)
        {
            if (connection.From.Node == Node)
            {
                if (connection.From.Item == m_counterValueItem.ParentItem)
                {
                    return "Counter";
                }
            }
            else
            {
                if (connection.To.Item == m_firstIndexTextBoxItem.ParentItem)
                {
                    return "First Index";
                }
                if (connection.To.Item == m_lastIndexTextBoxItem.ParentItem)
                {
                    return "Last Index";
                }
                if (connection.To.Item == m_incrementTextBoxItem.ParentItem)
                {
                    return "Increment";
                }
            }
            return null;
        }

        public override Graph.NodeItem GetItemFromParamName(string name)
        {
            switch (name)
            {
                case "Counter":
                    return m_counterValueItem.ParentItem;
                case "First Index":
                    return m_firstIndexTextBoxItem.ParentItem;
                case "Last Index":
                    return m_lastIndexTextBoxItem.ParentItem;
                case "Increment":
                    return m_incrementTextBoxItem.ParentItem;
            }
            return null;
        }

        /// <summary>
        /// Other nodes connect their flow outputs to this item when rebuilding, as
        /// RecreateConnections does with GetSequenceFlowItem.
        /// </summary>
        public override Graph.NodeItem GetSequenceFlowItem()
        {
            return m_sequenceInputItem;
        }

        /// <summary>
        /// Rebuilds only this node's outgoing wires (body, finished, counter) from stored IDs. A
        /// target that no longer exists is cleared from the builder, with a warning unless such
        /// messages are suppressed.
        /// </summary>
        public override void RecreateConnections()
        {
            if (ObjectBuilder.SequenceBody != -1)
            {
                var i = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceBody);
                if (i == null)
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                        VisualScriptingTools.Log.AddLog($"Removing body sequence connectim from For Loop node {NodeID} node of id {ObjectBuilder.SequenceBody} was not found.", Logger.LogSeverity.Warning);
                    ObjectBuilder.SequenceBody = -1;
                }
                else
                {
                    Container.Connect(m_sequenceBodyItem.ParentItem, i.GetSequenceFlowItem());
                }
            }
            if (ObjectBuilder.SequenceOutput != -1)
            {
                var i = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceOutput);
                if (i == null)
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                        VisualScriptingTools.Log.AddLog($"Removing finished sequence connectim from For Loop node {NodeID} node of id {ObjectBuilder.SequenceOutput} was not found.", Logger.LogSeverity.Warning);
                    ObjectBuilder.SequenceOutput = -1;
                }
                else
                {
                    Container.Connect(m_sequenceFinishedItem.ParentItem, i.GetSequenceFlowItem());
                }
            }
            // The index advances only after a successful connect, because RemoveAt shifts the next
            // entry into slot i. For example, with [A (missing), B], A is removed at 0, B moves to
            // 0 and is connected, i becomes 1, and the loop ends.
            for (int i = 0; i < ObjectBuilder.CounterValueOutputs.Count;)
            {
                var id = ObjectBuilder.CounterValueOutputs[i];
                if (id.NodeID != -1)
                {
                    var n = MyInteractionHandler.Instance.TryGetInteractionByID(id.NodeID);
                    if (n == null)
                    {
                        if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                            VisualScriptingTools.Log.AddLog($"Removing counter connectim from For Loop node {NodeID} node of id {id.NodeID} was not found.", Logger.LogSeverity.Warning);
                        ObjectBuilder.CounterValueOutputs.RemoveAt(i);
                        continue;
                    }
                    // A counter entry also needs the target parameter to still exist on the other
                    // node; if it does not, the entry is dropped.
                    var item = n.GetItemFromParamName(id.VariableName);
                    if (item == null)
                    {
                        if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                            VisualScriptingTools.Log.AddLog($"Removing counter connectim from For Loop node {NodeID} parameter item {id.VariableName} was not found.", Logger.LogSeverity.Warning);
                        ObjectBuilder.CounterValueOutputs.RemoveAt(i);
                        continue;
                    }
                    Container.Connect(m_counterValueItem.ParentItem, item);
                    i++;
                }
                else
                {
                    // Entries with NodeID -1 are dropped without any warning.
                    ObjectBuilder.CounterValueOutputs.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Strips every stored reference whose node ID is not in validIds. Single IDs go back to -1
        /// and value inputs go back to MyVariableIdentifier.Default. An ID of -1 is reset to -1
        /// again unless validIds contains -1.
        /// </summary>
        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            // This uses the same remove-in-place pattern as the counter loop, incrementing only
            // when the entry is kept.
            for (int i = 0; i < ObjectBuilder.SequenceInputs.Count;)
            {
                if (!validIds.Contains(ObjectBuilder.SequenceInputs[i]))
                {
                    ObjectBuilder.SequenceInputs.RemoveAt(i);
                    continue;
                }
                i++;
            }
            if (!validIds.Contains(ObjectBuilder.SequenceBody))
            {
                ObjectBuilder.SequenceBody = -1;
            }
            if (!validIds.Contains(ObjectBuilder.SequenceOutput))
            {
                ObjectBuilder.SequenceOutput = -1;
            }
            RemoveInvalids(ObjectBuilder.CounterValueOutputs, validIds);
            if (!validIds.Contains(ObjectBuilder.FirstIndexValueInput.NodeID))
            {
                ObjectBuilder.FirstIndexValueInput = MyVariableIdentifier.Default;
            }
            if (!validIds.Contains(ObjectBuilder.IncrementValueInput.NodeID))
            {
                ObjectBuilder.IncrementValueInput = MyVariableIdentifier.Default;
            }
            if (!validIds.Contains(ObjectBuilder.LastIndexValueInput.NodeID))
            {
                ObjectBuilder.LastIndexValueInput = MyVariableIdentifier.Default;
            }
        }

        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            // If the base copy is not a for-loop builder, b is null and null is returned without
            // copying anything.
            var b = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_ForLoopScriptNode;
            if (b != null)
            {
                // The literal loop values are plain strings and are copied as they are, while
                // every node reference below goes through the Copy helpers with idChangeMap.
                b.FirstIndexValue = ObjectBuilder.FirstIndexValue;
                b.IncrementValue = ObjectBuilder.IncrementValue;
                b.LastIndexValue = ObjectBuilder.LastIndexValue;
                Copy(ObjectBuilder.CounterValueOutputs, b.CounterValueOutputs, idChangeMap);
                b.FirstIndexValueInput = Copy(ObjectBuilder.FirstIndexValueInput, idChangeMap);
                b.IncrementValueInput = Copy(ObjectBuilder.IncrementValueInput, idChangeMap);
                b.LastIndexValueInput = Copy(ObjectBuilder.LastIndexValueInput, idChangeMap);
                Copy(ObjectBuilder.SequenceInputs, b.SequenceInputs, idChangeMap);
                b.SequenceBody = Copy(ObjectBuilder.SequenceBody, idChangeMap);
                b.SequenceOutput = Copy(ObjectBuilder.SequenceOutput, idChangeMap);
            }
            return b;
        }
    }
}
