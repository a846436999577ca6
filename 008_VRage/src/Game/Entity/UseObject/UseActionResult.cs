/*
 * Outcome of a use attempt; OK is 0, and the failure reasons follow it.
 */
namespace VRage.Game.Entity.UseObject
{
    public enum UseActionResult
    {
        OK,
        UsedBySomeoneElse,
        AccessDenied,
        Closed,
        Unpowered,
        CockpitDamaged,
    }
}
