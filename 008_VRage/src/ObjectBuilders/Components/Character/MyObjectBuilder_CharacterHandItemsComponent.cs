/*
 * Empty serialized state for a character hand-items component. The matching definition builder
 * carries a MainHand string, while this saved state adds no fields.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CharacterHandItemsComponent : MyObjectBuilder_EntityComponent
    {
    }
}
