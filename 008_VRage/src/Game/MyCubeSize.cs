/*
 * Byte-sized cube size; Large is 0, so default(MyCubeSize) is Large.
 */
namespace VRage.Game
{
    public enum MyCubeSize : byte
    {
        Large  = 0,
        Small  = 1,
    }
}
