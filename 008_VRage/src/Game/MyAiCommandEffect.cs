/*
 * Byte-sized choice between the target and owned-bots command effects.
 */
namespace VRage.Game
{
	public enum MyAiCommandEffect : byte
	{
		TARGET,
		OWNED_BOTS
	}
}
