/*
 * Direction flags with no zero member; Both equals Horizontal | Vertical, which is 3.
 */
namespace VRage.Game
{
    using System;

    [Flags]
    public enum MyLegacyBlockDirection
    {
        Horizontal = 1,
        Vertical = 2,
        Both = Horizontal | Vertical
    }
}
