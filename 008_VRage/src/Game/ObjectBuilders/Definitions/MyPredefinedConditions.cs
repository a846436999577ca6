namespace VRage.Game.ObjectBuilders.Definitions
{
	/// <summary>
	/// Predefined conditions by game mode.
	/// </summary>
	public enum MyPredefinedConditions
	{
		/// <summary>
		/// Missing is -1, kept apart from None, which is the default 0.
		/// </summary>
		Missing = -1,
		None = 0,
		CreativeOnly = 1,
		SurvivalOnly = 2
	}
}
