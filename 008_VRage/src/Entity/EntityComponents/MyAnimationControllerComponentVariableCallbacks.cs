/*
 * Lets callers subscribe to changes of one named animation variable instead of to every change.
 * The constructor hooks the controller's variable storage, and each change is looked up by key and
 * forwarded, together with the controller, to the observer for that key; keys with no observer are
 * ignored. Observers are created on first registration and stay in the dictionary after their last
 * callback is removed.
 */
using System.Collections.Generic;
using VRage.Game.Components;
using VRage.Utils;
using VRageRender.Animations;

namespace VRage.Entity.EntityComponents
{
    public class MyAnimationControllerComponentVariableCallbacks
    {
        public delegate void VariableChangedDelegate(MyAnimationControllerComponent animationControllerComponent, MyStringId key, float oldValue, float newValue);

        /// <summary>
        /// Wraps one multicast event per key, so a callback added twice fires twice and each
        /// removal drops one copy.
        /// </summary>
        private class VariableObserver
        {
            public event VariableChangedDelegate Event;

            public void CallEvent(MyAnimationControllerComponent animationControllerComponent, MyStringId key, float oldValue, float newValue)
            {
                if (Event != null)
                    Event(animationControllerComponent, key, oldValue, newValue);
            }
        }

        private MyAnimationControllerComponent m_animationControllerComponent;
        private Dictionary<MyStringId, VariableObserver> m_observers = new Dictionary<MyStringId, VariableObserver>();

        public MyAnimationControllerComponentVariableCallbacks(MyAnimationControllerComponent animationControllerComponent)
        {
            m_animationControllerComponent = animationControllerComponent;

            m_animationControllerComponent.Variables.OnVariableChanged += Variables_OnVariableChanged;
        }

        private void Variables_OnVariableChanged(MyAnimationVariableStorage storage, MyStringId key, float oldValue, float newValue)
        {
            VariableObserver observer;
            if (!m_observers.TryGetValue(key, out observer))
                return;

            observer.CallEvent(m_animationControllerComponent, key, oldValue, newValue);
        }

        public void RegisterCallback(MyStringId key, VariableChangedDelegate callback)
        {
            VariableObserver observer;
            if (!m_observers.TryGetValue(key, out observer))
            {
                observer = new VariableObserver();
                m_observers[key] = observer;
            }

            observer.Event += callback;
        }

        public void UnregisterCallback(MyStringId key, VariableChangedDelegate callback)
        {
            VariableObserver observer;
            if (!m_observers.TryGetValue(key, out observer))
                return;

            observer.Event -= callback;
        }

        /// <summary>
        /// Removes the callback from every key's observer; keys where it was never registered are
        /// left unchanged.
        /// </summary>
        public void UnregisterCallback(VariableChangedDelegate callback)
        {
            foreach (var observer in m_observers.Values)
            {
                observer.Event -= callback;
            }
        }
    }
}
