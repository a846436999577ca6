/*
 * A research definition, written in XML under the type name ResearchDefinition. It adds to its
 * visual base a list of definition ids read from repeated Entry elements and stored as protobuf
 * member 17.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage;
using VRage.ObjectBuilders;
using VRage.Serialization;
using VRage.ObjectBuilder.Merging;

namespace VRage.Game.ObjectBuilders.Definitions
{
    [ProtoContract, MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [XmlType("ResearchDefinition")]
    public class MyObjectBuilder_ResearchDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        [ProtoMember(17)]
        [XmlElement("Entry")]
        public List<SerializableDefinitionId> Entries;
    }   
}
