/*
 * Holds a character pickup definition. It has an optional default effect id and a flat list of
 * Effect elements, each pairing an optional item type id with an optional effect id.
 */
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components.Character
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_CharacterPickupComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		/// <summary>
		/// Both ids are nullable, so either can be left out of a mapping.
		/// </summary>
		public class PickupMapping
		{
			public SerializableDefinitionId? ItemType;
			public SerializableDefinitionId? Effect;
		}

		public SerializableDefinitionId? DefaultEffect;
		[System.Xml.Serialization.XmlElement("Effect")]
		public PickupMapping[] Effects;
	}
}
