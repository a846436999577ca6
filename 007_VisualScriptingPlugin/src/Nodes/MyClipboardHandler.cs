/*
 * Copies a set of script nodes and pastes them into a graph as new nodes. Copy gives each copied
 * node a freshly allocated ID and builds new node interactions from object-builder copies that use
 * those IDs. Paste optionally moves the prepared nodes to a target point and hands them out. It
 * then calls Copy on them again, so the next paste gets yet another set with new IDs.
 */
using System.Collections.Generic;
using VRage.Game;
using VRageMath;

namespace VisualScriptingPlugin.Nodes
{
    public class MyClipboardHandler
    {
        public void Copy(IEnumerable<MyScriptNodeInteraction> interactions)
        {
            m_sourceInteractions.Clear();
            m_sourceInteractions.UnionWith(interactions);
            // Interface-method and input nodes are dropped, so they are never duplicated.
            m_sourceInteractions.RemoveWhere(interaction => interaction is MyScriptNodeInterfaceMethodInteraction || interaction is MyScriptNodeInputInteraction);
            CreateNewObjectBuilders();
            CopyInteractions();
        }

        private void CopyInteractions()
        {
            m_newInteractions.Clear();
            foreach (var objectBuilder in m_newObjectBuilders)
            {
                var interaction = MyVisualNodeFactory.CreateNode(objectBuilder);
                if (interaction != null)
                {
                    // Passes the new IDs of the copied nodes, so that connections to nodes outside
                    // the copied set can be dropped.
                    interaction.RemoveInvalidConnections(m_interactionIds);
                    m_newInteractions.Add(interaction);
                }
            }
        }

        private void CreateNewObjectBuilders()
        {
            m_interactionIds.Clear();
            m_newObjectBuilders.Clear();
            m_idChangeMap.Clear();
            foreach (var sourceInteraction in m_sourceInteractions)
            {
                // All new IDs are allocated before any builder is copied, so each copy can map
                // references to other copied nodes. Dictionary.Add throws if two source nodes
                // share a NodeID.
                var newId = MyVisualNodeFactory.AllocateId();
                m_idChangeMap.Add(sourceInteraction.NodeID, newId);
            }
            foreach (var sourceInteraction in m_sourceInteractions)
            {
                var objectBuilder = sourceInteraction.GetObjectBuilderCopy(m_idChangeMap[sourceInteraction.NodeID], m_idChangeMap);
                m_newObjectBuilders.Add(objectBuilder);
                m_interactionIds.Add(objectBuilder.ID);
            }
        }

        private void TranslateTo(Vector2 position)
        {
            // Uses the mean builder position as the group's center. For example, builders at (0,0)
            // and (10,4) give a center of (5,2). Pasting at (100,100) then moves them to (95,98)
            // and (105,102).
            var commonCenter = Vector2.Zero;
            foreach (var objectBuilder in m_newObjectBuilders)
            {
                commonCenter += objectBuilder.Position;
            }
            commonCenter /= m_newObjectBuilders.Count;
            foreach (var interaction in m_newInteractions)
            {
                var objectBuilder = interaction.GetObjectBuilder();
                objectBuilder.Position = (objectBuilder.Position - commonCenter) + position;
            }
        }

        public IEnumerable<MyScriptNodeInteraction> Paste(Graph.GraphControl target, Vector2? position)
        {
            if (position.HasValue)
            {
                TranslateTo(position.Value);
            }
            m_resultList.Clear();
            // The snapshot must come before Copy, because Copy clears m_newInteractions.
            m_resultList.AddRange(m_newInteractions);
            Copy(m_newInteractions);
            m_resultList.ForEach(interaction => interaction.InitVisuals(target));
            m_resultList.ForEach(MyInteractionHandler.Instance.AddInteraction);
            // The flag is set around RecreateConnections and cleared after it, before AfterPaste
            // runs.
            m_resultList.ForEach(interaction => interaction.DisableObjectBuilderInteraction = true);
            m_resultList.ForEach(interaction => interaction.RecreateConnections());
            m_resultList.ForEach(interaction => interaction.DisableObjectBuilderInteraction = false);
            m_resultList.ForEach(interaction => interaction.AfterPaste());
            // This is the internal list, and the next Paste clears it.
            return m_resultList;
        }

        readonly HashSet<MyScriptNodeInteraction> m_sourceInteractions = new HashSet<MyScriptNodeInteraction>();
        readonly List<MyObjectBuilder_ScriptNode> m_newObjectBuilders = new List<MyObjectBuilder_ScriptNode>();
        readonly List<MyScriptNodeInteraction> m_newInteractions = new List<MyScriptNodeInteraction>();
        readonly HashSet<int> m_interactionIds = new HashSet<int>();
        readonly List<MyScriptNodeInteraction> m_resultList = new List<MyScriptNodeInteraction>();
        readonly Dictionary<int, int> m_idChangeMap = new Dictionary<int, int>();
    }
}
