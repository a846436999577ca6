/*
 * Copies a selection from an animation tree to the clipboard as XML text and pastes such text into
 * a tree. Paste first shifts every editor position of the pasted tree so its top-left corner lands
 * 10 units right of and below the target's top-left corner. It then merges the pasted tree into
 * the target. The top-left and move helpers take the same path: the root's own position, then each
 * child subtree, then each orphan subtree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using VRage.Game.ObjectBuilders;
using VRage.ObjectBuilders;
using VRageMath;

namespace AnimationControllerPlugin.Utils
{
    class MyAnimationTreeClipboard
    {
        /// <summary>
        /// The selection becomes the hash set mask for DeepCopyWithMask, and that call's result,
        /// not rootNode, is what gets serialised. A null selection makes the HashSet constructor
        /// throw ArgumentNullException.
        /// </summary>
        public static void Copy(MyObjectBuilder_AnimationTree rootNode, MyObjectBuilder_AnimationTreeNode[] selectedNodes)
        {
            HashSet<MyObjectBuilder_AnimationTreeNode> selectedNodesHashSet = new HashSet<MyObjectBuilder_AnimationTreeNode>(selectedNodes);
            MyObjectBuilder_AnimationTree tempOb = (MyObjectBuilder_AnimationTree)rootNode.DeepCopyWithMask(selectedNodesHashSet);

            string xmlString;
            using (MemoryStream stream = new MemoryStream())
            {
                MyObjectBuilderSerializer.SerializeXML(stream, tempOb, MyObjectBuilderSerializer.XmlCompression.None);

                xmlString = Encoding.Default.GetString(stream.ToArray());
            }

            Clipboard.SetText(xmlString);
        }

        /// <summary>
        /// Returns with no change for a null root or for clipboard text that does not deserialise
        /// as an animation tree.
        /// </summary>
        public static void Paste(MyObjectBuilder_AnimationTree rootNode)
        {
            if (rootNode == null)
                return;

            string text = Clipboard.GetText();

            byte[] bytes = Encoding.Default.GetBytes(text);
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                if (!MyObjectBuilderSerializer.DeserializeXML(stream, out MyObjectBuilder_AnimationTree pasteOb))
                {
                    return;
                }

                //place the pasted object into corner of current one
                GetTopLeft_Root(rootNode, out int minx, out int miny);
                GetTopLeft_Root(pasteOb, out int pastex, out int pastey);
                // Example: with the target's top-left at (100, 50) and the pasted top-left at
                // (300, 20), the offset is (100 - 300 + 10, 50 - 20 + 10) = (-190, 40). That moves
                // the pasted corner to (110, 60).
                int targetPosx = minx - pastex + 10;
                int targetPosy = miny - pastey + 10;
                MoveTopLeft_Root(pasteOb, targetPosx, targetPosy);

                //merge two trees
                List<MyObjectBuilder_AnimationTreeNode> orphans = new List<MyObjectBuilder_AnimationTreeNode>();
                if (rootNode.Orphans != null)
                    orphans.AddRange(rootNode.Orphans);
                if (pasteOb.Orphans != null)
                    orphans.AddRange(pasteOb.Orphans);
                // A tree has one child slot. If the target's slot is taken, the pasted child joins
                // the orphans. Orphans are only replaced when the list is non-empty, so a target
                // with none keeps null.
                if (rootNode.Child != null && pasteOb.Child != null)
                    orphans.Add(pasteOb.Child);

                if (orphans.Count > 0)
                    rootNode.Orphans = orphans.ToArray();              

                // When the target has no child, the pasted child fills the slot instead of
                // becoming an orphan.
                if (rootNode.Child == null && pasteOb.Child != null)
				{
                    rootNode.Child = pasteOb.Child;
				}
            }
        }

        /// <summary>
        /// The corner starts at the root's position, or at (0, 0) when the root has none. In that
        /// case a tree whose nodes all sit at positive coordinates still reports (0, 0).
        /// </summary>
        static void GetTopLeft_Root(MyObjectBuilder_AnimationTree node, out int minx, out int miny)
        {
            if (node.EdPos != null)
            {
                minx = node.EdPos.Value.X;
                miny = node.EdPos.Value.Y;
            }
            else
            {
                minx = 0; miny = 0;
            }

            var nodes = node.GetChildren();
            if (nodes != null)
            {
                foreach (var child in nodes)
                {
                    GetTopLeft(child, ref minx, ref miny);
                }
            }

            if (node.Orphans != null)
            {
                foreach (var orphan in node.Orphans)
                {
                    GetTopLeft(orphan, ref minx, ref miny);
                }
            }
        }

        /// <summary>
        /// Nodes without a position leave the minimum unchanged, but their children are still
        /// visited.
        /// </summary>
        static void GetTopLeft(MyObjectBuilder_AnimationTreeNode node, ref int minx, ref int miny)
        {
            if (node.EdPos != null)
            {
                minx = Math.Min(minx, node.EdPos.Value.X);
                miny = Math.Min(miny, node.EdPos.Value.Y);
            }

            var nodes = node.GetChildren();
            if (nodes != null)
            {
                foreach (var child in nodes)
                {
                    GetTopLeft(child, ref minx, ref miny);
                }
            }
        }

        /// <summary>
        /// Adds the same delta to every positioned node. Nodes without a position stay
        /// unpositioned.
        /// </summary>
        static void MoveTopLeft_Root(MyObjectBuilder_AnimationTree node, int deltaX, int deltaY)
        {
            if (node.EdPos != null)
            {
                node.EdPos = new Vector2I(node.EdPos.Value.X + deltaX, node.EdPos.Value.Y + deltaY);
            }

            var nodes = node.GetChildren();
            if (nodes != null)
            {
                foreach (var child in nodes)
                {
                    MoveTopLeft(child, deltaX, deltaY);
                }
            }

            if (node.Orphans != null)
            {
                foreach (var orphan in node.Orphans)
                {
                    MoveTopLeft(orphan, deltaX, deltaY);
                }
            }
        }

        static void MoveTopLeft(MyObjectBuilder_AnimationTreeNode node, int deltaX, int deltaY)
        {
            if (node.EdPos != null)
            {
                node.EdPos = new Vector2I(node.EdPos.Value.X + deltaX, node.EdPos.Value.Y + deltaY);
            }

            var nodes = node.GetChildren();
            if (nodes != null)
            {
                foreach (var child in nodes)
                {
                    MoveTopLeft(child, deltaX, deltaY);
                }
            }
        }
    }
}
