/*
 * Plain data holders for visual-script nodes, each saved and loaded as an object builder; they
 * carry only fields and defaults, with no behaviour of their own. Links to other nodes are stored
 * as int ids or as MyVariableIdentifier values. A sequence link left at -1 uses the same free
 * value that the sequence node's own comment describes.
 */
using System.Collections.Generic;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.VisualScripting
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CommentScriptNode : MyObjectBuilder_ScriptNode
    {
        public string CommentText = "Comment";
        /// <summary>
        /// Default box size is 500 by 300, stored as a SerializableVector2 so that it is written as
        /// X and Y attributes.
        /// </summary>
        public SerializableVector2 CommentSize = new SerializableVector2(500, 300);
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ForLoopScriptNode : MyObjectBuilder_ScriptNode
    {
        /// <summary>
        /// Several incoming sequence links can be kept, while the body and the exit each hold a
        /// single id that stays -1 until connected.
        /// </summary>
        public List<int> SequenceInputs = new List<int>();
        public int SequenceBody = -1;
        public int SequenceOutput = -1;
        public MyVariableIdentifier FirstIndexValueInput = MyVariableIdentifier.Default;
        public MyVariableIdentifier LastIndexValueInput = MyVariableIdentifier.Default;
        public MyVariableIdentifier IncrementValueInput = MyVariableIdentifier.Default;
        public List<MyVariableIdentifier> CounterValueOutputs = new List<MyVariableIdentifier>();
        /// <summary>
        /// Loop bounds and step are kept as text, not numbers; the defaults give a first index of
        /// 0, a last index of 0 and a step of 1.
        /// </summary>
        public string FirstIndexValue = "0";
        public string LastIndexValue = "0";
        public string IncrementValue = "1";
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_InterfaceMethodNode : MyObjectBuilder_ScriptNode
    {
        public string MethodName;
        public List<int> SequenceOutputIDs = new List<int>();
        public List<IdentifierList> OutputIDs = new List<IdentifierList>();
        public List<string> OutputNames = new List<string>();
        public List<string> OuputTypes = new List<string>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_LocalizationScriptNode : MyObjectBuilder_ScriptNode
    {
        public string Context;
        public string MessageId;
        public ulong ResourceId;
        public List<MyVariableIdentifier> ParameterInputs = new List<MyVariableIdentifier>();
        public List<MyVariableIdentifier> ValueOutputs = new List<MyVariableIdentifier>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_LogicGateScriptNode : MyObjectBuilder_ScriptNode
    {
        /// <summary>
        /// Not is a second name for NOT, so both names carry the same underlying value, 5.
        /// </summary>
        public enum LogicOperation { And, Or, Xor, Nand, Nor, NOT, Not = NOT }

        public LogicOperation Operation;
        public List<MyVariableIdentifier> ValueInputs = new List<MyVariableIdentifier>();
        public List<MyVariableIdentifier> ValueOutputs = new List<MyVariableIdentifier>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_NewListScriptNode : MyObjectBuilder_ScriptNode
    {
        public string Type;
        public List<string> DefaultEntries = new List<string>();
        public List<MyVariableIdentifier> Connections = new List<MyVariableIdentifier>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_OutputScriptNode : MyObjectBuilder_ScriptNode
    {
        public int SequenceInputID = -1;
        public List<MyInputParameterSerializationData> Inputs = new List<MyInputParameterSerializationData>();
    }

    /// <summary>
    /// SequenceOutputs always ends with one free (-1) slot; a new node gets it from the node factory.
    /// </summary>
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_SequenceScriptNode : MyObjectBuilder_ScriptNode
    {
        public int SequenceInput = -1;
        /// <summary>
        /// Starts empty here; this class does not add the free -1 slot that its comment mentions.
        /// </summary>
        public List<int> SequenceOutputs = new List<int>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_SwitchScriptNode : MyObjectBuilder_ScriptNode
    {
        public struct OptionData
        {
            public string Option;
            public int SequenceOutput;
        }

        public string NodeType = string.Empty;
        public int SequenceInput = -1;
        public MyVariableIdentifier ValueInput = MyVariableIdentifier.Default;
        /// <summary>
        /// Each entry pairs an option text with the sequence id it leads to; the list keeps its
        /// order and nothing here checks for repeated options.
        /// </summary>
        public List<OptionData> Options = new List<OptionData>();
    }
}
