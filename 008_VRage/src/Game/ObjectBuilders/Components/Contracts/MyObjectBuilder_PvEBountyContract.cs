using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Serialization;
using VRageMath;

namespace VRage.Game.ObjectBuilders.Components.Contracts
{
	/// <summary>
	/// Saved state of a PvE bounty contract. The protobuf tags are 1 to 5, then 13, 14, 15, 17, 19
	/// and 21. Keep each number on its field, because tags identify values in saved data. Targets
	/// may be null. A save without PrefabRewardMultiplier loads it as 1, and XmlSerializer leaves
	/// ClaimTimerStarted out while it is false.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_PvEBountyContract : MyObjectBuilder_Contract
	{
		/// <summary>
		/// the entityId's of the drones
		/// </summary>
		[ProtoMember(1)]
		[Serialize(MyObjectFlags.Nullable)]
		public List<long> Targets;

		/// <summary>
		/// the positon the contract target is placed
		/// </summary>
		[ProtoMember(2)]
		public Vector3D TargetPosition;

		/// <summary>
		/// If the targetfaction is neutral it could still attack
		/// </summary>
		[ProtoMember(3)]
		public long TargetFactionId;

		/// <summary>
		/// the used prefab name
		/// </summary>
		[ProtoMember(4)]
		public SerializableDefinitionId TargetPrefab;

		/// <summary>
		/// when do we get our next message from the target
		/// </summary>
		[ProtoMember(5)]
		public long TimerNextRemark;

		/// <summary>
		/// the collect mission is complete (IsFinished is set externally)
		/// </summary>
		[ProtoMember(13)]
		public bool TargetKilled;

		/// <summary>
		/// to determine if the point value of the hunt is underestimated of overestimated
		/// </summary>
		[ProtoMember(14)]
		public float RewardModifier;

		/// <summary>
		/// The total mass when the grid was spawned!
		/// </summary>
		[ProtoMember(15)]
		public float TotalGridMass;

		/// <summary>
		/// Prefab-specific reward multiplier selected from weighted entries.
		/// </summary>
		[ProtoMember(17)]
		public float PrefabRewardMultiplier = 1.0f;

		/// <summary>
		/// The distance between the target grid to the faction home point when the grid was spawned.
		/// </summary>
		[ProtoMember(19)]
		public double TargetDistance;

		/// <summary>
		/// True when the claim timer has been started.
		/// Persists across server restarts.
		/// </summary>
		[ProtoMember(21)]
		[DefaultValue(false)]
		public bool ClaimTimerStarted = false;
	}
}
