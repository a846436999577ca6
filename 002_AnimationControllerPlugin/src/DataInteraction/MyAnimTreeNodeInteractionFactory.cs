/*
 * Walks an animation-tree object builder recursively and produces one interaction wrapper for each
 * node it can show, collecting them into a flat list and wiring parent output connectors to child
 * input connectors in the graph control. All the recursion shares one MyCreateNodesData bag that
 * holds the control, the result list and the names of the owning state machine and state node.
 * When the control is null, no GUI nodes are made. The walk then only visits children and orphans
 * and fetches the model of each plain track, so the returned list stays empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Graph;
using VRage.Utils;
using VRage.Game.ObjectBuilders;
using VRageMath;
using System.Drawing.Design;


namespace AnimationControllerPlugin.DataInteraction
{
    class MyAnimTreeNodeInteractionFactory
    {

        /// <summary>
        /// Shared state passed through every recursive call instead of being stored on the factory.
        /// </summary>
        private class MyCreateNodesData
        {
            public MyObjectBuilder_AnimationTree AnimationTreeObjectBuilder;
            public GraphControl Control;
            public List<MyAnimTreeNodeInteraction> Result;
            public string OwnerStateMachineName;
            public string OwnerStateNodeName;
        }


        public MyAnimTreeNodeInteractionFactory()
        { }

        public List<MyAnimTreeNodeInteraction> CreateInteractionNodes(MyObjectBuilder_AnimationTree animationTreeObjectBuilder, 
                                                               GraphControl graphControl, string ownerStateMachineName, string ownerStateNodeName )
        {
            // A null tree becomes an empty one, so a root node is still created when a control is
            // given.
            if (animationTreeObjectBuilder == null)
                animationTreeObjectBuilder = new MyObjectBuilder_AnimationTree();   // empty tree

            MyCreateNodesData createData = new MyCreateNodesData
            {
                AnimationTreeObjectBuilder = animationTreeObjectBuilder,
                Control = graphControl,
                Result = new List<MyAnimTreeNodeInteraction>(16),
                OwnerStateMachineName = ownerStateMachineName,
                OwnerStateNodeName = ownerStateNodeName,
            };

            CreateNodeRoot(createData, animationTreeObjectBuilder);
            return createData.Result;
        }

        /// <summary>
        /// Dispatches on the builder's runtime type; null or an unknown type falls through to
        /// return null, which callers treat as nothing to connect. DynamicTrack is tested before
        /// Track, so a builder matching both takes the dynamic-track path.
        /// </summary>
        private MyAnimTreeNodeInteraction CreateNode(MyCreateNodesData data, MyObjectBuilder_AnimationTreeNode node )
        {
            if ( node is MyObjectBuilder_AnimationTree )
            {
                return CreateNodeRoot(data, (MyObjectBuilder_AnimationTree)node);
            }
            else if ( node is MyObjectBuilder_AnimationTreeNodeMix1D )
            {
                return CreateNodeMix1D(data, (MyObjectBuilder_AnimationTreeNodeMix1D)node);
            }
            else if ( node is MyObjectBuilder_AnimationTreeNodeDynamicTrack )
            {
                return CreateNodeDynamicTrack(data, (MyObjectBuilder_AnimationTreeNodeDynamicTrack)node);
            }
            else if ( node is MyObjectBuilder_AnimationTreeNodeTrack )
            {
                return CreateNodeTrack(data, (MyObjectBuilder_AnimationTreeNodeTrack)node);
            }
            else if ( node is MyObjectBuilder_AnimationTreeNodeIkTarget )
            {
                // IK targets are created only when a control exists; nothing below them is
                // visited.
                return data.Control == null ? null : AddResult(data, new MyAnimTreeNodeIkTargetInteraction((MyObjectBuilder_AnimationTreeNodeIkTarget)node, data.Control));
            }
            return null;
        }

        private MyAnimTreeNodeRootInteraction CreateNodeRoot(MyCreateNodesData data, MyObjectBuilder_AnimationTree rootNodeObjBuilder )
        {
            if (data.Control == null)
            {
                // Child may be null here; CreateNode then returns null without effect.
                CreateNode(data, rootNodeObjBuilder.Child);
                if (rootNodeObjBuilder.Orphans != null)
                {
                    foreach (MyObjectBuilder_AnimationTreeNode orphan in rootNodeObjBuilder.Orphans )
                    {
                        CreateNode(data, orphan);
                    }
                }
                return null;
            }
            else
            {
                // The root is the only node type here that receives the owning state machine and
                // state node names.
                MyAnimTreeNodeRootInteraction graphNode = new MyAnimTreeNodeRootInteraction(rootNodeObjBuilder, data.Control, data.OwnerStateMachineName, data.OwnerStateNodeName );
                data.Result.Add(graphNode);
                if (rootNodeObjBuilder.Child != null)
                {
                    MyAnimTreeNodeInteraction childInteraction = CreateNode(data, rootNodeObjBuilder.Child);
                    // The root's output is linked to the child's input only when the child
                    // produced a GUI node that declares an input connector (non-negative offset).
                    if (childInteraction != null && childInteraction.InputConnectorOffset >= 0)
                    {
                        // Connectors are found by skipping to the stored offset in the node's item
                        // list.
                        NodeItem inputConnectorOfChild = childInteraction.NodeInGui.Items.Skip(childInteraction.InputConnectorOffset).First();
                        NodeItem outputConnectorOfMine = graphNode.NodeInGui.Items.Skip(graphNode.OutputConnectorOffset).First();
                        data.Control.Connect(outputConnectorOfMine.Output, inputConnectorOfChild.Input);
                    }
                }
                if (rootNodeObjBuilder.Orphans != null)
                {
                    // Orphans get GUI nodes but are left unconnected to the root.
                    foreach (MyObjectBuilder_AnimationTreeNode orphan in rootNodeObjBuilder.Orphans)
                    {
                        CreateNode(data, orphan);
                    }
                }
                return graphNode;
            }
        }

        private MyAnimTreeNodeMix1DInteraction CreateNodeMix1D(MyCreateNodesData data, MyObjectBuilder_AnimationTreeNodeMix1D nodeObjBuilder)
        {
            if (data.Control == null)
            {
                if (nodeObjBuilder.Children != null)
                {
                    foreach (MyParameterAnimTreeNodeMapping it in nodeObjBuilder.Children)
                    {
                        if (it.Node != null)
                            CreateNode(data, it.Node);
                    }
                }
                return null;
            }
            else
            {
                if (nodeObjBuilder.Children != null)
                {
                    // Sorts the builder's own array in place, so the stored data order changes
                    // too. This happens before the interaction is built, so index i below refers
                    // to the sorted order. Example: params 0.5, 0.1 become 0.1, 0.5.
                    Array.Sort(nodeObjBuilder.Children, (x, y) => x.Param.CompareTo(y.Param)); // sort by param, order when displayed
                }
                MyAnimTreeNodeMix1DInteraction graphNode = new MyAnimTreeNodeMix1DInteraction(nodeObjBuilder, data.Control);
                data.Result.Add(graphNode);
                if (nodeObjBuilder.Children != null)
                {
                    // Takes one output connector per child, starting at ChildConnectorsOffset, so
                    // output i is paired with mapping i.
                    NodeItem[] nodeItemsOutputs = graphNode.NodeInGui.Items.Skip(graphNode.ChildConnectorsOffset).Take(nodeObjBuilder.Children.Length).ToArray();
                    for (int i = 0; i < nodeObjBuilder.Children.Length; ++i)
                    {
                        MyParameterAnimTreeNodeMapping nodeMapping = nodeObjBuilder.Children[i];
                        NodeItem outputConnectorOfMe = nodeItemsOutputs[i];

                        // A mapping with no node keeps its output connector but stays unconnected.
                        if (nodeMapping.Node != null)
                        {
                            MyAnimTreeNodeInteraction childInteraction = CreateNode(data, nodeMapping.Node);
                            if (childInteraction != null && childInteraction.InputConnectorOffset >= 0)
                            {
                                NodeItem inputConnectorOfChild = childInteraction.NodeInGui.Items.Skip(childInteraction.InputConnectorOffset).First();
                                data.Control.Connect(outputConnectorOfMe.Output, inputConnectorOfChild.Input);
                            }

                        }
                    }
                }
                return graphNode;
            }
        }

        private MyAnimTreeNodeTrackInteraction CreateNodeTrack(MyCreateNodesData data, MyObjectBuilder_AnimationTreeNodeTrack nodeObjBuilder)
        {
            if (data.Control == null)
            {
                // Without a control, a track only has its model fetched by PathToModel; no node is
                // created.
                Utils.MyUsedMwms.FetchModel(nodeObjBuilder.PathToModel);
                return null;
            }
            else
            {
                MyAnimTreeNodeTrackInteraction graphNode = new MyAnimTreeNodeTrackInteraction(nodeObjBuilder, data.Control);
                data.Result.Add(graphNode);
                return graphNode;
            }
        }

        /// <summary>
        /// Appends a node to the result and returns it, letting the IK case add and return in one
        /// expression.
        /// </summary>
        private MyAnimTreeNodeInteraction AddResult(MyCreateNodesData data, MyAnimTreeNodeInteraction graphNode)
        {
            data.Result.Add(graphNode);
            return graphNode;
        }

        private MyAnimTreeNodeDynamicTrackInteraction CreateNodeDynamicTrack(MyCreateNodesData data, MyObjectBuilder_AnimationTreeNodeDynamicTrack nodeObjBuilder)
        {
            if (data.Control == null)
            {
                // Dynamic tracks produce nothing without a control, not even a model fetch.
                return null;
            }
            else
            {
                MyAnimTreeNodeDynamicTrackInteraction graphNode = new MyAnimTreeNodeDynamicTrackInteraction(nodeObjBuilder, data.Control);
                data.Result.Add(graphNode);
                return graphNode;
            }
        }



    }    
}
