/*
 * A usable item definition for a schematic that lists research definition ids. They are read from
 * repeated Research elements in XML and stored as protobuf member 16.
 */
using VRage;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Serialization;
using ProtoBuf;
using System.Xml.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions
{
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_SchematicItemDefinition : MyObjectBuilder_UsableItemDefinition
    {
        [ProtoMember(16)]
        [XmlElement("Research")]
        public SerializableDefinitionId[] Researches;
    }
}
