/*
 * Shared float constants for grid deformation, corner bone movement and builder transparency.
 */
namespace VRage.Game
{
    public static class MyGridConstants
    {
        public const float DEFORMATION_DAMAGE_MODIFIER = 15f;
        public const float DEFORMATION_TABLE_BASE_MOVE_DIST = .25f; // meter
        public const float CORNER_BONE_MOVE_DISTANCE = .25f; // meter
        public const float BUILDER_TRANSPARENCY = 0.25f;
    }
}
