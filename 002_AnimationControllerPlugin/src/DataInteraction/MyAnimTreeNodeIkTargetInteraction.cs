using Graph;
using Graph.Items;
using VRage.Game.ObjectBuilders;

namespace AnimationControllerPlugin.DataInteraction
{
    /// <summary>
    /// Editor node for the point where inverse kinematics sets the bones: an input and no outputs.
    /// </summary>
    public class MyAnimTreeNodeIkTargetInteraction : MyAnimTreeNodeInteraction
    {
        public override int InputConnectorOffset
        {
            get { return 0; }
        }

        public MyAnimTreeNodeIkTargetInteraction(MyObjectBuilder_AnimationTreeNodeIkTarget linkToObjBuilder, GraphControl graphControl) : base(linkToObjBuilder, "IK Target", graphControl)
        {
            NodeInGui.AddItem(new NodeLabelItem("Bones set by IK", true, false));
        }

        public override void ConnectChildNode(NodeConnector myConnector, MyAnimTreeNodeInteraction node, MyObjectBuilder_AnimationTree rootNode)
        {
            // no output connector
        }

        public override void DisconnectChildNode(NodeConnector myConnector, MyAnimTreeNodeInteraction node, MyObjectBuilder_AnimationTree rootNode)
        {
            // no output connector
        }

        public override string ToString()
        {
            return "<IkTarget>";
        }
    }
}
