/*
 * Runs the editor side of a constant script node. It shows a type drop-down and one value editor
 * that matches the chosen type: a color list, three vector text boxes, an enum list or a free text
 * box. Edits are written back into the node's object builder. InitVisuals builds every editor once
 * but adds only the one matching the stored type, and ChangeValueType later swaps editors and
 * moves the first existing connection onto the new output item. Connecting a first output adopts
 * the connected input's type and locks the drop-down; dropping the last connection resets the type
 * to int and unlocks it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Graph;
using Graph.Items;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.VisualScripting;
using VRageMath;
using Color = VRageMath.Color;

namespace VisualScriptingPlugin.Nodes
{
    /// <summary>
    /// Holds its value in a MyObjectBuilder_ConstantScriptNode, reached through the ObjectBuilder
    /// cast of the base builder.
    /// </summary>
    public class MyScriptNodeConstantInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// A single validator is shared by every type, so Configure must run with the current type
        /// before each Validate call.
        /// </summary>
        private MyStringValidator m_validator = new MyStringValidator();
        private NodeDropDownItem m_enumDropDown;
        private NodeDropDownItem m_colorDropDown;
        private NodeTextBoxItem m_valueBox;

        /// <summary>
        /// The drop-down lists readable names in the same order as m_supportedTypes, so a selected
        /// index can be used directly as a list index.
        /// </summary>
        private NodeDropDownItem m_typeDropDown;
        private NodeTextBoxItem m_vectorXBox, m_vectorYBox, m_vectorZBox;
        private NodeCompositeItem m_vectorX, m_vectorY, m_vectorZ;
        /// <summary>
        /// Serves as the connection source while in Vector3D mode; ChangeValueType and
        /// RecreateConnections use its Output rather than any of the three boxes.
        /// </summary>
        private NodeLabelItem m_vectorOutputDummy;

        /// <summary>
        /// Drives validation in ValueBoxOnTextChanged and the answer of GetOutputType; it can
        /// differ from the drop-down when a connection imposes a type that is not in
        /// m_supportedTypes.
        /// </summary>
        private Type m_currentType;
        /// <summary>
        /// The list order fixes the drop-down indices, and index 0 (int) is the fallback that
        /// GetValueTypeIndex returns.
        /// </summary>
        private List<Type> m_supportedTypes = new List<Type>();

        private MyObjectBuilder_ConstantScriptNode ObjectBuilder
        {
            get { return (MyObjectBuilder_ConstantScriptNode)m_objectBuilder; }
        }

        public override string ToString()
        {
            return $"Constant {NodeID}: {ObjectBuilder.Value}"; 
        }

        public MyScriptNodeConstantInteraction(MyObjectBuilder_ScriptNode ob)
            : base(ob)
        {

        }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);
            Node.Title = "Constant";
            Node.BackgroundBrush = new SolidBrush(System.Drawing.Color.Magenta);
            Node.Tag = this;
            NodeTwoSideLabelItem text = new NodeTwoSideLabelItem("Type:", null);

            // A node saved without a type starts as a string constant.
            if (string.IsNullOrEmpty(ObjectBuilder.Type))
            {
                ObjectBuilder.Type = MyVisualScriptingProxy.Signature(typeof(string));
            }

            m_supportedTypes.Add(typeof(int));
            m_supportedTypes.Add(typeof(float));
            m_supportedTypes.Add(typeof(string));
            m_supportedTypes.Add(typeof(Vector3D));
            m_supportedTypes.Add(typeof(bool));
            m_supportedTypes.Add(typeof(long));
            m_supportedTypes.Add(typeof(Color));

            // A stored signature that matches none of the listed types maps to index 0, so both
            // the drop-down and m_currentType start as int.
            var currentIndex = GetValueTypeIndex(ObjectBuilder.Type);
            m_currentType = m_supportedTypes[currentIndex];
           
            string[] supTypes = m_supportedTypes.Select(supType => MyVisualScriptingProxy.ReadableName(supType)).ToArray();
            m_typeDropDown = new NodeDropDownItem(supTypes, 0, false, false);
            m_typeDropDown.SelectedIndex = currentIndex;
            // The handler is subscribed only after SelectedIndex is set, so that initial
            // assignment cannot reach OnVariableTypeChanged.
            m_typeDropDown.SelectionChanged += OnVariableTypeChanged;


            var top = new NodeCompositeItem(text, m_typeDropDown);
            Node.AddItem(top);

            // Starts with no items; RestoreEnumDropDown fills in the enum names once an enum type
            // is known.
            m_enumDropDown = new NodeDropDownItem(null, 0, false, true);
            m_enumDropDown.SelectionChanged += EnumDropDownOnSelectionChanged;

            m_colorDropDown = new NodeDropDownItem(VisualScriptingTools.ColorNameList.ToArray(), 0, false, true);
            m_colorDropDown.SelectionChanged += ColorDropDownOnSelectionChanged;

            m_valueBox = new NodeTextBoxItem(ObjectBuilder.Value, false, true);
            m_valueBox.EnableTextWrapping = true;
            m_valueBox.TextChanged += ValueBoxOnTextChanged;

            // The vector boxes start at "0" and are overwritten from the builder's Vector only
            // when the stored type is Vector3D.
            m_vectorXBox = new NodeTextBoxItem("0", false, false);
            m_vectorYBox = new NodeTextBoxItem("0", false, false);
            m_vectorZBox = new NodeTextBoxItem("0", false, false);
            m_vectorOutputDummy = new NodeLabelItem("Vector3D", false, true);
            // All three boxes share ValueBoxOnTextChanged, which tells them apart by sender.
            m_vectorXBox.TextChanged += ValueBoxOnTextChanged;
            m_vectorYBox.TextChanged += ValueBoxOnTextChanged;
            m_vectorZBox.TextChanged += ValueBoxOnTextChanged;

            var vectorXBoxText = new NodeLabelItem("X:");
            var vectorYBoxText = new NodeLabelItem("Y:");
            var vectorZBoxText = new NodeLabelItem("Z:");

            m_vectorX = new NodeCompositeItem(vectorXBoxText, m_vectorXBox);
            m_vectorY = new NodeCompositeItem(vectorYBoxText, m_vectorYBox);
            m_vectorZ = new NodeCompositeItem(vectorZBoxText, m_vectorZBox);

            if (!string.IsNullOrEmpty(ObjectBuilder.Type))
            {
                // Resolves the stored signature to a Type so the matching editor can be chosen.
                Type valueType = MyVisualScriptingProxy.GetType(ObjectBuilder.Type);
                if (valueType == typeof(Color))
                {
                    var index = 0;

                    // Looks up the stored value among the color names; when nothing matches, index
                    // ends at Items.Length and the next line falls back to the first color.
                    for (index = 0; index < m_colorDropDown.Items.Length; index++)
                    {
                        if (VisualScriptingTools.ColorNameList[index] == ObjectBuilder.Value)
                            break;
                    }

                    m_colorDropDown.SelectedIndex = index >= m_colorDropDown.Items.Length ? 0 : index;
                    Node.AddItem(m_colorDropDown);
                }
                else if (valueType == typeof(Vector3D))
                {
                    // Copies each stored vector component into its box as text.
                    m_vectorXBox.Text = ObjectBuilder.Vector.X.ToString();
                    m_vectorYBox.Text = ObjectBuilder.Vector.Y.ToString();
                    m_vectorZBox.Text = ObjectBuilder.Vector.Z.ToString();

                    Node.AddItem(m_vectorX);
                    Node.AddItem(m_vectorY);
                    Node.AddItem(m_vectorZ);
                    Node.AddItem(m_vectorOutputDummy);
                }
                else if (valueType.IsEnum)
                {
                    RestoreEnumDropDown(valueType);
                    Node.AddItem(m_enumDropDown);
                }
                else
                {
                    Node.AddItem(m_valueBox);
                }
            }
            else
            {
                Node.AddItem(m_valueBox);
            }
        }

        /// <summary>
        /// Compares each supported type's signature with the given one and returns the first match;
        /// for example, the signature of long gives 5, and an unlisted signature gives 0.
        /// </summary>
        private int GetValueTypeIndex(string valueType)
        {
            int index;
            for (index = 0; index < m_supportedTypes.Count; index++)
            {
                if (MyVisualScriptingProxy.Signature(m_supportedTypes[index]) == valueType)
                    break;
            }

            if (index >= m_supportedTypes.Count)
            {
                index = 0;
            }

            return index;
        }

        /// <summary>
        /// Releases the editor references after the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_valueBox = null;
            m_enumDropDown = null;
            m_colorDropDown = null;
            m_vectorXBox = null;
            m_vectorYBox = null;
            m_vectorZBox = null;
            m_vectorOutputDummy = null;

            m_typeDropDown = null;
            m_vectorX = null;
            m_vectorY = null;
            m_vectorZ = null;
        }

        private void EnumDropDownOnSelectionChanged(object sender, AcceptNodeSelectionChangedEventArgs args)
        {
            // Stores the enum member name as text, not its numeric value.
            ObjectBuilder.Value = m_enumDropDown.Items[args.Index];
        }

        private void ColorDropDownOnSelectionChanged(object sender, AcceptNodeSelectionChangedEventArgs args)
        {
            ObjectBuilder.Value = m_colorDropDown.Items[args.Index];
        }

        /// <summary>
        /// Checks run in this order: empty text clears Value without validation, a null type stores
        /// the text as is, Vector3D parses a single component, and any other type must pass the
        /// validator.
        /// </summary>
        private void ValueBoxOnTextChanged(object sender, AcceptNodeTextChangedEventArgs args)
        {
            if (args.Text.Length == 0)
            {
                ObjectBuilder.Value = string.Empty;
                return;
            }

            if (m_currentType == null)
            {
                ObjectBuilder.Value = args.Text;
                return;
            }

            if (m_currentType == typeof(Vector3D))
            {
                double val;
                // Text that does not parse as a double cancels the edit and leaves the stored
                // Vector unchanged.
                if (!double.TryParse(args.Text, out val))
                {
                    args.Cancel = true;
                    return;
                }

                // Only the component whose box sent the event changes; for example, typing "2.5"
                // in the Y box sets Vector.Y to 2.5. Value is not rewritten here; ChangeValueType
                // writes the "X:.. Y:.. Z:.." text.
                if (sender == m_vectorXBox) ObjectBuilder.Vector.X = double.Parse(args.Text);
                if (sender == m_vectorYBox) ObjectBuilder.Vector.Y = double.Parse(args.Text);
                if (sender == m_vectorZBox) ObjectBuilder.Vector.Z = double.Parse(args.Text);
            }
            else
            {
                // Configures the shared validator for the current type before checking the text.
                m_validator.Configure(m_currentType);

                if (!m_validator.Validate(args.Text))
                {
                    VisualScriptingTools.Log.AddLog("Value you provided does not have desired form.",
                        VRageEditor.Managers.Logger.LogSeverity.Error);
                    // A rejected edit is logged as an error and cancelled, so Value keeps its
                    // previous text.
                    args.Cancel = true;
                    return;
                }

                ObjectBuilder.Value = args.Text;
            }
        }

        /// <summary>
        /// Fills the enum list with the type's member names and selects the stored value. An empty
        /// stored value leaves the selection untouched, and an unknown name selects the first
        /// member and overwrites Value with it.
        /// </summary>
        private void RestoreEnumDropDown(Type type)
        {
            string[] t = type.GetEnumNames();
            m_enumDropDown.Items = t;

            if (!string.IsNullOrEmpty(ObjectBuilder.Value))
            {
                var index = 0;

                for (index = 0; index < t.Length; index++)
                {
                    if (t[index] == ObjectBuilder.Value) break;
                }

                if (index < t.Length)
                {
                    m_enumDropDown.SelectedIndex = index;
                }
                else
                {
                    m_enumDropDown.SelectedIndex = 0;
                    ObjectBuilder.Value = m_enumDropDown.Items[0];
                }
            }
        }

        /// <summary>
        /// Called when the user picks a type; the index maps straight into m_supportedTypes, and
        /// the signature is stored before the editors are swapped.
        /// </summary>
        private void OnVariableTypeChanged(object sender, AcceptNodeSelectionChangedEventArgs e)
        {
            m_currentType = m_supportedTypes[e.Index];
            ObjectBuilder.Type = MyVisualScriptingProxy.Signature(m_currentType);
            ChangeValueType(m_currentType);
        }

        /// <summary>
        /// Applies a type that comes from a connection and syncs the drop-down through
        /// GetValueTypeIndex. A type that is not listed shows as int in the drop-down, while
        /// m_currentType keeps the real type.
        /// </summary>
        private void OnNodeTypeChanged(Type type)
        {
            m_currentType = type;
            ObjectBuilder.Type = MyVisualScriptingProxy.Signature(m_currentType);
            int index = GetValueTypeIndex(ObjectBuilder.Type);
            m_typeDropDown.SelectedIndex = index;
            ChangeValueType(type);
        }

        /// <summary>
        /// Captures the first connection before removing every value editor, then adds only the
        /// editor for the new type and re-points that connection's source to it.
        /// </summary>
        private void ChangeValueType(Type type)
        {
            var con = Node.Connections.FirstOrDefault();
            Node.RemoveItem(m_enumDropDown);
            Node.RemoveItem(m_colorDropDown);
            Node.RemoveItem(m_valueBox);
            Node.RemoveItem(m_vectorX);
            Node.RemoveItem(m_vectorY);
            Node.RemoveItem(m_vectorZ);
            Node.RemoveItem(m_vectorOutputDummy);

            if (type == typeof(Color))
            {
                if (con != null)
                    con.From = m_colorDropDown.Output;
                Node.AddItem(m_colorDropDown);
                // Takes the currently selected color name as the new value.
                ObjectBuilder.Value = m_colorDropDown.Items[m_colorDropDown.SelectedIndex];
            }
            else if (type == typeof(Vector3D))
            {
                Node.AddItem(m_vectorX);
                Node.AddItem(m_vectorY);
                Node.AddItem(m_vectorZ);
                Node.AddItem(m_vectorOutputDummy);
                if (con != null)
                    con.From = m_vectorOutputDummy.Output;
                // Builds the value text from the boxes; for example, boxes holding 1, 2 and 3 give
                // "X:1 Y:2 Z:3".
                ObjectBuilder.Value = $"X:{m_vectorXBox.Text} Y:{m_vectorYBox.Text} Z:{m_vectorZBox.Text}";
            }
            else if (type.IsEnum)
            {
                RestoreEnumDropDown(type);
                Node.AddItem(m_enumDropDown);
                if (con != null)
                    con.From = m_enumDropDown.Output;
            }
            else
            {
                Node.AddItem(m_valueBox);
                if (con != null)
                    con.From = m_valueBox.Output;

                // Keeps the current value if it is valid for the new type and clears it otherwise;
                // switching from string to int keeps "42" but clears "abc".
                m_validator.Configure(type);
                if (!m_validator.Validate(ObjectBuilder.Value))
                {
                    ObjectBuilder.Value = string.Empty;
                    m_valueBox.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// When no type is set and the value box is connected, the type is asked from the first
        /// connected input; with no connection it falls back to int.
        /// </summary>
        public override Type GetOutputType(NodeConnector output)
        {
            if (m_currentType == null)
            {
                if (m_valueBox.Output.HasConnection)
                {
                    var connector = m_valueBox.Output.Connectors.First().To;
                    return (connector.Node.Tag as MyScriptNodeInteraction).GetInputType(connector);
                }

                return typeof(int);
            }
            return m_currentType;
        }
        

        public override void OnNodeConnected(NodeConnection connection)
        {
            WriteConnectionData(connection, false);
        }

        public override void OnNodeDisconnected(NodeConnection connection)
        {
            WriteConnectionData(connection, true);
        }

        /// <summary>
        /// Adds or removes the target in OutputIds and then re-derives the type. Only a new
        /// connection that leaves exactly one id adopts the target's input type; when the list
        /// becomes empty, the type resets to int.
        /// </summary>
        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            if (DisableObjectBuilderInteraction) return;

            MyScriptNodeInteraction other = connection.To.Node.Tag as MyScriptNodeInteraction;
            VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputIds.Ids, other, connection, reset);
            if (!reset && ObjectBuilder.OutputIds.Ids.Count == 1)
            {
                Type type = other.GetInputType(connection.To);
                if (type == null)
                {
                    // A target that reports no input type makes this constant a string.
                    type = typeof(string);
                }

                ObjectBuilder.Type = MyVisualScriptingProxy.Signature(type);
                // For a by-ref input, the last character is trimmed from the signature and the
                // element type is used, so a ref int parameter yields an int constant.
                if (type.IsByRef)
                {
                    ObjectBuilder.Type = ObjectBuilder.Type.Substring(0, ObjectBuilder.Type.Length - 1);
                    type = type.GetElementType();
                }

                OnNodeTypeChanged(type);
                // The type stays locked while an output connection determines it.
                m_typeDropDown.Enabled = false;
            }
            else if(ObjectBuilder.OutputIds.Ids.Count == 0)
            {
                ObjectBuilder.Type = MyVisualScriptingProxy.Signature(typeof(int));
                OnNodeTypeChanged(typeof(int));
                m_typeDropDown.Enabled = true;
            }
        }

        /// <summary>
        /// The node has a single output, always reported under the name "Value".
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            return "Value";
        }

        /// <summary>
        /// Every name maps to m_valueBox, whichever editor is currently shown.
        /// </summary>
        public override NodeItem GetItemFromParamName(string name)
        {
            return m_valueBox;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            return null;
        }

        /// <summary>
        /// Chooses the output item the same way InitVisuals chooses the editor, then walks the
        /// saved ids. The index i advances only after a successful connect, and every other entry
        /// is removed in place; for example, ids [-1, missing node, valid] end as [valid].
        /// </summary>
        public override void RecreateConnections()
        {
            if (ObjectBuilder.OutputIds.Ids.Count == 0) return;
            Type valueType = MyVisualScriptingProxy.GetType(ObjectBuilder.Type);
            NodeItem valueOutput = m_valueBox;
            if (!string.IsNullOrEmpty(ObjectBuilder.Type))
            {
                if (valueType == typeof (Color))
                {
                    valueOutput = m_colorDropDown;
                }
                else if (valueType == typeof (Vector3D))
                {
                    valueOutput = m_vectorOutputDummy;
                }
                else if (valueType.IsEnum)
                {
                    valueOutput = m_enumDropDown;
                }
            }

            int i = 0;
            while (i < ObjectBuilder.OutputIds.Ids.Count)
            {
                MyVariableIdentifier id = ObjectBuilder.OutputIds.Ids[i];
                if (id.NodeID != -1)
                {
                    MyScriptNodeInteraction other =
                        MyInteractionHandler.Instance.TryGetInteractionByID(id.NodeID);
                    if (other != null)
                    {
                        NodeItem otherItem = other.GetItemFromParamName(id.VariableName);
                        if (otherItem != null)
                        {
                            Container.Connect(valueOutput, otherItem);
                            ++i;
                        }
                        else
                        {
                            ObjectBuilder.OutputIds.Ids.RemoveAt(i);
                        }
                    }
                    else
                    {
                        if (!VisualScriptingTools.SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
                        {
                            VisualScriptingTools.Log.AddLog(
                                "Removing corrupted connection to node " + id.NodeID, VRageEditor.Managers.Logger.LogSeverity.Warning);
                        }

                        ObjectBuilder.OutputIds.Ids.RemoveAt(i);
                    }
                }
                else
                {
                    ObjectBuilder.OutputIds.Ids.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Copies value, type and vector, and builds a new output id list through Copy with
        /// idChangeMap, so the copy does not share the original list.
        /// </summary>
        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            MyObjectBuilder_ConstantScriptNode copy = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_ConstantScriptNode;
            if (copy != null)
            {
                copy.Value = ObjectBuilder.Value;
                copy.Type = ObjectBuilder.Type;
                copy.Vector = ObjectBuilder.Vector;
                copy.OutputIds.Ids = new List<MyVariableIdentifier>();
                Copy(ObjectBuilder.OutputIds.Ids, copy.OutputIds.Ids, idChangeMap);
            }

            return copy;
        }

        /// <summary>
        /// Removes from OutputIds the node ids that are not in validIds.
        /// </summary>
        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            RemoveInvalids(ObjectBuilder.OutputIds, validIds);
        }
    }
}
