/*
 * Empty definition for a ragdoll component, adding nothing to the entity-component definition
 * base.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components.Entity
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RagdollComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
    }
}
