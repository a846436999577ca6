/*
 * Combinable season flags with one bit each, so a set of seasons fits in one value.
 */
using System;

namespace VRage.Components.Session
{
    [Flags]
    public enum Season
    {
        Winter = 1,
        Spring = 2,
        Summer = 4,
        Autumn = 8
    }
}
