/*
 * Byte flags for choosing static entities, dynamic entities or both; Both equals Static | Dynamic,
 * which is 3.
 */
using System;

namespace VRage.Components.Session
{
    [Flags]
    public enum MyEntityQueryType : byte
    {
        Static = 1,
        Dynamic = 2,
        Both = 3
    }
}
