/*
 * Holds the character damage tuning read from XML. This covers velocity thresholds for fall
 * damage, the mass, velocity and energy thresholds for objects that hit the character, the damage
 * amounts, and a squeeze mass. Every numeric field is nullable, so a missing element stays null
 * and is not read as 0. A list pairs damage types with event names.
 */
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.Components.Character
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_CharacterDamageComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		/// <summary>
		/// A null value here means the data gave no value.
		/// </summary>
		public float? MinDamageVelocity;
		public float? MediumDamageVelocity;
		public float? DeadlyDamageVelocity;
		public float? DamageHitObjectMinMass;
		public float? DamageHitObjectMinVelocity;
		public float? DamageHitObjectMediumEnergy;
		public float? DamageHitObjectSmallEnergy;
		public float? DamageHitObjectCriticalEnergy;
		public float? DamageHitObjectDeadlyEnergy;

		public float? SmallDamage;
		public float? MediumDamage;
		public float? CriticalDamage;
		public float? DeadlyDamage;
		public float? SqueezeDeadlyDamageMass;

		/// <summary>
		/// Both strings are XML attributes on a single DamageEvent element.
		/// </summary>
		public struct DamageEventData
		{
			[XmlAttribute] public string DamageType;
			[XmlAttribute] public string Event;
		}

		/// <summary>
		/// Serialized as repeated DamageEvent elements directly under the definition, with no
		/// wrapping list element.
		/// </summary>
		[XmlElement("DamageEvent")]
		public DamageEventData[] DamageEvents; 
	}
}
