using System.Collections.Generic;
using System.Reflection;
using VRage.Game.VisualScripting;
using VRage.ObjectBuilders;

namespace VRage.Game
{
    /// <summary>
    /// A node of a visual script: its id, unique in the script, and its place on the graph.
    /// </summary>
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScriptNode : MyObjectBuilder_Base
    {
        public int ID;
        public SerializableVector2 Position;
    }

    /// <summary>
    /// One end of a link: the node and its parameter; the origin names the parameter of the
    /// called method the link feeds. NodeID -1 is no link.
    /// </summary>
    public struct MyVariableIdentifier
    {
        public int NodeID;
        public string VariableName;
        public string OriginName;
        public string OriginType;

        public static readonly MyVariableIdentifier Default = new MyVariableIdentifier(-1, string.Empty);

        public MyVariableIdentifier(int nodeId, string variableName)
        {
            NodeID = nodeId;
            VariableName = variableName;
            OriginName = null;
            OriginType = null;
        }

        public MyVariableIdentifier(int nodeId, string variableName, ParameterInfo origin) : this(nodeId, variableName)
        {
            OriginName = origin.Name;
            OriginType = MyVisualScriptingProxy.Signature(origin.ParameterType);
        }
    }

    /// <summary>
    /// The links of one output, with the parameter they come from.
    /// </summary>
    public struct IdentifierList
    {
        public List<MyVariableIdentifier> Ids;
        public string OriginName;
        public string OriginType;
    }

    /// <summary>
    /// A value typed into a parameter of a function node.
    /// </summary>
    public class MyParameterValue
    {
        public string ParameterName;
        public string Value;

        public MyParameterValue() { }

        public MyParameterValue(string parameterName)
        {
            ParameterName = parameterName;
        }
    }

    public class MyInputParameterSerializationData
    {
        public string Type;
        public string Name;
        public MyVariableIdentifier Input = MyVariableIdentifier.Default;
    }

    public class MyOutputParameterSerializationData
    {
        public string Type;
        public string Name;
        public IdentifierList Outputs = new IdentifierList { Ids = new List<MyVariableIdentifier>() };
    }
}
