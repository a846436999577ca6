/*
 * Each class is the stored form of one kind of node in a visual script graph. It holds that node's
 * settings, such as operation, type or value text, beside its links to other nodes. Every link
 * list starts empty and every single value link starts at MyVariableIdentifier.Default, so a
 * builder created or read without those fields has no links rather than nulls. Where one output
 * may feed several nodes, the output is an IdentifierList, and a list of them gives one per
 * output.
 */
using System.Collections.Generic;
using VRage.ObjectBuilders;

namespace VRage.Game
{
    // The node builders of a visual script. Sequence links are node ids (-1 for none), value links
    // are identifiers. Member names are those the saved scripts use, misspellings included.

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ArithmeticScriptNode : MyObjectBuilder_ScriptNode
    {
        /// <summary>
        /// Each input has both a link (InputAID, InputBID) and a text value (ValueA, ValueB).
        /// </summary>
        public List<MyVariableIdentifier> OutputNodeIDs = new List<MyVariableIdentifier>();
        public string Operation;
        public string Type;
        public MyVariableIdentifier InputAID = MyVariableIdentifier.Default;
        public MyVariableIdentifier InputBID = MyVariableIdentifier.Default;
        public string ValueA;
        public string ValueB;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_BranchingScriptNode : MyObjectBuilder_ScriptNode
    {
        public MyVariableIdentifier InputID = MyVariableIdentifier.Default;
        public int SequenceInputID = -1;
        public int SequenceTrueOutputID = -1;
        /// <summary>
        /// Two sequence outputs follow the branch, one for true and one for false, beside a single
        /// sequence input.
        /// </summary>
        public int SequnceFalseOutputID = -1;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CastScriptNode : MyObjectBuilder_ScriptNode
    {
        public MyVariableIdentifier InputID = MyVariableIdentifier.Default;
        /// <summary>
        /// One value input fans out to several output links, with one sequence input and one
        /// sequence output.
        /// </summary>
        public List<MyVariableIdentifier> OuputIDs = new List<MyVariableIdentifier>();
        public int SequenceInputID = -1;
        public int SequenceOuputID = -1;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ConstantScriptNode : MyObjectBuilder_ScriptNode
    {
        public string Value = string.Empty;
        public string Type;
        /// <summary>
        /// Holds a three-component value alongside the text Value.
        /// </summary>
        public SerializableVector3D Vector;
        public IdentifierList OutputIds = new IdentifierList { Ids = new List<MyVariableIdentifier>() };
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_EventScriptNode : MyObjectBuilder_ScriptNode
    {
        public string Name;
        public int SequenceOutputID = -1;
        /// <summary>
        /// Outputs are kept as three separate lists: link lists, names and type names.
        /// </summary>
        public List<IdentifierList> OutputIDs = new List<IdentifierList>();
        public List<string> OutputNames = new List<string>();
        public List<string> OuputTypes = new List<string>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_KeyEventScriptNode : MyObjectBuilder_EventScriptNode
    {
        /// <summary>
        /// Adds a list of keys to the event node's fields.
        /// </summary>
        public List<string> Keys = new List<string>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_InputScriptNode : MyObjectBuilder_ScriptNode
    {
        /// <summary>
        /// Has the same fields as the event node but is a separate type, not derived from it.
        /// </summary>
        public string Name;
        public int SequenceOutputID = -1;
        public List<IdentifierList> OutputIDs = new List<IdentifierList>();
        public List<string> OutputNames = new List<string>();
        public List<string> OuputTypes = new List<string>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_FunctionScriptNode : MyObjectBuilder_ScriptNode
    {
        public int Version;
        public string DeclaringType;
        public string Type;
        public string ExtOfType;
        public int SequenceInputID = -1;
        public int SequenceOutputID = -1;
        /// <summary>
        /// A single link beside the per-parameter links, starting at MyVariableIdentifier.Default.
        /// </summary>
        public MyVariableIdentifier InstanceInputID = MyVariableIdentifier.Default;
        public List<MyVariableIdentifier> InputParameterIDs = new List<MyVariableIdentifier>();
        public List<IdentifierList> OutputParametersIDs = new List<IdentifierList>();
        /// <summary>
        /// Parameters carry both links (InputParameterIDs) and stored values (InputParameterValues)
        /// in separate lists.
        /// </summary>
        public List<MyParameterValue> InputParameterValues = new List<MyParameterValue>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_GetterScriptNode : MyObjectBuilder_ScriptNode
    {
        /// <summary>
        /// Bound by name only. The node has no input links, only an output list.
        /// </summary>
        public string BoundVariableName;
        public IdentifierList OutputIDs = new IdentifierList { Ids = new List<MyVariableIdentifier>() };
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_VariableSetterScriptNode : MyObjectBuilder_ScriptNode
    {
        public string VariableName = string.Empty;
        public string VariableValue = string.Empty;
        public int SequenceInputID = -1;
        public int SequenceOutputID = -1;
        /// <summary>
        /// The value can come through ValueInputID or as the literal VariableValue.
        /// </summary>
        public MyVariableIdentifier ValueInputID = MyVariableIdentifier.Default;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_VariableScriptNode : MyObjectBuilder_ScriptNode
    {
        public string VariableName = "Default";
        public string VariableType;
        public string VariableValue = string.Empty;
        public SerializableVector3D Vector;
        public List<MyVariableIdentifier> OutputNodeIds = new List<MyVariableIdentifier>();
        /// <summary>
        /// Besides the whole-value links, separate link lists exist for the X, Y and Z parts, next
        /// to the Vector field.
        /// </summary>
        public List<MyVariableIdentifier> OutputNodeIdsX = new List<MyVariableIdentifier>();
        public List<MyVariableIdentifier> OutputNodeIdsY = new List<MyVariableIdentifier>();
        public List<MyVariableIdentifier> OutputNodeIdsZ = new List<MyVariableIdentifier>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScriptScriptNode : MyObjectBuilder_ScriptNode
    {
        public string Name;
        public string Path;
        public int SequenceInput = -1;
        public int SequenceOutput = -1;
        /// <summary>
        /// Inputs and Outputs hold parameter serialization data rather than plain identifiers.
        /// </summary>
        public List<MyInputParameterSerializationData> Inputs = new List<MyInputParameterSerializationData>();
        public List<MyOutputParameterSerializationData> Outputs = new List<MyOutputParameterSerializationData>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_TriggerScriptNode : MyObjectBuilder_ScriptNode
    {
        public string TriggerName;
        /// <summary>
        /// Has only a sequence input and no sequence output. Its inputs are kept as link, name and
        /// type lists.
        /// </summary>
        public int SequenceInputID = -1;
        public List<MyVariableIdentifier> InputIDs = new List<MyVariableIdentifier>();
        public List<string> InputNames = new List<string>();
        public List<string> InputTypes = new List<string>();
    }
}
