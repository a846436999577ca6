/*
 * Ownership sharing scope: None is 0, Faction is 1 and All is 2.
 */
namespace VRage.Game
{
    public enum MyOwnershipShareModeEnum
    {
        None,
        Faction,
        All
    }
}
