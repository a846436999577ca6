/*
 * Combinable update frequency flags; NONE is zero, and each other member occupies one bit.
 */
using System;

namespace VRage.Game.Entity
{
    [Flags]
    public enum MyEntityUpdateEnum
    {
        NONE = 0x0,
        EACH_FRAME = 0x1,
        EACH_10TH_FRAME = 0x2,
        EACH_100TH_FRAME = 0x4,
        BEFORE_NEXT_FRAME = 0x8
    }
}
