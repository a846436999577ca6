/*
 * Targeting detector state for characters. The raycast and shapecast detector builders derive from
 * it and add no fields.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Entity
{
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	[MyObjectBuilderDefinition]
    public class MyObjectBuilder_CharacterDetectorComponent : MyObjectBuilder_TargetingDetectorComponent
    {
    }
}
