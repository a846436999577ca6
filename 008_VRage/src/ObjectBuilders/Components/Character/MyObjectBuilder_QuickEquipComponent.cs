/*
 * Empty serialized state for a quick-equip component, with nothing stored beyond the
 * entity-component base.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_QuickEquipComponent : MyObjectBuilder_EntityComponent
    {
    }
}
