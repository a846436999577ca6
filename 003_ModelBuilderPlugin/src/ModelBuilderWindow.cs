using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace ModelBuilderPlugin
{
    /// <summary>
    /// Folders and scene files under the current session's content path. Checked files are the
    /// session's Files, which StartBuild sends as the selection; checking a folder checks all under it.
    /// </summary>
    public class ModelBuilderWindow : Form
    {
        RadTreeView m_tree = new RadTreeView { Name = "m_tree", Dock = DockStyle.Fill, CheckBoxes = true };
        BuilderSessionSettings m_session;
        bool m_updating;

        public ModelBuilderWindow()
        {
            Controls.Add(m_tree);
            m_tree.AfterCheck += m_tree_AfterCheck;
        }

        /// <summary>
        /// Full path of the selected scene file; null for a folder or no selection.
        /// </summary>
        public string SelectedPath
        {
            get { return m_tree.SelectedNode == null ? null : m_tree.SelectedNode.Tag as string; }
        }

        public void Init(ModelBuilderPlugin plugin)
        {
            m_session = plugin.CurrentBuilderSession;
            m_updating = true;
            m_tree.Nodes.Clear();
            if (!string.IsNullOrEmpty(m_session.ContentPath) && Directory.Exists(m_session.ContentPath))
            {
                AddFolder(m_tree.Nodes, m_session.ContentPath);
                m_tree.ExpandAll();
            }
            m_updating = false;
        }

        /// <summary>
        /// Full paths of all scene files in the tree; they start with the session's content path.
        /// </summary>
        public List<string> getAllFbxNodes()
        {
            return AllNodes(m_tree.Nodes).Select(x => x.Tag as string).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Makes exactly these files the session's selection.
        /// </summary>
        public void SelectFiles(IEnumerable<string> files)
        {
            m_session.Files = files.ToArray();
            m_updating = true;
            foreach (var node in AllNodes(m_tree.Nodes).Where(x => x.Tag != null))
            {
                node.Checked = m_session.Files.Contains((string)node.Tag);
            }
            m_updating = false;
        }

        /// <summary>
        /// Folders without scene files are left out. Returns whether anything was added.
        /// </summary>
        bool AddFolder(RadTreeNodeCollection nodes, string folder)
        {
            bool added = false;
            foreach (var dir in Directory.GetDirectories(folder).OrderBy(x => x))
            {
                var node = new RadTreeNode(Path.GetFileName(dir));
                if (AddFolder(node.Nodes, dir))
                {
                    nodes.Add(node);
                    added = true;
                }
            }
            foreach (var file in Directory.GetFiles(folder).Where(x => Path.GetExtension(x).Equals(".fbx", StringComparison.OrdinalIgnoreCase)).OrderBy(x => x))
            {
                nodes.Add(new RadTreeNode(Path.GetFileName(file)) { Tag = file, Checked = m_session.Files.Contains(file) });
                added = true;
            }
            return added;
        }

        static IEnumerable<RadTreeNode> AllNodes(IEnumerable<RadTreeNode> nodes)
        {
            foreach (var node in nodes)
            {
                yield return node;
                foreach (var child in AllNodes(node.Nodes))
                    yield return child;
            }
        }

        void m_tree_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (m_updating)
                return;
            var node = (RadTreeNode)e.Node;
            var path = node.Tag as string;
            if (path == null)
            {
                foreach (var child in node.Nodes)
                    child.Checked = node.Checked;
                return;
            }
            var files = m_session.Files.Where(x => x != path);
            m_session.Files = (node.Checked ? files.Concat(new[] { path }) : files).ToArray();
        }
    }
}
