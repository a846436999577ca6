/*
 * Autorotation modes, numbered 0 to 2 in declaration order.
 */
namespace VRage.Game
{
    public enum MyAutorotateMode
    {
        OneDirection,
        OppositeDirections,
        FirstDirection
    }
}
