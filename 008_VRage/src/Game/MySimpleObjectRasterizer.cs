/*
 * Rasterizer mode; SolidAndWireframe is its own value, 2, not a combination of flags.
 */
namespace VRage.Game
{
    public enum MySimpleObjectRasterizer
    {
        Solid = 0,
        Wireframe = 1,
        SolidAndWireframe = 2
    }
}
