/*
 * Empty serialized state for an entity stance component, adding no fields to the entity-component
 * base.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityStanceComponent : MyObjectBuilder_EntityComponent
    {
    }
}
