/*
 * Serializable builder for a sun tracking component, extending the component base builder and
 * flagged for protobuf-net and pregenerated XML serialization.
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
    public class MyObjectBuilder_SunTrackingComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Explicit interface factory. Every call, typed or untyped, returns a separate new
        /// builder.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_SunTrackingComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_SunTrackingComponent();
            }

            MyObjectBuilder_SunTrackingComponent IActivator<MyObjectBuilder_SunTrackingComponent>.CreateInstance()
            {
                return new MyObjectBuilder_SunTrackingComponent();
            }
        }
    }

}
