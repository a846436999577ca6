/*
 * Extends physical model definitions with tree data: a cut effect name, hit points, and fall and
 * break sound names. Each field has a protobuf member number.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Definitions
{
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_TreeDefinition : MyObjectBuilder_PhysicalModelDefinition
    {
        /// <summary>
        /// The protobuf member numbers do not follow declaration order, so the numbers, not the
        /// order, fix the binary layout.
        /// </summary>
        [ProtoMember(16)]
        public string CutEffect;

        /// <summary>
        /// Starts at 100 when the value is omitted.
        /// </summary>
        [ProtoMember(13)]
        public float HitPoints = 100;

        [ProtoMember(19)]
        public string FallSound;

        [ProtoMember(22)]
        public string BreakSound;
    }
}
