/*
 * Edits a trigger node that is bound by name to one of the graph's event nodes and takes one typed
 * input per variable of that event. The dropdown both names the event and acts as the node's
 * sequence input. Choosing an entry copies the event's variables into label rows and into the
 * builder's InputNames, InputTypes and InputIDs, which stay index-parallel with m_inputItems and
 * m_inputItemTypes. On load, rows are rebuilt from those saved lists instead. Incoming links are
 * written back by WriteConnectionData, and a handler subscription resets the selection when the
 * chosen event is removed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.VisualScripting;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeTriggerInteraction : MyScriptNodeInteraction
    {
        protected MyObjectBuilder_TriggerScriptNode ObjectBuilder => (MyObjectBuilder_TriggerScriptNode)m_objectBuilder;

        private NodeDropDownItem m_eventTypeDown;

        /// <summary>
        /// Event node matched to the current selection, or null when nothing matched.
        /// </summary>
        private MyScriptNodeEventInteraction m_pairedInteraction;

        public override string ToString()
        {
            return $"Trigger {NodeID}: {ObjectBuilder.TriggerName}";
        }

        /// <summary>
        /// Input rows in order, index-parallel with m_inputItemTypes and the builder's three Input
        /// lists.
        /// </summary>
        private readonly List<NodeLabelItem> m_inputItems = new List<NodeLabelItem>();
        
        private readonly List<Type> m_inputItemTypes = new List<Type>();

        public MyScriptNodeTriggerInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Tag = this;
            Node.Title = "Trigger";
            Node.BackgroundBrush = new SolidBrush(Color.Coral);

            // Starts with the saved trigger name as its only entry; the full list of events is
            // loaded on double-click.
            m_eventTypeDown = new NodeDropDownItem(new[] { ObjectBuilder.TriggerName }, 0, true, false);
            // This subscription is on a shared handler instance; Dispose removes it along with the
            // two item handlers.
            MyInteractionHandler.Instance.BeforeEventRemoved += BeforeEventRemoved;

            m_eventTypeDown.SelectionChanged += EventTypeDownOnSelectionChanged;

            m_eventTypeDown.DoubleClicked += EventTypeDownOnDoubleClicked;

            Node.AddItem(m_eventTypeDown);
            
            // A saved trigger name means the input lists were saved too, so rows come from them
            // rather than from the event node.
            if (!string.IsNullOrEmpty(ObjectBuilder.TriggerName))
            {
                RecreateItems();
            }
        }

        public override void Dispose()
        {
            MyInteractionHandler.Instance.BeforeEventRemoved -= BeforeEventRemoved;
            m_eventTypeDown.SelectionChanged -= EventTypeDownOnSelectionChanged;
            m_eventTypeDown.DoubleClicked -= EventTypeDownOnDoubleClicked;
            base.Dispose();
        }

        private void EventTypeDownOnDoubleClicked(object sender, NodeItemEventArgs nodeItemEventArgs)
        {
            var items = MyInteractionHandler.Instance.GetInteractionsOfType<MyScriptNodeEventInteraction>()
                .Select(interaction => interaction.Name).ToArray();

            if (items.Length == 0)
            {
                m_eventTypeDown.Items = new[] {"Default"};
            }
            else
            {
                // With no events the list is just "Default". With one, "Default" comes first and
                // the event sits at index 1. With two or more, only the event names are listed.
                m_eventTypeDown.Items = items.Length <= 1 ? new[] {"Default", items[0]} : items;
            }
        }

        private void EventTypeDownOnSelectionChanged(object sender, AcceptNodeSelectionChangedEventArgs args)
        {
            //relink
            VisualScriptingTools.ForceRemove(Node, Container);
            // The node is force-removed from the container and added back before its rows are
            // rebuilt.
            Container.AddNode(Node);

            //clean up when no selection or new selection is being made
            m_inputItems.ForEach(item => Node.RemoveItem(item));
            // Every change discards the old rows and all three saved input lists, including stored
            // links, before a new event is matched.
            m_inputItems.Clear();
            m_inputItemTypes.Clear();
            ObjectBuilder.InputNames.Clear();
            ObjectBuilder.InputIDs.Clear();
            ObjectBuilder.InputTypes.Clear();

            // Index -1 means no selection. Otherwise the event is looked up by the chosen entry's
            // name, so an entry such as "Default" with no event of that name gives null.
            m_pairedInteraction = args.Index == -1 ? null : MyInteractionHandler.Instance
                .GetInteractionsOfType<MyScriptNodeEventInteraction>().FirstOrDefault(x => x.Name == m_eventTypeDown.Items[args.Index]);

            if (m_pairedInteraction == null)
            {
                // The node is left with no input rows, while the earlier TriggerName stays as it
                // was.
                VisualScriptingTools.Log.AddLog("Event type could not be found.", VRageEditor.Managers.Logger.LogSeverity.Error);
                return;
            }

            ObjectBuilder.TriggerName = m_pairedInteraction.Name;
            // Each event variable is a name and a type. It gets one label row, its type's short
            // Name is saved, and its ID starts unlinked.
            foreach (var variable in m_pairedInteraction.Variables)
            {
                var item = new NodeLabelItem(variable.Item1, true, false);
                m_inputItems.Add(item);
                m_inputItemTypes.Add(variable.Item2);
                Node.AddItem(item);
                ObjectBuilder.InputNames.Add(variable.Item1);
                ObjectBuilder.InputTypes.Add(variable.Item2.Name);
                ObjectBuilder.InputIDs.Add(MyVariableIdentifier.Default);
            }
        }

        private void BeforeEventRemoved(MyScriptNodeEventInteraction interaction)
        {
            // The selection is reset when the removed event is the selected one, or when the
            // selected index no longer fits the item list. The length test comes first so the item
            // lookup never reads past the end: 2 items with index 3 resets without indexing.
            if (m_eventTypeDown.SelectedIndex >= 0 &&
                (m_eventTypeDown.Items.Length <= m_eventTypeDown.SelectedIndex ||
                interaction.Name == m_eventTypeDown.Items[m_eventTypeDown.SelectedIndex]))
            {
                m_eventTypeDown.SelectedIndex = -1;
            }
        }

        public override System.Type GetInputType(NodeConnector input)
        {
            //inputs other than labels are sequence inputs, allow void for those
            var item = input.Item as NodeLabelItem;
            // The dropdown is the only non-label item, and it carries flow, so it reports void.
            if (item == null)
                return typeof(void);

            int index = m_inputItems.IndexOf(item);
            // A label row takes the type at its own index; a label not in the list gives null.
            if (index > -1 && index < m_inputItemTypes.Count)
            {
                return m_inputItemTypes[index];
            }
            else
            {
                return null;
            }
        }

        public override System.Type GetOutputType(NodeConnector output)
        {
            return null;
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
        /// For a link into a label row this returns that input's saved name; any other link gives
        /// an empty string.
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            if (connection.To.Node == Node)
            {
                for (int i = 0; i < m_inputItems.Count; i++)
                {
                    if (m_inputItems[i] == connection.To.Item)
                    {
                        return ObjectBuilder.InputNames[i];
                    }
                }
            }

            return string.Empty;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            // Looks a row up by saved name, relying on InputNames and m_inputItems sharing
            // indices; an unknown name gives null.
            for (int i = 0; i < ObjectBuilder.InputNames.Count; i++)
            {
                if (ObjectBuilder.InputNames[i] == name)
                    return m_inputItems[i];
            }

            return null;
        }

        /// <summary>
        /// The dropdown doubles as the flow target, so nodes such as the switch connect their rows
        /// to it when rebuilding links.
        /// </summary>
        public override NodeItem GetSequenceFlowItem()
        {
            return m_eventTypeDown;
        }

        /// <summary>
        /// Nothing is rebuilt here; flow links into this node are rebuilt by their source, as the
        /// switch does in its own RecreateConnections.
        /// </summary>
        public override void RecreateConnections()
        {
        }

        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction)
                return;

            //I'm target
            if (connection.To.Node == Node)
            {
                // Links leaving this node are not stored. For an incoming link, the source node
                // must carry an interaction in its Tag, or nothing is written.
                var fromNode = connection.From.Node.Tag as MyScriptNodeInteraction;
                if (fromNode == null)
                    return;
                // A non-label target is the dropdown sequence input, which stores the source node
                // ID, or -1 on disconnect.
                if (!(connection.To.Item is NodeLabelItem item))
                {
                    if (connection.To.Item is NodeDropDownItem)
                    {
                        ObjectBuilder.SequenceInputID = reset ? -1 : fromNode.NodeID;
                    }

                    return;
                }

                int inputIndex = m_inputItems.IndexOf(item);
                if (inputIndex > -1 && inputIndex < m_inputItemTypes.Count)
                {
                    // The identifier starts from the default each time, is filled by the shared
                    // helper from the source node and link, then stored at the row's index.
                    var identifier = MyVariableIdentifier.Default;
                    VisualScriptingTools.WriteConnectionIdentifierValue(ref identifier, fromNode, connection, reset);
                    ObjectBuilder.InputIDs[inputIndex] = identifier;
                }
            }
        }

        /// <summary>
        /// Rebuilds rows from the saved names and types, resolving each type name through the
        /// proxy. It is used on load instead of asking the event node.
        /// </summary>
        private void RecreateItems()
        {
            for (int i = 0; i < ObjectBuilder.InputNames.Count; i++)
            {
                var type = MyVisualScriptingProxy.GetType(ObjectBuilder.InputTypes[i]);
                var item = new NodeLabelItem(ObjectBuilder.InputNames[i], true, false);
                m_inputItems.Add(item);
                m_inputItemTypes.Add(type);
                Node.AddItem(item);
                // Files saved before each row got an ID hold fewer IDs than rows.
                if (ObjectBuilder.InputIDs.Count <= i)
                    ObjectBuilder.InputIDs.Add(MyVariableIdentifier.Default);
            }
        }

        /// <summary>
        /// The name lists are copied into new lists so the copy shares none of them. Sequence and
        /// input IDs pass through the Copy helpers with idChangeMap.
        /// </summary>
        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            var copy = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_TriggerScriptNode;
            if (copy != null)
            {
                copy.TriggerName = ObjectBuilder.TriggerName;
                copy.SequenceInputID = Copy(ObjectBuilder.SequenceInputID, idChangeMap);
                copy.InputNames = new List<string>(ObjectBuilder.InputNames);
                copy.InputTypes = new List<string>(ObjectBuilder.InputTypes);
                Copy(ObjectBuilder.InputIDs, copy.InputIDs, idChangeMap);
            }

            return copy;
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            // A sequence ID missing from validIds becomes -1; input IDs are handled by the
            // RemoveInvalids helper.
            if (!validIds.Contains(ObjectBuilder.SequenceInputID))
            {
                ObjectBuilder.SequenceInputID = -1;
            }
            RemoveInvalids(ObjectBuilder.InputIDs, validIds);
        }
    }
}
