/*
 * Edits one variable declaration on the script graph and keeps its object builder in step with the
 * node's controls. InitVisuals builds a name box, a type dropdown, and either a single value box
 * or X, Y and Z rows plus a vector output label. It then subscribes the change handlers, which
 * validate text, cancel rejected edits and write accepted ones to the builder. m_currentType,
 * chosen from the dropdown, decides which controls are shown, what type the connectors report and
 * which of four output id lists a new connection is recorded in. RecreateConnections rebuilds
 * links from those lists, and copying and pruning cover all four.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Graph;
using Graph.Items;
using System.ComponentModel;
using System.Linq;
using VisualScriptingPlugin.Utils;
using VRage.Game;
using VRage.Game.VisualScripting;
using VRageEditor.Managers.Logger;
using VRageMath;
using Color = System.Drawing.Color;

namespace VisualScriptingPlugin.Nodes
{
    /// <summary>
    /// Raises NameChanged after an accepted rename, TypeChanged once a type switch has been written
    /// to the builder, and Removed at the start of Dispose.
    /// </summary>
    public class MyScriptNodeVariableInteraction : MyScriptNodeInteraction
    {
        /// <summary>
        /// Holds the literal for non-vector types and is the output connector for them; it stays in
        /// the node only for value types and strings.
        /// </summary>
        private NodeTextBoxItem m_valueBox;
        private NodeDropDownItem m_typeDropDown;
        private NodeTextBoxItem m_variableNameBox;

        /// <summary>
        /// The three component editors used while the type is Vector3D; each has its own output
        /// connector and its own output id list in the builder.
        /// </summary>
        private NodeTextBoxItem m_vectorXBox;
        private NodeTextBoxItem m_vectorYBox;
        private NodeTextBoxItem m_vectorZBox;
        /// <summary>
        /// A label whose output connector carries the whole Vector3D; GetInputType and
        /// GetOutputType fall back to Vector3D for it when no type is known.
        /// </summary>
        private NodeLabelItem m_vectorOutputDummy;

        /// <summary>
        /// Each row pairs a label with its box so SwitchToVector and the other switch methods can
        /// add or remove it as one item.
        /// </summary>
        private NodeCompositeItem m_vectorX;
        private NodeCompositeItem m_vectorY;
        private NodeCompositeItem m_vectorZ;

        /// <summary>
        /// Set in InitVisuals and on every dropdown change, and cleared in Dispose; it is null
        /// before InitVisuals runs.
        /// </summary>
        private Type m_currentType;

        private readonly MyStringValidator m_valueValidator = new MyStringValidator();
        private readonly MyStringValidator m_nameValidator = new MyStringValidator();

        /// <summary>
        /// The cast fails if the node was built from a builder of another type.
        /// </summary>
        public new MyObjectBuilder_VariableScriptNode ObjectBuilder => (MyObjectBuilder_VariableScriptNode) m_objectBuilder;

        public event Action<string> NameChanged;
        public event Action<Type> TypeChanged;
        public event Action Removed;

        public string VariableName => ObjectBuilder.VariableName;

        /// <summary>
        /// Resolved from the stored signature on every call, so it can differ from m_currentType
        /// until a type change writes VariableType.
        /// </summary>
        public Type Type => MyVisualScriptingProxy.GetType(ObjectBuilder.VariableType);

        public MyStringValidator Validator => m_valueValidator;

        public override string ToString()
        {
            return "Variable " + NodeID + ": " + ObjectBuilder.VariableName + " " + ObjectBuilder.VariableType;
        }

        public MyScriptNodeVariableInteraction(MyObjectBuilder_VariableScriptNode ob) : base(ob) { }

        public override void InitVisuals(GraphControl container)
        {
            base.InitVisuals(container);

            Node.Title = "Variable";
            Node.BackgroundBrush = new SolidBrush(Color.GreenYellow);

            Node.Tag = this;

            // Names are built in SupportedTypes order, so a dropdown index is also an index into
            // SupportedTypes; OnVariableTypeChanged relies on this.
            var typeNames = MyVisualScriptingProxy.SupportedTypes.Select(supType => MyVisualScriptingProxy.ReadableName(supType)).ToArray();

            var nameLabel = new NodeTwoSideLabelItem("Name:", null);
            var typeLabel = new NodeTwoSideLabelItem("Type:", null);

            // Linear search for the type whose signature equals the stored VariableType; an
            // unknown or empty signature leaves the index at Count, which is then reset to 0 so
            // the first supported type is used.
            int currentTypeIndex = 0;
            for (; currentTypeIndex < MyVisualScriptingProxy.SupportedTypes.Count; ++currentTypeIndex)
                if (MyVisualScriptingProxy.Signature(MyVisualScriptingProxy.SupportedTypes[currentTypeIndex]) == ObjectBuilder.VariableType)
                    break;

            if (currentTypeIndex >= MyVisualScriptingProxy.SupportedTypes.Count)
                currentTypeIndex = 0;

            m_currentType = MyVisualScriptingProxy.SupportedTypes[currentTypeIndex];
            m_variableNameBox = new NodeTextBoxItem(ObjectBuilder.VariableName);
            // Vector boxes start at "0" and only get the builder's components when SwitchToVector
            // runs.
            m_vectorXBox = new NodeTextBoxItem("0", false, true);
            m_vectorYBox = new NodeTextBoxItem("0", false, true);
            m_vectorZBox = new NodeTextBoxItem("0", false, true);
            m_vectorOutputDummy = new NodeLabelItem("Vector3D", false, true);
            // Created with index 0; the real selection is assigned once the items exist.
            m_typeDropDown = new NodeDropDownItem(typeNames, 0, false, false);
            m_valueBox = new NodeTextBoxItem(ObjectBuilder.VariableValue, false, true);

            //set current value properly
            m_typeDropDown.SelectedIndex = currentTypeIndex;

            //Validator
            m_valueValidator.Configure(MyVisualScriptingProxy.SupportedTypes[m_typeDropDown.SelectedIndex]);
            // The name validator checks identifiers, while the value validator follows the current
            // type and is reconfigured on every type change.
            m_nameValidator.IsVariableName = true;

            //Registering events for running code
            m_variableNameBox.TextChanged += OnVariableNameChanged;
            // Subscribed only after SelectedIndex has been assigned, so the initial selection
            // cannot run OnVariableTypeChanged and reset the stored value.
            m_typeDropDown.SelectionChanged += OnVariableTypeChanged;
            m_valueBox.TextChanged += OnValueBoxValueChanged;
            // One handler serves the value box and all three vector boxes; it tells them apart by
            // sender.
            m_vectorXBox.TextChanged += OnValueBoxValueChanged;
            m_vectorYBox.TextChanged += OnValueBoxValueChanged;
            m_vectorZBox.TextChanged += OnValueBoxValueChanged;

            //Adding label for vector3D
            var xLabel = new NodeLabelItem("X:");
            var yLabel = new NodeLabelItem("Y:");
            var zLabel = new NodeLabelItem("Z:");
            m_vectorX = new NodeCompositeItem(xLabel, m_vectorXBox);
            m_vectorY = new NodeCompositeItem(yLabel, m_vectorYBox);
            m_vectorZ = new NodeCompositeItem(zLabel, m_vectorZBox);

            var labelValue = new NodeCompositeItem(nameLabel, m_variableNameBox);
            Node.AddItem(labelValue);

            labelValue = new NodeCompositeItem(typeLabel, m_typeDropDown);
            Node.AddItem(labelValue);

            // Reference types other than string carry no literal value, so the value box is shown
            // only for value types and strings.
            if(!m_currentType.IsClass || m_currentType == typeof(string))
                Node.AddItem(m_valueBox);

            // Vector3D is a value type, so the value box was just added; SwitchToVector removes it
            // again and shows the X, Y and Z rows and the output label.
            if(IsTypeOfVector3())
                SwitchToVector();
        }

        private bool IsTypeOfVector3()
        {
            return m_currentType == typeof(Vector3D);
        }

        /// <summary>
        /// Any cancelled edit leaves the builder untouched. The new name must first pass identifier
        /// validation, then must not equal, by a case-sensitive match, the name of any variable in
        /// DeclaredVariables.
        /// </summary>
        private void OnVariableNameChanged(object sender, AcceptNodeTextChangedEventArgs args)
        {
            if (!m_nameValidator.Validate(args.Text))
            {
                args.Cancel = true;
                VisualScriptingTools.Log.AddLog("Provided variable name is not valid.", LogSeverity.Error);
                return;
            }

            if (MyInteractionHandler.Instance.DeclaredVariables.Any(variable => variable.VariableName == args.Text))
            {
                args.Cancel = true;
                VisualScriptingTools.Log.AddLog("This variable already exists, try another name", LogSeverity.Error);
                return;
            }

            // The builder changes only after both checks pass, and listeners learn the new name
            // afterwards.
            ObjectBuilder.VariableName = args.Text;
            NameChanged?.Invoke(args.Text);
        }

        private void OnValueBoxValueChanged(object sender, AcceptNodeTextChangedEventArgs args)
        {
            // With builder interaction disabled the edit is neither stored nor cancelled.
            if(DisableObjectBuilderInteraction)
                return;

            // Vector text bypasses the value validator: the text must parse as a double, and it is
            // written to the component matching the sender, so "1.5" in the Y box sets Vector.Y to
            // 1.5 while "abc" cancels the edit.
            if (m_currentType == typeof(Vector3D))
            {
                double val;
                if (!Double.TryParse(args.Text, out val))
                {
                    args.Cancel = true;
                    return;
                }

                if (sender == m_vectorXBox)
                {
                    ObjectBuilder.Vector.X = Double.Parse(args.Text);
                }

                if (sender == m_vectorYBox)
                {
                    ObjectBuilder.Vector.Y = double.Parse(args.Text);
                }

                if (sender == m_vectorZBox)
                {
                    ObjectBuilder.Vector.Z = double.Parse(args.Text);
                }

                // Returns so vector text never reaches VariableValue.
                return;
            }

            // Everything else is checked by the validator configured for m_currentType; rejected
            // text is cancelled and not stored.
            if (!m_valueValidator.Validate(args.Text))
            {
                args.Cancel = true;
                return;
            }

            if(sender is NodeTextBoxItem)
                ObjectBuilder.VariableValue = args.Text;
        }

        private void OnVariableTypeChanged(object sender, AcceptNodeSelectionChangedEventArgs args)
        {
            // The node is taken out of the container and put back before any item is swapped.
            VisualScriptingTools.ForceRemove(Node, Container);
            Container.AddNode(Node);

            // args.Index maps straight into SupportedTypes because the dropdown was filled in that
            // order.
            m_currentType = MyVisualScriptingProxy.SupportedTypes[args.Index];
            m_valueValidator.Configure(m_currentType);

            // A negative PreviousIndex means there was no prior selection, so previousType is
            // null.
            var previousType = args.PreviousIndex >= 0 ? MyVisualScriptingProxy.SupportedTypes[args.PreviousIndex] : null;
            // Restores the single value box when leaving Vector3D, or when going from a non-string
            // reference type to a value type; for example Vector3D to int removes the vector rows
            // and shows VariableValue in the value box again.
            if (args.PreviousIndex == MyVisualScriptingProxy.SupportedTypes.IndexOf(typeof(Vector3D)) ||
                (previousType != null && previousType.IsClass && previousType != typeof(string) && !m_currentType.IsClass))
            {
                SwitchToInput();
            }

            if (m_currentType == typeof(Vector3D))
            {
                SwitchToVector();
            }

            // Any reference type hides every value control and clears the literal; a string then
            // reaches the branch below, which puts the value box back, empty.
            if (m_currentType.IsClass)
            {
                SwitchToReferenceType();
                ObjectBuilder.VariableValue = string.Empty;
            }

            //Update values
            if (m_currentType == typeof(string))
            {
                SwitchToInput();
                ObjectBuilder.VariableValue = string.Empty;
            }
            else if (m_currentType == typeof(int))
            {
                // Numeric targets reuse the visible text when it parses in the new type and
                // otherwise get "0": float "2.5" becomes "0" as an int, while int "42" stays "42"
                // as a float. Other types, Vector3D included, keep VariableValue as it was.
                int val;
                ObjectBuilder.VariableValue = int.TryParse(m_valueBox.Text, out val) ? val.ToString() : "0";
            }
            else if (m_currentType == typeof(float))
            {
                float val;
                ObjectBuilder.VariableValue = float.TryParse(m_valueBox.Text, out val) ? val.ToString() : "0";
            }
            else if (m_currentType == typeof(long))
            {
                long val;
                ObjectBuilder.VariableValue = long.TryParse(m_valueBox.Text, out val) ? val.ToString() : "0";
            }

            // The value box mirrors the builder even while it is hidden.
            m_valueBox.Text = ObjectBuilder.VariableValue;
            // Stored as a signature, the same form InitVisuals matches against when the node is
            // loaded.
            ObjectBuilder.VariableType = MyVisualScriptingProxy.Signature(m_currentType);

            // Raised last, so listeners see the builder already carrying the new type and value.
            TypeChanged?.Invoke(m_currentType);
        }

        public override void Dispose()
        {
            // Listeners are notified before base.Dispose runs and before any control is released.
            Removed?.Invoke();
            base.Dispose();

            m_valueBox = null;
            m_typeDropDown = null;
            m_variableNameBox = null;

            m_vectorXBox = null;
            m_vectorYBox = null;
            m_vectorZBox = null;
            m_vectorOutputDummy = null;

            m_currentType = null;

            m_vectorX = null;
            m_vectorY = null;
            m_vectorZ = null;
        }

        /// <summary>
        /// Drops the value box, loads X, Y and Z from the builder's Vector, then adds the three
        /// rows and the output label, in that order.
        /// </summary>
        private void SwitchToVector()
        {
            Node.RemoveItem(m_valueBox);

            //Recalculate visible value
            m_vectorXBox.Text = ObjectBuilder.Vector.X.ToString();
            m_vectorYBox.Text = ObjectBuilder.Vector.Y.ToString();
            m_vectorZBox.Text = ObjectBuilder.Vector.Z.ToString();

            Node.AddItem(m_vectorX);
            Node.AddItem(m_vectorY);
            Node.AddItem(m_vectorZ);

            Node.AddItem(m_vectorOutputDummy);
        }

        /// <summary>
        /// Leaves only the name and type rows, since non-string reference types carry no literal.
        /// </summary>
        private void SwitchToReferenceType()
        {
            Node.RemoveItem(m_vectorX);
            Node.RemoveItem(m_vectorY);
            Node.RemoveItem(m_vectorZ);
            Node.RemoveItem(m_vectorOutputDummy);

            Node.RemoveItem(m_valueBox);
        }

        private void SwitchToInput()
        {
            // The text is refreshed from the builder before the box is added back.
            m_valueBox.Text = ObjectBuilder.VariableValue;
            Node.RemoveItem(m_vectorX);
            Node.RemoveItem(m_vectorY);
            Node.RemoveItem(m_vectorZ);
            Node.RemoveItem(m_vectorOutputDummy);

            Node.AddItem(m_valueBox);
        }

        /// <summary>
        /// Every input reports m_currentType once it is set; the fallback applies only while it is
        /// null.
        /// </summary>
        public override Type GetInputType(NodeConnector input)
        {
            if (m_currentType == null)
            {
                if (input.Item == m_vectorOutputDummy)
                    return typeof(Vector3D);
                return typeof(float);
            }

            return m_currentType;
        }

        public override Type GetOutputType(NodeConnector output)
        {
            // Uses the type resolved from the builder rather than m_currentType; the two agree
            // after a type change because VariableType is rewritten there.
            var type = Type;
            if (type == null)
            {
                if (output.Item == m_vectorOutputDummy)
                    return typeof(Vector3D);
                return typeof(float);
            }
                
            return type;
        }

        public override void OnNodeConnected(NodeConnection connection)
        {
            // Connecting records the link in the builder; disconnecting passes reset so it is
            // cleared.
            WriteConnectionData(connection, false);
        }

        public override void OnNodeDisconnected(NodeConnection connection)
        {
            WriteConnectionData(connection, true);
        }

        /// <summary>
        /// Only links that start at this node get a name, and the names are the same keys
        /// GetItemFromParamName maps back, so stored links can be rebuilt; the vector output label
        /// has no name and yields null.
        /// </summary>
        public override string GetParamNameFromConnection(NodeConnection connection)
        {
            if (connection.From.Node == Node)
            {
                if (connection.From.Item == m_valueBox)
                    return "Value";
                if (connection.From.Item == m_vectorXBox)
                    return "Vector_X";
                if (connection.From.Item == m_vectorYBox)
                    return "Vector_Y";
                if (connection.From.Item == m_vectorZBox)
                    return "Vector_Z";
            }
            return null;
        }

        public override NodeItem GetItemFromParamName(string name)
        {
            switch (name)
            {
                case "Value": return m_valueBox;
                case "Vector_X": return m_vectorXBox;
                case "Vector_Y": return m_vectorYBox;
                case "Vector_Z": return m_vectorZBox;
            }
            return null;
        }

        public override NodeItem GetSequenceFlowItem()
        {
            // A variable node has no sequence flow connector, only data outputs.
            return null;
        }

        /// <summary>
        /// Needs the controls from InitVisuals. Each of the four lists is walked with a manual
        /// index: an entry whose target node no longer exists is removed and the index is not
        /// advanced, so with [A, missing, B] A is connected, the middle entry dropped, and B, now
        /// at index 1, connected next.
        /// </summary>
        public override void RecreateConnections()
        {
            int i = 0;
            while(i < ObjectBuilder.OutputNodeIds.Count)
            {
                var outId = ObjectBuilder.OutputNodeIds[i];
                var interaction = MyInteractionHandler.Instance.TryGetInteractionByID(outId.NodeID);

                if(interaction != null)
                {
                    // The main list links from the vector output label for Vector3D and from the
                    // value box otherwise, so it depends on m_currentType.
                    if (m_currentType == typeof(Vector3D))
                        Container.Connect(m_vectorOutputDummy, interaction.GetItemFromParamName(outId.VariableName));
                    else
                        Container.Connect(m_valueBox, interaction.GetItemFromParamName(outId.VariableName));
                    ++i;
                }
                else
                {
                    ObjectBuilder.OutputNodeIds.RemoveAt(i);
                }
            }
            i = 0;
            while (i < ObjectBuilder.OutputNodeIdsX.Count)
            {
                var outId = ObjectBuilder.OutputNodeIdsX[i];
                var interaction = MyInteractionHandler.Instance.TryGetInteractionByID(outId.NodeID);
                if (interaction != null)
                {
                    Container.Connect(m_vectorXBox, interaction.GetItemFromParamName(outId.VariableName));
                    ++i;
                }
                else
                {
                    ObjectBuilder.OutputNodeIdsX.RemoveAt(i);
                }
            }
            i = 0;
            while (i < ObjectBuilder.OutputNodeIdsY.Count)
            {
                var outId = ObjectBuilder.OutputNodeIdsY[i];
                var interaction = MyInteractionHandler.Instance.TryGetInteractionByID(outId.NodeID);
                if (interaction != null)
                {
                    Container.Connect(m_vectorYBox, interaction.GetItemFromParamName(outId.VariableName));
                    ++i;
                }
                else
                {
                    ObjectBuilder.OutputNodeIdsY.RemoveAt(i);
                }
            }
            i = 0;
            while (i < ObjectBuilder.OutputNodeIdsZ.Count)
            {
                var outId = ObjectBuilder.OutputNodeIdsZ[i];
                var interaction = MyInteractionHandler.Instance.TryGetInteractionByID(outId.NodeID);
                if (interaction != null)
                {
                    Container.Connect(m_vectorZBox, interaction.GetItemFromParamName(outId.VariableName));
                    ++i;
                }
                else
                {
                    ObjectBuilder.OutputNodeIdsZ.RemoveAt(i);
                }
            }
        }

        private void WriteConnectionData(NodeConnection connection, bool reset)
        {
            // While builder interaction is disabled, connection changes are not recorded.
            if(DisableObjectBuilderInteraction)
                return;

            // The target interaction comes from the target node's Tag via as, so it is null when
            // that Tag holds something else.
            var nodeInteraction = connection.To.Node.Tag as MyScriptNodeInteraction;
            // For Vector3D the list is chosen by the connector the link starts at, and a link from
            // none of the four records nothing; for any other type every link goes to the main
            // list.
            if (m_currentType == typeof(Vector3D))
            {
                if (connection.From == m_vectorXBox.Output)
                {
                    VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputNodeIdsX, nodeInteraction, connection, reset);
                    return;
                }
                if (connection.From == m_vectorYBox.Output)
                {
                    VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputNodeIdsY, nodeInteraction, connection, reset);
                    return;
                }
                if (connection.From == m_vectorZBox.Output)
                {
                    VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputNodeIdsZ, nodeInteraction, connection, reset);
                    return;
                }
                if (connection.From == m_vectorOutputDummy.Output)
                {
                    VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputNodeIds, nodeInteraction, connection, reset);
                    return;
                }
            }
            else
            {
                VisualScriptingTools.WriteConnectionIdentifierValueToList(ObjectBuilder.OutputNodeIds, nodeInteraction, connection, reset);
            }
        }

        public override MyObjectBuilder_ScriptNode GetObjectBuilderCopy(int copyId, Dictionary<int, int> idChangeMap = null)
        {
            // If the base copy is not a variable builder, as yields null and null is returned.
            var copiedOB = base.GetObjectBuilderCopy(copyId, idChangeMap) as MyObjectBuilder_VariableScriptNode;
            if (copiedOB != null)
            {
                copiedOB.VariableType = ObjectBuilder.VariableType;
                copiedOB.VariableName = ObjectBuilder.VariableName;
                copiedOB.VariableValue = ObjectBuilder.VariableValue;
                copiedOB.Vector = ObjectBuilder.Vector;

                // Each output id list is copied through Copy with the idChangeMap.
                Copy(ObjectBuilder.OutputNodeIds, copiedOB.OutputNodeIds, idChangeMap);
                Copy(ObjectBuilder.OutputNodeIdsX, copiedOB.OutputNodeIdsX, idChangeMap);
                Copy(ObjectBuilder.OutputNodeIdsY, copiedOB.OutputNodeIdsY, idChangeMap);
                Copy(ObjectBuilder.OutputNodeIdsZ, copiedOB.OutputNodeIdsZ, idChangeMap);
            }

            return copiedOB;
        }

        public override void RemoveInvalidConnections(HashSet<int> validIds)
        {
            // Each of the four output id lists is pruned against validIds.
            RemoveInvalids(ObjectBuilder.OutputNodeIds, validIds);
            RemoveInvalids(ObjectBuilder.OutputNodeIdsX, validIds);
            RemoveInvalids(ObjectBuilder.OutputNodeIdsY, validIds);
            RemoveInvalids(ObjectBuilder.OutputNodeIdsZ, validIds);
        }
    }
}
