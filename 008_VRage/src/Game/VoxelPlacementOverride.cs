/*
 * Separate voxel submersion settings for static and dynamic placement.
 */
using VRage.ObjectBuilders.Definitions.Grid;

namespace VRage.Game
{
    public struct VoxelPlacementOverride
    {
        public BlockVoxelSubmersion StaticMode;
        public BlockVoxelSubmersion DynamicMode;
    }
}
