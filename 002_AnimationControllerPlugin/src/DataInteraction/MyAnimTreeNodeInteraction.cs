/*
 * Binds one animation-tree node from the object builder to a box in the graph control, keeping the
 * editor position both in the builder's EdPos and in the GUI node. Subclasses supply the connector
 * layout and the logic that links or unlinks child nodes in the builder data. The base class
 * creates the GUI node and registers it with the control when it is constructed.
 */
using System;
using Graph;
using VRage.Game.ObjectBuilders;
using VRageMath;
using VRage.Utils;
using System.Drawing;
using System.Drawing.Design;
using Color = System.Drawing.Color;


namespace AnimationControllerPlugin.DataInteraction
{
    public abstract class MyAnimTreeNodeInteraction
    {
        protected readonly GraphControl m_guiGraphControl;
        public readonly Graph.Node NodeInGui;
        public readonly MyObjectBuilder_AnimationTreeNode LinkToObjBuilder;
        /// <summary>
        /// Index of the input connector among NodeInGui.Items; the factory links no parent to a
        /// node whose offset is negative.
        /// </summary>
        public abstract int InputConnectorOffset { get; }

        public Point Location
        {
            get
            {
                // A builder with no stored position reads as (0,0).
                if (!LinkToObjBuilder.EdPos.HasValue)
                    return new Point();
                return new Point(LinkToObjBuilder.EdPos.Value.X, LinkToObjBuilder.EdPos.Value.Y);
            }
            set
            {
                LinkToObjBuilder.EdPos = new Vector2I(value.X, value.Y);
                if (NodeInGui != null)
                {
                    NodeInGui.Location = value;
                }
            }
        }

        protected MyAnimTreeNodeInteraction(MyObjectBuilder_AnimationTreeNode linkToObjBuilder, String nodeTypeName, GraphControl graphControl)
        {
            m_guiGraphControl = graphControl;
            LinkToObjBuilder = linkToObjBuilder;
            // LinkToObjBuilder is assigned first because the Location getter reads it to place the
            // new node.
            NodeInGui = new Graph.Node(nodeTypeName) { Location = this.Location, BackgroundBrush = new SolidBrush(Color.DarkGray) };
            m_guiGraphControl.AddNode(NodeInGui);
        }

        public virtual void CommitVisualValues()
        {
            if ( LinkToObjBuilder != null && NodeInGui != null )
            {
                // Copies the GUI position back into EdPos, casting each coordinate to int.
                LinkToObjBuilder.EdPos = new Vector2I((int)NodeInGui.Location.X, (int)NodeInGui.Location.Y);
            }
        }

        public virtual SolidBrush GetDefaultBackgroundBrush()
        {
            return new SolidBrush(Color.DarkGray);
        }

        public abstract void ConnectChildNode(NodeConnector myConnector, MyAnimTreeNodeInteraction node, MyObjectBuilder_AnimationTree rootNode);
        public abstract void DisconnectChildNode(NodeConnector myConnector, MyAnimTreeNodeInteraction node, MyObjectBuilder_AnimationTree rootNode);

        public override string ToString()
        {
            return "<unknown tree node>";
        }
    }
}
