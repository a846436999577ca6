/*
 * Combinable update phase flags; NoUpdate is zero, meaning no phase bit is set.
 */
using System;

namespace VRage.Game.Components
{
    [Flags]
    public enum MyUpdateOrder
    {
        NoUpdate = 0,
        BeforeSimulation = 1,
        Simulation = 2,
        AfterSimulation = 4
    }
}
