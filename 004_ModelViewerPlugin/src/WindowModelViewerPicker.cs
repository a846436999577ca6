/*
 * Shows a filterable tree of .mwm model files found under the root folders stored in the plugin
 * settings, and loads a model on double-click. CreateNodeCache scans the disk into a NodeCache
 * tree, and RefreshNodes rebuilds the tree view from that cache, filtered by the quick-search
 * words. Search edits and root changes do not rebuild at once: they reset a countdown that a 100
 * ms timer decrements, so the view is rebuilt about 300 ms after the latest change. Init supplies
 * the plugin whose settings and LoadModel the handlers use, so it must run before any button or
 * tree event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace ModelViewerPlugin
{
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Telerik.WinControls.UI;

    public class WindowModelViewerPicker : System.Windows.Forms.Form
    {
        /// <summary>
        /// Buffer that SHGetFileInfo fills; every FolderIcon call reuses this one field.
        /// </summary>
        ShFileInfo m_shinfo;

        /// <summary>
        /// Managed layout of the shell's SHFILEINFO. Marshal.SizeOf of it is passed as the buffer
        /// size, so the fixed string lengths must stay as declared.
        /// </summary>
        private struct ShFileInfo
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// SHGetFileInfo flags that together request a handle to the small icon.
        /// </summary>
        private const int SHGFI_ICON = 0x000000100;
        private const int SHGFI_SMALLICON = 0x000000001;

        private ModelViewerPlugin m_tool;

        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr handle);

        [DllImport("Shell32.dll", EntryPoint = "SHGetFileInfo", SetLastError = false)]
        private static extern IntPtr SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            ref ShFileInfo psfi,
            int cbFileInfo,
            uint uFlags
        );

        /// <summary>
        /// In-memory snapshot of the folder tree. Directory nodes own a child dictionary keyed by
        /// name, and file nodes have none. The root is a nameless directory whose children are the
        /// configured root folders, keyed by full path.
        /// </summary>
        private class NodeCache
        {
            private readonly string m_name;
            private readonly string m_nameLowercase;
            private readonly string m_path;
            private readonly Dictionary<string, NodeCache> m_children;
            private readonly bool m_isDirectory;
            private readonly Image m_nodeIcon;

            public Dictionary<string, NodeCache> Children
            {
                get { return m_children; }
            }

            public bool IsDirectory
            {
                get { return m_isDirectory; }
            }

            public Image NodeIcon
            {
                get
                {
                    return m_nodeIcon;
                }
            }

            public string Name
            {
                get { return m_name; }
            }

            public string NameLowercase
            {
                get { return m_nameLowercase; }
            }

            public string Path
            {
                get { return m_path; }
            }

            public NodeCache(string name, string path, bool isDirectory, Image nodeIcon)
            {
                m_name = name;
                // Cached so the search filter does not lowercase every file name on each rebuild.
                // It is null for the root.
                m_nameLowercase = m_name?.ToLower();
                m_path = path;
                m_isDirectory = isDirectory;
                // File nodes get null Children, so calling AddDirectory, AddFile or Clear on one
                // throws NullReferenceException.
                m_children = isDirectory ? new Dictionary<string, NodeCache>() : null;
                m_nodeIcon = nodeIcon;
            }

            public NodeCache AddDirectory(string nodeName, string dirPath, Image nodeIcon = null)
            {
                // An existing name returns the existing node unchanged, with its first path and
                // icon kept. A root folder listed twice in the settings therefore collapses into
                // one node, and a rescan merges into it.
                if (!m_children.ContainsKey(nodeName))
                {
                    m_children.Add(nodeName, new NodeCache(nodeName, dirPath, true, nodeIcon));
                }
                return m_children[nodeName];
            }

            public NodeCache AddFile(string nodeName, string filePath, Image nodeIcon = null)
            {
                if (!m_children.ContainsKey(nodeName))
                {
                    m_children.Add(nodeName, new NodeCache(nodeName, filePath, false, nodeIcon));
                }
                return m_children[nodeName];
            }

            public void Clear()
            {
                m_children.Clear();
            }

            public override string ToString()
            {
                return Name + " (" + Path + ")";
            }
        }

        /// <summary>
        /// Restarts the delay, so RefreshLoop rebuilds the view on the third timer tick after the
        /// latest call.
        /// </summary>
        private void TriggerTreeRefresh()
        {
            m_treeNeedsCountdown = m_treeNeedsCountdownMax;
        }

        /// <summary>
        /// Starts at the maximum, so one rebuild happens about 300 ms after construction even
        /// without a change.
        /// </summary>
        private int m_treeNeedsCountdown = m_treeNeedsCountdownMax;
        private const int m_treeNeedsCountdownMax = 3;

        private readonly Timer m_timer = new Timer();

        /// <summary>
        /// Never replaced, only cleared and refilled.
        /// </summary>
        private readonly NodeCache m_nodeCache = new NodeCache(null, null, true, null);

        public WindowModelViewerPicker()
        {
            InitializeComponent();

            // 100 ms ticks times a countdown of 3 give the roughly 300 ms delay. The Windows Forms
            // timer ticks on the UI thread, so RefreshLoop may touch controls directly.
            m_timer.Interval = 100;
            m_timer.Enabled = true;
            m_timer.Tick += (e, s) => RefreshLoop();
        }

        public void Init(ModelViewerPlugin tool)
        {
            m_tool = tool;
            // Scans first, then schedules the rebuild, so the view reflects the new cache.
            CreateNodeCache();
            TriggerTreeRefresh();
        }

        private void RefreshNodes()
        {   
            radTreeViewFiles.BeginUpdate();
            radTreeViewFiles.Nodes.Clear();
            // The text is lowercased and split on spaces: "door  Large " gives "door" and "large".
            // An empty or all-space box gives no terms and passes null, which shows every file.
            string[] searchTerms = edtQuickSearch.Text.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            AddNodes(m_nodeCache, radTreeViewFiles.Nodes, searchTerms.Length > 0 ? searchTerms : null);
            radTreeViewFiles.EndUpdate();
        }

        /// <summary>
        /// Creates nodes for the filtered elements.
        /// </summary>
        /// <param name="nodeCache">Current NodeCache object.</param>
        /// <param name="guiNodeCollection">Parent RadTreeNodeCollection</param>
        /// <param name="search">The search terms (if any)</param>
        private int AddNodes(NodeCache nodeCache, RadTreeNodeCollection guiNodeCollection, string[] search)
        {
            // Returns how many files were added anywhere below guiNodeCollection, counting nested
            // folders.
            int result = 0;

            foreach (NodeCache nodeParam in nodeCache.Children.Values)
            {
                if (nodeParam.IsDirectory)
                {
                    // Built and filled before being attached, and dropped when no file in its
                    // subtree matched, so folders without hits never show. Tag holds the folder
                    // path; for a root this is the same string stored in PickerRootFolders, which
                    // the remove button checks.
                    RadTreeNode node = new RadTreeNode(nodeParam.Name) {Name = nodeParam.Name, Tag = nodeParam.Path, Image = nodeParam.NodeIcon};
                    int cnt = AddNodes(nodeParam, node.Nodes, search);
                    result += cnt;
                    if (cnt > 0)
                    {
                        guiNodeCollection.Add(node);
                    }
                }
                else
                {
                    // Terms are combined with OR: a file shows if its lowercase name contains any
                    // term. For example, terms "door" and "glass" match both "Door_Small.mwm" and
                    // "Glass.mwm".
                    bool matches = search == null;
                    if (search != null)
                    {
                        foreach (string searchPart in search)
                        {
                            if (nodeParam.NameLowercase.Contains(searchPart))
                            {
                                matches = true;
                                break;
                            }
                        }
                    }

                    if (matches)
                    {
                        result++;
                        // The full file path goes in Tag, and the double-click handler loads from
                        // it.
                        RadTreeNode node = new RadTreeNode(nodeParam.Name) {Tag = nodeParam.Path};
                        guiNodeCollection.Add(node);
                    }
                }
            }

            return result;
        }


        private void CreateNodeCache()
        {
            m_nodeCache.Clear();
            List<string> invalid = new List<string>();

            // Root folders that no longer exist are collected here and removed from the settings
            // after the loop, so the list is not changed while it is enumerated. They are dropped
            // from the settings, not just skipped.
            foreach (string path in m_tool.ModelViewerSettings.PluginSettings.PickerRootFolders)
            {
                if (Directory.Exists(path))
                {
                    Image smallfolder = FolderIcon(path);
                    // Roots are keyed by their full path, while subfolders below are keyed by name
                    // alone.
                    CreateNodeCache(path, m_nodeCache.AddDirectory(path, path, smallfolder));
                }
                else
                {
                    invalid.Add(path);
                }
            }
            foreach (string invalidPath in invalid)
            {
                m_tool.ModelViewerSettings.PluginSettings.PickerRootFolders.Remove(invalidPath);
            }
        }

        /// <summary>
        /// The shell's small icon of the folder; without the Windows shell (the calls throw) a plain icon.
        /// </summary>
        private Image FolderIcon(string path)
        {
            try
            {
                // The shell returns a new icon handle in m_shinfo.hIcon. ToBitmap makes a separate
                // bitmap, so the handle can be destroyed right after.
                SHGetFileInfo(path, 0, ref m_shinfo, Marshal.SizeOf(m_shinfo),
                    SHGFI_ICON | SHGFI_SMALLICON);

                Image smallfolder = Icon.FromHandle(m_shinfo.hIcon).ToBitmap();
                DestroyIcon(m_shinfo.hIcon);
                return smallfolder;
            }
            catch (Exception)
            {
                return SystemIcons.Application.ToBitmap();
            }
        }

        /// <summary>
        /// Recurses into non-hidden subfolders first, then adds non-hidden .mwm files, with the
        /// extension matched case-insensitively. If a folder can't be read (access denied or an I/O
        /// error), its own scan stops there, keeping whatever was already added. Because each
        /// recursion has its own catch, the parent's scan continues.
        /// </summary>
        private void CreateNodeCache(string path, NodeCache currentNodeCache)
        {
            if (Directory.Exists(path))
            {
                try
                {
                    foreach (string dir in Directory.GetDirectories(path))
                    {
                        // Bitwise test of the Hidden attribute flag.
                        if ((new DirectoryInfo(dir).Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            Image smallfolder = FolderIcon(dir);
                            CreateNodeCache(dir, currentNodeCache.AddDirectory(Path.GetFileName(dir), dir, smallfolder));
                        }
                    }
                    foreach (string file in Directory.GetFiles(path).Where(x => x.EndsWith(".mwm", StringComparison.OrdinalIgnoreCase)))
                    {
                        if ((new FileInfo(file).Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            currentNodeCache.AddFile(Path.GetFileName(file), file);
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                { }
                catch (IOException)
                { }
            }
        }

        private void commandBarTextBox1_TextChanged(object sender, EventArgs e)
        {
            TriggerTreeRefresh();
        }

        private void RefreshLoop()
        {
            // Called on every tick, but only the tick that takes the countdown from 1 to 0
            // rebuilds. At 0, later ticks do nothing until TriggerTreeRefresh resets it.
            if (m_treeNeedsCountdown > 0)
            {
                m_treeNeedsCountdown--;
                if (m_treeNeedsCountdown <= 0)
                {
                    RefreshNodes();
                    // With a search active, every remaining node is expanded so the matching files
                    // are visible without clicking.
                    if (!string.IsNullOrEmpty(edtQuickSearch.Text))
                    {
                        radTreeViewFiles.ExpandAnimation = ExpandAnimation.Opacity;
                        radTreeViewFiles.ExpandAll();
                    }
                }
            }
        }

        private void commandBarButton1_Click(object sender, EventArgs e)
        {
            // Rescans the disk, so files added or deleted since the last scan appear after the
            // rebuild.
            CreateNodeCache();
            TriggerTreeRefresh();
        }

        private void selectRootButton_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                // Added without a duplicate check; CreateNodeCache merges a repeated path into the
                // existing root node.
                m_tool.ModelViewerSettings.PluginSettings.PickerRootFolders.Add(fbd.SelectedPath);
                CreateNodeCache();
                TriggerTreeRefresh();
            }
        }

        #region Event handling

        private void radTreeView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            RadTreeNode node = radTreeViewFiles.GetNodeAt(e.Location);
            // Folder nodes also carry a path in Tag, so File.Exists lets only file nodes through
            // to LoadModel.
            if(node != null && node.Tag != null && File.Exists(node.Tag as string))
            {
                m_tool.LoadModel(node.Tag as string);
            }
            
        }

        private void radTreeView1_SelectedNodeChanged(object sender, RadTreeViewEventArgs e)
        {
            RadTreeNode node = e.Node;
            if (node == null || node.Tag == null)
            {
                return;
            }

            // Enabled only when the selected node's Tag matches a configured root path, which is
            // true only of top-level folder nodes.
            removeRootButton.Enabled = m_tool.ModelViewerSettings.PluginSettings.PickerRootFolders.Contains(node.Tag);
        }
        private void removeRootButton_Click(object sender, EventArgs e)
        {
            if (radTreeViewFiles.SelectedNode != null && radTreeViewFiles.SelectedNode.Tag != null && m_tool.ModelViewerSettings.PluginSettings.PickerRootFolders.Contains(radTreeViewFiles.SelectedNode.Tag))
            {
                m_tool.ModelViewerSettings.PluginSettings.PickerRootFolders.Remove((string) radTreeViewFiles.SelectedNode.Tag);
                // Removed by node Text, which for a root equals its full-path key in the cache, so
                // the cache and the view stay in step without a rescan.
                m_nodeCache.Children.Remove(radTreeViewFiles.SelectedNode.Text);
                radTreeViewFiles.SelectedNode.Remove();
                // With no roots left, there is nothing to remove.
                if (m_tool.ModelViewerSettings.PluginSettings.PickerRootFolders.Count == 0)
                {
                    removeRootButton.Enabled = false;
                }
            }
        }
        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private Telerik.WinControls.UI.RadTreeView radTreeViewFiles;
        private Telerik.WinControls.UI.RadCommandBar radCommandBar1;
        private Telerik.WinControls.UI.CommandBarRowElement commandBarRowElement1;
        private Telerik.WinControls.UI.CommandBarStripElement commandBarStripElement1;
        private Telerik.WinControls.UI.CommandBarTextBox edtQuickSearch;
        private Telerik.WinControls.UI.CommandBarButton commandBarButton1;
        private Telerik.WinControls.UI.CommandBarButton selectRootButton;
        private Telerik.WinControls.UI.CommandBarButton removeRootButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The four sample nodes set up here are cleared by the first RefreshNodes.
        /// </summary>
        private void InitializeComponent()
        {
            Telerik.WinControls.UI.RadTreeNode radTreeNode1 = new Telerik.WinControls.UI.RadTreeNode();
            Telerik.WinControls.UI.RadTreeNode radTreeNode2 = new Telerik.WinControls.UI.RadTreeNode();
            Telerik.WinControls.UI.RadTreeNode radTreeNode3 = new Telerik.WinControls.UI.RadTreeNode();
            Telerik.WinControls.UI.RadTreeNode radTreeNode4 = new Telerik.WinControls.UI.RadTreeNode();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WindowModelViewerPicker));
            this.radTreeViewFiles = new Telerik.WinControls.UI.RadTreeView();
            this.radCommandBar1 = new Telerik.WinControls.UI.RadCommandBar();
            this.commandBarRowElement1 = new Telerik.WinControls.UI.CommandBarRowElement();
            this.commandBarStripElement1 = new Telerik.WinControls.UI.CommandBarStripElement();
            this.edtQuickSearch = new Telerik.WinControls.UI.CommandBarTextBox();
            this.commandBarButton1 = new Telerik.WinControls.UI.CommandBarButton();
            this.selectRootButton = new Telerik.WinControls.UI.CommandBarButton();
            this.removeRootButton = new Telerik.WinControls.UI.CommandBarButton();
            ((System.ComponentModel.ISupportInitialize)(this.radTreeViewFiles)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radCommandBar1)).BeginInit();
            this.SuspendLayout();

            this.radTreeViewFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.radTreeViewFiles.BackColor = System.Drawing.SystemColors.Control;
            this.radTreeViewFiles.Cursor = System.Windows.Forms.Cursors.Default;
            this.radTreeViewFiles.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            this.radTreeViewFiles.ForeColor = System.Drawing.Color.Black;
            this.radTreeViewFiles.Location = new System.Drawing.Point(0, 32);
            this.radTreeViewFiles.Name = "radTreeView1";
            radTreeNode1.Expanded = true;
            radTreeNode1.Name = "Node1";
            radTreeNode2.Name = "Node2";
            radTreeNode2.Text = "Node2";
            radTreeNode3.Name = "Node3";
            radTreeNode3.Text = "Node3";
            radTreeNode4.Name = "Node4";
            radTreeNode4.Text = "Node4";
            radTreeNode1.Nodes.AddRange(new Telerik.WinControls.UI.RadTreeNode[] {
            radTreeNode2,
            radTreeNode3,
            radTreeNode4});
            radTreeNode1.Text = "Node1";
            this.radTreeViewFiles.Nodes.AddRange(new Telerik.WinControls.UI.RadTreeNode[] {
            radTreeNode1});
            this.radTreeViewFiles.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.radTreeViewFiles.RootElement.AccessibleDescription = null;
            this.radTreeViewFiles.RootElement.AccessibleName = null;
            this.radTreeViewFiles.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 32, 150, 250);
            this.radTreeViewFiles.Size = new System.Drawing.Size(654, 570);
            this.radTreeViewFiles.SpacingBetweenNodes = -1;
            this.radTreeViewFiles.TabIndex = 0;
            this.radTreeViewFiles.Text = "radTreeView1";
            this.radTreeViewFiles.SelectedNodeChanged += new Telerik.WinControls.UI.RadTreeView.RadTreeViewEventHandler(this.radTreeView1_SelectedNodeChanged);
            this.radTreeViewFiles.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.radTreeView1_MouseDoubleClick);

            this.radCommandBar1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.radCommandBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.radCommandBar1.Location = new System.Drawing.Point(0, 0);
            this.radCommandBar1.Name = "radCommandBar1";
            this.radCommandBar1.RootElement.AccessibleDescription = null;
            this.radCommandBar1.RootElement.AccessibleName = null;
            this.radCommandBar1.RootElement.ControlBounds = new System.Drawing.Rectangle(0, 0, 25, 25);
            this.radCommandBar1.Rows.AddRange(new Telerik.WinControls.UI.CommandBarRowElement[] {
            this.commandBarRowElement1});
            this.radCommandBar1.Size = new System.Drawing.Size(654, 32);
            this.radCommandBar1.TabIndex = 1;
            this.radCommandBar1.Text = "radCommandBar1";

            this.commandBarRowElement1.MinSize = new System.Drawing.Size(25, 25);
            this.commandBarRowElement1.Strips.AddRange(new Telerik.WinControls.UI.CommandBarStripElement[] {
            this.commandBarStripElement1});

            this.commandBarStripElement1.DisplayName = "commandBarStripElement1";
            this.commandBarStripElement1.DrawFill = true;
            this.commandBarStripElement1.EnableDragging = false;
            this.commandBarStripElement1.Grip.AccessibleDescription = null;
            this.commandBarStripElement1.Grip.AccessibleName = null;
            this.commandBarStripElement1.Grip.DisabledTextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.commandBarStripElement1.Grip.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.commandBarStripElement1.Grip.Visibility = Telerik.WinControls.ElementVisibility.Hidden;
            this.commandBarStripElement1.Items.AddRange(new Telerik.WinControls.UI.RadCommandBarBaseItem[] {
            this.edtQuickSearch,
            this.commandBarButton1,
            this.selectRootButton,
            this.removeRootButton});
            this.commandBarStripElement1.MinSize = new System.Drawing.Size(2, 2);
            this.commandBarStripElement1.Name = "commandBarStripElement1";
            this.commandBarStripElement1.OverflowButton.AccessibleDescription = null;
            this.commandBarStripElement1.OverflowButton.AccessibleName = null;
            this.commandBarStripElement1.OverflowButton.CanFocus = false;
            this.commandBarStripElement1.OverflowButton.DisabledTextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.commandBarStripElement1.OverflowButton.DrawBorder = false;
            this.commandBarStripElement1.OverflowButton.DrawFill = false;
            this.commandBarStripElement1.OverflowButton.Image = null;
            this.commandBarStripElement1.OverflowButton.MinSize = new System.Drawing.Size(1, 1);
            this.commandBarStripElement1.OverflowButton.ShouldPaint = false;
            this.commandBarStripElement1.OverflowButton.StretchHorizontally = false;
            this.commandBarStripElement1.OverflowButton.StretchVertically = false;
            this.commandBarStripElement1.OverflowButton.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.commandBarStripElement1.OverflowButton.Visibility = Telerik.WinControls.ElementVisibility.Hidden;
            this.commandBarStripElement1.StretchHorizontally = true;

            this.edtQuickSearch.AccessibleDescription = "edtQuickSearch";
            this.edtQuickSearch.AccessibleName = "edtQuickSearch";
            this.edtQuickSearch.AutoSizeMode = Telerik.WinControls.RadAutoSizeMode.WrapAroundChildren;
            this.edtQuickSearch.DisplayName = "commandBarTextBox1";
            this.edtQuickSearch.Name = "commandBarTextBox1";
            this.edtQuickSearch.NullText = "Quick search";
            this.edtQuickSearch.StretchHorizontally = true;
            this.edtQuickSearch.StretchVertically = true;
            this.edtQuickSearch.Text = "";
            this.edtQuickSearch.TextChanged += new System.EventHandler(this.commandBarTextBox1_TextChanged);

            this.commandBarButton1.AccessibleDescription = "commandBarButton1";
            this.commandBarButton1.AccessibleName = "commandBarButton1";
            this.commandBarButton1.AutoSize = true;
            this.commandBarButton1.DisplayName = "commandBarButton1";
            this.commandBarButton1.Image = ((System.Drawing.Image)(resources.GetObject("commandBarButton1.Image")));
            this.commandBarButton1.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.commandBarButton1.Name = "commandBarButton1";
            this.commandBarButton1.Text = "commandBarButton1";
            this.commandBarButton1.ToolTipText = "Refresh tree";
            this.commandBarButton1.Click += new System.EventHandler(this.commandBarButton1_Click);

            this.selectRootButton.AccessibleDescription = "...";
            this.selectRootButton.AccessibleName = "...";
            this.selectRootButton.DisplayName = "commandBarButton2";
            this.selectRootButton.DrawText = true;
            this.selectRootButton.EnableImageTransparency = true;
            this.selectRootButton.FitToSizeMode = Telerik.WinControls.RadFitToSizeMode.FitToParentBounds;
            this.selectRootButton.Image = ((System.Drawing.Image)(resources.GetObject("selectRootButton.Image")));
            this.selectRootButton.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.selectRootButton.Name = "selectRootButton";
            this.selectRootButton.StretchHorizontally = false;
            this.selectRootButton.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
            this.selectRootButton.ToolTipText = "Add root folder from the tree";
            this.selectRootButton.Click += new System.EventHandler(this.selectRootButton_Click);

            this.removeRootButton.AccessibleDescription = "removeRootButton";
            this.removeRootButton.AccessibleName = "removeRootButton";
            this.removeRootButton.AutoSize = true;
            this.removeRootButton.DisplayName = "removeRootButton";
            this.removeRootButton.Enabled = false;
            this.removeRootButton.FitToSizeMode = Telerik.WinControls.RadFitToSizeMode.FitToParentBounds;
            this.removeRootButton.Image = ((System.Drawing.Image)(resources.GetObject("removeRootButton.Image")));
            this.removeRootButton.ImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.removeRootButton.Name = "removeRootButton";
            this.removeRootButton.Text = "removeRootButton";
            this.removeRootButton.ToolTipText = "Remove root folder from the tree";
            this.removeRootButton.Click += new System.EventHandler(this.removeRootButton_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(654, 602);
            this.Controls.Add(this.radCommandBar1);
            this.Controls.Add(this.radTreeViewFiles);
            this.Name = "WindowModelViewerPicker";
            this.Text = "ModelViewerPicker";
            ((System.ComponentModel.ISupportInitialize)(this.radTreeViewFiles)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radCommandBar1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
