/*
 * Selects which triangle sides intersection tests consider; ALL_TRIANGLES combines both bits.
 */
namespace VRage.Components.Physics
{
    public enum IntersectionFlags
    {
        DIRECT_TRIANGLES = 1,
        FLIPPED_TRIANGLES = 2,
        ALL_TRIANGLES = 3
    }
}
