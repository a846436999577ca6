/*
 * Byte-sized movement flags that can be combined.
 */
using System;

namespace VRage.Game
{
    [Flags]
    public enum MyCharacterMovementModifier : byte
    {
        None = 0,
        Crouch = 1,
        Walk = 2,
        Run = 4,
        Sprint = 8,
        JumpQueued = 32,
        JumpConfirmed = 64,
        /// <summary>
        /// 15 = Crouch | Walk | Run | Sprint, which excludes the jump bits 32 and 64.
        /// </summary>
        Movement = 15,
    }
}
