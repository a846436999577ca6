using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VisualScriptingPlugin;
using Graph;
using VRage;
using VRage.FileSystem;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.Library.Utils;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageEditor.Managers.Logger;
using VRageMath;
using VisualScriptingPlugin.Nodes;
using VisualScriptingPlugin.Utils;
using static VisualScriptingPlugin.Utils.VisualScriptingTools;

namespace VisualScriptingPlugin
{
	public partial class WindowStateMachine : Form, IGraphOwner, ISavableForm
	{
#if RELEASE
		private static int m_idCounter = 0;
#else
		static int m_idCounter = 0;
#endif

		private static readonly float MIN_CONSIDERED_DRAGG_DISTANCE = 5f;

#if RELEASE
		private readonly Dictionary<string, NodeItem> m_stateConnectableItemsByNames = new Dictionary<string, NodeItem>();
		private readonly Dictionary<string, MyObjectBuilder_ScriptSMNode> m_statesByName = new Dictionary<string, MyObjectBuilder_ScriptSMNode>();
		private readonly Dictionary<string, List<MyObjectBuilder_ScriptSMTransition>> m_transitionsByFromNode = new Dictionary<string, List<MyObjectBuilder_ScriptSMTransition>>();
		private readonly Dictionary<int, MyObjectBuilder_ScriptSMTransition> m_transitionsById = new Dictionary<int, MyObjectBuilder_ScriptSMTransition>();
#else
		Dictionary<string, NodeItem> m_stateConnectableItemsByNames = new Dictionary<string, NodeItem>();
		Dictionary<string, MyObjectBuilder_ScriptSMNode> m_statesByName = new Dictionary<string, MyObjectBuilder_ScriptSMNode>();
		Dictionary<string, List<MyObjectBuilder_ScriptSMTransition>> m_transitionsByFromNode = new Dictionary<string, List<MyObjectBuilder_ScriptSMTransition>>();
		Dictionary<int, MyObjectBuilder_ScriptSMTransition> m_transitionsById = new Dictionary<int, MyObjectBuilder_ScriptSMTransition>();
#endif

		string m_name;
		string m_filePath;
		bool m_deserializationInProgress = false;
		Image m_spreadImage, m_joinImage, m_finalImage;

		public string FilePath { get { return m_filePath; } }

		public bool IsDirty
		{
			get { return m_modified; }
			set { m_modified = value; }
		}
		bool m_mouseDown = false;
		bool m_draggOccuredCancelRightClick = false;

		bool m_modified = false;

		Vector2 m_mouseDownPosition = new Vector2(0, 0);

		public WindowStateMachine(string name)
		{
			m_name = name;
			InitializeComponent();

			m_spreadImage = Image.FromFile(Path.Combine(VisualScriptingTools.ContentPath, "split.png")).GetThumbnailImage(32, 32, null, IntPtr.Zero);
			m_joinImage = Image.FromFile(Path.Combine(VisualScriptingTools.ContentPath, "merge.png")).GetThumbnailImage(32, 32, null, IntPtr.Zero);
			m_finalImage = Image.FromFile(Path.Combine(VisualScriptingTools.ContentPath, "final_state.png")).GetThumbnailImage(24, 24, null, IntPtr.Zero);
		}

		public GraphControl GraphControl
		{
			get { return m_graph; }
		}

		public string StateMachineName
		{
			get { return m_name; }
		}

		public void Deserialize(MyObjectBuilder_ScriptSM ob, string filePath)
		{
			bool modRelative = filePath.Contains(MyFileSystem.ModsPath);
			m_deserializationInProgress = true;
			m_name = ob.Name;

			if (ob.Nodes != null)
			{
				foreach (var node in ob.Nodes)
				{
					Node graphNode = null;
					m_statesByName.Add(node.Name, node);

					if (node is MyObjectBuilder_ScriptSMFinalNode)
					{
						graphNode = CreateFinalNode(node.Name);
					}
					else if (node is MyObjectBuilder_ScriptSMSpreadNode)
					{
						graphNode = CreateSpreadNode(node.Name);
					}
					else if (node is MyObjectBuilder_ScriptSMBarrierNode)
					{
						graphNode = CreateWaitForAllNode(node.Name);
					}
					else
					{
						if (node.ScriptFilePath != null)
						{
							if (!modRelative)
							{
								MyInteractionHandler.Instance.Load(Path.Combine(MyFileSystem.ContentPath, node.ScriptFilePath), false);
							}
							else
							{
								string modName = filePath.Replace(MyFileSystem.ModsPath + Path.DirectorySeparatorChar, "");
								modName = modName.Remove(modName.IndexOf(Path.DirectorySeparatorChar));
								string modPath = Path.Combine(MyFileSystem.ModsPath, modName, node.ScriptFilePath);
								string globalPath = Path.Combine(MyFileSystem.ContentPath, node.ScriptFilePath);

								if (MyFileSystem.FileExists(modPath))
								{
									MyInteractionHandler.Instance.Load(modPath, false);
								}
								else if (MyFileSystem.FileExists(globalPath))
								{
									MyInteractionHandler.Instance.Load(globalPath, false);
								}
								else
								{
									MyLog.Default.WriteLine("Unable to locate dependecy file: " + node.ScriptFilePath);
								}
							}
						}

						graphNode = CreateStateNode(node.Name, node.ScriptClassName);
					}

					graphNode.Location = new PointF(node.Position.X, node.Position.Y);
					m_graph.AddNode(graphNode);
				}
			}

			if (ob.Transitions != null)
			{
				foreach (MyObjectBuilder_ScriptSMTransition transition in ob.Transitions)
				{
					NodeItem from = m_stateConnectableItemsByNames[transition.From];
					NodeItem to = m_stateConnectableItemsByNames[transition.To];
					int id = m_idCounter++;
					NodeConnection conn = m_graph.Connect(from, to);
					conn.Name = transition.Name;
					conn.Tag = id;
					m_transitionsById.Add(id, transition);

					if (!m_transitionsByFromNode.ContainsKey(transition.From))
					{
						m_transitionsByFromNode.Add(transition.From, new List<MyObjectBuilder_ScriptSMTransition>());
					}
					m_transitionsByFromNode[transition.From].Add(transition);
				}
			}

			m_filePath = filePath;

			m_deserializationInProgress = false;
		}

		public void Serialize(string filePath)
		{
			string path = filePath.Substring(0, filePath.LastIndexOf('.')) + ".vsc";
			var cursors = GetCursors();
			MyObjectBuilder_ScriptSM ob = new MyObjectBuilder_ScriptSM()
			{
				Name = m_name,
				Nodes = new MyObjectBuilder_ScriptSMNode[m_statesByName.Count],
				Transitions = new MyObjectBuilder_ScriptSMTransition[m_transitionsById.Count],
				Cursors = new MyObjectBuilder_ScriptSMCursor[cursors.Count]
			};

			CommitVisuals();

			int idx = 0;
			foreach (var state in m_statesByName.Values)
			{
				ob.Nodes[idx++] = state;
			}

			idx = 0;
			foreach (var transition in m_transitionsById.Values)
			{
				ob.Transitions[idx++] = transition;
			}

			idx = 0;
			foreach (var cursor in cursors)
			{
				ob.Cursors[idx++] = cursor;
			}

			MyObjectBuilder_VSFiles file = new MyObjectBuilder_VSFiles()
			{
				StateMachine = ob
			};

			bool val = MyObjectBuilderSerializer.SerializeXML(path, false, file);
			if (val)
			{
				Log.AddLog("State machine " + m_name + " successfully saved to " + path, LogSeverity.Debug);
				m_filePath = path;
				m_modified = false;
			}
			else
			{
				Log.AddLog("Error occured during saving process of " + m_name, LogSeverity.Warning);
			}
		}

		List<MyObjectBuilder_ScriptSMCursor> GetCursors()
		{
			var possibleStartingStates = new Dictionary<string, MyObjectBuilder_ScriptSMNode>();
            m_statesByName.ForEach(node => { possibleStartingStates.Add(node.Key, node.Value); });

			foreach (var transition in m_transitionsById.Values)
			{
				possibleStartingStates.Remove(transition.To);
			}

			var cursorList = new List<MyObjectBuilder_ScriptSMCursor>();
            possibleStartingStates.ForEach(node => { cursorList.Add(new MyObjectBuilder_ScriptSMCursor() { NodeName = node.Value.Name }); });

            return cursorList;
		}

		void CreateNodeAtToolStripLocation(Node node, object toolStrip)
		{
			var menuItem = toolStrip as ToolStripMenuItem;

			if (menuItem == null || menuItem.Owner == null)
				return;

			var menuClientPoint = PointToClient(menuItem.Owner.Location);
			var positionOnGRid = m_graph.UnprojectPoint(menuClientPoint);
			node.Location = positionOnGRid;
			m_graph.AddNode(node);
			m_modified = true;
		}

		void stateToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string nodeName = "State_" + m_idCounter++;

			while (m_statesByName.ContainsKey(nodeName))
			{
				nodeName = "State_" + m_idCounter++;
			}

			var stateNode = CreateStateNode(nodeName);
			CreateNodeAtToolStripLocation(stateNode, sender);
			m_statesByName.Add(nodeName, new MyObjectBuilder_ScriptSMNode() { Name = nodeName, Position = new SerializableVector2(stateNode.Location.X, stateNode.Location.Y) });
		}

		private Node CreateStateNode(string nodeName, string selectedScript = null)
		{
			string[] scriptNames = MyInteractionHandler.Instance.MissionLogicScripts;
			Node node = new Node("Objective", null);

			var stateNameItem = new Graph.Items.NodeTextBoxItem(nodeName, true, true);
			int selItemIdx = 0;
			for (int i = 0; i < scriptNames.Length; i++)
			{
				if (scriptNames[i] == selectedScript)
				{
					break;
				}
				++selItemIdx;
			}

            if (selItemIdx == scriptNames.Length)
            {
                selItemIdx = -1;
            }

            var scriptBox = new Graph.Items.NodeDropDownItem(scriptNames, selItemIdx, false, false);
			stateNameItem.TextChanged += new EventHandler<Graph.Items.AcceptNodeTextChangedEventArgs>(StateNameChanged);
			scriptBox.SelectionChanged += new EventHandler<Graph.Items.AcceptNodeSelectionChangedEventArgs>(StateScriptChanged);
			scriptBox.DoubleClicked += (o, args) => { scriptBox.Items = MyInteractionHandler.Instance.MissionLogicScripts; };
			scriptBox.Tag = nodeName;
			node.ShowTitle = true;
			node.AddItem(new Graph.Items.NodeTwoSideLabelItem("Name:", ""));
			node.AddItem(stateNameItem);
			node.AddItem(new Graph.Items.NodeTwoSideLabelItem("Script:", ""));
			node.AddItem(scriptBox);
			node.Tag = stateNameItem.Text;
			m_stateConnectableItemsByNames.Add(nodeName, stateNameItem);
			m_transitionsByFromNode.Add(nodeName, new List<MyObjectBuilder_ScriptSMTransition>());
			return node;
		}

		private void StateScriptChanged(object sender, Graph.Items.AcceptNodeSelectionChangedEventArgs args)
		{
			var dropDown = (Graph.Items.NodeDropDownItem)sender;
			var node = dropDown.Items[args.Index];
			MyObjectBuilder_ScriptSMNode state = m_statesByName[(string)dropDown.Node.Tag];
			string relativePath = MyInteractionHandler.Instance.GetScriptRelativeFilePath(node);

			if (relativePath == null)
			{
				relativePath = MyInteractionHandler.Instance.ForceSaveScript(node);
			}
			state.ScriptClassName = node;
			state.ScriptFilePath = relativePath;
			m_modified = true;
		}

		private void StateNameChanged(object sender, Graph.Items.AcceptNodeTextChangedEventArgs args)
		{
			if (m_statesByName.ContainsKey(args.Text))
			{
				args.Cancel = true;
				return;
			}

			string prev = args.PreviousText;
			string current = args.Text;

			var state = m_statesByName[prev];

			m_statesByName.Remove(prev);
			state.Name = current;
			((NodeItem)sender).Node.Tag = current;
			m_statesByName.Add(current, state);

			NodeItem connItem = m_stateConnectableItemsByNames[prev];
			m_stateConnectableItemsByNames.Remove(prev);
			m_stateConnectableItemsByNames.Add(current, connItem);

			var transitions = m_transitionsByFromNode[prev];
			m_transitionsByFromNode.Remove(prev);
			m_transitionsByFromNode.Add(current, transitions);

			foreach (MyObjectBuilder_ScriptSMTransition trans in m_transitionsById.Values)
			{
				if (trans.From == prev)
				{
					trans.From = current;
				}

				if (trans.To == prev)
				{
					trans.To = current;
				}
			}

			m_modified = true;
		}

		private void CommitVisuals()
		{
			foreach (Node node in m_graph.Nodes)
			{
				MyObjectBuilder_ScriptSMNode script = m_statesByName[(string)node.Tag];
				script.Position.X = node.Location.X;
				script.Position.Y = node.Location.Y;
			}
		}

		private void AddTransition(int id, string name, string from, string to)
		{
			MyObjectBuilder_ScriptSMTransition transition = new MyObjectBuilder_ScriptSMTransition() { Name = name, From = from, To = to };

			if (!m_transitionsByFromNode.ContainsKey(from))
			{
				m_transitionsByFromNode.Add(from, new List<MyObjectBuilder_ScriptSMTransition>());
			}

			m_transitionsByFromNode[from].Add(transition);
			m_transitionsById.Add(id, transition);
			m_modified = true;
		}

		private void RemoveTransition(NodeConnection transition)
		{
			if (transition.Tag == null)
			{
				return;
			}

			int id = (int)transition.Tag;

			if (!m_transitionsById.ContainsKey(id))
			{
				return;
			}

			string from = m_transitionsById[id].From;
			string name = m_transitionsById[id].Name;
			m_transitionsById.Remove(id);

			if (from == null)
			{
				return;
			}

			var transByFrom = m_transitionsByFromNode[from];

			for (int i = 0; i < transByFrom.Count;)
			{
				if (transByFrom[i].Name == name)
				{
					transByFrom.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}

			m_modified = true;
		}

		void spreadToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string nodeName = "Spread_" + m_idCounter++;

			while (m_statesByName.ContainsKey(nodeName))
			{
				nodeName = "Spread_" + m_idCounter++;
			}

			var node = CreateSpreadNode(nodeName);
			CreateNodeAtToolStripLocation(node, sender);
			m_statesByName.Add(nodeName, new MyObjectBuilder_ScriptSMSpreadNode() { Name = nodeName, Position = new SerializableVector2(node.Location.X, node.Location.Y) });
		}

		private Node CreateSpreadNode(string nodeName)
		{
			var node = new Node("Spread", m_spreadImage);
			node.ShowTitle = true;
			node.Tag = nodeName;
			node.AddItem(new Graph.Items.NodeLabelItem("", true, true));
			m_stateConnectableItemsByNames.Add(nodeName, node.Items.First());
			m_transitionsByFromNode.Add(nodeName, new List<MyObjectBuilder_ScriptSMTransition>());

			return node;
		}

		void barrierToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string nodeName = "WaitForAll_" + m_idCounter++;

			while (m_statesByName.ContainsKey(nodeName))
			{
				nodeName = "WaitForAll_" + m_idCounter++;
			}

			var node = CreateWaitForAllNode(nodeName);
			CreateNodeAtToolStripLocation(node, sender);
			m_statesByName.Add(nodeName, new MyObjectBuilder_ScriptSMBarrierNode() { Name = nodeName, Position = new SerializableVector2(node.Location.X, node.Location.Y) });
		}

		void finalToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string nodeName = "Final_" + m_idCounter++;

			while (m_statesByName.ContainsKey(nodeName))
			{
				nodeName = "Final_" + m_idCounter++;
			}

			var node = CreateFinalNode(nodeName);
			CreateNodeAtToolStripLocation(node, sender);
			m_statesByName.Add(nodeName, new MyObjectBuilder_ScriptSMFinalNode() { Name = nodeName, Position = new SerializableVector2(node.Location.X, node.Location.Y) });
		}

		private Node CreateFinalNode(string nodeName)
		{
			var node = new Node("Final", m_finalImage);
			node.ShowTitle = true;
			node.Tag = nodeName;
			node.AddItem(new Graph.Items.NodeLabelItem("", true, false));
			m_stateConnectableItemsByNames.Add(nodeName, node.Items.First());

			return node;
		}

		private Node CreateWaitForAllNode(string nodeName)
		{
			var node = new Node("Wait For All", m_joinImage);
			node.ShowTitle = true;
			node.Tag = nodeName;
			node.AddItem(new Graph.Items.NodeLabelItem("", true, true));
			m_stateConnectableItemsByNames.Add(nodeName, node.Items.First());
			m_transitionsByFromNode.Add(nodeName, new List<MyObjectBuilder_ScriptSMTransition>());

			return node;
		}

		#region GraphEvents
		private void m_graph_Paint(object sender, PaintEventArgs e)
		{
			GraphRenderer.DefaultStyle.Arrow.StraightLinesFromCenter = true;
			GraphRenderer.DefaultStyle.Arrow.FancyShortArrows = false;
			GraphRenderer.DefaultStyle.Arrow.WidenAtEnd = false;
		}

		private void m_graph_ConnectionAdded(object sender, AcceptNodeConnectionEventArgs e)
		{
			if (m_deserializationInProgress)
			{
				return;
			}

			string transitionName = "";
			if (e.Connection.From.Node.Title != "Spread" && e.Connection.From.Node.Title != "Wait For All")
			{
				TextEditForm input = new TextEditForm();
				input.InputText = "Completed";
				var res = input.ShowDialog();
				if (res == DialogResult.OK || res == DialogResult.Yes)
				{
					e.Connection.Name = input.InputText;
					transitionName = input.InputText;
				}
				else
				{
					e.Cancel = true;
					return;
				}
			}

			var id = m_idCounter++;
			e.Connection.Tag = id;
			string toName = (string)e.Connection.To.Node.Tag;
			var toState = m_statesByName[toName];
			string fromName = (string)e.Connection.From.Node.Tag;
			var fromState = m_statesByName[fromName];

			if (!(fromState is MyObjectBuilder_ScriptSMSpreadNode) && m_transitionsByFromNode.ContainsKey(fromName))
			{
				if (fromState is MyObjectBuilder_ScriptSMBarrierNode)
				{
					if (m_transitionsByFromNode[fromName].Count > 0)
					{
						e.Cancel = true;
						return;
					}
				}
				var transitions = m_transitionsByFromNode[fromName];

				if (e.Connection.From.Node.Title != "Spread")
				{
					foreach (MyObjectBuilder_ScriptSMTransition trans in transitions)
					{
						if (trans.Name == transitionName)
						{
							e.Cancel = true;
							return;
						}
					}
				}
			}

			AddTransition(id, transitionName, e.Connection.From.Node.Tag as string, e.Connection.To.Node.Tag as string);
		}

		private void m_graph_ConnectionRemoved(object sender, NodeConnectionEventArgs e)
		{
			RemoveTransition(e.Connection);
		}

		private void m_graph_NodeRemoved(object sender, NodeEventArgs e)
		{
			if (e.Node.Tag is string)
			{
				string name = e.Node.Tag as string;
				m_statesByName.Remove(name);
				m_stateConnectableItemsByNames.Remove(name);
				m_transitionsByFromNode.Remove(name);
			}
		}

		#endregion GraphEvents

		private void m_graph_MouseMove(object sender, MouseEventArgs e)
		{
			float distance = (new Vector2(e.X, e.Y) - m_mouseDownPosition).Length();

			if (m_mouseDown && distance > MIN_CONSIDERED_DRAGG_DISTANCE)
			{
				m_draggOccuredCancelRightClick = true;
			}
		}

		private void m_graph_MouseDown(object sender, MouseEventArgs e)
		{
			m_mouseDown = true;
			m_mouseDownPosition.X = e.X;
			m_mouseDownPosition.Y = e.Y;
		}

		private void m_graph_MouseUp(object sender, MouseEventArgs e)
		{
			m_mouseDown = false;
		}

		private void m_graph_MouseClick(object sender, MouseEventArgs e)
		{
			if (!m_draggOccuredCancelRightClick)
			{
				if (e.Button == MouseButtons.Right)
				{
					m_contextMenu.Show(m_graph, new System.Drawing.Point(e.X, e.Y));
				}
			}
			else
			{
				m_draggOccuredCancelRightClick = false;
			}
		}

		private void m_graph_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && !e.Alt && !e.Shift)
			{
				switch (e.KeyCode)
				{
					case Keys.S:
						Save();
						break;
				}
			}
		}

		public void Save(bool promptForFilePath = false, string missionName = null)
		{
			if (!promptForFilePath && !string.IsNullOrEmpty(m_filePath))
			{
				Serialize(m_filePath);
				return;
			}

			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.DefaultExt = "*.vs";
			saveFileDialog.Filter = "Visual Script files |*.vsc|All files (*.*)|*.*";
			saveFileDialog.InitialDirectory = MyFileSystem.ContentPath;
			saveFileDialog.FileName = m_name + ".vsc";

			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				Serialize(saveFileDialog.FileName);
			}
		}
	} //class EndBracket
} //namespace EndBracket
