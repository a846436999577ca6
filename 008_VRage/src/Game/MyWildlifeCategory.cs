namespace VRage.Game
{
	/// <summary>
	/// Categories for wildlife assigned to grids via bone names
	/// </summary>
	public enum MyWildlifeCategory
	{
		/// <summary>
		/// None is 0, so a default-initialized value means no category.
		/// </summary>
		None = 0,
		Wolf = 1,
		Spider = 2
	}
}
