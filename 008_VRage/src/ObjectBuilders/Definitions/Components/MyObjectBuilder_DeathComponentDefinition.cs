/*
 * Holds death settings read from XML. These are a required corpse id, an optional loot id, a
 * respawn time that defaults to 5, an optional respawn cost with the names of stats it applies to,
 * shape and mass offsets as vectors, a friction value and an event name.
 */
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_DeathComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		/// <summary>
		/// Not nullable, unlike LootId, so it always has a value even when the element is missing.
		/// </summary>
		public SerializableDefinitionId CorpseId;

		public SerializableDefinitionId? LootId;

		public float RespawnTime = 5;
		public float? RespawnCost;

		/// <summary>
		/// Serialized as repeated RespawnCostStat elements with no wrapper element.
		/// </summary>
		[System.Xml.Serialization.XmlElement("RespawnCostStat")]
		public string[] RespawnCostStats;

		public SerializableVector3 BoxShapeScale;
		public SerializableVector3 RelativeCenterOfMass;
		public SerializableVector3 RelativeShapeTranslation;

		public float Friction;

		public string DeathEvent;
	}
}
