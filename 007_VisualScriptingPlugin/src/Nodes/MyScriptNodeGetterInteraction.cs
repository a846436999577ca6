/*
 * Implements the graph-editor node that reads a declared script variable. A drop-down lists the
 * names of the declared variables. Picking one stores the name in the object builder and
 * subscribes to that variable's rename, retype and removal events, so the node's text, stored name
 * and output connections follow the variable. The output type comes from the bound variable, and
 * outgoing links are stored as identifiers in OutputIDs.Ids. RecreateConnections rebuilds those
 * links in the graph after load and prunes entries whose target node is gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeGetterInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// Its single output connector carries the variable's value; every outgoing connection
        /// starts from this item.
        /// </summary>
        NodeDropDownItem m_variableDropDown;
        /// <summary>
        /// Null whenever no declared variable matches the stored name; GetOutputType then returns
        /// null.
        /// </summary>
        MyScriptNodeVariableInteraction m_boundVariable;

        MyObjectBuilder_GetterScriptNode ObjectBuilder { get { return (MyObjectBuilder_GetterScriptNode)m_objectBuilder; } }

        public override string ToString() { return "Getter " + NodeID + ": " + ObjectBuilder.BoundVariableName; }

        public MyScriptNodeGetterInteraction(MyObjectBuilder_ScriptNode ob)
            : base(ob)
        {
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Tag = this;
            Node.Title = "Getter";
            Node.BackgroundBrush = new SolidBrush(Color.SlateBlue);

            // The drop-down items are built from this list, so index i in the drop-down is
            // declared variable i.
            var existingVariables = MyInteractionHandler.Instance.DeclaredVariables.Select(variable => variable.VariableName).ToList();
            // This is -1 when the saved name no longer matches any declared variable.
            int selectedVariableIndex = existingVariables.IndexOf(ObjectBuilder.BoundVariableName);

            if (selectedVariableIndex >= 0)
            {
                // If several variables share the name, the first one is bound.
                m_boundVariable = MyInteractionHandler.Instance.DeclaredVariables.FirstOrDefault(variable => variable.VariableName == ObjectBuilder.BoundVariableName);
            }

            if (m_boundVariable != null)
            {
                m_boundVariable.NameChanged += BoundVariableOnNameChanged;
                m_boundVariable.TypeChanged += BoundVariableOnTypeChanged;
                m_boundVariable.Removed += BoundVariableOnRemoved;
            }

            m_variableDropDown = new NodeDropDownItem(existingVariables.ToArray(), selectedVariableIndex, false, true);
            m_variableDropDown.DoubleClicked += VariableDropDownOnDoubleClicked;
            m_variableDropDown.SelectionChanged += VariableDropDownOnSelectionChanged;
            Node.AddItem(m_variableDropDown);
            
            // Runs after the item is added to the node. If the saved name was not found but
            // variables exist, the node falls back to the first variable in the list.
            if (selectedVariableIndex < 0 && existingVariables.Count > 0)
                m_variableDropDown.SelectedIndex = 0;
        }

        /// <summary>
        /// Unsubscribes first so the removed variable keeps no reference to this node. Items is set
        /// to null before the index is reset, so VariableDropDownOnSelectionChanged returns early
        /// for any change this causes and binds nothing.
        /// </summary>
        void BoundVariableOnRemoved()
        {
            m_boundVariable.NameChanged -= BoundVariableOnNameChanged;
            m_boundVariable.TypeChanged -= BoundVariableOnTypeChanged;
            m_boundVariable.Removed -= BoundVariableOnRemoved;

            m_variableDropDown.Items = null;
            m_boundVariable = null;

            m_variableDropDown.SelectedIndex = 0;
        }

        /// <summary>
        /// Drops each outgoing link whose target input cannot accept newType, and also any link
        /// whose target node is not an interaction node. The links are gathered first and
        /// disconnected afterwards, so the connector collection is not changed while it is being
        /// enumerated.
        /// </summary>
        void BoundVariableOnTypeChanged(Type newType)
        {
            List<NodeConnection> toRemove = new List<NodeConnection>();

            // Remove incompatible connections
            foreach (var connection in m_variableDropDown.Output.Connectors)
            {
                var interactionNode = connection.To.Node.Tag as MyScriptNodeInteraction;

                if (interactionNode != null) // Is valid interaction node
                {
                    // Every target connector is checked against the new type, because a link that
                    // was valid before may no longer be.
                    if (!MyInteractionHandler.IsAssignable(interactionNode.GetInputType(connection.To), newType))
                    {
                        toRemove.Add(connection);
                    }
                }
                else
                {
                    toRemove.Add(connection); // Remove whatever it is
                }
            }

            foreach (var nodeConnection in toRemove)
            {
                Container.Disconnect(nodeConnection);
            }
        }

        /// <summary>
        /// Overwrites only the currently selected entry, which is the bound variable's name, so the
        /// drop-down and the saved name stay in step with the rename.
        /// </summary>
        void BoundVariableOnNameChanged(string newName)
        {
            if (DisableObjectBuilderInteraction)
                return;

            m_variableDropDown.Items[m_variableDropDown.SelectedIndex] = newName;
            ObjectBuilder.BoundVariableName = newName;
        }

        public override void Dispose()
        {
            // Detaching the handlers stops a variable that outlives this node from calling into it
            // after disposal.
            if (m_boundVariable != null)
            {
                m_boundVariable.NameChanged -= BoundVariableOnNameChanged;
                m_boundVariable.TypeChanged -= BoundVariableOnTypeChanged;
                m_boundVariable.Removed -= BoundVariableOnRemoved;
            }

            m_boundVariable = null;
            m_variableDropDown = null;
            base.Dispose();
        }

        /// <summary>
        /// Rebinds to the variable at the chosen index. The handlers are attached to the new
        /// variable and then detached from the old one. A negative index cancels the change, so the
        /// node never ends up with no selection through this handler.
        /// </summary>
        void VariableDropDownOnSelectionChanged(object sender, AcceptNodeSelectionChangedEventArgs args)
        {
            if (DisableObjectBuilderInteraction)
                return;

            if (m_variableDropDown.Items == null)
                return;

            if (args.Index >= 0)
            {
                var oldVariable = m_boundVariable;

                ObjectBuilder.BoundVariableName = m_variableDropDown.Items[args.Index];
                m_boundVariable = MyInteractionHandler.Instance.DeclaredVariables.FirstOrDefault(variable => variable.VariableName == ObjectBuilder.BoundVariableName);

                if (m_boundVariable != null)
                {
                    m_boundVariable.NameChanged += BoundVariableOnNameChanged;
                    m_boundVariable.TypeChanged += BoundVariableOnTypeChanged;
                    m_boundVariable.Removed += BoundVariableOnRemoved;
                }

                if (oldVariable != null)
                {
                    oldVariable.NameChanged -= BoundVariableOnNameChanged;
                    oldVariable.TypeChanged -= BoundVariableOnTypeChanged;
                    oldVariable.Removed -= BoundVariableOnRemoved;
                }
            }
            else
            {
                args.Cancel = true;
            }
        }

        /// <summary>
        /// Refreshes the choices so that variables declared after the node was built can be
        /// selected.
        /// </summary>
        void VariableDropDownOnDoubleClicked(object o, NodeItemEventArgs nodeItemEventArgs)
        {
            var availableVariables = MyInteractionHandler.Instance.DeclaredVariables.Select(variable => variable.VariableName).ToArray();
            m_variableDropDown.Items = availableVariables;
        }

        public override Type GetOutputType(NodeConnector output)
        {
            if (m_boundVariable != null)
            {
                return m_boundVariable.GetOutputType(output);
            }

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
        /// On disconnect, reset is true, so the target's identifier is cleared from the list
        /// instead of written.
        /// </summary>
        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction)
                return;

            // Only links leaving the drop-down are recorded; this node has no other output item.
            if (connection.From.Item == m_variableDropDown)
            {
                var interactionNode = connection.To.Node.Tag as MyScriptNodeInteraction;
                VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputIDs.Ids, interactionNode, connection, reset);
            }
        }

        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            // The getter exposes one output, so every connection maps to the same parameter name.
            return "Value";
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            // The name is ignored, because the drop-down is the only connectable item.
            return m_variableDropDown;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            // A getter has no sequence flow connector.
            return null;
        }

        /// <summary>
        /// i only advances when an entry is kept, so removals don't skip the next entry. For
        /// example, with [NodeID -1, existing node 5, missing node 9], the first entry is removed
        /// silently, node 5 is connected, and node 9 is removed with a log, leaving [node 5]. An
        /// existing node with no matching item keeps its entry without a link.
        /// </summary>
        public override void RecreateConnections()
        {
            for (int i = 0; i < ObjectBuilder.OutputIDs.Ids.Count; )
            {
                var connection = ObjectBuilder.OutputIDs.Ids[i];

                if (connection.NodeID != -1)
                {
                    var node = MyInteractionHandler.Instance.TryGetInteractionByID(connection.NodeID);

                    if (node != null)
                    {
                        var connectionItem = node.GetItemFromParamName(connection.VariableName);

                        if (connectionItem != null)
                        {
                            Container.Connect(m_variableDropDown, connectionItem);
                        }

                        ++i;

                    }
                    else
                    {
                        if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                            VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + connection.NodeID, VRageEditor.Managers.Logger.LogSeverity.Error);

                        ObjectBuilder.OutputIDs.Ids.RemoveAt(i);
                    }
                }
                else
                {
                    ObjectBuilder.OutputIDs.Ids.RemoveAt(i);
                }
            }
        }

        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            var ob = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_GetterScriptNode;

            if (ob != null)
            {
                ob.BoundVariableName = ObjectBuilder.BoundVariableName;
                // A fresh list keeps the copy's identifiers from sharing the source's list. Copy
                // then fills it from the source entries, using idChangeMap.
                ob.OutputIDs.Ids = new List<MyVariableIdentifier>();

                Copy(ObjectBuilder.OutputIDs.Ids, ob.OutputIDs.Ids, idChangeMap);
            }

            return ob;
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            RemoveInvalids(ObjectBuilder.OutputIDs, validIds);
        }
    }
}
