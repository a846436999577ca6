/*
 * Shows a node that creates a new List of one fixed entry type, with editable default entries and
 * a single output that carries the list. The entry type is read from ObjectBuilder.Type, and the
 * output type is List<T> of that type. Each entry row is a text box with a "-" button.
 * m_entryItems and ObjectBuilder.DefaultEntries are kept in the same order, so a row's position is
 * also its index in DefaultEntries. Links from the type label are recorded in
 * ObjectBuilder.Connections and rebuilt by RecreateConnections.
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
    public class MyScriptNodeNewListInteraction : MyScriptNodeInteraction
    {
        private readonly MyStringValidator m_validator = new MyStringValidator();
        /// <summary>
        /// Entry rows in display order; the row at index i edits DefaultEntries[i], which
        /// RemoveEntry and EntryTextChanged rely on.
        /// </summary>
        private readonly List<NodeCompositeItem> m_entryItems = new List<NodeCompositeItem>();
        private readonly Type m_listType;
        private readonly Type m_entryType;
        private NodeItem m_typeItem;

        public MyScriptNodeNewListInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
            // Resolves the entry type from its saved signature and builds the matching list type;
            // an int entry type, for example, gives List<int> as the output type.
            m_entryType = MyVisualScriptingProxy.GetType(ObjectBuilder.Type);
            m_listType = typeof(List<>).MakeGenericType(m_entryType);
        }

        public new MyObjectBuilder_NewListScriptNode ObjectBuilder => (MyObjectBuilder_NewListScriptNode) m_objectBuilder;

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Tag = this;

            Node.Title = "New List";
            Node.ShowTitle = true;
            // Entry text is checked against the entry type by this validator before it is written
            // back.
            m_validator.Configure(m_entryType);
            
            // The type label is also the node's output item, and every outgoing connection starts
            // from it.
            m_typeItem = new NodeLabelItem($"Type: {MyVisualScriptingProxy.ReadableName(m_entryType)}", false, true);
            Node.AddItem(m_typeItem);

            // Saved entries are already in DefaultEntries, so these rows are created without
            // createObData, which would add them a second time.
            foreach (string entry in ObjectBuilder.DefaultEntries)
                AddNewEntry(entry);

            if (IsPrimitive()) //otherwise, there's no way to add entries
            {
                // A row added with "+" starts empty, and an empty string is appended to
                // DefaultEntries for it.
                NodeButtonItem addButton = new NodeButtonItem("+");
                addButton.Clicked += (sender, args) =>
                {
                    AddNewEntry("", true);
                };
                Node.AddItem(addButton);
            }
        }

        private void AddNewEntry(string entryData, bool createObData = false)
        {
            // The insert position is one past the row count, so rows follow one another in order
            // with one item slot ahead of them.
            int nextIndex = m_entryItems.Count + 1;

            NodeTextBoxItem text = new NodeTextBoxItem(entryData);
            NodeButtonItem hide = new NodeButtonItem("-");
            
            NodeCompositeItem compositeItem = new NodeCompositeItem(text, hide);
            text.TextChanged += EntryTextChanged;
            hide.Clicked += (sender, args) =>
            {
                RemoveEntry(compositeItem);
            };

            Node.InsertItem(nextIndex, compositeItem);

            // Only rows from the "+" button add data here; rows built from saved entries already
            // have theirs.
            if (createObData)
                ObjectBuilder.DefaultEntries.Add(entryData);
            m_entryItems.Add(compositeItem);
        }

        private void RemoveEntry(NodeCompositeItem entryItem)
        {
            // The row's index in m_entryItems is the index of its text in DefaultEntries, so both
            // lists are shortened at the same place.
            int index = m_entryItems.IndexOf(entryItem);
            ObjectBuilder.DefaultEntries.RemoveAt(index);
            Node.RemoveItem(entryItem);
            m_entryItems.Remove(entryItem);
        }

        private bool IsPrimitive()
        {
            return m_entryType == typeof(int) || m_entryType == typeof(string) || m_entryType == typeof(float);
        }

        private void EntryTextChanged(object sender, AcceptNodeTextChangedEventArgs args)
        {
            // Setting Cancel rejects the edit, so DefaultEntries keeps the previous value for that
            // row.
            if (!m_validator.Validate(args.Text))
            {
                args.Cancel = true;
                return;
            }

            // The text box's parent row tells which DefaultEntries slot to overwrite.
            NodeCompositeItem compositeItem = (NodeCompositeItem) ((NodeTextBoxItem) sender).ParentItem;
            int index = m_entryItems.IndexOf(compositeItem);
            ObjectBuilder.DefaultEntries[index] = args.Text;
        }

        /// <summary>
        /// This node has no inputs, so no input type is given.
        /// </summary>
        public override Type GetInputType(NodeConnector input) => null;

        public override Type GetOutputType(NodeConnector output) => m_listType;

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
            // Only links leaving the type label are stored; other connection changes leave the
            // object builder untouched.
            if (ReferenceEquals(connection.From.Item, m_typeItem))
            {
                //We are in custom data
                MyScriptNodeInteraction inter = connection.To.Node.Tag as MyScriptNodeInteraction;
                VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.Connections, inter, connection, reset);
            }
        }

        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            // The other side sees this output under the name "Instance"; any other link gives
            // null.
            if (ReferenceEquals(connection.From.Item, m_typeItem))
                return "Instance";
            return null;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            // Every name resolves to the type label, because it is the only item that can be
            // connected.
            return m_typeItem;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return null;
        }

        public override void RecreateConnections()
        {
            int i = 0;
            // Uses the same walk as the logic gate: the index advances only after a successful
            // reconnect. Entries with NodeID -1, a missing node or a missing target item are
            // removed without any log message.
            while (i < ObjectBuilder.Connections.Count)
            {
                MyVariableIdentifier identifier = ObjectBuilder.Connections[i];
                if (identifier.NodeID == -1)
                {
                    ObjectBuilder.Connections.RemoveAt(i);
                    continue;
                }

                MyScriptNodeInteraction interaction = MyInteractionHandler.Instance.TryGetInteractionByID(identifier.NodeID);
                if (interaction == null)
                {
                    ObjectBuilder.Connections.RemoveAt(i);
                    continue;
                }

                NodeItem item = interaction.GetItemFromParamName(identifier.VariableName);
                if (item == null)
                {
                    ObjectBuilder.Connections.RemoveAt(i);
                    continue;
                }

                Container.Connect(m_typeItem, item);
                i++;
            }
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            RemoveInvalids(ObjectBuilder.Connections, validIds);
        }

        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            MyObjectBuilder_NewListScriptNode output = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_NewListScriptNode;
            if (output != null)
            {
                // Connection identifiers are copied through idChangeMap, and the default entries
                // and type are copied as they are.
                Copy(ObjectBuilder.Connections, output.Connections, idChangeMap);
                output.DefaultEntries.AddRange(ObjectBuilder.DefaultEntries);
                output.Type = ObjectBuilder.Type;
            }

            return output;
        }
    }
}
