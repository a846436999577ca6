/*
 * Serializable builder for a physics body component. It derives from the physics component base
 * builder rather than directly from the component base, and it is marked for protobuf-net and
 * pregenerated XML serializers.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [ProtoContract]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_PhysicsBodyComponent : MyObjectBuilder_PhysicsComponentBase
    {
        /// <summary>
        /// Explicit interface factory that returns a new physics body builder on every call.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_PhysicsBodyComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_PhysicsBodyComponent();
            }

            MyObjectBuilder_PhysicsBodyComponent IActivator<MyObjectBuilder_PhysicsBodyComponent>.CreateInstance()
            {
                return new MyObjectBuilder_PhysicsBodyComponent();
            }
        }
    }
}
