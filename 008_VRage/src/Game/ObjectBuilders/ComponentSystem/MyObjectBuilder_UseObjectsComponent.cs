/*
 * Serializable builder for a use objects component, derived from the component base builder and
 * flagged for protobuf-net and pregenerated XmlSerializer code.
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
    public class MyObjectBuilder_UseObjectsComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Private factory reachable only through IActivator or IActivator&lt;T&gt;. Each call
        /// returns a fresh use objects builder.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_UseObjectsComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_UseObjectsComponent();
            }

            MyObjectBuilder_UseObjectsComponent IActivator<MyObjectBuilder_UseObjectsComponent>.CreateInstance()
            {
                return new MyObjectBuilder_UseObjectsComponent();
            }
        }
    }

}
