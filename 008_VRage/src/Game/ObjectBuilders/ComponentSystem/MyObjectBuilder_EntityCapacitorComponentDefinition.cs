/*
 * Serializable builder for an entity capacitor component definition, derived from the component
 * definition base and tagged for both protobuf-net and pregenerated XML serialization.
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
    public class MyObjectBuilder_EntityCapacitorComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Both CreateInstance overloads construct a fresh definition builder. The untyped one
        /// returns it as object, and the typed one returns it as the concrete builder type.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_EntityCapacitorComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_EntityCapacitorComponentDefinition();
            }

            MyObjectBuilder_EntityCapacitorComponentDefinition IActivator<MyObjectBuilder_EntityCapacitorComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_EntityCapacitorComponentDefinition();
            }
        }
    }

}
