/*
 * Serializable builder for a timer component, extending the component base builder and tagged for
 * XML and protobuf-net serialization.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [ProtoContract]
    public class MyObjectBuilder_TimerComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Factory callable only through the activator interfaces. Every call returns a new timer
        /// builder.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_TimerComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_TimerComponent();
            }

            MyObjectBuilder_TimerComponent IActivator<MyObjectBuilder_TimerComponent>.CreateInstance()
            {
                return new MyObjectBuilder_TimerComponent();
            }
        }
    }
}
