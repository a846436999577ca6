/*
 * Implements a comment box node: a transparent background node that holds an editable text box and
 * a resize thumb, with no connectors. Text edits go straight into the builder through the
 * TextChanged handler, while the thumb's size is written back only when CommitVisuals runs.
 */
using System.Drawing;
using Graph;
using Graph.Items;
using VRage.Game;
using VRage.Game.ObjectBuilders.VisualScripting;
using static System.String;
using VisualScriptingPlugin.Utils;

namespace VisualScriptingPlugin.Nodes
{
    public class MyScriptNodeCommentInteraction : MyScriptNodeInteraction
    {
        private NodeTextBoxItem m_commentTextBox;
        private NodeCommentThumbItem m_thumb;

        public MyObjectBuilder_CommentScriptNode ObjectBuilder { get { return (MyObjectBuilder_CommentScriptNode) m_objectBuilder; } }
        public override bool IsSequentialyDependent
        {
            get { return false; }
        }

        public MyScriptNodeCommentInteraction(MyObjectBuilder_ScriptNode ob) : base(ob)
        {
        }

        public override void CommitVisuals()
        {
            // The thumb is null until InitVisuals runs; before that, the stored size is left as it
            // is.
            if (m_thumb != null)
            {
                ObjectBuilder.CommentSize.X = m_thumb.FakeSize.Width;
                ObjectBuilder.CommentSize.Y = m_thumb.FakeSize.Height;
            }

            base.CommitVisuals();
        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);
            // The node is taken out of the container here and added back only after
            // IsBackgroundNode and the brushes are set.
            VisualScriptingTools.ForceRemove(Node, Container);
               
               

            Node.Tag = this;
            Node.ShowTitle = false;
            Node.IsBackgroundNode = true;
            Node.BackgroundBrush = new SolidBrush(Color.Transparent);
            // An alpha of 20 out of 255 gives a faint light tint for focus and hover.
            Node.FocusBrush = new SolidBrush(Color.FromArgb(20, 235, 235, 235));
            Node.HoverBrush = new SolidBrush(Color.FromArgb(20, 235, 235, 235));

            Container.AddNode(Node);
            m_commentTextBox = new NodeTextBoxItem(ObjectBuilder.CommentText);
            // Each edit overwrites the stored text at once, without waiting for CommitVisuals.
            m_commentTextBox.TextChanged += (sender, args) =>
            {
                ObjectBuilder.CommentText = args.Text;
            };

            Node.AddItem(m_commentTextBox);
            // The thumb starts at the stored size, and CommitVisuals reads FakeSize back into the
            // builder.
            Node.AddItem(m_thumb = new NodeCommentThumbItem() { FakeSize = new SizeF(ObjectBuilder.CommentSize.X, ObjectBuilder.CommentSize.Y)});
        }

        public override void RecreateConnections()
        {
            // A comment has no connectors, so there is nothing to rebuild.
            return;
        }
    }
}
