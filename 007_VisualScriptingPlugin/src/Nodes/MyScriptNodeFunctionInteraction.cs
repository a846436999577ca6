/*
 * Turns a function node of a visual script graph into an editor node, binding it to a method found
 * by reflection from the signature string stored in its object builder. The constructor first
 * resolves that method, trying several lookups in turn, and then brings older saved data up to
 * date. InitVisuals then builds one row per parameter: editable inputs on the left with optional
 * inline editors, out parameters and the return value on the right, and an instance row when the
 * method needs a target object. Connection callbacks and edits write node ids, parameter names and
 * typed values back into the object builder. RecreateConnections later rebuilds the graph edges
 * from those stored ids.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using VisualScriptingPlugin.Utils;
using Graph.Items;
using VRage.Game;
using VRage.Game.VisualScripting;
using VRageMath;
using System.ComponentModel;
using Graph;
using Color = System.Drawing.Color;

namespace VisualScriptingPlugin.Nodes
{
	public class MyScriptNodeFunctionInteraction : MyScriptNodeInteraction
	{
		/// <summary>
		/// Reconfigured for each parameter's type before a typed text edit is checked.
		/// </summary>
		readonly MyStringValidator m_validator = new MyStringValidator();

		/// <summary>
		/// Composite rows currently on the node; RecreateInputOutputControls removes them all
		/// before it builds new ones.
		/// </summary>
		readonly List<NodeCompositeItem> m_rowItems = new List<NodeCompositeItem>();

		/// <summary>
		/// Maps each parameter label, inline editor and return label to its ParameterInfo, so a row
		/// or control can be traced back to the parameter it stands for.
		/// </summary>
		readonly Dictionary<NodeItem, ParameterInfo> m_itemsToParams = new Dictionary<NodeItem, ParameterInfo>();
		/// <summary>
		/// Inline value editors that are hidden while their row has an incoming connection and
		/// shown again once the last one is removed.
		/// </summary>
		readonly HashSet<NodeItem> m_inputValueControls = new HashSet<NodeItem>();
		/// <summary>
		/// Two variants of the function button exist; only the one matching IsSequentialyDependent
		/// is attached to the node.
		/// </summary>
		private NodeButtonItem m_functionChoiceButtonWithSequence;
		private NodeButtonItem m_functionChoiceButtonWithoutSequence;
		private NodeLabelItem m_instanceLabelItem;
		/// <summary>
		/// Backs HasValidData; most overrides return early while it is false.
		/// </summary>
		private bool m_dataValid;

		private MyObjectBuilder_FunctionScriptNode ObjectBuilder => m_objectBuilder as MyObjectBuilder_FunctionScriptNode;
		public MethodInfo MethodInfo { get; set; }
		public override bool HasValidData => m_dataValid;
		public NodeItem InstanceItem => m_instanceLabelItem;

		/// <summary>
		/// ValidateTheMethodInfo must run first, because Repair reads both MethodInfo and
		/// m_dataValid.
		/// </summary>
		public MyScriptNodeFunctionInteraction(MyObjectBuilder_FunctionScriptNode ob) : base(ob)
		{
			ValidateTheMethodInfo();
			Repair();
		}

		/// <summary>
		/// The node falls back to a plain background colour when the method has no
		/// VisualScriptingMiscData attribute or could not be resolved.
		/// </summary>
		public override void InitVisuals(GraphControl container)
		{
			base.InitVisuals(container);
			Node.Tag = this;
			Node.ShowTitle = false;
			var attr = MethodInfo?.GetCustomAttribute<VisualScriptingMiscData>();
			if (attr != null)
			{
				var color = Color.FromArgb(attr.BackgroundColor);
				Node.BackgroundBrush = new SolidBrush(color);
			}
			else
			{
				Node.BackgroundBrush = new SolidBrush(Color.CadetBlue);
			}
			// Valid only if a signature survived validation; a non-empty Type here means
			// MethodInfo was resolved, because ValidateTheMethodInfo clears Type whenever
			// resolution fails.
			m_dataValid = false;
			m_instanceLabelItem = new NodeLabelItem("Instance", true, false);
			m_functionChoiceButtonWithSequence = new NodeButtonItem("FunctionName", true, true);
			m_functionChoiceButtonWithoutSequence = new NodeButtonItem("FunctionName");
			// The button without sequence connectors is added first, so an unresolved node still
			// shows a button; AdjustSequenceInputOutput swaps it when needed.
			Node.AddItem(m_functionChoiceButtonWithoutSequence);
			if (!string.IsNullOrEmpty(ObjectBuilder.Type))
			{
				m_functionChoiceButtonWithSequence.Text = MethodInfo.Name;
				m_functionChoiceButtonWithoutSequence.Text = MethodInfo.Name;
				AdjustSequenceInputOutput();
				RecreateInputOutputControls();
				m_dataValid = true;
			}
		}

		/// <summary>
		/// Drops the item references and the row list after the base class has disposed of the
		/// node.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			m_functionChoiceButtonWithSequence = null;
			m_functionChoiceButtonWithoutSequence = null;
			m_instanceLabelItem = null;
			m_rowItems.Clear();
		}

		public override string ToString()
		{
			// Produces text such as "Function 12: " followed by the stored signature.
			return "Function " + NodeID + ": " + ObjectBuilder.Type;
		}

		/// <summary>
		/// Clears all connections and swaps in the button whose connectors match
		/// IsSequentialyDependent, so only one button is ever attached.
		/// </summary>
		void AdjustSequenceInputOutput()
		{
			Node.ClearConnections();
			Node.RemoveItem(m_functionChoiceButtonWithoutSequence);
			Node.RemoveItem(m_functionChoiceButtonWithSequence);
			if (!IsSequentialyDependent)
			{
				Node.AddItem(m_functionChoiceButtonWithoutSequence);
			}
			else
			{
				Node.AddItem(m_functionChoiceButtonWithSequence);
			}
		}

		/// <summary>
		/// Resets every stored binding: sequence ids go back to -1 and the instance id goes back to
		/// its default.
		/// </summary>
		void ClearObjectBuilderData()
		{
			ObjectBuilder.InputParameterValues.Clear();
			ObjectBuilder.InstanceInputID = MyVariableIdentifier.Default;
			ObjectBuilder.InputParameterIDs.Clear();
			ObjectBuilder.OutputParametersIDs.Clear();
			ObjectBuilder.SequenceInputID = -1;
			ObjectBuilder.SequenceOutputID = -1;
		}

		void WriteObjectBuilderData()
		{
			ObjectBuilder.Type = MyVisualScriptingProxy.Signature(MethodInfo);
		}

		/// <summary>
		/// Builds the rows from the method signature. For an instance method bool F(int a, out
		/// float b), the inputs are ["int a = ", Instance], the values are [text box], and the
		/// outputs are ["b float", "bool ret"]. Row 0 pairs a with b and holds the text box; row 1
		/// pairs Instance with ret.
		/// </summary>
		void RecreateInputOutputControls()
		{
			ParameterInfo[] parameterInfos = MethodInfo.GetParameters();

			List<NodeItem> inputList = new List<NodeItem>();
			List<NodeItem> valueList = new List<NodeItem>();
			List<NodeItem> outputList = new List<NodeItem>();

			StringBuilder strBuilder = new StringBuilder();

			m_itemsToParams.Clear();

			// For an extension method the first parameter is skipped here; the instance row below
			// supplies it, and GetInputType reports its type.
			int i = 0;
			// ignore this parameter if this is extension method
			if (MethodInfo.IsDefined(typeof(ExtensionAttribute), false))
				i++;

			for (; i < parameterInfos.Length; i++)
			{
				var parameter = parameterInfos[i];
				NodeItem item = null;
				if (parameter.IsOut)
				{
					strBuilder.Append(parameter.Name + " ");
					strBuilder.Append(MyVisualScriptingProxy.ReadableName(parameter.ParameterType));
					outputList.Add(item = new NodeLabelItem(strBuilder.ToString(), false, true));
					strBuilder.Clear();
				}
				else
				{
					strBuilder.Append(MyVisualScriptingProxy.ReadableName(parameter.ParameterType) + " ");
					strBuilder.Append(parameter.Name);

					NodeItem nodeItem = null;
					var parameterType = parameter.ParameterType;
					var val = ObjectBuilder.InputParameterValues.Find(val => val.ParameterName == parameter.Name);
					// Only these types and enums get an inline editor; other input types get none,
					// and their label shows the default value when there is one.
					if (parameterType == typeof(int) ||
						parameterType == typeof(string) ||
						parameterType == typeof(float) ||
						parameterType == typeof(bool) ||
						parameterType == typeof(Vector3D))
					{
						// A value saved in the object builder wins over the parameter's declared
						// default.
						nodeItem = InitValueTextBoxItem(parameter.DefaultValue, val != null ? val.Value : null);
					}
					else if (parameterType == typeof(VRageMath.Color))
					{
						nodeItem = InitColorDropDownItem(parameter.DefaultValue, val != null ? val.Value : null);
					}
					else if (parameterType.IsEnum)
					{
						nodeItem = InitEnumDropDown(parameterType, parameter.DefaultValue, val != null ? val.Value : null);
					}

					if (nodeItem == null)
					{
						if (parameter.HasDefaultValue)
						{
							strBuilder.Append(" = ");
							strBuilder.Append(parameter.DefaultValue);
						}
					}
					else
					{
						// The label ends with " = ", and the editor follows it in the middle of
						// the same row.
						strBuilder.Append(" = ");
						m_itemsToParams.Add(nodeItem, parameter);
						m_inputValueControls.Add(nodeItem);
					}

					// A null is added too, so valueList stays index-aligned with the parameter
					// entries in inputList.
					valueList.Add(nodeItem);
					inputList.Add(item = new NodeLabelItem(strBuilder.ToString(), true, false));
					strBuilder.Clear();
				}

				// Every parameter label is mapped, so an input can have two keys in the map: its
				// label and its editor.
				m_itemsToParams.Add(item, parameter);
				item.DoubleClicked += OnItemDoubleClicked;
			}

			// non static function need instance object as the very first input parameter
			if (!MethodInfo.IsStatic || MethodInfo.IsDefined(typeof(ExtensionAttribute), false))
			{
				// The instance label is added after all parameter inputs, so its row index is past
				// the end of valueList and the row gets no editor.
				inputList.Add(m_instanceLabelItem);
			}

			if (MethodInfo.ReturnType != typeof(void))
			{
				strBuilder.Append(MyVisualScriptingProxy.ReadableName(MethodInfo.ReturnType));
				strBuilder.Append(' ');
				strBuilder.Append("ret");
				NodeLabelItem item;
				outputList.Add(item = new NodeLabelItem(strBuilder.ToString(), false, true));
				// The return value is registered under ReturnParameter; its name is null or empty,
				// which GetParamNameFromConnection turns into "Return".
				m_itemsToParams.Add(item, MethodInfo.ReturnParameter);
			}

			m_rowItems.ForEach(item => { Node.RemoveItem(item); });
			m_rowItems.Clear();

			// Runs as many times as the longer list is long; the shorter side leaves that slot of
			// the row empty.
			for (int j = 0; j < inputList.Count || j < outputList.Count; j++)
			{
				var composite = new NodeCompositeItem(j < inputList.Count ? inputList[j] : null,
					j < outputList.Count ? outputList[j] : null);

				if (j < valueList.Count && valueList[j] != null)
					composite.AddMiddleItem(valueList[j]);

				m_rowItems.Add(composite);
				Node.AddItem(composite);
			}
		}

		/// <summary>
		/// With Ctrl held, double-clicking an unconnected input label of a supported type creates a
		/// constant node and wires it to that row.
		/// </summary>
		void OnItemDoubleClicked(object sender, NodeItemEventArgs nodeItemEventArgs)
		{
			var item = (sender as NodeItem);
			if (item is NodeLabelItem)
			{
				var parentItem = item.ParentItem as NodeCompositeItem;
				// Only the left item of a row with an enabled input reacts.
				if (!item.Input.Enabled || parentItem == null || parentItem.LeftItem != item) return;
				var itemType = m_itemsToParams[item].ParameterType;
				if (VisualScriptingTools.ControlDown)
				{
					// cannot replace the value if this item has already a binding
					if (parentItem.Input.HasConnection) return;
					if (itemType == typeof(int) || itemType == typeof(string) || itemType == typeof(float) ||
						itemType == typeof(bool) || itemType == typeof(VRageMath.Color) || itemType.IsEnum || itemType == typeof(Vector3D))
					{
						var idx = m_rowItems.IndexOf(parentItem);
						var node =
							MyVisualNodeFactory.CreateNode(typeof(MyScriptNodeConstantInteraction),
								new PointF(Node.Location.X - 100, Node.Location.Y + 100 + idx * 35), Container)
								as MyScriptNodeConstantInteraction;
						MyInteractionHandler.Instance.AddInteraction(node);
						Container.Connect(node.Node.Items.First(), parentItem);
					}
				}
			}
		}

		/// <summary>
		/// Text shows the stored value when it is non-empty, otherwise the default's ToString; with
		/// neither, the box stays empty.
		/// </summary>
		NodeTextBoxItem InitValueTextBoxItem(object defaultValue = null, string storedValue = null)
		{
			var item = new NodeTextBoxItem(string.Empty, false);
			if (!string.IsNullOrEmpty(storedValue))
			{
				item.Text = storedValue;
			}
			else if (defaultValue != null)
			{
				item.Text = defaultValue.ToString();
			}
			item.EnableTextWrapping = true;
			item.TextChanged += OnInputTextBoxValueChanged;

			return item;
		}

		/// <summary>
		/// Uses "Blue" when the parameter has no default; a stored name that cannot be selected
		/// falls back to the default.
		/// </summary>
		NodeDropDownItem InitColorDropDownItem(object defaultValue = null, string storedValue = null)
		{
			var item = new NodeDropDownItem(VisualScriptingTools.ColorNameList.ToArray());
			if (defaultValue == null)
				defaultValue = "Blue";
			if (!string.IsNullOrEmpty(storedValue))
			{
				if (!item.TrySelectValue(storedValue) && defaultValue != null)
					item.TrySelectValue(defaultValue.ToString());
			}
			else if (defaultValue != null)
			{
				item.TrySelectValue(defaultValue.ToString());
			}
			item.SelectionChanged += OnInputDropDownValueChanged;

			return item;
		}

		/// <summary>
		/// Lists the enum's names with no initial selection (-1); a saved name is preferred, then
		/// the default's name.
		/// </summary>
		NodeDropDownItem InitEnumDropDown(Type type, object defaultValue = null, string storedValue = null)
		{
			var item = new NodeDropDownItem(type.GetEnumNames(), -1);
			if (!string.IsNullOrEmpty(storedValue))
			{
				if (!item.TrySelectValue(storedValue) && defaultValue != null)
					item.TrySelectValue(defaultValue.ToString());
			}
			else if (defaultValue != null)
			{
				item.TrySelectValue(defaultValue.ToString());
			}
			item.SelectionChanged += OnInputDropDownValueChanged;

			return item;
		}

		/// <summary>
		/// The value entry is created even for an index of -1, but its value is set only when a
		/// real item is chosen.
		/// </summary>
		void OnInputDropDownValueChanged(object sender, AcceptNodeSelectionChangedEventArgs args)
		{
			var combo = sender as NodeDropDownItem;
			if (combo == null) return;

			var parameterInfo = m_itemsToParams[combo];

			var paramValue = GetOrCreateParameterValue(parameterInfo);
			if (args.Index > -1)
			{
				paramValue.Value = combo.Items[args.Index];
			}
		}

		/// <summary>
		/// Invalid text cancels the edit and leaves the stored value unchanged; the value entry is
		/// still created before the check.
		/// </summary>
		void OnInputTextBoxValueChanged(object sender, AcceptNodeTextChangedEventArgs args)
		{
			var textBox = sender as NodeTextBoxItem;
			if (textBox == null) return;

			var parameterInfo = m_itemsToParams[textBox];

			var paramValue = GetOrCreateParameterValue(parameterInfo);
			m_validator.Configure(parameterInfo.ParameterType);
			if (!m_validator.Validate(args.Text))
			{
				args.Cancel = true;
				return;
			}

			paramValue.Value = args.Text;
		}

		/// <summary>
		/// Entries are keyed by parameter name, so repeated calls for one parameter return the same
		/// entry.
		/// </summary>
		MyParameterValue GetOrCreateParameterValue(ParameterInfo info)
		{
			var paramValue = ObjectBuilder.InputParameterValues.Find(val => val.ParameterName == info.Name);
			if (paramValue == null)
			{
				ObjectBuilder.InputParameterValues.Add(paramValue = new MyParameterValue(info.Name));
			}
			return paramValue;
		}

		/// <summary>
		/// Returns null while the data is invalid, and void for connectors outside the parameter
		/// rows, such as the sequence button.
		/// </summary>
		public override Type GetInputType(NodeConnector input)
		{
			if (!HasValidData) return null;
			if (input.Item == m_instanceLabelItem.ParentItem)
			{
				// is it extension method?
				if (MethodInfo.IsDefined(typeof(ExtensionAttribute), false))
				{
					return MethodInfo.GetParameters()[0].ParameterType;
				}
				return MethodInfo.DeclaringType;
			}

			var composite = input.Item as NodeCompositeItem;
			if (composite != null)
				return m_itemsToParams[composite.LeftItem].ParameterType;

			return typeof(void);
		}

		/// <summary>
		/// The type is read from the row's right item, which is an out parameter or the return
		/// value.
		/// </summary>
		public override Type GetOutputType(NodeConnector output)
		{
			if (!HasValidData) return null;
			var composite = output.Item as NodeCompositeItem;
			if (composite != null)
				return m_itemsToParams[composite.RightItem].ParameterType;

			return typeof(void);
		}

		/// <summary>
		/// Once an input row gets a connection, its inline editor is hidden, because the value now
		/// comes from the link.
		/// </summary>
		public override void OnNodeConnected(NodeConnection connection)
		{
			WriteConnectionData(connection, false);

			if (connection.To.Node != Node)
				return;

			var composite = connection.To.Item as NodeCompositeItem;
			if (composite != null)
			{
				foreach (var middle in composite.MiddleItems)
				{
					if (m_inputValueControls.Contains(middle))
						middle.Visible = false;
				}
			}
		}

		/// <summary>
		/// Editors reappear only when the row has no remaining connection.
		/// </summary>
		public override void OnNodeDisconnected(NodeConnection connection)
		{
			WriteConnectionData(connection, true);
			if (connection.To.Node != Node || connection.To.HasConnection)
				return;

			var composite = connection.To.Item as NodeCompositeItem;
			if (composite != null)
			{
				foreach (var middle in composite.MiddleItems)
				{
					if (m_inputValueControls.Contains(middle))
						middle.Visible = true;
				}
			}
		}

		/// <summary>
		/// Mirrors a connection into the object builder; when reset is true the binding is removed
		/// instead of stored.
		/// </summary>
		void WriteConnectionData(NodeConnection connection, bool reset)
		{
			if (!HasValidData) return;
			if (DisableObjectBuilderInteraction)
				return;
			// check for out param value
			if (connection.From.Node == Node)
			{
				// This node is the source here, so the stored id points at the target node.
				var script = connection.To.Node.Tag as MyScriptNodeInteraction;
				if (script != null)
				{
					if (connection.From.Item == m_functionChoiceButtonWithSequence)
					{
						ObjectBuilder.SequenceOutputID = reset ? -1 : script.NodeID;
					}
					else
					{
						// out parameter
						var xnode = ((NodeCompositeItem)connection.From.Item).RightItem;
						var paramInfo = m_itemsToParams[xnode];

						var outParamIds =
							ObjectBuilder.OutputParametersIDs.Find(list => list.OriginName == paramInfo.Name);
						// Find yields an entry with no Ids when no list matches the name; one is
						// created only when connecting, so a disconnect never adds an entry.
						if (!reset && outParamIds.Ids == null)
						{
							outParamIds = new IdentifierList()
							{
								Ids = new List<MyVariableIdentifier>(),
								OriginName = paramInfo.Name,
								OriginType = MyVisualScriptingProxy.Signature(paramInfo.ParameterType)
							};
							ObjectBuilder.OutputParametersIDs.Add(outParamIds);
						}

						// is in the identifier list (might didn't happened if the datacontext is invalid)
						if (outParamIds.Ids != null)
						{
							VisualScriptingTools.WriteConnectionIdentifierValueToList(outParamIds.Ids, script, connection, reset);
						}
					}
				}
			}
			else // this end is output
			{
				// The source script is looked up only when connecting; every reset path below
				// avoids using it.
				var script = reset ? null : connection.From.Node.Tag as MyScriptNodeInteraction;
				if (connection.To.Item == m_instanceLabelItem.ParentItem)
				{
					VisualScriptingTools.WriteConnectionIdentifierValue(ref ObjectBuilder.InstanceInputID, script, connection, reset);
				}
				else if (connection.To.Item == m_functionChoiceButtonWithSequence)
				{
					ObjectBuilder.SequenceInputID = reset ? -1 : script.NodeID;
				}
				else
				{
					// input parameter
					var xnode = ((NodeCompositeItem)connection.To.Item).LeftItem;
					var paramInfo = m_itemsToParams[xnode];
					// Any earlier binding for this parameter name is removed first, so each input
					// keeps at most one identifier.
					var index =
						ObjectBuilder.InputParameterIDs.FindIndex(ident => ident.OriginName == paramInfo.Name);
					if (index != -1)
					{
						ObjectBuilder.InputParameterIDs.RemoveAt(index);
					}

					if (!reset)
					{
						MyVariableIdentifier ident = new MyVariableIdentifier(script.NodeID, script.GetParamNameFromConnection(connection), paramInfo);
						ObjectBuilder.InputParameterIDs.Add(ident);
					}
				}

			}
		}

		/// <summary>
		/// Names the parameter a connection ends on: outputs use their parameter name or "Return",
		/// the instance row uses "Instance", and inputs use the left label's parameter name.
		/// </summary>
		public override string GetParamNameFromConnection(NodeConnection connection)
		{
			if (!HasValidData) return null;
			string name;
			// this end is output
			if (connection.From.Node == Node)
			{
				var node = ((NodeCompositeItem)connection.From.Item).RightItem;
				name = m_itemsToParams[node].Name;
				if (string.IsNullOrEmpty(name))
					name = "Return";

				return name;
			}

			if (connection.To.Item == m_instanceLabelItem.ParentItem)
				return "Instance";

			var node2 = ((NodeCompositeItem)connection.To.Item).LeftItem;
			name = m_itemsToParams[node2].Name;
			return name;
		}

		/// <summary>
		/// Returns the row holding the first mapped item with that parameter name; "Instance" maps
		/// to the instance row.
		/// </summary>
		public override NodeItem GetItemFromParamName(string name)
		{
			if (!HasValidData) return null;
			if (name == "Instance")
				return m_instanceLabelItem.ParentItem;

			foreach (var kv in m_itemsToParams)
			{
				if (kv.Value.Name == name)
					return kv.Key.ParentItem;
			}

			return null;
		}

		/// <summary>
		/// Returns whichever function button is attached, which is the connector for sequence
		/// links.
		/// </summary>
		public override NodeItem GetSequenceFlowItem()
		{
			if (!HasValidData) return null;
			if (!IsSequentialyDependent)
			{
				return m_functionChoiceButtonWithoutSequence;
			}
			return m_functionChoiceButtonWithSequence;
		}

		public override bool IsSequentialyDependent
		{
			get { return MyVisualScriptingProxy.IsSequenceDependent(MethodInfo); }
		}

		/// <summary>
		/// Rebuilds outgoing edges from saved ids: the sequence output and each out or return
		/// value. Ids whose node no longer exists are logged unless suppressed and then dropped.
		/// Input ids are not connected here; they are only filtered.
		/// </summary>
		public override void RecreateConnections()
		{
			if (!m_dataValid) return;
			// sequence output
			if (ObjectBuilder.SequenceOutputID != -1)
			{
				var script = MyInteractionHandler.Instance.TryGetInteractionByID(ObjectBuilder.SequenceOutputID);
				if (script != null)
				{
					if (!IsSequentialyDependent)
					{
						Container.Connect(m_functionChoiceButtonWithoutSequence, script.GetSequenceFlowItem());
					}
					else
					{
						Container.Connect(m_functionChoiceButtonWithSequence, script.GetSequenceFlowItem());
					}
				}
				else
				{
					if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
					{
						VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + ObjectBuilder.SequenceOutputID, VRageEditor.Managers.Logger.LogSeverity.Error);
					}
					ObjectBuilder.SequenceOutputID = -1;
				}
			}

			// output params
			foreach (var cids in ObjectBuilder.OutputParametersIDs)
			{
				// Finds the output item whose parameter name matches the saved origin name; its
				// parent row is the connection source.
				var outNodeKey = (from kv in m_itemsToParams where kv.Value.Name == cids.OriginName select kv.Key).FirstOrDefault();
				for (var i = 0; i < cids.Ids.Count; i++)
				{
					var cid = cids.Ids[i];
					if (cid.NodeID != -1)
					{
						var otherScript = MyInteractionHandler.Instance.TryGetInteractionByID(cid.NodeID);
						if (otherScript != null)
						{
							var targetItem = otherScript.GetItemFromParamName(cid.VariableName);
							if (targetItem != null)
								Container.Connect(outNodeKey.ParentItem, targetItem);
							continue;
						}
					}
					if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
					{
						VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + cid.NodeID, VRageEditor.Managers.Logger.LogSeverity.Error);
					}
					// Stepping i back after a removal keeps the next identifier from being
					// skipped.
					cids.Ids.RemoveAt(i);
					i--;
				}
			}

			VisualScriptingTools.CheckAndRemoveInvalid(ObjectBuilder.InputParameterIDs);
		}

		/// <summary>
		/// Returns null for invalid nodes; otherwise the base copy is completed with the signature,
		/// type names, values and remapped bindings.
		/// </summary>
		public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
		{
			if (!HasValidData) return null;
			if (!(base.GetObjectBuilderCopy(copyId, idChangeMap) is MyObjectBuilder_FunctionScriptNode ob)) return null;

			// already got the NodeID & other attributes which has been copied in the base call
			ob.Type = ObjectBuilder.Type;
			ob.DeclaringType = ObjectBuilder.DeclaringType;
			ob.ExtOfType = ObjectBuilder.ExtOfType;
			ob.SequenceInputID = Copy(ObjectBuilder.SequenceInputID, idChangeMap);
			ob.SequenceOutputID = Copy(ObjectBuilder.SequenceOutputID, idChangeMap);

			ob.InstanceInputID = Copy(ObjectBuilder.InstanceInputID, idChangeMap);

			Copy(ObjectBuilder.InputParameterValues, ob.InputParameterValues);
			Copy(ObjectBuilder.InputParameterIDs, ob.InputParameterIDs, idChangeMap);
			Copy(ObjectBuilder.OutputParametersIDs, ob.OutputParametersIDs, idChangeMap);

			// Version 1 marks the copy as already current, so Repair leaves it unchanged.
			ob.Version = 1;
			return ob;
		}

		/// <summary>
		/// Clears any sequence, instance, input or output binding whose node id is not in validIds.
		/// </summary>
		public override void RemoveInvalidConnections(HashSet<int> validIds)
		{
			// removing invalid sequence connections ids
			if (!validIds.Contains(ObjectBuilder.SequenceOutputID))
			{
				ObjectBuilder.SequenceOutputID = -1;
			}
			if (!validIds.Contains(ObjectBuilder.SequenceInputID))
			{
				ObjectBuilder.SequenceInputID = -1;
			}
			// removing invalid instance id
			if (!validIds.Contains(ObjectBuilder.InstanceInputID.NodeID))
			{
				ObjectBuilder.InstanceInputID = MyVariableIdentifier.Default;
			}
			// removing invalid param (out & in) ids
			RemoveInvalids(ObjectBuilder.InputParameterIDs, validIds);
			foreach (var idList in ObjectBuilder.OutputParametersIDs)
			{
				RemoveInvalids(idList, validIds);
			}
		}

		/// <summary>
		/// Runs once per object builder below version 1. It rewrites the stored names and type
		/// signatures by position: the i-th input id takes the i-th non-out parameter, and output
		/// lists take the return value and then the out parameters. For bool F(int a, out float b)
		/// the outputs are [ret, b], so a third stored output list would be removed.
		/// </summary>
		private void Repair()
		{
			// exit if the ob has been repaired already
			if (ObjectBuilder.Version == 1) return;
			// if we've got invalid or non existing method then exit (not possible to restore data)
			if (!m_dataValid) return;

			// repair the identifiers name and signature
			var infos = MethodInfo.GetParameters();
			var inputInfos = new List<ParameterInfo>();
			var outputInfos = new List<ParameterInfo>();
			if (MethodInfo.ReturnType != typeof(void))
			{
				// if there is a return value I've no other choice than to consider it the first output value
				outputInfos.Add(MethodInfo.ReturnParameter);
			}
			foreach (var info in infos)
			{
				if (info.IsOut)
					outputInfos.Add(info);
				else
					inputInfos.Add(info);
			}

			// update the names of the inputIDs
			for (var i = 0; i < ObjectBuilder.InputParameterIDs.Count; i++)
			{
				var paramIdentifier = ObjectBuilder.InputParameterIDs[i];
				// Assumes the stored input ids are in the same order as the method's input
				// parameters.
				paramIdentifier.OriginName = inputInfos[i].Name;
				paramIdentifier.OriginType = MyVisualScriptingProxy.Signature(inputInfos[i].ParameterType);
				ObjectBuilder.InputParameterIDs[i] = paramIdentifier;
			}

			for (var i = 0; i < ObjectBuilder.OutputParametersIDs.Count; i++)
			{
				if (outputInfos.Count <= i)
				{
					ObjectBuilder.OutputParametersIDs.RemoveAt(i);
					i--;
					continue;
				}

				var idList = ObjectBuilder.OutputParametersIDs[i];
				idList.OriginName = outputInfos[i].Name;
				idList.OriginType = MyVisualScriptingProxy.Signature(outputInfos[i].ParameterType);
				for (var j = 0; j < idList.Ids.Count; j++)
				{
					var paramIdentifier = idList.Ids[j];
					paramIdentifier.OriginName = outputInfos[i].Name;
					paramIdentifier.OriginType = MyVisualScriptingProxy.Signature(outputInfos[i].ParameterType);
					idList.Ids[j] = paramIdentifier;
				}
				ObjectBuilder.OutputParametersIDs[i] = idList;
			}

			ObjectBuilder.Version = 1;
		}

		/// <summary>
		/// Tries, in order: the full signature; the declaring type plus the signature; the
		/// compatibility table, which rewrites Type on success; the active script interface; and
		/// finally TryToRecoverMethodInfo, which can rewrite Type by ref. If all fail, Type is
		/// cleared and the node is marked invalid.
		/// </summary>
		private void ValidateTheMethodInfo()
		{
			// if there is no signature then we have an empty node.
			m_dataValid = !string.IsNullOrEmpty(ObjectBuilder.Type);

			MethodInfo = MyVisualScriptingProxy.GetMethod(ObjectBuilder.Type);
			if (MethodInfo == null && !string.IsNullOrEmpty(ObjectBuilder.DeclaringType))
			{
				var obType = MyVisualScriptingProxy.GetType(ObjectBuilder.DeclaringType);
				if (obType != null)
				{
					MethodInfo = MyVisualScriptingProxy.GetMethod(obType, ObjectBuilder.Type);
				}
			}
			// if this method doesn't work let's try it in our method fix database
			if (MethodInfo == null)
			{
				// A newer signature is adopted only if it also resolves to a method; the change is
				// logged with the old and new text.
				var guessSignature = VisualScriptingTools.CompatibilityTable.GetUpToDateSignature(ObjectBuilder.Type);
				if (!string.IsNullOrEmpty(guessSignature))
				{
					MethodInfo = MyVisualScriptingProxy.GetMethod(guessSignature);
					if (MethodInfo != null)
					{
						VisualScriptingTools.Log.AddLog("Function signature updated: " + NodeID + " old: " + ObjectBuilder.Type + " new: " + guessSignature, VRageEditor.Managers.Logger.LogSeverity.Info);
						ObjectBuilder.Type = guessSignature;
					}
				}
			}

			// we're still not recovered using the usual methods, check if we're inside the active script interface
			if (MethodInfo == null && MyInteractionHandler.Instance.ActiveScriptInterface != null && !string.IsNullOrEmpty(ObjectBuilder.Type))
			{
				// Strips the interface's full name and the separator after it, and cuts the text
				// from "(" on, leaving the bare method name. Signatures with no "(" after that
				// separator are skipped.
				var strippedSig = ObjectBuilder.Type.Replace(MyInteractionHandler.Instance.ActiveScriptInterface.FullName, "");
				if (strippedSig.IndexOf('(') > 0)
				{
					strippedSig = strippedSig.Remove(0, 1);
					strippedSig = strippedSig.Remove(strippedSig.IndexOf('('));
					MethodInfo = MyInteractionHandler.Instance.ActiveScriptInterface.GetMethod(strippedSig);
				}
			}


			// well we don't have a method info... let's try to fix this
			// Note: this is the last chance check. If it fails the method is invalid
			if (MethodInfo == null && !string.IsNullOrEmpty(ObjectBuilder.DeclaringType))
			{
				Type declaringType = string.IsNullOrEmpty(ObjectBuilder.DeclaringType) ? null : MyVisualScriptingProxy.GetType(ObjectBuilder.DeclaringType);
				Type extOfType = string.IsNullOrEmpty(ObjectBuilder.ExtOfType) ? null : MyVisualScriptingProxy.GetType(ObjectBuilder.ExtOfType);

				MethodInfo refMethodInfo = null;
				MyVisualScriptingProxy.TryToRecoverMethodInfo(ref ObjectBuilder.Type, declaringType, extOfType, ref refMethodInfo);
				MethodInfo = refMethodInfo;
			}

			// if it's still invalid the method info has still not been recoverd... its lost.
			if (MethodInfo == null)
			{
				// Clearing Type makes InitVisuals skip building rows for this node.
				VisualScriptingTools.Log.AddLog("Node: " + NodeID + " Has invalid signature that cannot be recovered and will be removed. Previous signature: " + ObjectBuilder.Type, VRageEditor.Managers.Logger.LogSeverity.Error);
				ObjectBuilder.Type = null;
				m_dataValid = false;
			}

		}
	}
}
