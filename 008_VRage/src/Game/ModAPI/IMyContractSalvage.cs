using VRage.Game;
using VRage.Game.ModAPI;
using VRageMath;

namespace VRage.Game.ModAPI
{
	/// <summary>
	/// Salvage contract.
	/// USED: runtime
	/// </summary>
	public interface IMyContractSalvage : IMyContract
	{
		/// <summary>
		/// the position of the target grid.
		/// </summary>
		Vector3D GridPosition { get; }

		/// <summary>
		/// Name of the prefab the salvage grid was spawned from.
		/// </summary>
		string PrefabName { get; }

		/// <summary>
		/// If non-zero the position will be determined using IMyEntity.
		/// </summary>
		long TargetGridId { get; }
	}
}
