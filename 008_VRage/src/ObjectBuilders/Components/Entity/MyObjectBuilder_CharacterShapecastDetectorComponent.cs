/*
 * Empty state for the shapecast variant of the character detector, holding no fields beyond its
 * base.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Entity
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CharacterShapecastDetectorComponent : MyObjectBuilder_CharacterDetectorComponent
    {
    }
}
