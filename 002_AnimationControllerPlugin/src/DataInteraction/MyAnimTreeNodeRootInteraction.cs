/*
 * Represents the root of an animation tree in the graph editor: a steel-blue node with one output
 * item, labelled with the owning state machine and state names. Its single link sets the tree's
 * Child field. Connecting moves the child builder out of the tree's Orphans array, and
 * disconnecting puts it back. It has no editable values, so committing only runs the base.
 */
using System;
using System.Drawing;
using System.Linq;
using Graph;
using Graph.Items;
using VRage.Game;
using VRage.Game.ObjectBuilders;
using AnimationControllerPlugin.Utils;

namespace AnimationControllerPlugin.DataInteraction
{
    public class MyAnimTreeNodeRootInteraction : MyAnimTreeNodeInteraction
    {
        private new MyObjectBuilder_AnimationTree LinkToObjBuilder
        {
            get { return (MyObjectBuilder_AnimationTree) base.LinkToObjBuilder; }
        }

        /// <summary>
        /// -1 reports that the root has no input connector, since nothing can be its parent.
        /// </summary>
        public override int InputConnectorOffset
        {
            get { return -1; }
        }

        public int OutputConnectorOffset
        {
            get { return 0; }
        }

        public MyAnimTreeNodeRootInteraction(MyObjectBuilder_AnimationTree linkToObjBuilder, GraphControl graphControl, string ownerStateMachineName, string ownerStateNodeName) : base(linkToObjBuilder, "Root", graphControl)
        {
            NodeInGui.BackgroundBrush = new SolidBrush(Color.SteelBlue);
            // machine/state 
            var itemMachineState = new NodeLabelItem(ownerStateMachineName + "/" + ownerStateNodeName, false, true);
            // Tag is set because ConnectChildNode and DisconnectChildNode cast the connector
            // item's Tag to int, and that cast fails on a null Tag.
            itemMachineState.Tag = 0;
            NodeInGui.AddItem(itemMachineState);
        }

        public override void CommitVisualValues()
        {
            base.CommitVisualValues();
        }

        public override void ConnectChildNode(NodeConnector myConnector, MyAnimTreeNodeInteraction node, MyObjectBuilder_AnimationTree rootNode)
        {
            int outputIndex = (int)myConnector.Item.Tag;
            // The tree holds one child, so a new connection replaces whatever Child held before.
            LinkToObjBuilder.Child = node.LinkToObjBuilder;
            // A connected child leaves Orphans. An emptied array is stored as null.
            if (rootNode.Orphans != null && rootNode.Orphans.Contains(node.LinkToObjBuilder))
            {
                rootNode.Orphans = MyArrayUtils.RemoveElement(rootNode.Orphans, node.LinkToObjBuilder);
                if (rootNode.Orphans.Length == 0)
                {
                    rootNode.Orphans = null;
                }
            }
        }

        public override void DisconnectChildNode(NodeConnector myConnector, MyAnimTreeNodeInteraction node, MyObjectBuilder_AnimationTree rootNode)
        {
            int outputIndex = (int)myConnector.Item.Tag;
            // After clearing Child, the detached node is recorded in Orphans once, with duplicates
            // avoided.
            LinkToObjBuilder.Child = null;
            if (rootNode.Orphans == null || !rootNode.Orphans.Contains(node.LinkToObjBuilder))
            {
                rootNode.Orphans = MyArrayUtils.AddElement(rootNode.Orphans, node.LinkToObjBuilder);
            }
        }

        public override string ToString()
        {
            return "<Root>";
        }

        /// <summary>
        /// Returns the same colour the constructor sets, so a reset background keeps the root's
        /// look.
        /// </summary>
        public override SolidBrush GetDefaultBackgroundBrush()
        {
            return new SolidBrush(Color.SteelBlue);
        }
    }
}
