using ProtoBuf;
using VRage.ObjectBuilders;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using VRage.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions
{
	/// <summary>
	/// Defines a bounty contract that is not based on players
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ContractTypePvEBountyDefinition : MyObjectBuilder_ContractTypeDefinition
	{
		/// <summary>
		/// how often to remark the owner about the state of contract in seconds
		/// </summary>
		[ProtoMember(1)]
		public int RemarkPeriodInS;

		/// <summary>
		/// double the time randomly? (0 = no)
		/// </summary>
		[ProtoMember(3)]
		public float RemarkVariance;

		/// <summary>
		/// range in meters within which kill will count
		/// </summary>
		[ProtoMember(5)]
		public double KillRange;

		/// <summary>
		/// range reward multiplier = KillRange * MaxDistanceRangeMultiplier;
		/// </summary>
		[ProtoMember(7)]
		public float KillRangeMultiplier;

		/// <summary>
		/// range in meters within which the owner has to be when he returns the grid
		/// </summary>
		[ProtoMember(9)]
		public double RewardRadius;

		/// <summary>
		/// duration of the contract before time extensions
		/// </summary>
		[ProtoMember(11)]
		public double Duration_BaseTime;

		/// <summary>
		/// minimal distance between the stations and target when the contract is generated
		/// </summary>
		[ProtoMember(13)]
		public double MinDistance = 20000.0;

		/// <summary>
		/// maximal distance between the stations and target when the contract is generated
		/// </summary>
		[ProtoMember(15)]
		public double MaxDistance = 2000000.0;

		/// <summary>
		/// the amount of reputation that a player loses when townsfolk are killed by a target
		/// </summary>
		[ProtoMember(19)]
		public int ReputationLossForTarget;

		/// <summary>
		/// reward multiplier if the contract is assigned very close to the issuer
		/// 100% +- by RewardModifierMax
		/// </summary>
		[ProtoMember(25)]
		public float RewardModifierMin = 0.5f;

		/// <summary>
		/// reward multiplier if the contract is assigned far away from the issuer
		/// 100% +- by RewardModifierMin
		/// </summary>
		[ProtoMember(27)]
		public float RewardModifierMax = 2f;

		/// <summary>
		/// lighter -> lower reward -> easier
		/// 
		/// determines grid point value based on grid mass
		/// PointValue = RemarkPeriodInS * Mass / ReferenceMass
		/// </summary>
		[ProtoMember(29)]
		public float ReferenceMass = 50000f;

		/// <summary>
		/// the cleanup timer must not trigger until the end of the contract if this is set to false
		/// </summary>
		[ProtoMember(21)]
		public bool KeepGridAtTheEnd;

		/// <summary>
		/// Spawn groups the target can be spawned from.
		/// </summary>
		[ProtoMember(31)]
		[XmlArrayItem("Group")]
		public List<MyBountySpawnGroupEntry> TargetSpawnGroups;

		/// <summary>
		/// Faction Type All, Normal, Pirate
		/// </summary>
		[ProtoMember(23)]
		public string TargetFactionType;

		/// <summary>
		/// Only >0 if Rewards are Money and Reputation
		/// </summary>
		[ProtoMember(33)]
		[DefaultValue(0)]
		public long MoneyReputationCoeficient = 0;
	}
}
