/*
 * Abstract base for physics component state, holding linear and angular velocity as serializable
 * vectors. The body, character and ragdoll physics builders build on it.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using ProtoBuf;

namespace VRage.ObjectBuilders.Components.Physics
{
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public abstract class MyObjectBuilder_PhysicsComponentBase : MyObjectBuilder_EntityComponent
    {
        public SerializableVector3 LinearVelocity;
        public SerializableVector3 AngularVelocity;
    }
}
