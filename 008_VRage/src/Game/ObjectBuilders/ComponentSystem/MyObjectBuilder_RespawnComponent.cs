/*
 * Serializable builder for a respawn component, derived from the component base builder and tagged
 * for protobuf-net and pregenerated XmlSerializer code.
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
    public class MyObjectBuilder_RespawnComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Private factory with explicit interface methods. Each call constructs a fresh respawn
        /// builder.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_RespawnComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_RespawnComponent();
            }

            MyObjectBuilder_RespawnComponent IActivator<MyObjectBuilder_RespawnComponent>.CreateInstance()
            {
                return new MyObjectBuilder_RespawnComponent();
            }
        }
    }

}
