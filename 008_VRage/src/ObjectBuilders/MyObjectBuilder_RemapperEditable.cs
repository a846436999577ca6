/*
 * Serializable list of id remappings, each holding a type name plus a source and a target id,
 * written to XML as Mapping elements whose fields are attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
using VRage;
using VRage.ObjectBuilders;
using VRageMath;


namespace VRage.ObjectBuilders
{
    using VRage.Game.ObjectBuilders.ComponentSystem;

    [ProtoContract, XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RemapperEditable
    {
        [XmlArrayItem("Mapping")]
        public List<Mapping> Mappings = new List<Mapping>();

        public struct Mapping
        {
            [XmlAttribute]
            public string Type;
            [XmlAttribute]
            public ulong SourceId;
            [XmlAttribute]
            public ulong TargetId;

            /// <summary>
            /// Fills the type, source id and target id of one mapping in a single call.
            /// </summary>
            public Mapping(string type, ulong sourceId, ulong targetId)
            {
                Type = type;
                SourceId = sourceId;
                TargetId = targetId;
            }
        }
    }
}
