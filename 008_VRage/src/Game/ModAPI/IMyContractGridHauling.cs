using VRage.Game;
using VRageMath;

namespace VRage.Game.ModAPI
{
	/// <summary>
	/// Grid Hauling contract.
	/// USED: runtime
	/// </summary>
	public interface IMyContractGridHauling : IMyContract
	{
		long TargetGridId { get; }
		/// <summary>
		/// World-space position where the hauled grid was spawned.
		/// </summary>
		Vector3D GridPosition { get; }

		string PrefabName { get; }

		int RiskLevel { get; }
	}
}
