using System;
using VRage.Game;
using VRageMath;
using VRage.Generics;
using System.Collections.Generic;

namespace VRage.Game.ModAPI
{
	/// <summary>
	/// Faction station.
	/// USED: runtime
	/// </summary>
	public interface IMyFactionStation
	{
		Vector3D Position { get; }
		
		/// <summary>
		/// Station ID, unique across all spawned stations.
		/// </summary>
		long Id { get; }

		bool IsDeepSpaceStation { get; }

		/// <summary>
		/// Entity ID of the station, separate from Id, which only numbers spawned stations.
		/// </summary>
		long StationEntityId { get; }
		
		/// <summary>
		/// Name of prefab this station was spawned from.
		/// </summary>
		string PrefabName { get; }

		long SafeZoneEntityId { get; }

		bool IsOnPlanetWithAtmosphere { get; }

		/// <summary>
		/// Type of the station (e.g. mining, agricultural, etc).
		/// </summary>
		MyStationTypeEnum Type { get; }
		long FactionId { get; }
		string Name { get; }

		/// <summary>
		/// Read-only view, so store items cannot be added or removed through this list.
		/// </summary>
		IReadOnlyList<IMyStoreItem> StoreItems { get; }
	}
}
