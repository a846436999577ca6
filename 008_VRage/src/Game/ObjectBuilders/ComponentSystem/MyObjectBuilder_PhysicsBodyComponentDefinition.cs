/*
 * Serializable builder for a physics body component definition, extending the physics component
 * definition base builder and tagged for protobuf-net and XmlSerializer.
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
    public class MyObjectBuilder_PhysicsBodyComponentDefinition : MyObjectBuilder_PhysicsComponentDefinitionBase
    {
        /// <summary>
        /// Creates the derived body definition, not its physics base. Each explicit overload
        /// returns a separate new object.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_PhysicsBodyComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_PhysicsBodyComponentDefinition();
            }

            MyObjectBuilder_PhysicsBodyComponentDefinition IActivator<MyObjectBuilder_PhysicsBodyComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_PhysicsBodyComponentDefinition();
            }
        }
    }
}
