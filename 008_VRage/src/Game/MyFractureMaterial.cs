/*
 * Fracture material kind: Stone (0) or Wood (1).
 */
namespace VRage.Game
{
    public enum MyFractureMaterial
    {
        Stone,
        Wood
    }
}
