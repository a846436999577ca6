/*
 * Serialized physics state for a character body. It reuses the physics body builder's static flag
 * and the base's linear and angular velocities.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders.Components.Character;
using VRage.ObjectBuilders.Components.Physics;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CharacterPhysics : MyObjectBuilder_PhysicsBodyComponent
    {
    }
}
