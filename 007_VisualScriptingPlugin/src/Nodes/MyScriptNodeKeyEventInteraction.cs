/*
 * Presents a key-event script node in the graph editor. It reflects over the delegate type of the
 * event field named in the object builder and turns each Invoke parameter into either an editable
 * key text box or an output label. The constructor resolves the field, and InitVisuals must run
 * after it to build the items through LoadFieldData, which also adds any missing outputs to the
 * object builder. Two dictionaries map items to parameter names and parameter names to types;
 * validation, type lookup and connection writing all share them. Connection events and
 * RecreateConnections keep the sequence output ID and the per-output identifier lists in step with
 * the drawn links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.VisualScripting;
using VRage.ObjectBuilders;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeKeyEventInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// Label and text-box pairs for key parameters, in parameter order; InitVisuals adds them
        /// below the Keys label.
        /// </summary>
        protected readonly List<NodeItem> m_keyItems;
        /// <summary>
        /// Output-side labels for the non-key parameters, added below the Parameters label.
        /// </summary>
        protected readonly List<NodeItem> m_paramItems;

        /// <summary>
        /// Maps each key text box and each non-key label to its Invoke parameter name; key labels
        /// are not mapped, so they get no output type.
        /// </summary>
        private readonly Dictionary<NodeItem, string> m_itemsToParamNames;
        /// <summary>
        /// Parameter name to its declared type, read by the key-box validator and by GetOutputType.
        /// </summary>
        private readonly Dictionary<string, Type> m_paramNamesToTypes;

        /// <summary>
        /// Resolved from the builder's Name in the constructor; InitVisuals and LoadFieldData
        /// dereference it unchecked, so the name has to resolve to a field.
        /// </summary>
        protected FieldInfo m_fieldInfo;

        private NodeItem m_eventNameItem;
        protected NodeTwoSideLabelItem m_keyLabel;
        protected NodeTwoSideLabelItem m_paramsLabel;

        protected MyStringValidator m_validator;

        private MyObjectBuilder_KeyEventScriptNode ObjectBuilder
        {
            get { return (MyObjectBuilder_KeyEventScriptNode) m_objectBuilder; }
        }

        public virtual bool IsSequentialyDependent
        {
            get { return true; }
        }

        public override string ToString()
        {
            return "KeyEvent " + NodeID + ": " + ObjectBuilder.Name;
        }

        public MyScriptNodeKeyEventInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
            m_keyItems = new List<NodeItem>();
            m_paramItems = new List<NodeItem>();
            m_itemsToParamNames = new Dictionary<NodeItem, string>();
            m_paramNamesToTypes = new Dictionary<string, Type>();

            m_fieldInfo = MyVisualScriptingProxy.GetField(ObjectBuilder.Name);
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Title = "Event";
            Node.Tag = this;
            Node.BackgroundBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Coral);
        
            m_eventNameItem = new NodeButtonItem(m_fieldInfo.Name, false, true);
            m_validator = new MyStringValidator();
            m_keyLabel = new NodeTwoSideLabelItem("Keys", "");
            m_paramsLabel = new NodeTwoSideLabelItem("Parameters", "");

            // Must run before the AddItem calls below, because it fills the item lists they add.
            LoadFieldData();

            Node.AddItem(m_eventNameItem);
            Node.AddItem(m_keyLabel);
            m_keyItems.ForEach(item => Node.AddItem(item));
            Node.AddItem(m_paramsLabel);
            m_paramItems.ForEach(item => Node.AddItem(item));
        }

        public override void Dispose()
        {
            base.Dispose();

            m_keyItems.Clear();
            m_paramItems.Clear();
            m_itemsToParamNames.Clear();
            m_paramNamesToTypes.Clear();

            m_eventNameItem = null;
            m_keyLabel = null;
            m_paramsLabel = null;
        }

        private void LoadFieldData()
        {
            // The event's signature comes from the delegate type's Invoke method; the attribute
            // supplies per-parameter IsKey flags and is dereferenced unchecked, so the delegate
            // type must carry it.
            var invokeMethod = m_fieldInfo.FieldType.GetMethod("Invoke");
            var attr = m_fieldInfo.FieldType.GetCustomAttribute<VisualScriptingEvent>();
            var parameters = invokeMethod.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                var display = parameters[i].ParameterType.Name + " " + parameters[i].Name;

                // A reloaded builder keeps its saved outputs; only names not yet in OutputNames
                // get a new name, type signature and identifier list, so outputs are not
                // duplicated.
                var outputIndex = ObjectBuilder.OutputNames.IndexOf(parameters[i].Name);
                var originType = parameters[i].ParameterType;

                if (outputIndex == -1)
                {
                    ObjectBuilder.OutputNames.Add(parameters[i].Name);
                    ObjectBuilder.OuputTypes.Add(MyVisualScriptingProxy.Signature(originType));
                    ObjectBuilder.OutputIDs.Add(VisualScriptingTools.DefaultIdentifierList());
                }

                // Parameters past the end of IsKey count as non-keys: with IsKey {true} and three
                // parameters, parameter 0 is a key and parameters 1 and 2 become outputs.
                if (i < attr.IsKey.Length && attr.IsKey[i])
                {
                    string keyValue = string.Empty;
                    // A saved key at position i is restored into the box; otherwise Keys is padded
                    // with empty strings and the box starts empty.
                    if (i < ObjectBuilder.Keys.Count)
                    {
                        keyValue = ObjectBuilder.Keys[i];
                    }
                    else
                    {
                        if (ObjectBuilder.Keys.Count <= i)
                            for (int j = ObjectBuilder.Keys.Count; j <= i; j++)
                            {
                                ObjectBuilder.Keys.Add(string.Empty);
                            }

                        ObjectBuilder.Keys.Insert(i, string.Empty);
                    }
                    var valueLabel = new NodeLabelItem(display);
                    var keyBox = new NodeTextBoxItem(keyValue);

                    keyBox.TextChanged += KeyBoxOnTextChanged;

                    m_keyItems.Add(valueLabel);
                    m_keyItems.Add(keyBox);
                    // Only the text box is mapped, so the TextChanged sender and connection items
                    // resolve to the parameter name.
                    m_itemsToParamNames.Add(keyBox, parameters[i].Name);
                }
                else
                {
                    var valueLabel = new NodeLabelItem(display, input: false, drawBelow: true);
                    m_paramItems.Add(valueLabel);
                    m_itemsToParamNames.Add(valueLabel, parameters[i].Name);
                }
                m_paramNamesToTypes.Add(parameters[i].Name, originType);
            }
        }

        private void KeyBoxOnTextChanged(object sender, AcceptNodeTextChangedEventArgs args)
        {
            var keyBox = sender as NodeTextBoxItem;

            // Looks up the parameter by the sender box, then its position in OutputNames and its
            // type.
            string fieldName = m_itemsToParamNames[keyBox];
            var index = ObjectBuilder.OutputNames.IndexOf(fieldName);
            var fieldType = m_paramNamesToTypes[fieldName];
            // The validator is reconfigured on every edit for this parameter's type; rejected text
            // sets Cancel and returns before Keys is touched.
            m_validator.Configure(fieldType);

            if (!m_validator.Validate(args.Text))
            {
                args.Cancel = true;
                return;
            }

            // The key is stored at the parameter's position in OutputNames.
            ObjectBuilder.Keys[index] = args.Text;
        }

        public override Type GetInputType(NodeConnector input)
        {
            // An event node has no inputs, so every input connector yields null.
            return null;
        }

        /// <summary>
        /// Mapped items report their parameter's type; the event-name button is the sequence
        /// connector and reports void; anything else yields null.
        /// </summary>
        public override Type GetOutputType(NodeConnector output)
        {
            Type t;
            string fieldName;

            if (m_itemsToParamNames.TryGetValue(output.Item, out fieldName) &&
                m_paramNamesToTypes.TryGetValue(fieldName, out t))
            {
                return t;
            }

            if (output.Item == m_eventNameItem)
                return typeof(void);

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

        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            // Only links leaving this node are recorded, and nothing is written while
            // object-builder interaction is disabled.
            if (DisableObjectBuilderInteraction) return;

            if (connection.From.Node == Node)
            {
                var targetNode = connection.To.Node.Tag as MyScriptNodeInteraction;

                // A sequence link stores the target's NodeID, or -1 on reset; data links update
                // the identifier list of the output whose name matches the source item.
                if (connection.From.Item == GetSequenceFlowItem())
                {
                    ObjectBuilder.SequenceOutputID = reset ? -1 : targetNode.NodeID;
                    return;
                }

                var fieldName = m_itemsToParamNames[connection.From.Item];
                for (int i = 0; i < ObjectBuilder.OutputNames.Count; i++)
                {
                    if (ObjectBuilder.OutputNames[i] == fieldName)
                    {
                        VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputIDs[i].Ids, targetNode, connection, reset);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unmapped item throws KeyNotFoundException.
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            return m_itemsToParamNames[connection.From.Item];
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            // Linear search by value; an unknown name yields the default pair, whose Key is null.
            return
                m_itemsToParamNames.FirstOrDefault(pair => pair.Value == name).Key;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return m_eventNameItem;
        }

        /// <summary>
        /// Rebuilds drawn links from the builder: first the sequence link, then every identifier of
        /// every output. IDs that resolve to no node are logged unless suppressed and then dropped
        /// from the builder.
        /// </summary>
        public override void RecreateConnections()
        {
            if (ObjectBuilder.SequenceOutputID != -1)
            {
                var node = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceOutputID);
                if (node != null)
                {
                    Container.Connect(GetSequenceFlowItem(), node.GetSequenceFlowItem());
                }
                else
                {
                    if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                    {
                        VisualScriptingTools.Log.AddLog($"Removing corrupted connection to node {ObjectBuilder.SequenceOutputID}", VRageEditor.Managers.Logger.LogSeverity.Warning);
                    }
                    ObjectBuilder.SequenceOutputID = -1;
                }
            }

            for (int i = 0; i < ObjectBuilder.OutputNames.Count; i++)
            {
                // OutputIDs may be shorter than OutputNames; it is padded so that index i exists.
                if (ObjectBuilder.OutputIDs.Count - 1 < i)
                    ObjectBuilder.OutputIDs.Add(VisualScriptingTools.DefaultIdentifierList());
                // j advances only when an entry is kept, because RemoveAt shifts the next entry
                // into slot j: for Ids [-1, 5], entry 0 is removed and 5 is checked next at index
                // 0.
                for (int j = 0; j < ObjectBuilder.OutputIDs[i].Ids.Count;)
                {
                    var msbIdentifier = ObjectBuilder.OutputIDs[i].Ids[j];
                    if (msbIdentifier.NodeID == -1)
                    {
                        ObjectBuilder.OutputIDs[i].Ids.RemoveAt(j);
                        continue;
                    }

                    var node = MyInteractionHandler.Instance.TryGetInteractionByID(msbIdentifier.NodeID);
                    if (node != null)
                    {
                        var thisItem = node.GetItemFromParamName(msbIdentifier.VariableName);
                        var variableItem = GetItemFromParamName(ObjectBuilder.OutputNames[i]);
                        Container.Connect(variableItem, thisItem);
                        j++;
                    }
                    else
                    {
                        if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                        {
                            VisualScriptingTools.Log.AddLog($"Removing corrupted connection to node {msbIdentifier.NodeID}", VRageEditor.Managers.Logger.LogSeverity.Warning);
                        }
                        ObjectBuilder.OutputIDs[i].Ids.RemoveAt(j);
                    }
                }
            }
        }

        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            // The copy gets new lists, so the original and the copy do not share them; IDs are
            // remapped through idChangeMap.
            var copy = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_KeyEventScriptNode;
            if (copy != null)
            {
                copy.Name = ObjectBuilder.Name;
                copy.OuputTypes = new List<string>(ObjectBuilder.OuputTypes);
                copy.OutputNames = new List<string>(ObjectBuilder.OutputNames);

                copy.SequenceOutputID = Copy(ObjectBuilder.SequenceOutputID, idChangeMap);
                copy.Keys = new List<string>(ObjectBuilder.Keys);
                Copy(ObjectBuilder.OutputIDs, copy.OutputIDs, idChangeMap);
            }
            return copy;
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            // The sequence output falls back to -1 when its target is not in validIds; the output
            // identifier lists are pruned the same way.
            if (!validIds.Contains(ObjectBuilder.SequenceOutputID))
            {
                ObjectBuilder.SequenceOutputID = -1;
            }
            RemoveInvalids(ObjectBuilder.OutputIDs, validIds);
        }
    }
}
