/*
 * A ghost character definition that lists weapon definition ids for the left and right hands. In
 * XML they are written as WeaponId items. In protobuf they are stored as members 16 and 23.
 */
using ProtoBuf;
using VRage;
using VRage.ObjectBuilders;
using VRage.Serialization;
using System.Xml.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions
{
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GhostCharacterDefinition : MyObjectBuilder_DefinitionBase
    {
        [ProtoMember(16)]
        [XmlArrayItem("WeaponId")]
        public SerializableDefinitionId[] LeftHandWeapons;

        [ProtoMember(23)]
        [XmlArrayItem("WeaponId")]
        public SerializableDefinitionId[] RightHandWeapons;
    }
}
