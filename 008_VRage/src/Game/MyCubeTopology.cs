/*
 * Block shape kinds numbered in declaration order from Box = 0, so inserting a member renumbers
 * every later one.
 */
namespace VRage.Game
{
    public enum MyCubeTopology
    {
        Box,
        Slope,
        Corner,
        InvCorner,
        StandaloneBox,
        RoundedSlope,
        RoundSlope,
        RoundCorner,
        RoundInvCorner,
        RotatedSlope,
        RotatedCorner,
        Slope2Base,
        Slope2Tip,
        Corner2Base,
        Corner2Tip,
        InvCorner2Base,
        InvCorner2Tip
    }
}
