using VRage.Game;
using VRageMath;

namespace VRage.Game.ModAPI
{
	/// <summary>
	/// Mod-facing view of a PvE bounty. TargetSpawnGroup is a definition ID, not a prefab name.
	/// </summary>
	public interface IMyContractPvEBounty: IMyContract
	{
		/// <summary>
		/// the faction id of the target
		/// </summary>
		long TargetFactionId { get; }

		/// <summary>
		/// the position the grid was spawned
		/// </summary>
		Vector3D TargetPosition { get; }

		/// <summary>
		/// Spawngroup of target
		/// Subtype: Path/To/SpawnGroup.sbc/Identifier
		/// </summary>
		MyDefinitionId TargetSpawnGroup { get; }
	}
}
