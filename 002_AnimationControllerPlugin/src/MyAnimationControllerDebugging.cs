/*
 * Tracks which animation controller state nodes and animation tree nodes are playing and paints
 * them green in the editor GUI. ProcessHighlights takes a slash-separated node address for one
 * layer. It walks that layer's state machine and any nested ones, and stores the visited nodes per
 * layer. For the final node it copies the tree highlight sequence, logs the address when it
 * changes, and walks the tree to log played tracks. HighlightStateNodes and HighlightTreeNodes
 * later read the stored state to recolour GUI nodes, so they show the last processed address of
 * each layer. Nothing is processed or painted while debugging is disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using VRage.Game.ObjectBuilders;

using AnimationControllerPlugin.DataInteraction;

namespace AnimationControllerPlugin
{
    public class MyAnimationControllerDebugging
    {
        /// <summary>
        /// One step of a layer's highlighted path: the state machine and node names visited. Only
        /// the final node, which holds an animation tree, carries its own copy of the tree
        /// highlight sequence; for other nodes it stays null.
        /// </summary>
        private struct MyHighlightData
        {
            public string StateMachineName;
            public string NodeName;
            public int[] AnimTreeHighlightSeq;
        }

        private readonly AnimationControllerPlugin m_animationControllerPlugin;
        private bool m_isEnabled;
        /// <summary>
        /// Keyed by layer name. Each list holds, in visiting order, the path from the last address
        /// processed for that layer; layers that get no new address keep their old list.
        /// </summary>
        private readonly Dictionary<string, List<MyHighlightData>> m_highlightedStateNodes = new Dictionary<string, List<MyHighlightData>>();
        private readonly char[] m_addrSeparator = new[] { '/' };

        /// <summary>
        /// Per layer, the full address last logged, so a node address is written to the log only
        /// when it differs from the previous call's.
        /// </summary>
        private readonly Dictionary<string, string> m_lastLoggedNodeAddr = new Dictionary<string, string>();

        public MyAnimationControllerDebugging(AnimationControllerPlugin owner)
        {
            m_animationControllerPlugin = owner;
        }

        public bool IsEnabled
        {
            get { return m_isEnabled; }
        }
        
        public void SetEnabled(bool enable)
        {
            m_isEnabled = enable;
        }

        /// <summary>
        /// Address chunk 0 names the layer and later chunks name nodes, so "Body/Walk/Run"
        /// highlights Walk, then Run inside the machine Walk links to. Empty chunks from extra
        /// slashes are dropped, and fewer than two chunks leave everything unchanged. Only the
        /// first layer with a matching name is used: its old highlights are cleared before the
        /// walk, so an unknown state machine leaves the list empty.
        /// </summary>
        public void ProcessHighlights(MyObjectBuilder_AnimationControllerDefinition animControllerOB, string nodeAddress, int[] animTreeHighlightSeq)
        {
            if (!m_isEnabled)
                return;

            var addrChunks = nodeAddress.Split(m_addrSeparator, StringSplitOptions.RemoveEmptyEntries);
            if(addrChunks.Length < 2)
                return;
            foreach (var layer in animControllerOB.Layers)
            {
                if (layer.Name == addrChunks[0])
                {
                    if(!m_highlightedStateNodes.ContainsKey(layer.Name))
                        m_highlightedStateNodes.Add(layer.Name, new List<MyHighlightData>());
                    m_highlightedStateNodes[layer.Name].Clear();
                    var combinationOfState = animControllerOB.StateMachines.FirstOrDefault(sm => sm.Name == layer.StateMachine);
                    PropagateHighlight(layer.Name, addrChunks, 1, animControllerOB, combinationOfState, animTreeHighlightSeq);
                    return;
                }
            }
        }

        /// <summary>
        /// Recursive walk that resolves addressChunks[currentAddressIndex] inside the current state
        /// machine. A node naming another state machine is recorded, and the walk continues with
        /// the next chunk in that machine. A node without one is treated as the leaf holding an
        /// animation tree. The walk stops silently on an unknown machine or node name, or when the
        /// chunks run out.
        /// </summary>
        private void PropagateHighlight(string layerName, string[] addressChunks, int currentAddressIndex, MyObjectBuilder_AnimationControllerDefinition animControllerOB, MyObjectBuilder_AnimationSM currentStateMachineOB, int[] animTreeHighlightSeq)
        {
            if (currentStateMachineOB == null || currentAddressIndex >= addressChunks.Length)
                return;
            var addressChunk = addressChunks[currentAddressIndex];
            var currentNodeOB = currentStateMachineOB.Nodes.FirstOrDefault(node => node.Name == addressChunk);
            if(currentNodeOB == null)
                return;
            if (currentNodeOB.StateMachineName != null)
            {
                var linkedStateMachine = animControllerOB.StateMachines.FirstOrDefault(sm => sm.Name == currentNodeOB.StateMachineName);
                var nodeData = new MyHighlightData { StateMachineName = currentStateMachineOB.Name, NodeName = currentNodeOB.Name };
                m_highlightedStateNodes[layerName].Add(nodeData);
                PropagateHighlight(layerName, addressChunks, currentAddressIndex + 1, animControllerOB, linkedStateMachine,
                    animTreeHighlightSeq);
            }
            else
            {
                // This node links to tree
                var nodeData = new MyHighlightData { StateMachineName = currentStateMachineOB.Name, NodeName = currentNodeOB.Name };

                // Copied so that later changes to the caller's array do not alter the stored
                // highlight.
                if (animTreeHighlightSeq != null)
                {
                    nodeData.AnimTreeHighlightSeq = new int[animTreeHighlightSeq.Length];
                    Array.Copy(animTreeHighlightSeq, nodeData.AnimTreeHighlightSeq, animTreeHighlightSeq.Length);
                }
                m_highlightedStateNodes[layerName].Add(nodeData);

                if (!m_lastLoggedNodeAddr.ContainsKey(layerName))
                    m_lastLoggedNodeAddr.Add(layerName, null);

                var deadAddr = string.Join("/", addressChunks);
                if (m_lastLoggedNodeAddr[layerName] != deadAddr)
                {
                    m_animationControllerPlugin.LogManager.AddLog("Layer " + addressChunks[0] + " playing node " + deadAddr);
                }

                var treeAnimationEndPos = 0;
                // Passing null for the GUI list makes the tree walk log each track it reaches
                // instead of painting; this happens on every call, not only when the address
                // changes.
                if (nodeData.AnimTreeHighlightSeq != null)
                    PropagateTreeNodeHighlight(layerName, currentNodeOB.AnimationTree, null, nodeData.AnimTreeHighlightSeq, ref treeAnimationEndPos);
                // Stored after the comparison so the next call compares against this address.
                m_lastLoggedNodeAddr[layerName] = deadAddr;
            }
        }

        /// <summary>
        /// Works in two passes. First every visible node that has a brush gets its default brush
        /// back, with the old one disposed. Then each node whose owning state machine name and node
        /// name match an entry in any layer's list is painted LawnGreen.
        /// </summary>
        public void HighlightStateNodes(Dictionary<string, MyStateNodeInteraction> interAllVisibleNodes)
        {
            if (!m_isEnabled || interAllVisibleNodes == null || interAllVisibleNodes.Count == 0)
                return;
            // Clear all node highlights
            foreach (var stateNode in interAllVisibleNodes.Values)
            {
                var node = stateNode.NodeInGui;
                if (node.BackgroundBrush != null)
                {
                    node.BackgroundBrush.Dispose();
                    node.BackgroundBrush = stateNode.GetDefaultBackgroundBrush();
                }
            }
            // Set new highlights
            foreach (var stateNode in interAllVisibleNodes.Values)
            {
                var highlight = false;
                foreach (var highlightedNodes in m_highlightedStateNodes.Values)
                {
                    foreach (var highlightedNode in highlightedNodes)
                    {
                        if (highlightedNode.StateMachineName == stateNode.OwnerSM.Name && highlightedNode.NodeName == stateNode.Name)
                        {
                            highlight = true;
                            break;
                        }
                    }
                }
                if (highlight)
                {
                    stateNode.NodeInGui.BackgroundBrush.Dispose();
                    stateNode.NodeInGui.BackgroundBrush =
                        new SolidBrush(Color.LawnGreen);
                }
            }
        }

        /// <summary>
        /// Resets every given tree node to its default brush, then looks through all layers for the
        /// first stored entry matching smName and smNodeName. If that entry has a sequence and the
        /// list has a root node, the tree is walked from the root's object builder and each visited
        /// node is painted. The method returns after the first match, so only one layer's sequence
        /// is shown.
        /// </summary>
        public void HighlightTreeNodes(string smName, string smNodeName, List<MyAnimTreeNodeInteraction> interTreeNodes)
        {
            if (!m_isEnabled || interTreeNodes == null || interTreeNodes.Count == 0)
                return;
            // Clear all node highlights
            foreach (var treeNode in interTreeNodes)
            {
                var node = treeNode.NodeInGui;
                if (node.BackgroundBrush != null)
                {
                    node.BackgroundBrush.Dispose();
                    node.BackgroundBrush = treeNode.GetDefaultBackgroundBrush();
                }
            }
            // Set new highlights
            foreach (var highlightedStateNode in m_highlightedStateNodes)
            {
                foreach (var highlightedNode in highlightedStateNode.Value)
                {
                    if (highlightedNode.StateMachineName == smName && highlightedNode.NodeName == smNodeName)
                    {
                        // Such state node have been found - do the highlight
                        var rootAnimTreeNode = interTreeNodes.FirstOrDefault(x => x is MyAnimTreeNodeRootInteraction);
                        var animTreeHightlightSeqKey = 0;
                        if (rootAnimTreeNode != null && highlightedNode.AnimTreeHighlightSeq != null)
                            PropagateTreeNodeHighlight(highlightedStateNode.Key, rootAnimTreeNode.LinkToObjBuilder, interTreeNodes, highlightedNode.AnimTreeHighlightSeq, ref animTreeHightlightSeqKey);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the tree in step with the highlight sequence, moving seqPos past each value it
        /// uses. A 2D tree node expects 1, then its child, then -1. A Mix1D node takes any run of
        /// values n &gt;= 1, entering child n-1 for each, then -1. A track expects -1. Example: a
        /// 2D root, then a Mix1D, then its second child track, with sequence [1, 2, -1, -1, -1].
        /// The track takes pos 2, the Mix1D pos 3, the root pos 4, so seqPos ends at 5 and the
        /// result is true. Any mismatch returns false and stops the walk.
        /// </summary>
        private bool PropagateTreeNodeHighlight(string highlightedLayerName, MyObjectBuilder_AnimationTreeNode treeNode,
            List<MyAnimTreeNodeInteraction> interTreeNodes, int[] animTreeHighlightSeq, ref int seqPos)
        {
            var anim2d = treeNode as MyObjectBuilder_AnimationTree;
            var animMix1d = treeNode as MyObjectBuilder_AnimationTreeNodeMix1D;
            var animTrack = treeNode as MyObjectBuilder_AnimationTreeNodeTrack;

            // With a GUI list, each visited node is painted. A tree node missing from that list
            // ends the walk with false, leaving its subtree unpainted.
            if (interTreeNodes != null)
            {
                // Find node in inter GUI list and highlight it
                var interTreeNode = interTreeNodes.FirstOrDefault(x => x.LinkToObjBuilder == treeNode);
                if (interTreeNode != null)
                {
                    interTreeNode.NodeInGui.BackgroundBrush.Dispose();
                    interTreeNode.NodeInGui.BackgroundBrush = new SolidBrush(Color.LawnGreen);
                }
                else
                {
                    return false;
                }
            }
            if (anim2d != null)
            {
                if (seqPos < animTreeHighlightSeq.Length && animTreeHighlightSeq[seqPos] == 1)
                {
                    // Enter 2D node
                    seqPos++;
                    // Propagate highlight to child animation
                    if (!PropagateTreeNodeHighlight(highlightedLayerName, anim2d.Child, interTreeNodes, animTreeHighlightSeq, ref seqPos))
                        return false;
                    if (seqPos < animTreeHighlightSeq.Length && animTreeHighlightSeq[seqPos] == -1) // Return from 2d node
                        seqPos++;
                    else
                        return false;
                }
                else
                {
                    // Should not happen. If node does not have a tree, then it should not have linked animTree to it.
                    return false;
                }
            }
            else if (animMix1d != null)
            {
                while (seqPos < animTreeHighlightSeq.Length && animTreeHighlightSeq[seqPos] >= 1)
                {
                    var subTreeId = animTreeHighlightSeq[seqPos] - 1;
                    seqPos++;
                    if (animMix1d.Children != null && subTreeId < animMix1d.Children.Length) // Check that the child link in tree addr points to some child animation.
                    {
                        // Propagate highlight to child animation
                        if (!PropagateTreeNodeHighlight(highlightedLayerName, animMix1d.Children[subTreeId].Node, interTreeNodes, animTreeHighlightSeq, ref seqPos))
                            return false;
                    }
                    else
                    {
                        return false;
                    }
                }
                if(seqPos < animTreeHighlightSeq.Length && animTreeHighlightSeq[seqPos] == -1)
                    seqPos++;
                else
                    return false;
            }
            else if (animTrack != null)
            {
                // Node with animation to play
                if (interTreeNodes == null) // Log only during animation (not when highlights of inter gui are updated)
                {
                    m_animationControllerPlugin.LogManager.AddLog("Layer " + highlightedLayerName + " playing " + animTrack.PathToModel + ", " + animTrack.AnimationName);
                }
                // At the end of sub tree should be part -1
                if (seqPos < animTreeHighlightSeq.Length && animTreeHighlightSeq[seqPos] == -1)
                    seqPos++;
                else
                    return false;
            }
            return true;
        }
    }
}
