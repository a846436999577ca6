/*
 * Velocity direction mode: Default (0) or FromEmitterCenter (1).
 */
namespace VRage.Game
{
    public enum MyVelocityDirEnum
    {
        Default,
        FromEmitterCenter
    }
}
