/*
 * Builds the graph-editor node for a dynamic track in an animation tree. The constructor copies
 * the builder's default animation, speed and synchronize-with-layer values into GUI items, and
 * CommitVisualValues writes them back. Speed and layer edits commit at once through their change
 * events. The default-animation text box has no change handler, so its text reaches the builder
 * only when some commit runs. The node has no outputs, so connecting and disconnecting children do
 * nothing.
 */
using Graph;
using Graph.Items;
using VRage.Game.ObjectBuilders;

namespace AnimationControllerPlugin.DataInteraction
{
    public class MyAnimTreeNodeDynamicTrackInteraction : MyAnimTreeNodeInteraction
    {
        /// <summary>
        /// Typed view of the base builder. The cast holds because the constructor only ever passes
        /// a dynamic-track builder to the base.
        /// </summary>
        private new MyObjectBuilder_AnimationTreeNodeDynamicTrack LinkToObjBuilder
        {
            get { return (MyObjectBuilder_AnimationTreeNodeDynamicTrack) base.LinkToObjBuilder; }
        }

        public override int InputConnectorOffset
        {
            get { return 0; }
        }

        private NodeTextBoxItem m_defaultAnim;
        private NodeNumericSliderItem m_itemSpeed;
        private NodeTextBoxItem m_itemSyncWithLayer;

        public MyAnimTreeNodeDynamicTrackInteraction(MyObjectBuilder_AnimationTreeNodeDynamicTrack linkToObjBuilder, GraphControl graphControl) : base(linkToObjBuilder, "Dynamic Track", graphControl)
        {
            // animation
            var itemLblAnimationFromAction = new NodeLabelItem("Animation from action", true, false);
            NodeInGui.AddItem(itemLblAnimationFromAction);

            var itemLblDefaultAnim = new NodeLabelItem("Default animation", false, false);
            NodeInGui.AddItem(itemLblDefaultAnim);

            m_defaultAnim = new NodeTextBoxItem(LinkToObjBuilder.DefaultAnimation, false, false);
            NodeInGui.AddItem(m_defaultAnim);

            // speed
            m_itemSpeed = new NodeNumericSliderItem("Speed", 200.0f, 25.0f, -5, 5, 1, false, false);
            m_itemSpeed.ValueStep = 0.01f;
            // The stored speed is loaded before the ValueChanged handler is attached, so filling
            // the slider does not trigger a commit.
            m_itemSpeed.Value = (float) LinkToObjBuilder.Speed;
            m_itemSpeed.ValueChanged += (sender, args) => CommitVisualValues();
            NodeInGui.AddItem(m_itemSpeed);

            // synchronize with layer
            var itemLblSyncWithLayer = new NodeLabelItem("Synchronize with layer", false, false);
            NodeInGui.AddItem(itemLblSyncWithLayer);
            // A null layer name is shown as an empty text box. CommitVisualValues turns an empty
            // text back into null, so a null value round-trips unchanged.
            m_itemSyncWithLayer = new NodeTextBoxItem(LinkToObjBuilder.SynchronizeWithLayer ?? "", false, false);
            m_itemSyncWithLayer.TextChanged += (sender, args) => CommitVisualValues();
            NodeInGui.AddItem(m_itemSyncWithLayer);
        }

        public override void CommitVisualValues()
        {
            // The base commit runs first, then this node's own fields are copied into the builder.
            base.CommitVisualValues();

            LinkToObjBuilder.Speed = m_itemSpeed.Value;
            LinkToObjBuilder.DefaultAnimation = m_defaultAnim.Text;
            LinkToObjBuilder.SynchronizeWithLayer = !string.IsNullOrEmpty(m_itemSyncWithLayer.Text) ? m_itemSyncWithLayer.Text : null;
        }

        /// <summary>
        /// No output connector exists, so there is no child slot to link.
        /// </summary>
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
            return "<DynamicTrack>";
        }
    }
}
