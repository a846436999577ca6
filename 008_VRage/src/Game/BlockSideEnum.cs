/*
 * Six block sides numbered 0 to 5 in declaration order, starting with Right.
 */
namespace VRage.Game
{
    public enum BlockSideEnum
    {
        Right,
        Top,
        Front,
        Left,
        Bottom,
        Back
    }
}
