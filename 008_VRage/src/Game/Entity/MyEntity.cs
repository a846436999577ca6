namespace VRage.Game.Entity
{
    /// <summary>
    /// A game entity. The editors name it only as a type scripts can hold in lists; the entity
    /// runtime is not part of this library.
    /// </summary>
    public class MyEntity
    {
    }
}
