/*
 * Edits a switch node in the script graph: a flow input, a value input whose connected output type
 * decides how options are entered, one flow output row per option, and a "+" button that appends
 * rows. The rows in m_optionItems are kept index-parallel with ObjectBuilder.Options, so row i
 * describes Options[i]. The edit handlers, WriteConnectionData, the parameter-name pair and
 * RecreateConnections all look up entries by that shared index. Connecting the value input sets
 * m_currentType, which picks enum dropdowns or validated text boxes for new rows. Connecting a
 * type other than the one last unplugged empties every row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.Game.VisualScripting;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeSwitchInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// Typed view over the base builder; the explicit cast throws if this interaction was built
        /// from a builder of another type.
        /// </summary>
        public new MyObjectBuilder_SwitchScriptNode ObjectBuilder => (MyObjectBuilder_SwitchScriptNode)m_objectBuilder;

        /// <summary>
        /// Type of the value wired into the value input; null before it is known and after that
        /// input is disconnected, and while null the "+" button does nothing.
        /// </summary>
        private System.Type m_currentType;

        /// <summary>
        /// Type held just before the value input was last disconnected; starts null, and
        /// reconnecting an output of the same type keeps the existing rows.
        /// </summary>
        private System.Type m_cachedPreviousType = null;

        /// <summary>
        /// Checks text-box entries against m_currentType; it is configured again whenever the type
        /// changes.
        /// </summary>
        private MyStringValidator m_validator;

        /// <summary>
        /// Option rows in display order, index-parallel with ObjectBuilder.Options.
        /// </summary>
        private readonly List<NodeItem> m_optionItems = new List<NodeItem>();
        
        private NodeItem m_sequenceItem;
        private NodeItem m_valueInputItem;

        private NodeItem m_plusItem;

        public MyScriptNodeSwitchInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.ShowTitle = false;
            Node.Tag = this;

            m_validator = new MyStringValidator();

            // Item order is fixed: sequence input at index 0, value input at 1, option rows from
            // 2, and "+" last. PlusItemOnClicked depends on this order.
            m_sequenceItem = new NodeButtonItem("Switch", true, false);
            m_valueInputItem = new NodeLabelItem("Value", true, false);

            m_plusItem = new NodeButtonItem("+");
            m_plusItem.Clicked += PlusItemOnClicked;

            Node.AddItem(m_sequenceItem);
            Node.AddItem(m_valueInputItem);

            // A saved NodeType means the value type is already known, so rows are rebuilt from the
            // stored options in order, restoring the shared indexing. Without one, only the fixed
            // items and "+" are shown.
            if (!string.IsNullOrEmpty(ObjectBuilder.NodeType))
            {
                m_currentType = MyVisualScriptingProxy.GetType(ObjectBuilder.NodeType);
                m_validator.Configure(m_currentType);

                foreach (var optionData in ObjectBuilder.Options)
                {
                    var item = CreateOptionItem(optionData.Option);
                    Node.AddItem(item);
                }
            }

            Node.AddItem(m_plusItem);
        }

        private NodeItem CreateOptionItem(string optionText = null)
        {
            if (optionText == null)
            {
                optionText = string.Empty;
            }

            NodeItem item = null;

            // Enum types get a dropdown whose first entry is empty, followed by the enum names; an
            // enum with A and B gives "", "A", "B". Index 0 acts as the blank slot that
            // OptionItemOnSelectionChanged exempts from its duplicate check.
            if (m_currentType.IsEnum)
            {
                var enumNames = m_currentType.GetEnumNames();
                var newArray = new string[enumNames.Length + 1];
                newArray[0] = string.Empty;
                Array.Copy(enumNames, 0, newArray, 1, enumNames.Length);
                var dropDownItem = new NodeDropDownItem(newArray, 0, false, true);
                dropDownItem.TrySelectValue(optionText);
                dropDownItem.SelectionChanged += OptionItemOnSelectionChanged;
                item = dropDownItem;
            }
            else
            {
                // Any other type uses a free text box, checked by m_validator in
                // OptionItemOnTextChanged.
                var textItem = new NodeTextBoxItem(optionText, false, true);
                textItem.TextChanged += OptionItemOnTextChanged;
                item = textItem;
            }

            // Added here, so the row's index matches the option data the caller adds or has
            // already stored.
            m_optionItems.Add(item);
            return item;
        }

        private void ClearOptions()
        {
            ObjectBuilder.Options.Clear();

            // Outgoing links all leave option rows. The list is copied first so the loop does not
            // walk a collection that disconnecting may change.
            var connections = Node.Connections.ToList();
            // While this flag is set, WriteConnectionData returns at once, so disconnect callbacks
            // cannot write SequenceOutput into Options, which is already empty.
            DisableObjectBuilderInteraction = true;
            foreach (var connection in connections)
            {
                if (connection.From.Node == Node)
                {
                    Container.Disconnect(connection);
                }
            }

            DisableObjectBuilderInteraction = false;

            foreach (var optionItem in m_optionItems)
            {
                Node.RemoveItem(optionItem);
            }
            m_optionItems.Clear();
        }

        private void PlusItemOnClicked(object sender, NodeItemEventArgs nodeItemEventArgs)
        {
            // Without a known type there is no way to choose the row kind, so "+" is ignored until
            // the value input is connected.
            if (m_currentType == null)
            {
                return;
            }
            var item = CreateOptionItem();
            // The option starts empty, and SequenceOutput -1 marks "not linked", the same value
            // used on disconnect and skipped by RecreateConnections.
            ObjectBuilder.Options.Add(new MyObjectBuilder_SwitchScriptNode.OptionData()
            {
                Option = string.Empty,
                SequenceOutput = -1
            });
            // The new item is already counted in m_optionItems, so 2 + Count - 1 is the slot just
            // before "+". With one existing row, Count becomes 2 and the item goes to index 3,
            // after the sequence, value and first-row items.
            Node.InsertItem(2 + m_optionItems.Count - 1, item);
        }

        private void OptionItemOnSelectionChanged(object sender, AcceptNodeSelectionChangedEventArgs args)
        {
            if (!(sender is NodeDropDownItem senderItem))
                return;

            // Index 0 is the blank slot, so any number of rows may stay blank. Picking a name that
            // another stored option already holds is cancelled and logged.
            if (args.Index != 0 && ObjectBuilder.Options.Any(optionData => optionData.Option == senderItem.Items[args.Index]))
            {
                VisualScriptingTools.Log.AddLog("Option of the same type already exists.", VRageEditor.Managers.Logger.LogSeverity.Warning);
                args.Cancel = true;
                return;
            }

            var newOption = senderItem.Items[args.Index];
            // The row's stored option takes the new entry; choosing the empty slot clears it.
            var rowIndex = m_optionItems.IndexOf(senderItem);
            // -1 means the dropdown is not one of this node's rows, and nothing is stored.
            if (rowIndex != -1)
            {
                var optionData = ObjectBuilder.Options[rowIndex];
                optionData.Option = newOption;
                // Written back into the list so the change is kept even if OptionData is a value
                // type.
                ObjectBuilder.Options[rowIndex] = optionData;
            }
        }

        private void OptionItemOnTextChanged(object sender, AcceptNodeTextChangedEventArgs args)
        {
            var item = sender as NodeItem;

            //Validate

            if (!string.IsNullOrEmpty(args.Text))
            {
                // Empty text skips validation because clearing a box removes the row, which is
                // handled below.
                if (!m_validator.Validate(args.Text))
                {
                    args.Cancel = true;
                    return;
                }
            }

            if (!string.IsNullOrEmpty(args.Text) && ObjectBuilder.Options.Any(optionData => optionData.Option == args.Text))
            {
                VisualScriptingTools.Log.AddLog("Option of the same type already exists.", VRageEditor.Managers.Logger.LogSeverity.Warning);
                args.Cancel = true;
                return;
            }

            // Rename: when both old and new text are set, the first entry holding the old text
            // takes the new text in place, so its SequenceOutput link survives.
            if (!string.IsNullOrEmpty(args.PreviousText)
                && !string.IsNullOrEmpty(args.Text))
            {
                for (int i = 0; i < ObjectBuilder.Options.Count; i++)
                {
                    if (ObjectBuilder.Options[i].Option == args.PreviousText)
                    {
                        var optionData = ObjectBuilder.Options[i];
                        optionData.Option = args.Text;
                        ObjectBuilder.Options[i] = optionData;
                        return;
                    }
                }
            }

            //Option added
            if (!string.IsNullOrEmpty(args.Text))
            {
                // First text in a blank row: the entry is found by the row's position, since its
                // stored Option is still empty and cannot be matched by text.
                var rowIndex = m_optionItems.IndexOf(item);
                var opData = ObjectBuilder.Options[rowIndex];
                opData.Option = args.Text;
                ObjectBuilder.Options[rowIndex] = opData;
            }

            //option removed
            if (!string.IsNullOrEmpty(args.PreviousText)
                && string.IsNullOrEmpty(args.Text))
            {
                // Clearing a filled box deletes the row. Its outgoing links are dropped while it
                // is still in m_optionItems, then the item, its list entry and the stored option
                // matching the old text are removed.
                if (item.Output.HasConnection)
                {
                    foreach (var connection in item.Output.Connectors.ToList())
                    {
                        Container.Disconnect(connection);
                    }
                }

                Node.RemoveItem(item);
                m_optionItems.Remove(item);

                ObjectBuilder.Options.RemoveAll(optionData => optionData.Option == args.PreviousText);
            }
        }

        /// <summary>
        /// The sequence input carries flow only (void); the value input accepts m_currentType,
        /// which is null while no value is connected.
        /// </summary>
        public override System.Type GetInputType(NodeConnector input)
        {
            if (input.Item == m_sequenceItem)
            {
                return typeof(void);
            }
            else
            {
                return m_currentType;
            }
        }

        /// <summary>
        /// Every output is an option row carrying flow, so all report void.
        /// </summary>
        public override System.Type GetOutputType(NodeConnector output)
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
            // ClearOptions sets this flag while it drops links.
            if (DisableObjectBuilderInteraction)
                return;

            if (connection.To.Node == Node)
            {
                // SequenceInput holds the ID of the node feeding flow into this switch, or -1 once
                // unlinked.
                if (connection.To.Item == m_sequenceItem)
                {
                    if (reset)
                        ObjectBuilder.SequenceInput = -1;
                    else
                    {
                        var block = connection.From.Node.Tag as MyScriptNodeInteraction;
                        ObjectBuilder.SequenceInput = block.NodeID;
                    }
                }

                if (connection.To.Item == m_valueInputItem)
                {
                    // Unplugging the value remembers the old type, so plugging the same type back
                    // keeps the rows. Until then the rows stay visible, but "+" stops working.
                    if (reset)
                    {
                        m_cachedPreviousType = m_currentType;
                        m_currentType = null;
                        ObjectBuilder.ValueInput = MyVariableIdentifier.Default;
                        ObjectBuilder.NodeType = string.Empty;
                    }
                    else
                    {
                        var interaction = (connection.From.Node.Tag as MyScriptNodeInteraction);
                        var paramName = interaction.GetParamNameFromConnection(connection);
                        var type = interaction.GetOutputType(connection.From);
                        var id = new MyVariableIdentifier(interaction.NodeID, paramName);
                        // The type comes from the source's output connector. NodeType stores its
                        // signature so InitVisuals can restore the type on load.
                        m_currentType = type;
                        ObjectBuilder.NodeType = MyVisualScriptingProxy.Signature(m_currentType);
                        ObjectBuilder.ValueInput = id;

                        //IE type has been changed, override cached options
                        if (m_currentType != m_cachedPreviousType)
                        {
                            ClearOptions();
                            m_validator.Configure(m_currentType);
                        }
                    }
                }
            }
            else
            {
                // Otherwise this node is the source, so the link leaves an option row. Its
                // position selects the Options entry whose SequenceOutput holds the target node's
                // ID.
                var index = m_optionItems.IndexOf(connection.From.Item);
                if (index == -1)
                    return;

                var optionData = ObjectBuilder.Options[index];
                if (reset)
                {
                    optionData.SequenceOutput = -1;
                    ObjectBuilder.Options[index] = optionData;
                }
                else
                {
                    var block = connection.To.Node.Tag as MyScriptNodeInteraction;
                    optionData.SequenceOutput = block.NodeID;
                    ObjectBuilder.Options[index] = optionData;
                }
            }
        }

        /// <summary>
        /// Option rows are named by their index as text, so the third row is "2". The value input
        /// is "ValueInput", and anything else gives null.
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            for (int i = 0; i < m_optionItems.Count; i++)
            {
                if (m_optionItems[i] == connection.From.Item)
                    return i.ToString();
            }

            if (connection.To.Item == m_valueInputItem)
            {
                return "ValueInput";
            }

            return null;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            // Inverse of GetParamNameFromConnection: a numeric name selects that option row, and
            // any other name selects the value input.
            if (int.TryParse(name, out int index))
                return m_optionItems[index];
            return m_valueInputItem;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return m_sequenceItem;
        }

        /// <summary>
        /// Only option links are rebuilt, from the stored target IDs. Each Options[i] joins the row
        /// at the same index to the item the target's GetSequenceFlowItem returns.
        /// </summary>
        public override void RecreateConnections()
        {
            for (int i = 0; i < ObjectBuilder.Options.Count; i++)
            {
                var data = ObjectBuilder.Options[i];
                if (data.SequenceOutput != -1)
                {
                    var exitItem = MyInteractionHandler.Instance
                        .TryGetInteractionByID(data.SequenceOutput).GetSequenceFlowItem();

                    Container.Connect(m_optionItems[i], exitItem);
                }
            }
        }

        /// <summary>
        /// Each stored ID not found in validIds is reset to its unlinked value (-1 or the default
        /// identifier). The option rows themselves are kept.
        /// </summary>
        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            if (!validIds.Contains(ObjectBuilder.SequenceInput))
            {
                ObjectBuilder.SequenceInput = -1;
            }

            if (!validIds.Contains(ObjectBuilder.ValueInput.NodeID))
            {
                ObjectBuilder.ValueInput = MyVariableIdentifier.Default;
            }

            for (int i = 0; i < ObjectBuilder.Options.Count; i++)
            {
                var data = ObjectBuilder.Options[i];
                if (!validIds.Contains(data.SequenceOutput))
                {
                    data.SequenceOutput = -1;
                    ObjectBuilder.Options[i] = data;
                }
            }
        }

        /// <summary>
        /// Each stored node ID is passed through Copy with idChangeMap. Options become new entries
        /// in the same order, so rows and links in the copy still match by index.
        /// </summary>
        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            var copy = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_SwitchScriptNode;
            if (copy != null)
            {
                copy.NodeType = ObjectBuilder.NodeType;
                copy.SequenceInput = Copy(ObjectBuilder.SequenceInput, idChangeMap);
                copy.ValueInput = Copy(ObjectBuilder.ValueInput, idChangeMap);

                foreach (var optionData in ObjectBuilder.Options)
                {
                    var data = new MyObjectBuilder_SwitchScriptNode.OptionData()
                    {
                        Option = optionData.Option,
                        SequenceOutput = Copy(optionData.SequenceOutput, idChangeMap)
                    };
                    
                    copy.Options.Add(data);
                }
            }

            return copy;
        }
    }
}
