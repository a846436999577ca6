/*
 * Edits a track node: a model file path relative to the content path, a clip chosen from the
 * animations found in that model, loop, speed, synchronize-with-layer, and a label that shows clip
 * and bone keyframe details on double click. Picking a file goes through OnChangingPathToModel,
 * which fixes the content path on first use, rejects files outside it and refills the clip list.
 * Other edits call CommitVisualValues, which writes every field back to the builder. There are no
 * output connectors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using AnimationControllerPlugin.Utils;
using Graph;
using Graph.Items;
using VRage.Game;
using VRage.Game.ObjectBuilders;
using VRageRender.Animations;

namespace AnimationControllerPlugin.DataInteraction
{
    public class MyAnimTreeNodeTrackInteraction : MyAnimTreeNodeInteraction
    {
        private new MyObjectBuilder_AnimationTreeNodeTrack LinkToObjBuilder
        {
            get { return (MyObjectBuilder_AnimationTreeNodeTrack) base.LinkToObjBuilder; }
        }

        public override int InputConnectorOffset
        {
            get { return 0; }
        }

        private NodeSelectFileItem m_itemPathToModel;
        private NodeDropDownItem m_itemClipName;
        private NodeCheckboxItem m_itemLoop;
        private NodeNumericSliderItem m_itemSpeed;
        private NodeTextBoxItem m_itemSyncWithLayer;
        private NodeLabelItem m_itemInfo;

        public MyAnimTreeNodeTrackInteraction(MyObjectBuilder_AnimationTreeNodeTrack linkToObjBuilder, GraphControl graphControl) : base(linkToObjBuilder, "Track", graphControl)
        {
            // path to MWM
            var itemLblPathToModel = new NodeLabelItem("Path to MWM", true, false);
            NodeInGui.AddItem(itemLblPathToModel);
            
            m_itemPathToModel = new NodeSelectFileItem(LinkToObjBuilder.PathToModel, false, false);
            m_itemPathToModel.DialogFilter = "MWM Files (.mwm)|*.mwm|All Files (*.*)|*.*";
            // An initial dialog directory is set only once a content path is known. An existing
            // model path is resolved against that content path, and its folder is used.
            if (MyPathUtils.CurrentContentPath != null)
            {
                if (LinkToObjBuilder.PathToModel != null)
                {
                    m_itemPathToModel.DialogInitialDirectory = Path.GetDirectoryName(Path.Combine(MyPathUtils.CurrentContentPath, LinkToObjBuilder.PathToModel));
                }
                else
                {
                    m_itemPathToModel.DialogInitialDirectory = MyPathUtils.CurrentContentPath;
                }
            }
            // Filename changes are routed through a handler that can rewrite or cancel them before
            // they are accepted.
            m_itemPathToModel.FilenameChanged += OnChangingPathToModel;
            NodeInGui.AddItem(m_itemPathToModel);

            // animation name
            var itemLblAnimationName = new NodeLabelItem("Track name", false, false);
            NodeInGui.AddItem(itemLblAnimationName);

            // Starts empty with no selection and is filled on the next call.
            m_itemClipName = new NodeDropDownItem(null, -1, false, false);
            // Filled before SelectionChanged is attached, so the initial selection does not
            // commit.
            FillAnimationNamesCombo();
            m_itemClipName.SelectionChanged += (sender, args) => CommitVisualValues();
            NodeInGui.AddItem(m_itemClipName);

            // loop
            m_itemLoop = new NodeCheckboxItem("Loop", false, false);
            // Set before CheckedChanged is attached, so loading does not commit.
            m_itemLoop.Checked = LinkToObjBuilder.Loop;
            m_itemLoop.ShowYesNo = true;
            m_itemLoop.CheckedChanged += (sender, args) => CommitVisualValues();
            NodeInGui.AddItem(m_itemLoop);

            // speed
            m_itemSpeed = new NodeNumericSliderItem("Speed", 200.0f, 25.0f, -5, 5, 1, false, false);
            m_itemSpeed.ValueStep = 0.01f;
            // Loaded before the ValueChanged handler is attached, so filling the slider does not
            // commit.
            m_itemSpeed.Value = (float)LinkToObjBuilder.Speed;
            m_itemSpeed.ValueChanged += (sender, args) => CommitVisualValues();
            NodeInGui.AddItem(m_itemSpeed);

            // synchronize with layer
            var itemLblSyncWithLayer = new NodeLabelItem("Synchronize with layer", false, false);
            NodeInGui.AddItem(itemLblSyncWithLayer);
            // Null is shown as empty. Commit maps empty text back to null.
            m_itemSyncWithLayer = new NodeTextBoxItem(LinkToObjBuilder.SynchronizeWithLayer ?? "", false, false);
            m_itemSyncWithLayer.TextChanged += (sender, args) => CommitVisualValues();
            NodeInGui.AddItem(m_itemSyncWithLayer);

            // mwm info
            m_itemInfo = new NodeLabelItem("...", false, false);
            // The details are built on each double click from the current path and selected clip.
            m_itemInfo.DoubleClicked += (sender, args) => DisplayMwmInfo();
            m_itemInfo.Text = "MWM info - double click";
            NodeInGui.AddItem(m_itemInfo);

            MyUsedMwms.FetchModel(LinkToObjBuilder.PathToModel);
        }

        private void DisplayMwmInfo()
        {
            StringBuilder msg = new StringBuilder();

            msg.Append("MWM Info").AppendLine();
            msg.Append("Path: ").Append(LinkToObjBuilder.PathToModel).AppendLine();

            var model = MyUsedMwms.FetchModel(LinkToObjBuilder.PathToModel);
            // Uses the drop-down's selected index directly as the clip index, so the drop-down
            // must list clips in the model's order. If any check fails, only the path is shown.
            if (model != null && model.Animations != null && model.Animations.Clips != null && m_itemClipName.SelectedIndex >= 0 && m_itemClipName.SelectedIndex < model.Animations.Clips.Count)
            {
                var anim = model.Animations.Clips[m_itemClipName.SelectedIndex];
                msg.Append("Clip index: ").Append(m_itemClipName.SelectedIndex).AppendLine();
                msg.Append("Clip name: ").Append(anim.Name).AppendLine();
                msg.Append("Clip duration: ").Append(anim.Duration).Append("s").AppendLine().AppendLine();

                if (anim.Bones != null && anim.Bones.Count > 0)
                {
                    // Sorting orders bone lines alphabetically, and identical lines collapse into
                    // one.
                    SortedSet<string> sortedLines = new SortedSet<string>();
                    StringBuilder line = new StringBuilder();
                    foreach (var bone in anim.Bones)
                    {
                        // Bones without keyframes get no line.
                        if (bone.Keyframes != null && bone.Keyframes.Count > 0)
                        {
                            line.Clear();
                            line.Append(" ").Append(bone.Name).Append(": ").Append(bone.Keyframes.Count).Append(" keys");
                            sortedLines.Add(line.ToString());
                        }
                    }
                    // Lines are laid out two per row. With three lines the output is: first, tab,
                    // second, newline, third, tab.
                    int columnIndex = 2;
                    foreach (var sorted in sortedLines)
                    {
                        msg.Append(sorted);
                        --columnIndex;
                        if (columnIndex <= 0)
                        {
                            msg.AppendLine();
                            columnIndex = 2;
                        }
                        else
                        {
                            msg.Append("\t");
                        }
                    }
                }
                else
                {
                    // Shown when the clip has no bones at all.
                    msg.Append("No bone keyframes.");
                }
            }

            MessageBox.Show(msg.ToString(), "MWM info", MessageBoxButtons.OK);
        }

        private void OnChangingPathToModel(object sender, AcceptFilenameChangedEventArgs e)
        {
            // The first file chosen while no content path is set determines the content path for
            // all later choices.
            if (MyPathUtils.CurrentContentPath == null)
            {
                MyPathUtils.CurrentContentPath = MyPathUtils.GetContentPath(e.Filename);
            }
            // A null result means the file lies outside the content path.
            var projectRelativePath = MyPathUtils.GetRelativePathFromContent(e.Filename);
            if (projectRelativePath == null)
            {
                MessageBox.Show("MWM file is not inside content path.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Cancelling keeps the previous filename, and the builder is not changed.
                e.Cancel = true;
                return;
            }

            // The next dialog opens in the chosen file's folder.
            m_itemPathToModel.DialogInitialDirectory = Path.GetDirectoryName(e.Filename);
            // The item stores the relative path, so commits write a content-relative path.
            e.Filename = projectRelativePath;
            LinkToObjBuilder.PathToModel = projectRelativePath;
            // Refills clips for the new model and keeps the stored clip name when it still exists
            // there.
            FillAnimationNamesCombo();
        }

        private void FillLayersCombo()
        {
            var animNames = MyUsedMwms.FetchModelAnimations(LinkToObjBuilder.PathToModel);
            m_itemClipName.Items = animNames;
            if (!m_itemClipName.TrySelectValue(LinkToObjBuilder.AnimationName))
            {
                if (m_itemClipName.Items != null && m_itemClipName.Items.Length >= 1)
                {
                    m_itemClipName.SelectedIndex = 0;
                }
            }
        }

        private void FillAnimationNamesCombo()
        {
            var model = MyUsedMwms.FetchModel(LinkToObjBuilder.PathToModel);
            var animNames = MyUsedMwms.FetchModelAnimations(LinkToObjBuilder.PathToModel);
            m_itemClipName.Items = animNames;
            // If the stored name is missing, the first clip is selected. If there are no clips,
            // the selection is left as it is.
            if (!m_itemClipName.TrySelectValue(LinkToObjBuilder.AnimationName))
            {
                if (m_itemClipName.Items != null && m_itemClipName.Items.Length >= 1)
                {
                    m_itemClipName.SelectedIndex = 0;
                }
            }
        }

        public override void CommitVisualValues()
        {
            base.CommitVisualValues();

            // After a file change this is the relative path set by the change handler.
            LinkToObjBuilder.PathToModel = m_itemPathToModel.Filename;
            // With no selection (-1), the animation name is cleared to null.
            if (m_itemClipName.SelectedIndex >= 0)
            {
                LinkToObjBuilder.AnimationName = m_itemClipName.Items[m_itemClipName.SelectedIndex];
            }
            else
            {
                LinkToObjBuilder.AnimationName = null;
            }
            LinkToObjBuilder.Loop = m_itemLoop.Checked;
            LinkToObjBuilder.Speed = m_itemSpeed.Value;
            // Empty layer text is stored as null.
            LinkToObjBuilder.SynchronizeWithLayer = !string.IsNullOrEmpty(m_itemSyncWithLayer.Text) ? m_itemSyncWithLayer.Text : null;
            MyUsedMwms.FetchModel(LinkToObjBuilder.PathToModel);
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
            return "<Track>";
        }
    }
}
