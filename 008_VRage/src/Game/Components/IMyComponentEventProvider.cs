namespace VRage.Game.Components
{
    /// <summary>
    /// Reports, by string name, whether a given event exists.
    /// </summary>
    public interface IMyComponentEventProvider
    {
        bool HasEvent(string eventName);
    }
}
