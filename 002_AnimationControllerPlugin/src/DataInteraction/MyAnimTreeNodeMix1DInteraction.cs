/*
 * Edits a one-dimensional mix node: parameter name, sensitivity, max change, wrap flag, child
 * count, and one float threshold item per child. Each threshold item owns an output connector and
 * is tagged with its child index. Changing the count adds or removes threshold items,
 * disconnecting removed ones, and resizes the builder's Children array. CommitVisualValues copies
 * every field back, and the connect and disconnect methods set the tagged child slot while keeping
 * the tree's Orphans array in step. m_itemParameterMappings[i] must always correspond to
 * Children[i], or commit and connection handling write to the wrong child.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AnimationControllerPlugin.Utils;
using Graph;
using Graph.Items;
using Telerik.WinControls.UI;
using VRage.Game.ObjectBuilders;

namespace AnimationControllerPlugin.DataInteraction
{
    public class MyAnimTreeNodeMix1DInteraction : MyAnimTreeNodeInteraction
    {
        private new MyObjectBuilder_AnimationTreeNodeMix1D LinkToObjBuilder
        {
            get { return (MyObjectBuilder_AnimationTreeNodeMix1D) base.LinkToObjBuilder; }
        }

        /// <summary>
        /// Index in NodeInGui.Items of the first threshold item. It is set only when the builder
        /// already has children at construction, and stays 0 otherwise.
        /// </summary>
        public int ChildConnectorsOffset
        {
            get { return m_childConnectorsOffset; }
        }

        private int m_childConnectorsOffset;

        public override int InputConnectorOffset
        {
            get { return m_inputConnectorOffset; }
        }

        private int m_inputConnectorOffset;

        private readonly List<NodeValueItem> m_itemParameterMappings = new List<NodeValueItem>();
        private readonly NodeTextBoxItem m_itemParameterName;
        private readonly NodeNumericSliderItem m_itemSensitivity;
        private readonly NodeCheckboxItem m_itemCircular;
        private readonly NodeValueItem m_itemMaxChange;

        public MyAnimTreeNodeMix1DInteraction(MyObjectBuilder_AnimationTreeNodeMix1D linkToObjBuilder, GraphControl graphControl) : base(linkToObjBuilder, "Mix", graphControl)
        {
            // Taken before this constructor adds anything, so it is the index of the parameter
            // name label, the first item added here.
            m_inputConnectorOffset = NodeInGui.Items.Count();

            // parameter name
            var itemLblParamName = new NodeLabelItem("Parameter name", true, false);
            NodeInGui.AddItem(itemLblParamName);
            // The text box opens a custom edit form built on WindowVariableList, in addition to
            // accepting typed text.
            m_itemParameterName = new NodeTextBoxCustomEditFormItem(LinkToObjBuilder.ParameterName, new WindowVariableList(), false, false);
            m_itemParameterName.TextChanged += (sender, args) => CommitVisualValues();
            NodeInGui.AddItem(m_itemParameterName);

            // parameter sensitivity
            m_itemSensitivity = new NodeNumericSliderItem("Parameter Sensitivity", 100.0f, 50.0f, 0, 1.0f, LinkToObjBuilder.Sensitivity, false, false);
            m_itemSensitivity.ValueStep = 0.01f;
            // The handler is attached after the slider received the builder's sensitivity in its
            // constructor, so loading does not commit.
            m_itemSensitivity.ValueChanged += (sender, args) => CommitVisualValues();
            NodeInGui.AddItem(m_itemSensitivity);

            // max change
            var itemLblMaxChange = new NodeLabelItem("Max change", false, false);
            NodeInGui.AddItem(itemLblMaxChange);
            // A null MaxChange is shown as 0, and CommitVisualValues maps 0 back to null. For
            // example, null displays "0", and 2.5 displays "2.5" in any locale.
            m_itemMaxChange = new NodeValueItem((LinkToObjBuilder.MaxChange ?? 0.0f).ToString(CultureInfo.InvariantCulture), typeof(float), false, false);
            m_itemMaxChange.SupportedTypes = new[] { typeof(float) };
            m_itemMaxChange.EnableTypeField = false;
            m_itemMaxChange.ValueChanged += (sender, args) => CommitVisualValues();
            NodeInGui.AddItem(m_itemMaxChange);

            // circular
            m_itemCircular = new NodeCheckboxItem("Wrap value around", false, false);
            m_itemCircular.Checked = LinkToObjBuilder.Circular;
            m_itemCircular.CheckedChanged += (sender, args) => CommitVisualValues();
            NodeInGui.AddItem(m_itemCircular);

            // children count
            var itemLblChildCount = new NodeLabelItem("Children count", false, false);
            NodeInGui.AddItem(itemLblChildCount);
            // Shows the current child count, with a null Children array counted as 0.
            var itemChildCount = new NodeValueItem((LinkToObjBuilder.Children?.Length ?? 0).ToString(), typeof(Int32), false, false);
            itemChildCount.SupportedTypes = new[] { typeof(Int32) };
            itemChildCount.EnableTypeField = false;
            // Count edits go to ItemChildrenCountOnValueChanged rather than CommitVisualValues,
            // because they add or remove items and reshape Children.
            itemChildCount.ValueChanged += ItemChildrenCountOnValueChanged;
            NodeInGui.AddItem(itemChildCount);

            // parameter values
            var itemLblParamValues = new NodeLabelItem("Children", false, false);
            NodeInGui.AddItem(itemLblParamValues);
            CreateOutputConnectors();
        }

        private void CreateOutputConnectors()
        {
            // Clears the list so it is rebuilt to match Children exactly, one item per child.
            m_itemParameterMappings.Clear();
            if (LinkToObjBuilder.Children != null)
            {
                // The offset is recorded before the first threshold item is added, so it points at
                // that item.
                m_childConnectorsOffset = NodeInGui.Items.Count();
                for (int i = 0; i < LinkToObjBuilder.Children.Length; ++i)
                {
                    // Invariant culture keeps a value such as 0.5 written as "0.5" whatever the
                    // locale, matching the invariant float.Parse in CommitVisualValues.
                    var parameterMapping = new NodeValueItem(LinkToObjBuilder.Children[i].Param.ToString(CultureInfo.InvariantCulture), typeof(float), false, true);
                    parameterMapping.SupportedTypes = new[] { typeof(float) };
                    parameterMapping.ValueChanged += (sender, args) => CommitVisualValues();
                    // Tag carries the child index that ConnectChildNode and DisconnectChildNode
                    // read back from the connector's item.
                    parameterMapping.Tag = i;
                    m_itemParameterMappings.Add(parameterMapping);
                    NodeInGui.AddItem(parameterMapping);
                }
            }
        }

        private void ItemChildrenCountOnValueChanged(object sender, AcceptNodeValueChangedEventArgs acceptNodeValueChangedEventArgs)
        {
            // Int32.Parse throws on non-integer text. Counts outside 0..100 cancel the edit and
            // leave items and builder untouched.
            int newCount = Int32.Parse(acceptNodeValueChangedEventArgs.CurrentState.Text);
            if (newCount < 0 || newCount > 100)
            {
                acceptNodeValueChangedEventArgs.Cancel = true;
                return;
            }

            int oldCount = LinkToObjBuilder.Children?.Length ?? 0;
            if (newCount > oldCount)
            {
                // create new outputs
                for (int i = oldCount; newCount > oldCount; ++i, ++oldCount)
                {
                    // New outputs start at "0" and take consecutive tags. Going from 2 to 4
                    // children adds items tagged 2 and 3.
                    var parameterMapping = new NodeValueItem("0", typeof(float), false, true);
                    parameterMapping.SupportedTypes = new[] { typeof(float) };
                    parameterMapping.ValueChanged += (senderObj, args) => CommitVisualValues();
                    parameterMapping.Tag = i;
                    m_itemParameterMappings.Add(parameterMapping);
                    NodeInGui.AddItem(parameterMapping);
                }
            }
            else if (newCount < oldCount)
            {
                // remove existing outputs
                while (newCount < oldCount)
                {
                    // Removes from the end, so going from 4 to 2 drops index 3 and then index 2,
                    // and the remaining tags still equal their list positions.
                    --oldCount;
                    // remove all connections
                    foreach (var connection in NodeInGui.Connections)
                    {
                        // Stops at the first connection leaving this output, so enumeration does
                        // not continue after Disconnect has run.
                        if (connection.From == m_itemParameterMappings[oldCount].Output)
                        {
                            m_guiGraphControl.Disconnect(connection);
                            break;
                        }
                    }
                    NodeInGui.RemoveItem(m_itemParameterMappings[oldCount]);
                    m_itemParameterMappings.RemoveAt(oldCount);
                }
            }

            // The builder array follows the new count. An empty result is stored as null, the same
            // form the null checks elsewhere treat as "no children".
            LinkToObjBuilder.Children = MyArrayUtils.Resize(LinkToObjBuilder.Children, newCount);
            if (LinkToObjBuilder.Children.Length == 0)
            {
                LinkToObjBuilder.Children = null;
            }
        }

        public override void CommitVisualValues()
        {
            base.CommitVisualValues();

            LinkToObjBuilder.ParameterName = m_itemParameterName.Text;
            LinkToObjBuilder.Sensitivity = m_itemSensitivity.Value;
            LinkToObjBuilder.Circular = m_itemCircular.Checked;
            // The value item's parsed value is unboxed as float, the only type the item allows.
            var newMaxChange = (float)m_itemMaxChange.ParsedValue;
            LinkToObjBuilder.MaxChange = newMaxChange != 0.0f ? (float?)newMaxChange : null;
            // Walks the mapping items and indexes Children with the same i, so both must have the
            // same length.
            for (int i = 0; i < m_itemParameterMappings.Count; ++i)
            {
                // Parsed with invariant culture, matching how the text was written.
                LinkToObjBuilder.Children[i].Param = float.Parse(m_itemParameterMappings[i].Text, CultureInfo.InvariantCulture);
            }
        }

        public override string ToString()
        {
            return "<Mix1D>";
        }

        public override void ConnectChildNode(NodeConnector myConnector, MyAnimTreeNodeInteraction node, MyObjectBuilder_AnimationTree rootNode)
        {
            // The connector item's Tag gives the child slot this link fills.
            int outputIndex = (int)myConnector.Item.Tag;
            LinkToObjBuilder.Children[outputIndex].Node = node.LinkToObjBuilder;
            // A node that gains a parent is no longer an orphan. An Orphans array left empty is
            // stored as null.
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
            // Clearing the slot leaves the child without a parent here, so it is added to Orphans
            // unless it is already listed.
            LinkToObjBuilder.Children[outputIndex].Node = null;
            if (rootNode.Orphans == null || !rootNode.Orphans.Contains(node.LinkToObjBuilder))
            {
                rootNode.Orphans = MyArrayUtils.AddElement(rootNode.Orphans, node.LinkToObjBuilder);
            }
        }
    }
}
