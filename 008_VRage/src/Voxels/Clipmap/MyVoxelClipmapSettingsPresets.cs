/*
 * Two fixed tables of four clipmap settings each, a normal one and a planet one, built with
 * MyVoxelClipmapSettings.Create from three integers. Each planet entry's second argument is no
 * higher than the normal entry at the same index.
 */
namespace VRage.Voxels.Clipmap
{
    public class MyVoxelClipmapSettingsPresets
    {
        public static MyVoxelClipmapSettings[] NormalSettings = new MyVoxelClipmapSettings[] {
            MyVoxelClipmapSettings.Create(4, 2, 2),
            MyVoxelClipmapSettings.Create(5, 3, 2),
            MyVoxelClipmapSettings.Create(5, 4, 2),
            MyVoxelClipmapSettings.Create(5, 4, 3),
        };

        public static MyVoxelClipmapSettings[] PlanetSettings = new MyVoxelClipmapSettings[] {
            MyVoxelClipmapSettings.Create(4, 2, 2),
            MyVoxelClipmapSettings.Create(5, 2, 2),
            MyVoxelClipmapSettings.Create(5, 3, 2),
            MyVoxelClipmapSettings.Create(5, 3, 3),
        };
    }
}
