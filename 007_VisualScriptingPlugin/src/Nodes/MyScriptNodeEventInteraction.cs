/*
 * Runs the editor side of an event node. The constructor resolves a field from the builder's Name,
 * and InitVisuals shows the field name as a button, then adds one output label for each parameter
 * of the field type's Invoke method. Parameter types are kept in lists parallel to the labels, and
 * parameter names missing from the builder are added to it. Links from a parameter label are
 * stored per output index in OutputIDs, while a link from the name button sets SequenceOutputID.
 * RecreateConnections rebuilds both kinds of link from the saved data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.VisualScripting;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeEventInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// Created as a NodeButtonItem and returned by GetSequenceFlowItem as the sequence flow
        /// item.
        /// </summary>
        protected NodeLabelItem m_eventNameLabel;
        /// <summary>
        /// Parallel to m_outputVariableTypes: the label at index i carries the parameter whose type
        /// is at index i.
        /// </summary>
        protected readonly List<NodeLabelItem> m_outputVariables = new List<NodeLabelItem>();
        protected readonly List<Type> m_outputVariableTypes = new List<Type>();
        /// <summary>
        /// Resolved in the constructor; its field type must have an Invoke method, which
        /// LoadDataFromFieldInfo reads.
        /// </summary>
        protected FieldInfo m_fieldInfo;
        

        public MyObjectBuilder_EventScriptNode ObjectBuilder
        {
            get { return (MyObjectBuilder_EventScriptNode) m_objectBuilder; }
        }

        /// <summary>
        /// Always true here; subclasses may override it.
        /// </summary>
        public virtual bool IsSequentialyDependent { get { return true; } }
        public string Name { get { return ObjectBuilder.Name; } }

        public override string ToString()
        {
            return $"Event {NodeID}: {ObjectBuilder.Name}";
        }

        /// <summary>
        /// Pairs each output label's text with its parameter type, for example ("Int64 id",
        /// typeof(long)).
        /// </summary>
        public List<Tuple<string, Type>> Variables
        {
            get
            {
                return m_outputVariables.Select((t, i) => new Tuple<string, Type>(t.Text, m_outputVariableTypes[i])).ToList();
            }
        }

        public MyScriptNodeEventInteraction(MyObjectBuilder_ScriptNode ob)
            : base(ob)
        {
            m_fieldInfo = MyVisualScriptingProxy.GetField(ObjectBuilder.Name);
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);
            Node.Title = "Event";
            Node.Tag = this;
            Node.BackgroundBrush = new SolidBrush(Color.Coral);

            // The button shows the field name as it was resolved.
            m_eventNameLabel = new NodeButtonItem(m_fieldInfo.Name, false, true);
            Node.AddItem(m_eventNameLabel);
            LoadDataFromFieldInfo();
        }

        public override void Dispose()
        {
            base.Dispose();

            m_eventNameLabel = null;
            m_outputVariableTypes.Clear();
            m_outputVariables.Clear();
        }

        /// <summary>
        /// Adds one output label per Invoke parameter in declaration order. OutputNames, OutputIDs
        /// and OuputTypes get a new aligned entry only for names not already present, so a builder
        /// reloaded from saved data is not duplicated.
        /// </summary>
        private void LoadDataFromFieldInfo()
        {
            foreach (ParameterInfo parameter in m_fieldInfo.FieldType.GetMethod("Invoke").GetParameters())
            {
                Type type = parameter.ParameterType;
                // The label text is the type's short name followed by the parameter name.
                NodeLabelItem col = new NodeLabelItem(type.Name + " " + parameter.Name, false, true);
                m_outputVariableTypes.Add(type);
                m_outputVariables.Add(col);
                Node.AddItem(col);
                if (!ObjectBuilder.OutputNames.Contains(parameter.Name))
                {
                    ObjectBuilder.OutputNames.Add(parameter.Name);
                    ObjectBuilder.OutputIDs.Add(VisualScriptingTools.DefaultIdentifierList());
                    ObjectBuilder.OuputTypes.Add(MyVisualScriptingProxy.Signature(type));
                }
            }
        }

        /// <summary>
        /// Event nodes have no value inputs.
        /// </summary>
        public override Type GetInputType(NodeConnector input)
        {
            return null;
        }

        /// <summary>
        /// Finds the label's index and returns the parameter type at that index; items that are not
        /// parameter labels fall through to void.
        /// </summary>
        public override Type GetOutputType(NodeConnector output)
        {
            if (output.Item is NodeLabelItem)
            {
                int index = m_outputVariables.IndexOf((NodeLabelItem)output.Item);
                if (index > -1 && index < m_outputVariableTypes.Count)
                {
                    return m_outputVariableTypes[index];
                }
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
        /// Maps the source label's index to the stored output name; it returns null when this node
        /// is not the source or the item is not a parameter label.
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            if (connection.From.Node == Node)
            {
                for (int i = 0; i < m_outputVariables.Count; i++)
                {
                    if (m_outputVariables[i] == connection.From.Item)
                    {
                        return ObjectBuilder.OutputNames[i];
                    }
                }
            }

            return null;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return m_eventNameLabel;
        }

        /// <summary>
        /// For each output, walks its ids, advancing j only after a connect and removing unusable
        /// entries in place. Then it reconnects the sequence link, or resets SequenceOutputID to -1
        /// when the target node is gone.
        /// </summary>
        public override void RecreateConnections()
        {
            for (int i = 0; i < ObjectBuilder.OutputIDs.Count; i++)
            {
                int j = 0;
                while (j < ObjectBuilder.OutputIDs[i].Ids.Count)
                {
                    var id = ObjectBuilder.OutputIDs[i].Ids[j];
                    if (id.NodeID != -1)
                    {
                        var target = MyInteractionHandler.Instance.TryGetInteractionByID(id.NodeID);
                        if (target != null)
                        {
                            var input = target.GetItemFromParamName(id.VariableName);
                            Container.Connect(m_outputVariables[i], input);
                            ++j;
                        }
                        else
                        {
                            if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                            {
                                VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + id.NodeID,
                                    VRageEditor.Managers.Logger.LogSeverity.Warning);
                            }
                            ObjectBuilder.OutputIDs[i].Ids.RemoveAt(j);
                        }
                    }
                    else
                    {
                        ObjectBuilder.OutputIDs[i].Ids.RemoveAt(j);
                    }
                }
            }

            if (ObjectBuilder.SequenceOutputID != -1)
            {
                var target = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceOutputID);
                if (target != null)
                {
                    var output = target.GetSequenceFlowItem();
                    var input = GetSequenceFlowItem();
                    // Links this node's sequence button to the target's sequence flow item.
                    Container.Connect(input, output);
                }
                else
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                    {
                        VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + ObjectBuilder.SequenceOutputID, 
                            VRageEditor.Managers.Logger.LogSeverity.Warning);
                    }
                    ObjectBuilder.SequenceOutputID = -1;
                }
            }
        }

        /// <summary>
        /// A connection from any item other than the sequence button is treated as a parameter
        /// output and written into that output's id list. A connection from the sequence button
        /// sets SequenceOutputID to the target, or back to -1 on disconnect.
        /// </summary>
        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction) return;

            if (connection.From.Item != GetSequenceFlowItem())
            {
                int outputIndex = m_outputVariables.IndexOf((NodeLabelItem)connection.From.Item);
                MyScriptNodeInteraction other = connection.To.Node.Tag as MyScriptNodeInteraction;
                if (outputIndex > -1 && outputIndex < m_outputVariableTypes.Count)
                {
                    VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputIDs[outputIndex].Ids,
                        other, connection, reset);
                }
            }
            else
            {
                MyScriptNodeInteraction other = connection.To.Node.Tag as MyScriptNodeInteraction;
                if (other != null)
                {
                    // Only a target that is a script interaction updates the sequence id.
                    ObjectBuilder.SequenceOutputID = reset ? -1 : other.NodeID;
                }
            }
        }

        /// <summary>
        /// Copies names and types into new lists and remaps the sequence id and every output id
        /// list through idChangeMap.
        /// </summary>
        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            MyObjectBuilder_EventScriptNode copy = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_EventScriptNode;
            if (copy != null)
            {
                copy.Name = ObjectBuilder.Name;
                copy.OuputTypes = new List<string>(ObjectBuilder.OuputTypes);
                copy.OutputNames = new List<string>(ObjectBuilder.OutputNames);
                copy.SequenceOutputID = Copy(ObjectBuilder.SequenceOutputID, idChangeMap);
                Copy(ObjectBuilder.OutputIDs, copy.OutputIDs, idChangeMap);
            }

            return copy;
        }


        /// <summary>
        /// Clears the sequence link when its id is not in validIds, then filters each output's id
        /// list.
        /// </summary>
        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            if (!validIds.Contains(ObjectBuilder.SequenceOutputID))
                ObjectBuilder.SequenceOutputID = -1;

            foreach (var list in ObjectBuilder.OutputIDs)
            {
                RemoveInvalids(list, validIds);
            }
        }
    }
}
