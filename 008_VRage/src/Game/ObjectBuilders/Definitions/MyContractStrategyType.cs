namespace VRage.Game.ObjectBuilders.Definitions
{
	/// <summary>
	/// The contract strategy type.
	/// Determines the primary behavior and objective of a contract.
	/// </summary>
	public enum MyContractStrategyType
	{
		/// <summary>
		/// None is 0, the value of an unset field. Values are explicit numbers that may be stored,
		/// so keep each existing value unchanged when adding types.
		/// </summary>
		None = 0,

		/// <summary>Acquisition contract - obtain resources or items.</summary>
		Acquisition = 1,

		/// <summary>Bounty contract - hunt and eliminate specific targets.</summary>
		Bounty = 2,

		/// <summary>GridHauling contract - transport items or grids.</summary>
		GridHauling = 3,

		/// <summary>Hauling contract - general transportation of materials.</summary>
		Hauling = 4,

		/// <summary>PvE Bounty contract - combat against AI targets.</summary>
		PvEBounty = 5,

		/// <summary>Repair contract - repair damaged grids.</summary>
		Repair = 6,

		/// <summary>Salvage contract - recover items from wrecks or locations.</summary>
		Salvage = 7,

		/// <summary>Search contract - locate and retrieve specific items.</summary>
		Search = 8
	}
}
