/*
 * Physics shape option; None is 0, followed by Box and Convex.
 */
namespace VRage.Game
{
	public enum MyPhysicsOption
	{
		None,
		Box,
		Convex
	}
}
