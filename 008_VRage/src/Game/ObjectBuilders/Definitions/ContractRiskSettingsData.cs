using ProtoBuf;
using System.Collections.Generic;
using System.ComponentModel;

namespace VRage.Game.ObjectBuilders.Definitions
{
	/// <summary>
	/// Contains possible ship spawnruntime per risklevel.
	/// </summary>
	[ProtoContract]
	public class ContractRiskSettingsData
	{
		/// <summary>
		/// The unique risklevel identifier. Assign contracts to level by setting the RiskLevel property.
		/// </summary>
		[ProtoMember(1)]
		[DefaultValue(0)]
		public int RiskLevel = 0;

		/// <summary>
		/// Added spawngroups for this risklevel.
		/// </summary>
		[ProtoMember(9)]
		public List<string> SpawnGroups;

		/// <summary>
		/// The atmosphere spawngroups that could be added to the normal spawngroups.
		/// This means: Normal spanwgroups + atmosphericspawngroups.
		/// </summary>
		[ProtoMember(11)]
		public List<string> AtmosphericSpawnGroups;

		/// <summary>
		/// The chance for a hostile to spawn when player enters this sectors boundaries.
		/// </summary>
		[ProtoMember(3)]
		[DefaultValue(0.1f)]
		public float HostileSpawnChance = 0.1f;

		/// <summary>
		/// The max. count of spawnevents when player enters this sectors boundaries.
		/// </summary>
		[ProtoMember(5)]
		[DefaultValue(1)]
		public int MaxSpawnEvents = 1;

		/// <summary>
		/// The minimal distance to a station before a hostile can spawn.
		/// </summary>
		[ProtoMember(7)]
		[DefaultValue(20000f)]
		public float MinDistanceFromStation = 20000f;

		/// <summary>
		/// Minimum delay before first spawn after player enters zone (in seconds).
		/// </summary>
		[ProtoMember(13)]
		[DefaultValue(60f)]
		public float MinSpawnDelaySeconds = 60f;

		/// <summary>
		/// Maximum delay before first spawn after player enters zone (in seconds).
		/// </summary>
		[ProtoMember(15)]
		[DefaultValue(900f)]
		public float MaxSpawnDelaySeconds = 900f;

		/// <summary>
		/// Minimum time between spawn events while player is in zone (in seconds).
		/// </summary>
		[ProtoMember(17)]
		[DefaultValue(120f)]
		public float MinSecondsBetweenSpawns = 120f;

		/// <summary>
		/// Reward multiplier for defeating spawned ships in this risk level.
		/// </summary>
		[ProtoMember(19)]
		[DefaultValue(1f)]
		public float RewardMultiplier = 1f;

	}
}
