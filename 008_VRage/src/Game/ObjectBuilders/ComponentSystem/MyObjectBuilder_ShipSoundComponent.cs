/*
 * Serializable builder for a ship sound component, marked for protobuf-net and for XML serializers
 * loaded from VRage.Game.XmlSerializers.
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
    public class MyObjectBuilder_ShipSoundComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Both CreateInstance overloads build a new ship sound builder and can be called only
        /// through an interface reference.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_ShipSoundComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_ShipSoundComponent();
            }

            MyObjectBuilder_ShipSoundComponent IActivator<MyObjectBuilder_ShipSoundComponent>.CreateInstance()
            {
                return new MyObjectBuilder_ShipSoundComponent();
            }
        }
    }
}
