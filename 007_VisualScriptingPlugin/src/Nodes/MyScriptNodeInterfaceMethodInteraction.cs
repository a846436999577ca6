/*
 * Represents one method of the handler's active script interface as a graph node whose outputs are
 * the method's parameters. The constructor resolves the MethodInfo from the builder's MethodName.
 * InitVisuals adds a name label, which also serves as the sequence-flow connector, and one label
 * per parameter, appending any new parameter to the builder's output lists. Two parallel lists map
 * each parameter label to its type, and a label's position in them is used as the index into
 * OutputNames and OutputIDs. Connect and disconnect events record targets in OutputIDs or
 * SequenceOutputIDs, and RecreateConnections redraws the graph from those lists. The copy and
 * cleanup overrides keep the same lists consistent when nodes are pasted or deleted.
 */
using Graph;
using Graph.Items;
using System;
using System.Drawing;
using System.Reflection;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.Game.VisualScripting;
using SysParameter = System.Reflection.ParameterInfo;
namespace VisualScriptingPlugin.Nodes
{
    public partial class MyScriptNodeInterfaceMethodInteraction : MyScriptNodeInteraction
    {

        /// <summary>
        /// Filled together in InitVisuals in parameter order, so the same index gives a parameter's
        /// label here and its type in m_parameterTypes; Dispose clears both.
        /// </summary>
        protected System.Collections.Generic.List<Graph.NodeItem> m_parameterItems = new System.Collections.Generic.List<NodeItem>();
        protected System.Collections.Generic.List<Type> m_parameterTypes = new System.Collections.Generic.List<Type>();


        /// <summary>
        /// The cast throws if the node was built from a different builder type.
        /// </summary>
        public MyObjectBuilder_InterfaceMethodNode ObjectBuilder
        {
            get
            {
                return (MyObjectBuilder_InterfaceMethodNode)m_objectBuilder;
            }
        }

        protected MethodInfo m_method;
        public MethodInfo MethodInfo
        {
            get { return m_method; }
        }

        protected NodeLabelItem m_nameLabel;

        public override string ToString()
        {
            return "Interface method " + NodeID + ": " + ObjectBuilder.MethodName;
        }


        /// <summary>
        /// The active script interface must be set before construction, because the lookup runs
        /// here and InitVisuals reads m_method.Name.
        /// </summary>
        public MyScriptNodeInterfaceMethodInteraction(MyObjectBuilder_ScriptNode ob)
            : base(ob)
        {
            m_method = MyInteractionHandler.Instance.ActiveScriptInterface.GetMethod(ObjectBuilder.MethodName);
        }


        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);
            Node.Title = "Method";
            // The tag lets connected nodes recover this interaction from connection.To.Node.Tag.
            Node.Tag = this;
            Node.BackgroundBrush = new SolidBrush(Color.Coral);


            // This label doubles as the sequence-flow connector returned by GetSequenceFlowItem.
            m_nameLabel = new NodeLabelItem(m_method.Name, false, true);
            Node.AddItem(m_nameLabel);

            foreach (SysParameter param in m_method.GetParameters())
            {
                Type paramType = param.ParameterType;
                NodeLabelItem label = new NodeLabelItem(paramType.Name + " " + param.Name, false, true);
                m_parameterTypes.Add(paramType);
                m_parameterItems.Add(label);
                Node.AddItem(label);

                //If this is new parameter, we need to add this parameter to OB
                if (!ObjectBuilder.OutputNames.Contains(param.Name))
                {
                    // The three builder lists grow together, so a given index refers to the same
                    // parameter's name, connection list and type signature.
                    ObjectBuilder.OutputNames.Add(param.Name);
                    ObjectBuilder.OutputIDs.Add(VisualScriptingTools.DefaultIdentifierList());
                    ObjectBuilder.OuputTypes.Add(MyVisualScriptingProxy.Signature(paramType));
                }
            }
        }

        /// <summary>
        /// Clearing the lists makes later item lookups miss, so GetOutputType returns void and no
        /// connection data is written.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_nameLabel = null;
            m_parameterItems.Clear();
            m_parameterTypes.Clear();
        }


        /// <summary>
        /// The node has no input connectors, so every input has no type.
        /// </summary>
        public override Type GetInputType(NodeConnector input)
        {
            return null;
        }

        /// <summary>
        /// A connector on the second parameter label gives index 1 and returns m_parameterTypes[1];
        /// the name label or any other item gives typeof(void).
        /// </summary>
        public override Type GetOutputType(NodeConnector output)
        {
            NodeLabelItem item = output.Item as NodeLabelItem;
            if (item != null)
            {

                int paramIndex = m_parameterItems.IndexOf(item);
                if (paramIndex > -1 && paramIndex < m_parameterItems.Count)
                    return m_parameterTypes[paramIndex];
            }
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
        /// reset selects removal on disconnect and addition on connect, applied to the same list
        /// entry the connection maps to.
        /// </summary>
        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction)
                return;
            if (connection.From.Item != GetSequenceFlowItem())
            {

                // The From item is looked up directly in the list of parameter labels.
                int paramIndex = m_parameterItems.IndexOf(connection.From.Item);

                // A target whose tag is not an interaction is ignored for parameter connections.
                MyScriptNodeInteraction otherNode = connection.To.Node.Tag as MyScriptNodeInteraction;

                if (otherNode == null)
                    return;
                // The index is -1 when the From item is not a parameter label, and then nothing is
                // written.
                if (paramIndex > -1 && paramIndex < m_parameterTypes.Count)
                    VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputIDs[paramIndex].Ids, otherNode, connection, reset);
            }
            else
            {
                // Sequence-flow links store only the target's NodeID in SequenceOutputIDs.
                MyScriptNodeInteraction otherNode = connection.To.Node.Tag as MyScriptNodeInteraction;
                if (reset)
                    ObjectBuilder.SequenceOutputIDs.Remove(otherNode.NodeID);
                else
                    ObjectBuilder.SequenceOutputIDs.Add(otherNode.NodeID);
            }
        }



        /// <summary>
        /// Returns null when the connection does not start at this node or does not start at a
        /// parameter label.
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            if (connection.From.Node == Node)
            {
                for (int index = 0; index < m_parameterItems.Count; ++index)
                {
                    if (m_parameterItems[index] == connection.From.Item)
                        return ObjectBuilder.OutputNames[index];
                }
            }
            return null;
        }


        public override NodeItem GetSequenceFlowItem()
        {
            return m_nameLabel;
        }

        /// <summary>
        /// Needs InitVisuals to have run, since it uses Container and m_parameterItems, and needs
        /// the target nodes to be registered with the handler so their lookup succeeds.
        /// </summary>
        public override void RecreateConnections()
        {
            for (int index = 0; index < ObjectBuilder.OutputIDs.Count; ++index)
            {
                int index2 = 0;
                // index2 advances only after a successful connect; each removal shifts the next id
                // into the same slot.
                while (index2 < ObjectBuilder.OutputIDs[index].Ids.Count)
                {
                    MyVariableIdentifier id = ObjectBuilder.OutputIDs[index].Ids[index2];
                    // An id of -1 marks no connection and is dropped without a log entry.
                    if (id.NodeID != -1)
                    {
                        // A target not found by the handler is logged, unless messages are
                        // suppressed, and removed from the builder.
                        MyScriptNodeInteraction other = MyInteractionHandler.Instance.TryGetInteractionByID(id.NodeID);
                        if (other != null)
                        {
                            NodeItem otherItem = other.GetItemFromParamName(id.VariableName);
                            Container.Connect(m_parameterItems[index], otherItem);
                            index2++;
                        }
                        else
                        {
                            if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                                VisualScriptingTools.Log.AddLog("Removing corrupted " + ("connection to node " + id.NodeID), VRageEditor.Managers.Logger.LogSeverity.Error);
                            ObjectBuilder.OutputIDs[index].Ids.RemoveAt(index2);
                        }
                    }
                    else
                    {
                        ObjectBuilder.OutputIDs[index].Ids.RemoveAt(index2);
                    }
                }
            }
            // Applies the same keep, drop or log handling to the sequence-flow targets.
            int key = 0;
            while (key < ObjectBuilder.SequenceOutputIDs.Count)
            {
                int id = ObjectBuilder.SequenceOutputIDs[key];
                if (id != -1)
                {
                    MyScriptNodeInteraction other = MyInteractionHandler.Instance.TryGetInteractionByID(id);
                    if (other != null)
                    {
                        NodeItem otherItem = other.GetSequenceFlowItem();
                        NodeItem thisItem = GetSequenceFlowItem();
                        Container.Connect(thisItem, otherItem);
                        key++;
                    }
                    else
                    {
                        if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                            VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + id, VRageEditor.Managers.Logger.LogSeverity.Error);
                        ObjectBuilder.SequenceOutputIDs.RemoveAt(key);
                    }
                }
                else
                {
                    ObjectBuilder.SequenceOutputIDs.RemoveAt(key);
                }
            }
        }

        /// <summary>
        /// Sequence ids use the int-list Copy, so an id outside the pasted set becomes -1 and
        /// RecreateConnections later drops it. For example, SequenceOutputIDs [4, 9] with map
        /// {4→12} becomes [12, -1]. Output identifiers keep unmapped ids instead.
        /// </summary>
        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, System.Collections.Generic.Dictionary<int, int> idChangeMap = null)
        {
            MyObjectBuilder_InterfaceMethodNode copy = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_InterfaceMethodNode;
            if (copy != null)
            {
                copy.MethodName = ObjectBuilder.MethodName;
                copy.OuputTypes = new System.Collections.Generic.List<string>(ObjectBuilder.OuputTypes);
                copy.OutputNames = new System.Collections.Generic.List<string>(ObjectBuilder.OutputNames);

                Copy(ObjectBuilder.SequenceOutputIDs, copy.SequenceOutputIDs, idChangeMap);
                Copy(ObjectBuilder.OutputIDs, copy.OutputIDs, idChangeMap);
            }
            return copy;
        }




        /// <summary>
        /// Removes sequence targets not in validIds, then strips each output's identifiers whose
        /// NodeID is not valid.
        /// </summary>
        public override void RemoveInvalidConnections(System.Collections.Generic.HashSet<int> validIds)
        {
            int index = 0;
            while (index < ObjectBuilder.SequenceOutputIDs.Count)
            {
                if (!validIds.Contains(ObjectBuilder.SequenceOutputIDs[index]))
                {
                    ObjectBuilder.SequenceOutputIDs.RemoveAt(index);
                }
                else
                {
                    ++index;
                }
            }
            foreach (var outputItem in ObjectBuilder.OutputIDs)
            {
                RemoveInvalids(outputItem, validIds);
            }
        }
    }
}
