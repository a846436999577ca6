/*
 * Kinds of AI target; NO_TARGET is 0 and so is the default value.
 */
namespace VRage.Game
{
	public enum MyAiTargetEnum
	{
		NO_TARGET,
		GRID,
		CUBE,
		COMPOUND_BLOCK,
		POSITION,
		ENTITY,
		ENVIRONMENT_ITEM,
		VOXEL
	}
}
