namespace VRage.Game.Components
{
    /// <summary>
    /// Try-style access that returns whether a component of type T was found and passes it back
    /// through an out parameter.
    /// </summary>
    public interface IMyComponentOwner<T>
    {
        bool GetComponent(out T component);
    }
}
