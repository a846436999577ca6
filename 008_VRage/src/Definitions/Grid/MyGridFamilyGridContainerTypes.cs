/*
 * Grid container kinds, numbered implicitly from Ghost = 0 to Final = 3.
 */
namespace VRage.Definitions.Grid
{
    public enum MyGridFamilyGridContainerTypes
    {
        Ghost,
        BlueprintGhost,
        Blueprint,
        Final
    }
}
