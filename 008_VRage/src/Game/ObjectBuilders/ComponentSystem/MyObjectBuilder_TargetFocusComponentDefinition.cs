/*
 * Serializable builder for a target focus component definition, derived from the component
 * definition base and marked for protobuf-net and pregenerated XML serializers.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Network;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [ProtoContract]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_TargetFocusComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Both explicit CreateInstance methods construct a fresh definition builder, returned
        /// either as object or as the concrete type.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_TargetFocusComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_TargetFocusComponentDefinition();
            }

            MyObjectBuilder_TargetFocusComponentDefinition IActivator<MyObjectBuilder_TargetFocusComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_TargetFocusComponentDefinition();
            }
        }
    }
}
