/*
 * Empty serialized state for a character damage component, with nothing beyond the
 * entity-component base.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_CharacterDamageComponent : MyObjectBuilder_EntityComponent
    {
    }
}
