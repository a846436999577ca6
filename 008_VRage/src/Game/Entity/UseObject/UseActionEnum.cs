/*
 * Combinable use-action flags with one bit per action, so several actions fit in one value.
 */
namespace VRage.Game.Entity.UseObject
{
    using System;

    [Flags]
    public enum UseActionEnum
    {
        None = 0x0,
        Manipulate = 0x1,
        OpenTerminal = 0x2,
        OpenInventory = 0x4,
        UseFinished = 0x8,
        Close = 0x10,
        Pickup = 0x20,
    }
}
