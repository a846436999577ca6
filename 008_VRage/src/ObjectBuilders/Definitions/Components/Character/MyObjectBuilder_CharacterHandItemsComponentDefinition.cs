/*
 * Definition for a character hand-items component, naming the main-hand item as a plain string.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components.Character
{
    [MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_CharacterHandItemsComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        public string MainHand;
    }
}
