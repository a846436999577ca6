/*
 * Declares two serializable builders side by side: one for an entity stat component and one for
 * its definition. The first derives from the component base and the second from the component
 * definition base. Each is tagged for protobuf-net and pregenerated XML serializers, and each has
 * a private activator that returns new instances.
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
    public class MyObjectBuilder_EntityStatComponent : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Creates the component builder, not the definition below it. Each call constructs a new
        /// object.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_EntityStatComponent>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_EntityStatComponent();
            }

            MyObjectBuilder_EntityStatComponent IActivator<MyObjectBuilder_EntityStatComponent>.CreateInstance()
            {
                return new MyObjectBuilder_EntityStatComponent();
            }
        }
    }

    /// <summary>
    /// Kept in the same file as the component builder but independent of it. It inherits from the
    /// definition base and has its own contract and activator.
    /// </summary>
    [MyObjectBuilderDefinition]
    [ProtoContract]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityStatComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Both explicit overloads return a new definition builder, typed as object or as the
        /// concrete class.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_EntityStatComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_EntityStatComponentDefinition();
            }

            MyObjectBuilder_EntityStatComponentDefinition IActivator<MyObjectBuilder_EntityStatComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_EntityStatComponentDefinition();
            }
        }
    }
}
