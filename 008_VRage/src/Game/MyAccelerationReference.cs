/*
 * Frame of reference for acceleration; Local is 0 and so is the default.
 */
namespace VRage.Game
{
    public enum MyAccelerationReference
    {
        Local,
        Camera,
        Velocity,
        Gravity
    }
}
