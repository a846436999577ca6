/*
 * Byte-sized movement state; Standing is 0 and so is the default.
 */
namespace VRage.Game
{
    public enum MyCharacterMovementState : byte
    {
        Standing,
        Flying,
        Falling,
        Jump
    }
}
