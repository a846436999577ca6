/*
 * A borderless popup form lets the user pick a visual scripting method and hands the choice back
 * through the MethodInfo property and the Picked event. Each time it is activated, it fetches
 * methods from MyVisualScriptingProxy, filters them by RestrainType and sorts them by name. It
 * then shows them as a namespace and group tree, plus a "Self" node holding the active script
 * interface's marked methods. Entering the search box switches to a flat list that is filtered as
 * the user types, and Escape rebuilds the tree. Confirming raises Picked once, and every path that
 * hides the form drops all Picked subscribers, so callers must subscribe again for each showing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VRage.Game.VisualScripting;
using VisualScriptingPlugin.Nodes;

namespace VisualScriptingPlugin {
    public class WindowFunctionPicker : RadForm {
        public MethodInfo MethodInfo { get; set; }
        public Type ActiveInterface { get; set; }
        /// <summary>
        /// When set, activation keeps only methods declared on this type or taking a parameter
        /// assignable from it, while typeof(void) instead keeps only sequence-dependent methods.
        /// </summary>
        public Type RestrainType { get; set; } //null means no restrain

        /// <summary>
        /// True while the flat search list is shown and SearchBoxOnTextChanged is attached to the
        /// search box.
        /// </summary>
        private bool m_searchBoxMode;
        /// <summary>
        /// Lowercased key of the previous search, used to decide whether the current list can be
        /// narrowed in place.
        /// </summary>
        private string m_lastSearchBoxText = String.Empty;
        private List<MethodInfo> m_methods;
        /// <summary>
        /// Last confirmed method, whose namespace and group nodes LoadTreeViewData expands again.
        /// </summary>
        private MethodInfo m_previousMethodInfo;

        private IContainer components;
        private Button m_closeButton;
        private RadTreeView m_treeView;
        private RadTextBox m_searchBox;
        private RadSplitContainer radSplitContainer1;
        private SplitPanel splitPanel1;
        private SplitPanel splitPanel2;
        private RadLabel lblDescription;
        private RadLabel lblName;
        private ToolTip toolTip;

        public WindowFunctionPicker() {
            InitializeComponent();

            lblName.Text = String.Empty;
            lblDescription.Text = String.Empty;
        }

        private void SwitchOffSearchBoxMode() {
            if (!m_searchBoxMode)
                return;

            m_searchBoxMode = false;
            // The handler is detached before Clear so that clearing the box does not run another
            // search.
            m_searchBox.TextChanged -= SearchBoxOnTextChanged;
            m_searchBox.Clear();

            LoadTreeViewData();
        }

        private void SearchBoxOnTextChanged(object sender, EventArgs eventArgs) {
            string key = m_searchBox.Text.ToLower();
            var culture = CultureInfo.InvariantCulture;
            MethodInfo = null;

            m_treeView.SuspendLayout();
            m_treeView.BeginUpdate();

            // If the new key contains the old one, every new match already matched before, so
            // existing nodes are filtered in place. For example, "get" then "getp" narrows, while
            // "getp" then "ge" rebuilds from m_methods.
            if (String.IsNullOrEmpty(m_lastSearchBoxText) || !key.Contains(m_lastSearchBoxText)) {
                m_treeView.Nodes.Clear();
                m_treeView.Visible = false;

                foreach (MethodInfo methodInfo in m_methods) {
                    if (String.IsNullOrEmpty(m_searchBox.Text) || culture.CompareInfo.IndexOf(methodInfo.Name, m_searchBox.Text, CompareOptions.IgnoreCase) >= 0) {
                        var node = new RadTreeNode(methodInfo.Name) { Tag = methodInfo, Name = methodInfo.Name };
                        m_treeView.Nodes.Add(node);
                    }
                }
            }
            else {
                // The index only advances when a node is kept, because RemoveAt shifts the later
                // nodes down into slot i.
                for (var i = 0; i < m_treeView.Nodes.Count;) {
                    var methodInfo = (MethodInfo)m_treeView.Nodes[i].Tag;
                    // The "Self" node has no Tag, so it is removed here, and UpdateTypeMethods
                    // adds it back with the new key.
                    if (methodInfo == null || culture.CompareInfo.IndexOf(methodInfo.Name, m_searchBox.Text, CompareOptions.IgnoreCase) < 0) {
                        m_treeView.Nodes.RemoveAt(i);
                    }
                    else {
                        i++;
                    }
                }
            }
            m_treeView.EndUpdate();
            m_treeView.ResumeLayout();

            // Stored after filtering so the next keystroke compares against this search.
            m_lastSearchBoxText = key;

            UpdateTypeMethods(key);
            m_treeView.Visible = true;
        }

        private void SwitchOnSearchBoxMode() {
            if (m_searchBoxMode)
                return;

            m_searchBoxMode = true;
            m_searchBox.TextChanged += SearchBoxOnTextChanged;

            m_searchBox.Clear();
            m_treeView.Nodes.Clear();
            // The box is empty at this point, so this call always takes the rebuild branch and
            // lists every method flat.
            SearchBoxOnTextChanged(null, null);
            m_searchBox.Focus();
        }

        /// <summary>
        /// Builds namespace, then group, then method nodes. Parents are found by node Name, so each
        /// namespace and group is created only once. m_methods is sorted, so methods appear
        /// alphabetically inside each group.
        /// </summary>
        private void LoadTreeViewData() {
            m_treeView.SuspendLayout();
            m_treeView.BeginUpdate();

            m_treeView.Nodes.Clear();
            foreach (MethodInfo info in m_methods) {
                // Methods without a declaring type or namespace are left out of the grouped tree,
                // though search can still list them.
                if (info.DeclaringType == null || info.DeclaringType.Namespace == null)
                    continue;
                RadTreeNode namespaceNode = m_treeView.Nodes[info.DeclaringType.Namespace];
                if (namespaceNode == null) {
                    namespaceNode = new RadTreeNode(info.DeclaringType.Namespace) { Name = info.DeclaringType.Namespace };
                    m_treeView.Nodes.Add(namespaceNode);
                }

                string groupName = MyVisualScriptingProxy.MethodGroup(info);
                RadTreeNode group;
                if (groupName != null) {
                    group = namespaceNode.Nodes[groupName];
                    if (group == null) {
                        group = new RadTreeNode(groupName);
                        group.Name = groupName;
                        namespaceNode.Nodes.Add(group);
                    }
                }
                else {
                    // Methods for which MethodGroup returns null are collected under an "Other"
                    // group.
                    group = namespaceNode.Nodes["Other"];
                    if (group == null) {
                        group = new RadTreeNode("Other") { Name = "Other" };
                        namespaceNode.Nodes.Add(group);
                    }
                }
                RadTreeNode node = new RadTreeNode(info.Name) {
                    Tag = info,
                    ToolTipText = CreateMethodInfoWithParams(info),
                };

                group.Nodes.Add(node);

                // Expands the path to the last confirmed method so reopening shows it again.
                if (info == m_previousMethodInfo) {
                    namespaceNode.Expand();
                    group.Expand();
                }
            }

            // The unfiltered "Self" node is appended at the root after all namespaces.
            UpdateTypeMethods();

            m_treeView.EndUpdate();
            m_treeView.ResumeLayout();
        }

        /// <summary>
        /// Lists parameter names only, without types. For example, Foo(int x, string y) gives
        /// "Foo(x, y)", and a method without parameters gives "Foo()".
        /// </summary>
        private string CreateMethodInfoWithParams(MethodInfo info) {
            var sb = new StringBuilder(info.Name);
            sb.Append('(');
            var parameters = info.GetParameters();
            for (int i = 0; i < parameters.Length; i++) {
                sb.Append(parameters[i].Name);
                if (i != parameters.Length - 1)
                    sb.Append(", ");
            }
            sb.Append(')');
            return sb.ToString();
        }

        private void treeView_NodeMouseClick(object sender, RadTreeViewEventArgs e) {
            // A single click only records the method, and group nodes record null; confirmation
            // needs Enter or a double-click.
            var info = e.Node.Tag as MethodInfo;
            MethodInfo = info;
        }

        private void WindowFunctionPicker_KeyDown(object sender, KeyEventArgs e) {
            // KeyPreview routes keys here before the focused control. Copying the selected node
            // first makes Enter confirm the highlighted method, while a group node yields null and
            // Enter does nothing.
            if (m_treeView.SelectedNode != null)
                MethodInfo = m_treeView.SelectedNode.Tag as MethodInfo;

            if (e.Control && !e.Alt && !e.Shift && e.KeyCode == Keys.F) // ctrl + F
            {
                m_searchBox.Focus();
                return;
            }

            if (MethodInfo != null && e.KeyCode == Keys.Return) //enter
            {
                m_previousMethodInfo = MethodInfo;
                DialogResult = DialogResult.OK;
                NotifyPicked();
                Hide();
                return;
            }

            // Escape works in two stages: in search mode it only restores the tree, and otherwise
            // it cancels and hides.
            if (e.KeyCode == Keys.Escape) //escape
            {
                if (m_searchBoxMode) {
                    SwitchOffSearchBoxMode();
                    m_treeView.Focus();
                } else {
                    MethodInfo = null;
                    DialogResult = DialogResult.Cancel;
                    ClearPicked();
                    Hide();
                }
                return;
            }

            // In search mode, Up on the first node, or on an empty list, returns focus to the
            // search box, and Down from the box moves into the tree.
            if (e.KeyCode == Keys.Up && m_searchBoxMode) {
                if (m_treeView.Focused) {
                    if (m_treeView.Nodes.Count == 0) {
                        m_searchBox.Focus();
                        return;
                    }
                    if (m_treeView.Nodes[0] == m_treeView.SelectedNode) {
                        m_searchBox.Focus();
                        return;
                    }
                }
            }
            else if (e.KeyCode == Keys.Down && m_searchBoxMode) {
                if (m_searchBox.Focused) {
                    m_treeView.Focus();
                    return;
                }
            }
        }

        /// <summary>
        /// Double-clicking a method node confirms it exactly as Enter does, while group nodes are
        /// ignored.
        /// </summary>
        private void treeView_NodeMouseDoubleClick(object sender, RadTreeViewEventArgs e) {
            var info = e.Node.Tag as MethodInfo;
            MethodInfo = info;
            if (MethodInfo != null) {
                m_previousMethodInfo = MethodInfo;
                DialogResult = DialogResult.OK;
                NotifyPicked();
                Hide();
            }
        }

        /// <summary>
        /// Hides without raising Picked, dropping its subscribers.
        /// </summary>
        private void m_closeButton_Click(object sender, EventArgs e) {
            ClearPicked();
            Hide();
        }

        /// <summary>
        /// One-shot notification: it is raised on confirmation, then every subscriber is removed,
        /// and dismissing the form also removes them.
        /// </summary>
        public event Action Picked;

        /// <summary>
        /// Rebuilds the "Self" node from ActiveInterface's public methods carrying
        /// VisualScriptingMember. It filters them by lowercase substring match on key, and adds the
        /// node only if at least one method remains.
        /// </summary>
        private void UpdateTypeMethods(string key = null) {
            //Remove the previous type methods
            if (m_treeView.Nodes["Self"] != null)
                m_treeView.Nodes.Remove("Self");
            if (ActiveInterface == null)
                return;

            RadTreeNode node = new RadTreeNode("Self");
            node.Name = "Self";

            var methods = ActiveInterface.GetMethods();
            foreach (var method in methods) {
                if (method.GetCustomAttribute<VisualScriptingMember>() == null)
                    continue;
                if (String.IsNullOrEmpty(key) || method.Name.ToLower().Contains(key)) {
                    var inner = new RadTreeNode(CreateMethodInfoWithParams(method));
                    inner.Tag = method;
                    node.Nodes.Add(inner);
                }
            }
            if (node.Nodes.Count > 0)
                m_treeView.Nodes.Add(node);
        }

        /// <summary>
        /// Runs on every activation, so the list reflects the current RestrainType and active
        /// script interface each time the form is shown.
        /// </summary>
        private void WindowFunctionPicker_Activated(object sender, EventArgs e) {
            MethodInfo = null;
            ActiveInterface = MyInteractionHandler.Instance.ActiveScriptInterface;

            if (RestrainType != null)
                MyVisualScriptingProxy.GetWhitelistedMethods(RestrainType);
            m_methods = MyVisualScriptingProxy.GetMethods();

            if (RestrainType != null) {
                // After RemoveAt, i is decremented so the element shifted into slot i is checked
                // next.
                for (int i = 0; i < m_methods.Count; i++) {
                    if (RestrainType == typeof(void)) {
                        if (!MyVisualScriptingProxy.IsSequenceDependent(m_methods[i])) {
                            m_methods.RemoveAt(i);
                            i--;
                        }
                        continue;
                    }
                    var declaringType = m_methods[i].DeclaringType;
                    if (declaringType != null && declaringType == RestrainType)
                        continue;
                    // A parameter of type object, for example, accepts any RestrainType, so such
                    // methods are kept.
                    if (!m_methods[i].GetParameters().Any(param => param.ParameterType == RestrainType || param.ParameterType.IsAssignableFrom(RestrainType))) {
                        m_methods.RemoveAt(i);
                        i--;
                    }
                }
            }

            // Sorting here fixes the order of both the grouped tree and the flat search list.
            m_methods = m_methods.OrderBy(m => m.Name).ToList();

            // Leaving search mode already rebuilds the tree, so only one of these paths calls
            // LoadTreeViewData.
            if (m_searchBoxMode)
                SwitchOffSearchBoxMode();
            else
                LoadTreeViewData();
        }

        /// <summary>
        /// Losing focus counts as a cancel. This needs Owner to be set, because Owner is brought to
        /// the front unconditionally.
        /// </summary>
        protected override void OnDeactivate(EventArgs e) {
            base.OnDeactivate(e);
            ClearPicked();
            this.Hide();
            this.Owner.BringToFront();
        }

        private void NotifyPicked() {
            if (Picked != null)
                Picked();
            // Clearing after the call also removes any handler that subscribed during the call.
            ClearPicked();
        }

        private void ClearPicked() {
            if (Picked == null)
                return;
            // Removes each delegate from the invocation list in turn, leaving the event empty.
            foreach (Action deleg in Picked.GetInvocationList()) {
                Picked -= deleg;
            }
        }

        private void m_searchBox_Enter(object sender, EventArgs e) {
            // Entering the box by click, Tab or Ctrl+F switches to the flat search list.
            SwitchOnSearchBoxMode();
        }

        private void m_treeView_SelectedNodeChanged(object sender, RadTreeViewEventArgs e) {
            if (e.Node == null)
                return;

            // Field tags show their DisplayAttribute name and description, or just the field name
            // if there is none, while group nodes leave the labels unchanged.
            var fieldInfo = e.Node.Tag as FieldInfo;
            if(fieldInfo != null) {
                var displayAttr = fieldInfo.GetCustomAttribute<DisplayAttribute>();
                if(displayAttr != null) {
                    lblName.Text = displayAttr.Name;
                    toolTip.SetToolTip(lblName, displayAttr.Name);
                    lblDescription.Text = displayAttr.Description;
                } else {
                    lblName.Text = fieldInfo.Name;
                    toolTip.SetToolTip(lblName, String.Empty);
                    lblDescription.Text = String.Empty;
                }    
            }       

            // Method tags show the signature built by CreateMethodInfoWithParams and, if present,
            // the VisualScriptingMiscData comment.
            var methodInfo = e.Node.Tag as MethodInfo;
            if(methodInfo != null) {
                var text = CreateMethodInfoWithParams(methodInfo);
                lblName.Text = text;
                toolTip.SetToolTip(lblName, text);
                lblDescription.Text = String.Empty;
                var desc = methodInfo.GetCustomAttribute<VisualScriptingMiscData>();
                if(desc != null) {
                    lblDescription.Text = desc.Comment;
                }
            }
        }

        protected override void Dispose(bool disposing) {
            // components owns the tool tip, so disposing it releases the tool tip too.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the search box, close button, tree and detail labels, and wires the handlers.
        /// KeyPreview sends keys to WindowFunctionPicker_KeyDown, and Activated triggers the
        /// reload.
        /// </summary>
        private void InitializeComponent() {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(WindowFunctionPicker));
            m_closeButton = new Button();
            m_treeView = new RadTreeView();
            m_searchBox = new RadTextBox();
            radSplitContainer1 = new RadSplitContainer();
            splitPanel1 = new SplitPanel();
            splitPanel2 = new SplitPanel();
            lblDescription = new RadLabel();
            lblName = new RadLabel();
            toolTip = new ToolTip(components);
            ((ISupportInitialize)m_treeView).BeginInit();
            ((ISupportInitialize)m_searchBox).BeginInit();
            ((ISupportInitialize)radSplitContainer1).BeginInit();
            radSplitContainer1.SuspendLayout();
            ((ISupportInitialize)splitPanel1).BeginInit();
            splitPanel1.SuspendLayout();
            ((ISupportInitialize)splitPanel2).BeginInit();
            splitPanel2.SuspendLayout();
            ((ISupportInitialize)lblDescription).BeginInit();
            ((ISupportInitialize)lblName).BeginInit();
            ((ISupportInitialize)this).BeginInit();
            SuspendLayout();

            m_closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_closeButton.BackColor = SystemColors.ControlDark;
            m_closeButton.BackgroundImage = (Image)resources.GetObject("m_closeButton.BackgroundImage");
            m_closeButton.BackgroundImageLayout = ImageLayout.Stretch;
            m_closeButton.Location = new Point(270, 4);
            m_closeButton.Name = "m_closeButton";
            m_closeButton.Size = new Size(18, 18);
            m_closeButton.TabIndex = 1;
            m_closeButton.UseVisualStyleBackColor = false;
            m_closeButton.Click += m_closeButton_Click;

            m_treeView.Dock = DockStyle.Fill;
            m_treeView.Location = new Point(0, 0);
            m_treeView.Name = "m_treeView";
            m_treeView.ShowNodeToolTips = true;
            m_treeView.Size = new Size(290, 312);
            m_treeView.SpacingBetweenNodes = -1;
            m_treeView.TabIndex = 4;
            m_treeView.SelectedNodeChanged += m_treeView_SelectedNodeChanged;
            m_treeView.NodeMouseClick += treeView_NodeMouseClick;
            m_treeView.NodeMouseDoubleClick += treeView_NodeMouseDoubleClick;

            m_searchBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_searchBox.Location = new Point(2, 2);
            m_searchBox.Name = "m_searchBox";
            m_searchBox.NullText = "Search Functions";
            m_searchBox.Size = new Size(262, 20);
            m_searchBox.TabIndex = 5;
            m_searchBox.Enter += m_searchBox_Enter;

            radSplitContainer1.Controls.Add(splitPanel1);
            radSplitContainer1.Controls.Add(splitPanel2);
            radSplitContainer1.Location = new Point(2, 25);
            radSplitContainer1.Name = "radSplitContainer1";
            radSplitContainer1.Orientation = Orientation.Horizontal;
            radSplitContainer1.RootElement.MinSize = new Size(0, 0);
            radSplitContainer1.Size = new Size(290, 424);
            radSplitContainer1.TabIndex = 6;
            radSplitContainer1.TabStop = false;
            radSplitContainer1.Text = "radSplitContainer1";

            splitPanel1.Controls.Add(m_treeView);
            splitPanel1.Location = new Point(0, 0);
            splitPanel1.Name = "splitPanel1";
            splitPanel1.RootElement.MinSize = new Size(0, 0);
            splitPanel1.Size = new Size(290, 312);
            splitPanel1.SizeInfo.AutoSizeScale = new SizeF(0f, 0.2428571f);
            splitPanel1.SizeInfo.SplitterCorrection = new Size(0, 102);
            splitPanel1.TabIndex = 0;
            splitPanel1.TabStop = false;
            splitPanel1.Text = "splitPanel1";

            splitPanel2.Controls.Add(lblDescription);
            splitPanel2.Controls.Add(lblName);
            splitPanel2.Location = new Point(0, 316);
            splitPanel2.Name = "splitPanel2";
            splitPanel2.RootElement.MinSize = new Size(0, 0);
            splitPanel2.Size = new Size(290, 108);
            splitPanel2.SizeInfo.AutoSizeScale = new SizeF(0f, -0.2428571f);
            splitPanel2.SizeInfo.SplitterCorrection = new Size(0, -102);
            splitPanel2.TabIndex = 1;
            splitPanel2.TabStop = false;
            splitPanel2.Text = "splitPanel2";

            lblDescription.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            lblDescription.AutoSize = false;
            lblDescription.Location = new Point(3, 22);
            lblDescription.Name = "lblDescription";
            lblDescription.Size = new Size(283, 81);
            lblDescription.TabIndex = 2;
            lblDescription.Text = "description";

            lblName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            lblName.AutoSize = false;
            lblName.Font = new Font("Segoe UI", 8.25f, FontStyle.Bold);
            lblName.Location = new Point(3, 3);
            lblName.Name = "lblName";
            lblName.Size = new Size(278, 18);
            lblName.TabIndex = 3;
            lblName.Text = "Name";

            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(295, 451);
            ControlBox = false;
            Controls.Add(radSplitContainer1);
            Controls.Add(m_searchBox);
            Controls.Add(m_closeButton);
            ForeColor = SystemColors.ControlText;
            FormBorderStyle = FormBorderStyle.None;
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WindowFunctionPicker";
            RootElement.ApplyShapeToControl = true;
            ShowInTaskbar = false;
            Text = "Functions";
            Activated += WindowFunctionPicker_Activated;
            KeyDown += WindowFunctionPicker_KeyDown;

            ((ISupportInitialize)m_treeView).EndInit();
            ((ISupportInitialize)m_searchBox).EndInit();
            ((ISupportInitialize)radSplitContainer1).EndInit();
            radSplitContainer1.ResumeLayout(false);
            ((ISupportInitialize)splitPanel1).EndInit();
            splitPanel1.ResumeLayout(false);
            ((ISupportInitialize)splitPanel2).EndInit();
            splitPanel2.ResumeLayout(false);
            ((ISupportInitialize)lblDescription).EndInit();
            ((ISupportInitialize)lblName).EndInit();
            ((ISupportInitialize)this).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
