using ProtoBuf;
using VRage.ObjectBuilders;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions
{
	/// <summary>
	/// Definition for contracts of type "Delivery".
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ContractTypeGridHaulingDefinition : MyObjectBuilder_ContractTypeDefinition {

		/// <summary>
		/// Actual time at the beginning of the contract if no additional distance gets added.
		/// </summary>
		[ProtoMember(1)]
		public float DurationBaseTime = 0f;

		/// <summary>
		/// Seconds per route meter to add to the duration time.
		/// </summary>
		[ProtoMember(3)]
		public float DurationTimePerMeter = 0f;

		/// <summary>
		/// Multiplies the hauling reward if the grid gets stolen.
		/// </summary>
		[ProtoMember(7)]
		public float TheftReputationMultiplier = 4f;

		/// <summary>
		/// The distance to station when the grid is spawned.
		/// </summary>
		[ProtoMember(17)]
		public float SpawnDistanceFromStation = 250f;

		/// <summary>
		/// Contains prefab entries with optional weight multipliers for weighted random selection.
		/// </summary>
		[ProtoMember(27)]
		[XmlArrayItem("GridPrefab")]
		public List<MyGridPrefabEntry> GridPrefabEntries;

		/// <summary>
		/// If true, use an existing grid (as a backup ship?) to deliver it, rather than spawning a contract specific grid.
		/// </summary>
		[ProtoMember(29)]
		[DefaultValue(false)]
		public bool UseExternalGrid = false;

		/// <summary>
		/// Minimum integrity threshold (0.0 - 1.0) that the delivered grid must maintain.
		/// If integrity falls below this (e.g., projectors damaged), contract fails.
		/// </summary>
		[ProtoMember(31)]
		[DefaultValue(0.6f)]
		public float MinIntegrityThreshold = 0.6f;

		/// <summary>
		/// If not null, this contract is risk level specific!
		/// </summary>
		[ProtoMember(33)]
		public ContractRiskSettingsData RiskSettings;

	}
}
