/*
 * Rotation flags with None = 0; Both equals Horizontal | Vertical, which is 3.
 */
using System;

namespace VRage.Game
{
    [Flags]
    public enum MyLegacyBlockRotation
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Both = Horizontal | Vertical
    }
}
