/*
 * Rotation reference frames; Camera is 0 here, unlike Local in MyAccelerationReference.
 */
namespace VRage.Game
{
    public enum MyRotationReference
    {
        Camera,
        Local,
        Velocity,
        VelocityAndCamera,
        LocalAndCamera,
        Gravity
    }
}
