/*
 * Serializable builder for a use objects component definition, extending the component definition
 * base and tagged for protobuf-net and XML serializers loaded from VRage.Game.XmlSerializers.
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
    public class MyObjectBuilder_UseObjectsComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Both explicit CreateInstance methods construct a new definition builder. One returns it
        /// as object, and the other returns it as the concrete type.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_UseObjectsComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_UseObjectsComponentDefinition();
            }

            MyObjectBuilder_UseObjectsComponentDefinition IActivator<MyObjectBuilder_UseObjectsComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_UseObjectsComponentDefinition();
            }
        }
    }

}
