/*
 * Emitter shapes, numbered implicitly from Point = 0 through Circle = 5.
 */
namespace VRage.Game
{
    public enum MyParticleEmitterType
    {
        Point,
        Line,
        Box,
        Sphere,
        Hemisphere,
        Circle
    }
}
