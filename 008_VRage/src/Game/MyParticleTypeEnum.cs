/*
 * Byte-sized particle kinds: Point is 0, Line is 1 and Trail is 2.
 */
namespace VRage.Game
{
	public enum MyParticleTypeEnum : byte
	{
		Point,
		Line,
		Trail
	}
}
