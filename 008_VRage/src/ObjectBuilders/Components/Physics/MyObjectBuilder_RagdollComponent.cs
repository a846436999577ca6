/*
 * Empty ragdoll component state. It derives from the entity-component base rather than the physics
 * base, so it stores no velocities.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Physics
{
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RagdollComponent : MyObjectBuilder_EntityComponent
    {       
    }
}
