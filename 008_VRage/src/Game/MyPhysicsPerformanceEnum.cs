/*
 * Explicit values that are not contiguous, and no member equals 0, so the default value has no
 * name.
 */
namespace VRage.Game
{
    public enum MyPhysicsPerformanceEnum
    {
        Fast = 4,
        Normal = 8,
        Precise = 32
    }
}
