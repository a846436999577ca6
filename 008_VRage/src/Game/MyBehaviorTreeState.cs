/*
 * Signed-byte tree states: ERROR is -1, followed by NOT_TICKED at 0 through RUNNING at 3.
 */
namespace VRage.Game
{
	public enum MyBehaviorTreeState : sbyte
	{
		ERROR = -1,
		NOT_TICKED,
		SUCCESS,
		FAILURE,
		RUNNING
	}
}
