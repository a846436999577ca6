using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Serialization;

namespace VRage.Game.ObjectBuilders.Components.Contracts
{
	/// <summary>
	/// Salvage / invesigation contract
	/// </summary>
	[ProtoContract]
	[MyObjectBuilderDefinition(null, null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_ContractSalvage : MyObjectBuilder_Contract
	{
		/// <summary>
		/// The grid spawnposition when the grid is spawned.
		/// </summary>
		[ProtoMember(1)]
		public SerializableVector3D GridPosition;

		/// <summary>
		/// The prefabname of the grid.
		/// </summary>
		[ProtoMember(3)]
		public string PrefabName;

		/// <summary>
		/// Legacy single entity ID (kept for backward compatibility with old contracts).
		/// </summary>
		[ProtoMember(5)]
		public long GridEntityId;

		/// <summary>
		/// The distance to a player when the grid is spawned.
		/// </summary>
		[ProtoMember(7)]
		public double GridDistance;

		/// <summary>
		/// True if the grid has been spawned, else not.
		/// </summary>
		[ProtoMember(9)]
		public bool Spawned;

		/// <summary>
		/// Entity IDs of all spawned salvage grids (for multi-grid spawn groups).
		/// </summary>
		[ProtoMember(11)]
		[Serialize(MyObjectFlags.Nullable)]
		public List<long> GridEntityIds;

		/// <summary>
		/// Entity ID of a planetary element used as contract distance marker (repair stations, ores).
		/// When set, distance is calculated as straight-line from planet center to this point.
		/// </summary>
		[ProtoMember(13)]
		[DefaultValue(0L)]
		public long PlanetEntityId = 0;

		/// <summary>
		/// Entity ID of a tracked ore deposit (when ore deposits are being monitored).
		/// When set, position and visibility are checked via MyPlanetOreTracker.
		/// </summary>
		[ProtoMember(15)]
		[DefaultValue(0L)]
		public long TrackedEntityId = 0;

		/// <summary>
		/// True when the claim timer has been started (countdown to complete).
		/// Persists across server restarts.
		/// </summary>
		[ProtoMember(17)]
		[DefaultValue(false)]
		public bool ClaimTimerStarted = false;

		/// <summary>
		/// The spawn group subtype ID used for this contract (for recovery).
		/// </summary>
		[ProtoMember(19)]
		[Serialize(MyObjectFlags.Nullable)]
		[DefaultValue(null)]
		public string SpawnGroupSubtypeId = null;
	}
}
