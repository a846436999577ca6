/*
 * Serializable base builder for physics component definitions. It sits between the component
 * definition base and the physics body definition builder, and it is marked for protobuf-net and
 * pregenerated XML serializers.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [ProtoContract]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_PhysicsComponentDefinitionBase : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Produces only this base type. The derived body definition has its own activator.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_PhysicsComponentDefinitionBase>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_PhysicsComponentDefinitionBase();
            }

            MyObjectBuilder_PhysicsComponentDefinitionBase IActivator<MyObjectBuilder_PhysicsComponentDefinitionBase>.CreateInstance()
            {
                return new MyObjectBuilder_PhysicsComponentDefinitionBase();
            }
        }
    }
}
