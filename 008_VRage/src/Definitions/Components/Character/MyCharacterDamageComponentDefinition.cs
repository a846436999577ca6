/*
 * Holds the velocity, mass, energy and damage numbers for a character damage component, plus a map
 * from damage type to event name. Init replaces every number with the builder's value when one is
 * present. Otherwise it resets the number to the same default the field initializer uses, so a
 * builder that leaves all values out yields the defaults listed here. The event map is rebuilt
 * from scratch on each Init.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Components.Character;
using VRage.Utils;

namespace VRage.Definitions.Components.Character
{
	[MyDefinitionType(typeof(MyObjectBuilder_CharacterDamageComponentDefinition))]
	public class MyCharacterDamageComponentDefinition : MyEntityComponentDefinition
	{
		public float MinDamageVelocity = 12.0f;
		public float MediumDamageVelocity = 13.0f;
		public float DeadlyDamageVelocity = 16.0f;
		public float DamageHitObjectMinMass = 10f;
		public float DamageHitObjectMinVelocity = 8.5f;
		public float DamageHitObjectMediumEnergy = 100f;
		public float DamageHitObjectSmallEnergy = 80f;
		public float DamageHitObjectCriticalEnergy = 200f;
		public float DamageHitObjectDeadlyEnergy = 500f;
		public float SmallDamage = 10f;
		public float MediumDamage = 30f;
		public float CriticalDamage = 70f;
		public float DeadlyDamage = 10000f;
		public float SqueezeDeadlyDamageMass = 1000.0f;

		/// <summary>
		/// Keyed by the hash of the damage type string, so a lookup needs MyStringHash of the same
		/// text.
		/// </summary>
		public Dictionary<MyStringHash, string> m_damageEvents = new Dictionary<MyStringHash, string>();
		public IReadOnlyDictionary<MyStringHash, string> DamageEvents { get { return m_damageEvents; } }

		protected override void Init(MyObjectBuilder_DefinitionBase objectBuilder)
		{
			var ob = (MyObjectBuilder_CharacterDamageComponentDefinition)objectBuilder;
			base.Init(ob);

			// Each nullable builder value falls back to its default. For example, a builder with
			// no MinDamageVelocity gives 12, and one with 20 gives 20.
			MinDamageVelocity = ob.MinDamageVelocity.HasValue ? ob.MinDamageVelocity.Value : 12f;
			MediumDamageVelocity = ob.MediumDamageVelocity.HasValue ? ob.MediumDamageVelocity.Value : 13f;
			DeadlyDamageVelocity = ob.DeadlyDamageVelocity.HasValue ? ob.DeadlyDamageVelocity.Value : 16f;
			DamageHitObjectMinMass = ob.DamageHitObjectMinMass.HasValue ? ob.DamageHitObjectMinMass.Value : 10f;
			DamageHitObjectMinVelocity = ob.DamageHitObjectMinVelocity.HasValue ? ob.DamageHitObjectMinVelocity.Value : 8.5f;
			DamageHitObjectMediumEnergy = ob.DamageHitObjectMediumEnergy.HasValue ? ob.DamageHitObjectMediumEnergy.Value : 100f;
			DamageHitObjectSmallEnergy = ob.DamageHitObjectSmallEnergy.HasValue ? ob.DamageHitObjectSmallEnergy.Value : 80f;
			DamageHitObjectCriticalEnergy = ob.DamageHitObjectCriticalEnergy.HasValue ? ob.DamageHitObjectCriticalEnergy.Value : 200f;
			DamageHitObjectDeadlyEnergy = ob.DamageHitObjectDeadlyEnergy.HasValue ? ob.DamageHitObjectDeadlyEnergy.Value : 500f;
			SmallDamage = ob.SmallDamage.HasValue ? ob.SmallDamage.Value : 10f;
			MediumDamage = ob.MediumDamage.HasValue ? ob.MediumDamage.Value : 30f;
			CriticalDamage = ob.CriticalDamage.HasValue ? ob.CriticalDamage.Value : 70f;
			DeadlyDamage = ob.DeadlyDamage.HasValue ? ob.DeadlyDamage.Value : 10000f;
			SqueezeDeadlyDamageMass = ob.SqueezeDeadlyDamageMass.HasValue ? ob.SqueezeDeadlyDamageMass.Value : 1000f;

			// Cleared so that events from an earlier Init do not remain.
			m_damageEvents.Clear();
			if (ob.DamageEvents != null)
			{
				foreach (var damageEvent in ob.DamageEvents)
				{
					// If two entries share a damage type, the later one overwrites the earlier
					// event.
					var stringHash = MyStringHash.GetOrCompute(damageEvent.DamageType);
					m_damageEvents[stringHash] = damageEvent.Event;
				}
			}
		}
	}
}
