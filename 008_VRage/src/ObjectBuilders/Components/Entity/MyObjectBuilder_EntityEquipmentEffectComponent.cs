/*
 * Empty serialized state for an equipment effect component, with nothing beyond the
 * entity-component base.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Entity
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityEquipmentEffectComponent : MyObjectBuilder_EntityComponent
    {
    }
}
