/*
 * Byte-sized block shape kind: Cube (0) or TriangleMesh (1).
 */
namespace VRage.Game
{
	public enum MyBlockTopology : byte
	{
		Cube,
		TriangleMesh
	}
}
