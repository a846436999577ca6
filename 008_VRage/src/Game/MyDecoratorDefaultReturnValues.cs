/*
 * Byte values 1 to 3 with no zero member, so the default value has no name.
 */
namespace VRage.Game
{
	public enum MyDecoratorDefaultReturnValues : byte
	{
		SUCCESS = 1,
		FAILURE = 2,
		RUNNING = 3
	}
}
