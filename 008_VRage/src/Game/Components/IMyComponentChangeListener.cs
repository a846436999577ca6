/*
 * Receives add and remove notifications for components of a reference type.
 */
namespace VRage.Game.Components
{
    public interface IMyComponentChangeListener<TComponent> where TComponent : class
    {
        void HandleRemoved(TComponent component);
        void HandleAdded(TComponent component);
    }
}
