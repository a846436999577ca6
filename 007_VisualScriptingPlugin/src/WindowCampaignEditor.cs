/*
 * Edits a campaign as a graph of mission nodes linked by named transitions, and saves it as an XML
 * object builder. Nodes come from the context menu or from a loaded object builder through
 * CreateCampaignNode, which registers each state name in two dictionaries. The rename, connection
 * and removal handlers keep those dictionaries and the node tags in step. Serialize rebuilds the
 * state machine from the node tags and the per-state transition lists, not from the drawn
 * connections, and then refreshes the localization languages. Either the constructor must get a
 * campaign name or Deserialize must succeed before anything reads the object builder.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VisualScriptingPlugin.Utils;
using Graph;
using Graph.Compatibility;
using Graph.Items;
using VRage.FileSystem;
using VRage.ObjectBuilders;
using System.IO;
using System.Xml;
using VRage.Utils;
using System.Xml.Linq;
using VRage.Game.ObjectBuilders.Campaign;
using VRage;
using VRage.Game.ObjectBuilders.VisualScripting;
using Logger = VRageEditor.Managers.Logger;
using VRageMath;

namespace VisualScriptingPlugin
{
    public class WindowCampaignEditor : RadForm, IGraphOwner, ISavableForm
    {
        /// <summary>
        /// Measured in graph client pixels; a press that moves further than this counts as a drag,
        /// not a click.
        /// </summary>
        private static readonly float MIN_CONSIDERED_DRAGG_DISTANCE = 5.0f;
        /// <summary>
        /// Maps each state name to the name text box of its node; the keys must match the names
        /// stored in the node tags.
        /// </summary>
        private readonly Dictionary<string, NodeItem> m_stateNamesToItems = new Dictionary<string, NodeItem>();
        /// <summary>
        /// Maps each state name to the transitions leaving that state; Serialize takes its
        /// transitions only from here, so an edge missing from this map is not saved.
        /// </summary>
        private readonly Dictionary<string, List<MyObjectBuilder_CampaignSMTransition>> m_stateNamesToFromCampaignSmTransitions = new Dictionary<string, List<MyObjectBuilder_CampaignSMTransition>>();
        /// <summary>
        /// Suffix for new node names; it starts at zero for every window and rises on each menu
        /// click.
        /// </summary>
        private uint m_nodeCounter;
        private MyObjectBuilder_Campaign m_objectBuilder;
        /// <summary>
        /// Set while Deserialize rebuilds connections, so the connection-added handler does not
        /// prompt or record them a second time.
        /// </summary>
        private bool m_deserializationInProgress;
        private bool m_mouseDown;
        private bool m_dragging;
        /// <summary>
        /// Mouse position at the last press, used to measure drag distance.
        /// </summary>
        private Vector2 m_location;
        /// <summary>
        /// Last campaign name written into the host window title, so the title is only set when the
        /// name changes.
        /// </summary>
        private string m_currentName;
        /// <summary>
        /// An empty Path means the campaign has no file yet, so Save asks for one.
        /// </summary>
        private MyContentPath m_filePath;
        private WindowCampaignProperties m_properties;

        private System.ComponentModel.IContainer components;
        private GraphControl m_graph;
        private ContextMenuStrip m_contextMenuStripCampaign;
        private ToolStripMenuItem toolStripMenuItemCampaignNode;
        private RadGroupBox gbProperties;

        /// <summary>
        /// Throws if the window was built without a name and Deserialize has not yet set the object
        /// builder.
        /// </summary>
        public string CampaignName => m_objectBuilder.Name;
        public GraphControl GraphControl { get; private set; }

        public bool IsDirty { get; set; }

        public WindowCampaignEditor(string campaignName = null)
        {
            InitializeComponent();
            GraphControl = m_graph;

            // With no name, the object builder stays null until Deserialize supplies one.
            if (campaignName != null)
            {
                m_objectBuilder = new MyObjectBuilder_Campaign()
                {
                    Description = String.Empty,
                    ImagePath = String.Empty,
                    IsMultiplayer = false,
                    Name = campaignName
                };
            }

            m_properties = new WindowCampaignProperties();
            m_properties.Dock = DockStyle.Fill;
            gbProperties.Controls.Add(m_properties);
        }

        public void RegisterProperties()
        {
            m_properties.LoadData(m_objectBuilder);
        }

        /// <summary>
        /// Creates a graph node for each state and then a connection for each transition, so every
        /// state must be in the dictionaries before its transitions are looked up. A transition
        /// that names an unknown state throws KeyNotFoundException.
        /// </summary>
        public void Deserialize(string filePath, MyObjectBuilder_Campaign ob)
        {
            m_filePath = filePath;
            m_deserializationInProgress = true;

            // The path and the in-progress flag are already set at this point, but the object
            // builder and properties stay unchanged.
            if (ob == null)
            {
                VisualScriptingTools.Log.AddLog("Failed to load " + filePath, Logger.LogSeverity.Error);
                return;
            }

            if (ob.StateMachine != null)
            {
                foreach (var node in ob.StateMachine.Nodes)
                {
                    Node graphNode = CreateCampaignNode(node.Name, node);
                    m_graph.AddNode(graphNode);
                }

                foreach (var transition in ob.StateMachine.Transitions)
                {
                    NodeItem from = m_stateNamesToItems[transition.From];
                    NodeItem to = m_stateNamesToItems[transition.To];
                    // The transition is recorded here because the connection-added handler skips
                    // while the flag is set.
                    m_stateNamesToFromCampaignSmTransitions[transition.From].Add(transition);
                    // The connection takes the transition's name so that removing it later can
                    // find the matching transition by name.
                    m_graph.Connect(from, to).Name = transition.Name;
                }
            }

            m_objectBuilder = ob;
            m_deserializationInProgress = false;
            RegisterProperties();
        }

        /// <summary>
        /// Writes each node's current graph position back into its tag and gathers every tag that
        /// is a campaign node. It then flattens all per-state transition lists into a new state
        /// machine on the same object builder and returns that object.
        /// </summary>
        public MyObjectBuilder_Campaign Serialize()
        {
            List<MyObjectBuilder_CampaignSMNode> nodes = new List<MyObjectBuilder_CampaignSMNode>();
            List<MyObjectBuilder_CampaignSMTransition> transitions = new List<MyObjectBuilder_CampaignSMTransition>();

            foreach (var node in m_graph.Nodes)
            {
                MyObjectBuilder_CampaignSMNode tagNode = node.Tag as MyObjectBuilder_CampaignSMNode;
                if (tagNode != null)
                {
                    // Positions live only on the graph nodes while editing, so they are copied
                    // back here before saving.
                    tagNode.Location = new SerializableVector2(node.Location.X, node.Location.Y);
                    nodes.Add(tagNode);
                }
            }

            foreach (var connection in m_stateNamesToFromCampaignSmTransitions.Values)
            {
                foreach (var conn in connection)
                {
                    transitions.Add(conn);
                }
            }

            m_objectBuilder.StateMachine = new MyObjectBuilder_CampaignSM()
            {
                Nodes = nodes.ToArray(),
                Transitions = transitions.ToArray()
            };

            // Rebuilds the language list from the localization folders each time the campaign is
            // serialized.
            RefreshLanguagesFromCustomPaths();
            return m_objectBuilder;
        }

        public void Save(bool promptForFile = false, string missionName = null)
        {
            // Asks for a file when none is known yet or when the caller wants Save As behaviour.
            if (String.IsNullOrEmpty(m_filePath.Path) || promptForFile)
            {
                var sfd = new SaveFileDialog();
                sfd.InitialDirectory = MyFileSystem.ContentPath;
                sfd.FileName = m_objectBuilder.Name;
                sfd.DefaultExt = ".vs";

                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    VisualScriptingTools.Log.AddLog("Saving canceled.");
                    return;
                }

                // The chosen name becomes the path for later saves without a prompt.
                m_filePath = sfd.FileName;
            }

            var vsFile = new MyObjectBuilder_VSFiles()
            {
                Campaign = Serialize(),
            };

            // The campaign is wrapped in a visual scripting files object and written as XML to the
            // absolute path.
            if (!MyObjectBuilderSerializer.SerializeXML(m_filePath.Absolute, false, vsFile))
            {
                VisualScriptingTools.Log.AddLog("Saving failed: " + m_filePath, Logger.LogSeverity.Error);
                return;
            }

            // Cleared only after a successful write, so a failed or canceled save leaves the
            // window dirty.
            IsDirty = false;
            VisualScriptingTools.Log.AddLog("Scenario saved: " + m_filePath);
        }

        /// <summary>
        /// Returns null when the name is already taken, so state names stay unique. A new node gets
        /// a fresh tag holding only the name. A loaded node reuses the given object builder with
        /// its stored location and world path. Both dictionaries get an entry under the name.
        /// </summary>
        private Node CreateCampaignNode(string name, MyObjectBuilder_CampaignSMNode ob = null)
        {
            if (m_stateNamesToItems.ContainsKey(name))
            {
                return null;
            }

            Node node = new Graph.Node("Mission");
            NodeTextBoxItem textBox = new NodeTextBoxItem(name, true, true);
            NodeLabelItem label = new NodeLabelItem("World:");
            NodeButtonItem fileSelecter = new NodeButtonItem("*Choose world*");

            textBox.TextChanged += OnCampaignNodeNameChanged;
            fileSelecter.DoubleClicked += FileSelecterOnDoubleClicked;
            node.ShowTitle = true;

            if (ob == null)
            {
                node.Tag = new MyObjectBuilder_CampaignSMNode()
                {
                    Name = name,
                };
            }

            else
            {
                node.Tag = ob;
                node.Location = new System.Drawing.PointF(ob.Location.X, ob.Location.Y);

                if (!String.IsNullOrEmpty(ob.SaveFilePath))
                {
                    fileSelecter.Text = ob.SaveFilePath;
                }
            }

            node.AddItem(textBox);
            node.AddItem(label);
            node.AddItem(fileSelecter);

            // The text box is stored so that renames can find the node by its old name.
            m_stateNamesToItems.Add(name, textBox);
            m_stateNamesToFromCampaignSmTransitions.Add(name, new List<MyObjectBuilder_CampaignSMTransition>());

            return node;
        }

        /// <summary>
        /// Lets the user pick a Sandbox.sbc world for a node and stores it as a path relative to
        /// the content folder.
        /// </summary>
        private void FileSelecterOnDoubleClicked(object sender, NodeItemEventArgs e)
        {
            NodeButtonItem button = e.Item as NodeButtonItem;
            if (button == null)
            {
                return;
            }

            var ofd = new OpenFileDialog();
            ofd.InitialDirectory = MyFileSystem.ContentPath;
            ofd.Filter = "World files (Sandbox.sbc)|Sandbox.sbc";
            var result = ofd.ShowDialog();
            if (result == DialogResult.OK && button.Node.Tag is MyObjectBuilder_CampaignSMNode && MyFileSystem.FileExists(ofd.FileName))
            {
                // If the file lies outside the content folder, the relative path is empty and
                // nothing changes.
                var savePath = VisualScriptingTools.ConvertPathToRelative(ofd.FileName);
                if (!String.IsNullOrEmpty(savePath))
                {
                    //We have to check relative path as user might select file that is not from Content directory.
                    (button.Node.Tag as MyObjectBuilder_CampaignSMNode).SaveFilePath = savePath;
                    button.Text = savePath;
                }
            }
        }

        /// <summary>
        /// Moves the state's entries in both dictionaries to the new name and rewrites every
        /// transition's From and To. For example, renaming Mission_0 to Intro turns a transition
        /// Mission_0→Mission_1 into Intro→Mission_1. A name already in use, or a node without a
        /// campaign tag, cancels the edit.
        /// </summary>
        private void OnCampaignNodeNameChanged(object sender, AcceptNodeTextChangedEventArgs e)
        {
            var nodeItem = m_stateNamesToItems[e.PreviousText];
            var node = nodeItem.Node.Tag as MyObjectBuilder_CampaignSMNode;

            // Both dictionaries share the same keys, so checking one rejects a duplicate name.
            if (node == null || m_stateNamesToFromCampaignSmTransitions.ContainsKey(e.Text))
            {
                e.Cancel = true;
                return;
            }

            node.Name = e.Text;
            m_stateNamesToItems.Remove(e.PreviousText);
            m_stateNamesToItems.Add(e.Text, nodeItem);
            var collection = m_stateNamesToFromCampaignSmTransitions[e.PreviousText];
            m_stateNamesToFromCampaignSmTransitions.Remove(e.PreviousText);
            m_stateNamesToFromCampaignSmTransitions.Add(e.Text, collection);
            // Each transition list is scanned, because transitions pointing to the renamed state
            // are stored under other states' names.
            m_stateNamesToFromCampaignSmTransitions.Values.ForEach(x => x.ForEach(transition =>
            {
                if (transition.From == e.PreviousText)
                {
                    transition.From = e.Text;
                }

                if (transition.To == e.PreviousText)
                {
                    transition.To = e.Text;
                }
            }));

            IsDirty = true;
        }

        private void toolStripMenuItemCampaignNode_Click(object sender, EventArgs e)
        {
            // The counter rises even when the name is taken. If Mission_1 already exists, that
            // click adds nothing and the next one tries Mission_2.
            var node = CreateCampaignNode($"Mission_{m_nodeCounter++}");
            if (node == null)
            {
                return;
            }

            CreateNodeAtToolStripLocation(node, sender);
        }

        /// <summary>
        /// Places the node where the context menu was opened. The menu's screen position is turned
        /// into window client coordinates and then into graph space. Nothing is added if the sender
        /// is not a menu item with an owner.
        /// </summary>
        private void CreateNodeAtToolStripLocation(Node node, object toolStrip)
        {
            var item = toolStrip as ToolStripMenuItem;
            if (item != null && item.Owner != null)
            {
                var pos = PointToClient(item.Owner.Location);
                var loc = (System.Drawing.PointF)pos;
                loc = m_graph.UnprojectPoint(loc);
                node.Location = loc;
                m_graph.AddNode(node);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Asks the user to name a new connection and records it as a transition of the source
        /// state. A canceled dialog, or a name the source already uses, rejects the connection.
        /// Only one name is offered, so each state can have at most one outgoing transition added
        /// this way.
        /// </summary>
        private void m_graph_ConnectionAdded(object sender, AcceptNodeConnectionEventArgs e)
        {
            if (m_deserializationInProgress)
            {
                return;
            }

            var from = e.Connection.From.Node.Tag as MyObjectBuilder_CampaignSMNode;
            var to = e.Connection.To.Node.Tag as MyObjectBuilder_CampaignSMNode;

            if (from != null)
            {
                SelectionForm dialog = new SelectionForm();
                dialog.Text = "Transition";
                dialog.Items = new string[] { "Mission Complete" };
                dialog.SelectedIndex = 0;
                dialog.EnableDropDownMode();

                if (dialog.ShowDialog() != DialogResult.OK || m_stateNamesToFromCampaignSmTransitions[from.Name].Any(transition => transition.Name == dialog.SelectedItem))
                {
                    e.Cancel = true;
                    return;
                }
                e.Connection.Name = dialog.SelectedItem;
            }

            // The transition copies the current state names, which the rename handler keeps up to
            // date.
            m_stateNamesToFromCampaignSmTransitions[from.Name].Add(new MyObjectBuilder_CampaignSMTransition()
            {
                Name = e.Connection.Name,
                From = from.Name,
                To = to.Name
            });

            IsDirty = true;
        }

        /// <summary>
        /// Removes the source state's transitions that share the connection's name. Because names
        /// are unique per source, this drops the single matching transition.
        /// </summary>
        private void m_graph_ConnectionRemoved(object sender, NodeConnectionEventArgs e)
        {
            if (e.From == null)
            {
                return;
            }

            var from = e.From.Node.Tag as MyObjectBuilder_CampaignSMNode;
            m_stateNamesToFromCampaignSmTransitions[from.Name].RemoveAll(transition => transition.Name == e.Connection.Name);
            IsDirty = true;
        }

        private void m_graph_MouseDown(object sender, MouseEventArgs e)
        {
            m_mouseDown = true;
            m_location = new Vector2(e.X, e.Y);
        }

        private void m_graph_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_mouseDown)
            {
                // Uses the straight-line distance from the press point; for example, a press at
                // (10,10) and a move to (13,14) is exactly 5, which is not a drag.
                if ((m_location - new Vector2(e.X, e.Y)).Length() > MIN_CONSIDERED_DRAGG_DISTANCE)
                {
                    m_dragging = true;
                }
            }
        }

        private void m_graph_MouseUp(object sender, MouseEventArgs e)
        {
            // The menu opens only on a right-button release that did not drag, so panning with the
            // right button does not open it.
            if (e.Button == MouseButtons.Right && !m_dragging)
            {
                m_contextMenuStripCampaign.Show(m_graph, e.Location);
            }

            m_mouseDown = false;
            m_dragging = false;
        }

        /// <summary>
        /// Sets the shared default arrow style on every paint, then updates the host window title
        /// when the campaign name changes.
        /// </summary>
        private void m_graph_Paint(object sender, PaintEventArgs e)
        {
            GraphRenderer.DefaultStyle.Arrow.StraightLinesFromCenter = true;
            GraphRenderer.DefaultStyle.Arrow.FancyShortArrows = false;
            GraphRenderer.DefaultStyle.Arrow.WidenAtEnd = false;


            if (m_currentName != m_objectBuilder.Name)
            {
                m_currentName = m_objectBuilder.Name;
                HostWindow window = Parent as HostWindow;
                if (window != null)
                {
                    window.Text = "Scenario Editor (" + m_currentName + ")";
                }
            }
        }

        private void m_graph_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the campaign's language list by scanning each localization folder, relative to
        /// the campaign file's root folder, for .sbl files in that folder only. A file adds its
        /// language only when its Context, Language, Id and Default elements are all read. Each
        /// language is listed once.
        /// </summary>
        private void RefreshLanguagesFromCustomPaths()
        {
            m_objectBuilder.LocalizationLanguages.Clear();

            foreach (var customPath in m_objectBuilder.LocalizationPaths)
            {
                string path = Path.Combine(m_filePath.RootFolder, customPath);
                var xmls = MyFileSystem.GetFiles(path, "*.sbl", MySearchOption.TopDirectoryOnly);

                foreach (var xml in xmls)
                {
                    MyStringId id = MyStringId.NullOrEmpty;
                    string language = null;
                    ulong guid = ulong.MaxValue;
                    bool? defaultValue = null;

                    bool gotData = false;

                    // Reading of a file stops at the fifth unrecognised element, because the
                    // counter reaches 4 there and exceeds this value.
                    const int attributeCountToRead = 3;
                    int counter = 0;
                    using (XmlReader reader = XmlReader.Create(xml))
                    {
                        bool breakOut = false;

                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.Name)
                                {
                                    case "Context":
                                        // Moves from the element to its text node so that Value
                                        // holds the element's content.
                                        reader.Read();
                                        id = MyStringId.GetOrCompute(reader.Value);
                                        break;
                                    case "Language":
                                        reader.Read();
                                        language = reader.Value;
                                        break;
                                    case "Id":
                                        reader.Read();
                                        // Text that is not an unsigned number, or not a boolean in
                                        // the next case, throws and ends the whole refresh.
                                        guid = ulong.Parse(reader.Value);
                                        break;
                                    case "Default":
                                        reader.Read();
                                        defaultValue = bool.Parse(reader.Value);
                                        break;
                                    default:
                                        if (counter > attributeCountToRead)
                                        {
                                            breakOut = true;
                                        }
                                        counter++;
                                        break;
                                }
                            }

                            if (breakOut)
                            {
                                break;
                            }

                            // Stops reading as soon as all four values are found; ulong.MaxValue
                            // and null mark values not yet read.
                            if (id != MyStringId.NullOrEmpty && language != null && guid != ulong.MaxValue && defaultValue != null)
                            {
                                gotData = true;
                                break;
                            }
                        }
                    }

                    if (gotData)
                    {
                        if (!m_objectBuilder.LocalizationLanguages.Contains(language))
                        {
                            m_objectBuilder.LocalizationLanguages.Add(language);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the removed state's entries from both dictionaries, which discards its outgoing
        /// transitions, and marks the campaign dirty.
        /// </summary>
        private void m_graph_NodeRemoved(object sender, NodeEventArgs e)
        {
            var removedNode = e.Node.Tag as MyObjectBuilder_CampaignSMNode;
            if (removedNode != null)
            {
                m_stateNamesToItems.Remove(removedNode.Name);
                m_stateNamesToFromCampaignSmTransitions.Remove(removedNode.Name);
            }

            IsDirty = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the window. It holds a graph that lets any connector link to any other, a
        /// one-item context menu for adding mission nodes, and a properties box on the right. It
        /// also wires the graph events to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            AlwaysCompatible alwaysCompatible = new AlwaysCompatible();
            m_contextMenuStripCampaign = new ContextMenuStrip(components);
            toolStripMenuItemCampaignNode = new ToolStripMenuItem();
            m_graph = new GraphControl();
            gbProperties = new RadGroupBox();
            m_contextMenuStripCampaign.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gbProperties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            SuspendLayout();
            // 
            // m_contextMenuStripCampaign
            // 
            m_contextMenuStripCampaign.Items.AddRange(new ToolStripItem[] { toolStripMenuItemCampaignNode });
            m_contextMenuStripCampaign.Name = "contextMenuStripCampaign";
            m_contextMenuStripCampaign.Size = new System.Drawing.Size(153, 48);
            m_contextMenuStripCampaign.Text = "Campaign";
            // 
            // toolStripMenuItemCampaignNode
            // 
            toolStripMenuItemCampaignNode.Name = "toolStripMenuItemCampaignNode";
            toolStripMenuItemCampaignNode.Size = new System.Drawing.Size(152, 22);
            toolStripMenuItemCampaignNode.Text = "Mission Node";
            toolStripMenuItemCampaignNode.Click += toolStripMenuItemCampaignNode_Click;
            // 
            // m_graph
            // 
            m_graph.AllowNodeCollapse = false;
            m_graph.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_graph.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            m_graph.CompatibilityStrategy = alwaysCompatible;
            m_graph.ConnectorSafeBounds = 0;
            m_graph.FocusElement = null;
            m_graph.GridSnapping = true;
            m_graph.HighlightCompatible = true;
            m_graph.LargeGridStep = 0f;
            m_graph.LargeStepGridColor = System.Drawing.Color.LightGray;
            m_graph.Location = new System.Drawing.Point(0, 0);
            m_graph.Name = "m_graph";
            m_graph.SelectionMode = default(GraphControl.GraphSelectionMode);
            m_graph.ShowLabels = true;
            m_graph.Size = new System.Drawing.Size(601, 641);
            m_graph.SmallGridStep = 0f;
            m_graph.SmallStepGridColor = System.Drawing.Color.Gray;
            m_graph.TabIndex = 0;
            m_graph.Text = "graphControl1";
            m_graph.NodeRemoved += m_graph_NodeRemoved;
            m_graph.ConnectionAdded += m_graph_ConnectionAdded;
            m_graph.ConnectionRemoved += m_graph_ConnectionRemoved;
            m_graph.Paint += m_graph_Paint;
            m_graph.KeyDown += m_graph_KeyDown;
            m_graph.MouseDown += m_graph_MouseDown;
            m_graph.MouseMove += m_graph_MouseMove;
            m_graph.MouseUp += m_graph_MouseUp;
            // 
            // gbProperties
            // 
            gbProperties.AccessibleRole = AccessibleRole.Grouping;
            gbProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            gbProperties.HeaderText = "Properties";
            gbProperties.Location = new System.Drawing.Point(607, 12);
            gbProperties.Name = "gbProperties";
            gbProperties.Size = new System.Drawing.Size(270, 617);
            gbProperties.TabIndex = 1;
            gbProperties.Text = "Properties";
            // 
            // WindowCampaignEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(889, 641);
            Controls.Add(gbProperties);
            Controls.Add(m_graph);
            Name = "WindowCampaignEditor";
            RootElement.ApplyShapeToControl = true;
            Text = "Campaign Editor";
            m_contextMenuStripCampaign.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gbProperties).EndInit();
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            ResumeLayout(false);
        }
    }
}
