using System.ComponentModel;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Serialization;
using VRageMath;
using VRage.Game.ObjectBuilders.Definitions;

namespace VRage.Game.ObjectBuilders.Components.Contracts
{
	/// <summary>
	/// Large contract implementation used for grid hauling.
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ContractGridHauling : MyObjectBuilder_Contract
	{
		/// <summary>
		/// entity id
		/// </summary>
		[ProtoMember(1)]
		public long GridId;

		/// <summary>
		/// Track how often we can spawn extra attackers before the contract is over.
		/// </summary>
		[ProtoMember(5)]
		public int SpawnEventsRemaining;

		/// <summary>
		/// IDs of ships that have once been used as attackers.
		/// </summary>
		[ProtoMember(7)]
		public MySerializableList<long> SpawnedDroneIds;

		/// <summary>
		/// the inventory of the delivered grid as it was when selected. Serves as reference when checking contracts.
		/// </summary>
		[ProtoMember(11)]
		[Serialize(MyObjectFlags.Nullable)]
		public MyObjectBuilder_InventoryItem[] OriginalInventory;

		/// <summary>
		/// The preselected graid distance from the HomePoint.
		/// </summary>
		[ProtoMember(13)]
		public double DeliverDistance;

		/// <summary>
		/// The grid spawnposition when the grid is spawned.
		/// </summary>
		[ProtoMember(15)]
		public SerializableVector3D GridPosition;

		/// <summary>
		/// True if the grid has been spawned, else not.
		/// </summary>
		[ProtoMember(17)]
		public bool Spawned;

		/// <summary>
		/// The prefabname of the grid.
		/// </summary>
		[ProtoMember(19)]
		[Serialize(MyObjectFlags.Nullable)]
		public string PrefabName;

		/// <summary>
		/// Individual weight multiplier for the selected prefab from the definition.
		/// Used to calculate the proper reward scaling for this specific grid.
		/// </summary>
		[ProtoMember(21)]
		public float WeightMultiplier = 1f;

		/// <summary>
		/// Lastknown GPS position of the grid.
		/// </summary>
		[ProtoMember(23)]
		public SerializableVector3D LastKnownGridPosition;

		/// <summary>
		/// Is the contract triggered by a shipwreck (GridTriggerZone)?
		/// If true, spawn at trigger position instead of usual random spawning.
		/// </summary>
		[ProtoMember(25)]
		[DefaultValue(false)]
		public bool IsTriggeredContract = false;

		/// <summary>
		/// Original grid integrity (0.0 - 1.0) at time of spawn.
		/// Used for reward scaling - severely damaged grids give negative/penalty rewards.
		/// </summary>
		[ProtoMember(27)]
		[DefaultValue(0f)]
		public float OriginalGridIntegrity = 0f;

		/// <summary>
		/// True if the delivery destination is a planet (not a station).
		/// </summary>
		[ProtoMember(29)]
		[DefaultValue(false)]
		public bool IsPlanetaryDestination = false;

		/// <summary>
		/// True when the claim timer has been started.
		/// Persists across server restarts.
		/// </summary>
		[ProtoMember(31)]
		[DefaultValue(false)]
		public bool ClaimTimerStarted = false;
	}
}
