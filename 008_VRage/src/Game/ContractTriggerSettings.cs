using ProtoBuf;
using System.ComponentModel;
using VRage.Serialization;

namespace VRage.Game
{
	/// <summary>
	/// Settings for contract triggered by entering a planetary zone.
	/// </summary>
	[ProtoContract]
	public class ContractTriggerSettings
	{
		/// <summary>
		/// The contract type subtype ID to spawn.
		/// </summary>
		[ProtoMember(5)]
		public string ContractSubtypeId;

		/// <summary>
		/// Weight for random selection during spawn. Higher = more likely.
		/// If 0, this contract will never spawn randomly.
		/// </summary>
		[ProtoMember(1)]
		[DefaultValue(0f)]
		public float SpawnWeight = 0f;

		/// <summary>
		/// Radius around the zone center where the contract triggers.
		/// </summary>
		[ProtoMember(3)]
		[DefaultValue(500f)]
		public float TriggerRadius = 500f;
	}
}
