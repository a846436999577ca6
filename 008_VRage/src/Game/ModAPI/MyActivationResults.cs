/*
 * Enumerates the outcomes an activation can report: one success value and several failure reasons.
 */
namespace VRage.Game.ModAPI
{
	public enum MyActivationResults
	{
		Success,
		Fail_General,
		Fail_InsufficientFunds,
		Fail_InsufficientInventorySpace,
		Fail_ContractLimitReachedHard,
		Fail_TargetNotOnline,
		Fail,
		Error,
		Fail_YouAreTargetOfThisHunt,
		Fail_TargetSameFaction,
	}
}
