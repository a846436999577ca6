/*
 * Extends the prefab definition with two ulong ids for a ship blueprint, at protobuf members 30
 * and 36.
 */
using ProtoBuf;
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Definitions
{
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ShipBlueprintDefinition : MyObjectBuilder_PrefabDefinition
    {
        /// <summary>
        /// Both ids read 0 when omitted.
        /// </summary>
        [ProtoMember(30)]
        public ulong WorkshopId;

        [ProtoMember(36)]
        public ulong OwnerSteamId;
    }
}
