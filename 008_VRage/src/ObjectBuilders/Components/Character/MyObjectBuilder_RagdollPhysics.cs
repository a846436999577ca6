/*
 * Serialized ragdoll physics state that reuses the physics body builder unchanged: its static flag
 * plus the inherited velocities.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders.Components.Character;
using VRage.ObjectBuilders.Components.Physics;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RagdollPhysics : MyObjectBuilder_PhysicsBodyComponent
    {
    }
}
