/*
 * Action phases INIT, BODY and POST, numbered implicitly 0, 1 and 2.
 */
namespace VRage.Game.AI
{
	public enum MyBehaviorTreeActionType
	{
		INIT,
		BODY,
		POST
	}
}
