/*
 * Defines the shared base for script graph nodes, pairing a node's serialized object builder with
 * an optional on-screen Node in a GraphControl. A node is constructed from its builder with no
 * visuals. InitVisuals creates the Node at the builder's stored position and adds it to the
 * container. CommitVisuals writes the Node's location back into the builder, and Dispose removes
 * the Node from the container. Virtual hooks for connector types, connect and disconnect events
 * and parameter lookup default to null or no-op for subclasses to override. Static Copy helpers
 * duplicate connection lists for pasted nodes while remapping node ids, and RemoveInvalids helpers
 * strip references to ids outside a given set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Graph;
using VRage.Game;
using VisualScriptingPlugin.Utils;

namespace VisualScriptingPlugin.Nodes
{
    public abstract class MyScriptNodeInteraction
    {
        private const string TITLE = "";

        public virtual Type GetInputType(NodeConnector input) { return null; }
        public virtual Type GetOutputType(NodeConnector output) { return null; }

        public virtual void OnNodeConnected(NodeConnection connection) { }
        public virtual void OnNodeDisconnected(NodeConnection connection) { }

        public virtual string GetParamNameFromConnection(NodeConnection connection) { return null; }
        public virtual NodeItem GetItemFromParamName(string name) { return null; }

        public virtual NodeItem GetSequenceFlowItem() { return null; }

        public abstract void RecreateConnections();

        protected GraphControl Container { get; private set; }
        /// <summary>
        /// Serialized state of the node: NodeID reads its ID, CommitVisuals writes its position,
        /// and subclasses cast it to their own builder type.
        /// </summary>
        protected MyObjectBuilder_ScriptNode m_objectBuilder;

        /// <summary>
        /// When set, the interface-method subclass returns early from its connection writes, so
        /// connect and disconnect events leave the builder unchanged.
        /// </summary>
        public bool DisableObjectBuilderInteraction { get; set; }

        public Node Node { get; private set; }

        /// <summary>
        /// Reads straight from the builder, so it needs a non-null builder.
        /// </summary>
        public int NodeID
        {
            get
            {
                return this.m_objectBuilder.ID;
            }
        }

        public virtual bool IsSequentialyDependent
        {
            get { return false; }
        }

        /// <summary>
        /// True from InitVisuals until Dispose, because only those two methods change Container
        /// after construction.
        /// </summary>
        public bool VisualsLoaded
        {
            get { return this.Container != null; }
        }

        public virtual bool HasValidData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Container and Node stay null until InitVisuals runs, so Show and Hide must not be called
        /// before it.
        /// </summary>
        protected MyScriptNodeInteraction(MyObjectBuilder_ScriptNode ob)
        {
            this.m_objectBuilder = ob;
            this.Container = null;
        }

        /// <summary>
        /// Subclasses call this first and then set the title, tag and items on the Node it creates.
        /// </summary>
        public virtual void InitVisuals(GraphControl container)
        {
            this.Container = container;

            this.Node = new Node(TITLE, null)
            {
                Location = new PointF(m_objectBuilder.Position.X, m_objectBuilder.Position.Y),
                BackgroundBrush = new SolidBrush(Color.DarkGray)
            };

            this.Container.AddNode(this.Node);
        }

        public MyObjectBuilder_ScriptNode GetObjectBuilder()
        {
            return this.m_objectBuilder;
        }

        public virtual void RemoveInvalidConnections(HashSet<int> validIds)
        {

        }


        /// <summary>
        /// The base copy does not read idChangeMap; overrides pass it to the Copy helpers to remap
        /// their connection lists. The result is null when there is no builder.
        /// </summary>
        public virtual MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            if (m_objectBuilder == null)
                return null;
            return MyVisualNodeFactory.CopyObjectBuilder(m_objectBuilder, copyId);

        }

        public void Show()
        {
            this.Node.Show();
        }

        public void Hide()
        {
            this.Node.Hide();
        }

        /// <summary>
        /// Returns early without visuals, so a second call does nothing; the builder is kept.
        /// </summary>
        public virtual void Dispose()
        {
            if (this.Container == null)
                return;
            VisualScriptingTools.ForceRemove(this.Node, this.Container);
            this.Container = null;
        }

        public virtual void AfterPaste()
        {

        }

        /// <summary>
        /// Saves the position the user dragged the Node to into the builder; it does nothing while
        /// no visuals are loaded.
        /// </summary>
        public virtual void CommitVisuals()
        {
            if (Container != null)
            {
                m_objectBuilder.Position.X = Node.Location.X;
                m_objectBuilder.Position.Y = Node.Location.Y;
            }
        }

        #region Copy Methods
        /// <summary>
        /// Appends to the target without clearing it. For example, from [3, 7] with map {3→10}
        /// gives [10, -1], and with a null map gives [3, 7].
        /// </summary>
        protected static void Copy(List<int> from, List<int> to, Dictionary<int, int> idChangeMap)
        {
            foreach (int i in from)
            {
                int value;
                // An id missing from the map becomes -1, so a copied link to a node outside the
                // copied set is dropped; with no map the original id is kept.
                to.Add(idChangeMap == null ? i : idChangeMap.TryGetValue(i, out value) ? value : -1);
            }
        }

        /// <summary>
        /// Builds new entries so edits to the copied list do not change the original list's
        /// entries.
        /// </summary>
        protected static void Copy(List<MyParameterValue> from, List<MyParameterValue> to)
        {
            from.ForEach(item =>
            {
                to.Add(new MyParameterValue(item.ParameterName) { Value = item.Value });
            });
        }

        /// <summary>
        /// Unlike the int-list overload, an id missing from the map keeps its original NodeID
        /// instead of becoming -1. For example, NodeID 5 with map {3→10} stays 5.
        /// </summary>
        protected static void Copy(List<MyVariableIdentifier> from, List<MyVariableIdentifier> to, Dictionary<int, int> idChangeMap)
        {
            foreach (var varID in from)
            {
                int value;
                to.Add(new MyVariableIdentifier()
                {
                    NodeID = idChangeMap != null && idChangeMap.TryGetValue(varID.NodeID, out value) ? value : varID.NodeID,
                    VariableName = varID.VariableName,
                    OriginName = varID.OriginName,
                    OriginType = varID.OriginType
                });
            }
        }

        /// <summary>
        /// Carries over only NodeID and VariableName; OriginName and OriginType keep their defaults
        /// in the result.
        /// </summary>
        protected static MyVariableIdentifier Copy(MyVariableIdentifier from, Dictionary<int, int> idChangeMap)
        {
            int value;
            
            return new MyVariableIdentifier()
            {
                NodeID = idChangeMap != null && idChangeMap.TryGetValue(from.NodeID, out value) ? value : from.NodeID,
                VariableName = from.VariableName
            };
        }

        /// <summary>
        /// Returns the mapped id when the map has one, otherwise the id unchanged, including when
        /// the map is null.
        /// </summary>
        protected static int Copy(int from, Dictionary<int, int> idChangeMap)
        {
            int value;

            return idChangeMap == null || !idChangeMap.TryGetValue(from, out value) ? from : value;
        }

        /// <summary>
        /// Deep-copies each IdentifierList into a fresh Ids list, remapping every identifier
        /// through the single-identifier overload.
        /// </summary>
        protected static void Copy(List<IdentifierList> from, List<IdentifierList> to, Dictionary<int, int> idChangeMap)
        {
            foreach (var inputItem in from)
            {
                var idList = new IdentifierList()
                {
                    Ids = new List<MyVariableIdentifier>()
                };

                foreach (var inputId in inputItem.Ids)
                {
                    idList.Ids.Add(Copy(inputId, idChangeMap));
                }

                to.Add(idList);
            }
        }

        /// <summary>
        /// Each input's identifier goes through the single-identifier overload, so unmapped node
        /// ids are kept as they are.
        /// </summary>
        protected static void Copy(List<MyInputParameterSerializationData> from, List<MyInputParameterSerializationData> to, Dictionary<int, int> idChangeMap)
        {
            foreach (var inputItem in from)
            {
                var inputData = new MyInputParameterSerializationData()
                {
                    Name = inputItem.Name,
                    Type = inputItem.Type,
                    Input = Copy(inputItem.Input, idChangeMap)
                };

                to.Add(inputData);
            }
        }

        /// <summary>
        /// Ids are appended into the new item's Outputs list with the list overload, which keeps
        /// origin fields.
        /// </summary>
        protected static void Copy(List<MyOutputParameterSerializationData> from, List<MyOutputParameterSerializationData> to, Dictionary<int, int> idChangeMap)
        {
            foreach (var outputItem in from)
            {
                var outputData = new MyOutputParameterSerializationData()
                {
                    Type = outputItem.Type,
                    Name = outputItem.Name
                };

                Copy(outputItem.Outputs.Ids, outputData.Outputs.Ids, idChangeMap);

                to.Add(outputData);
            }
        }
        #endregion

        #region Invalids

        /// <summary>
        /// The index advances only when an entry is kept, because RemoveAt shifts the next entry
        /// into the current slot. For example, ids [1, 2, 3] with valid {1} keep 1, remove 2, then
        /// remove 3 from the same index.
        /// </summary>
        protected static void RemoveInvalids(List<IdentifierList> from, HashSet<int> validIds)
        {
            foreach (var outputItem in from)
            {
                int index = 0;
                while (index < outputItem.Ids.Count)
                {
                    if (!validIds.Contains(outputItem.Ids[index].NodeID))
                    {
                        outputItem.Ids.RemoveAt(index);
                    }
                    else
                    {
                        ++index;
                    }
                }
            }
        }

        protected static void RemoveInvalids(IdentifierList from, HashSet<int> validIds)
        {
            
            int index = 0;
            while (index < from.Ids.Count)
            {
                if (!validIds.Contains(from.Ids[index].NodeID))  
                {
                    from.Ids.RemoveAt(index);
                }
                else
                {
                    ++index;
                }
            }
        }

        /// <summary>
        /// Replaces invalid entries with Default instead of removing them, so the list keeps its
        /// length and each slot keeps its position.
        /// </summary>
        protected static void RemoveInvalids(List<MyVariableIdentifier> from, HashSet<int> validIds)
        {
            for (int index = 0; index < from.Count; ++index)
            {
                if (!validIds.Contains(from[index].NodeID))
                {
                    from[index] = MyVariableIdentifier.Default;
                }       
            }
        }

        #endregion

    }
}
