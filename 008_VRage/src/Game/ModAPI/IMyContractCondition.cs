namespace VRage.Game.ModAPI
{
	/// <summary>
	/// Mod-facing view of one contract condition. Every property is get-only, and FinalizeCondition
	/// is the only member that acts on it.
	/// </summary>
	public interface IMyContractCondition
	{
		long Id { get; }

		bool IsFinished { get; }

		/// <summary>
		/// Ends the condition and rewards the associated player
		/// </summary>
		/// <returns>True if successful, false otherwise</returns>
		bool FinalizeCondition();

		long ContractId { get; }

		/// <summary>
		/// Player or faction id for end of this condition
		/// </summary>
		long StationEndId { get; }

		long FactionEndId { get; }

		long BlockEndId { get; }
	}

	public interface IMyContractConditionDeliverItems: IMyContractCondition
	{
		MyDefinitionId ItemType { get; }
		int ItemAmount { get; }
		float ItemVolume { get; }
		bool TransferItems { get; }

	}
}
