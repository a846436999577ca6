/*
 * Keeps an aggregate's direct child components in a list and answers membership and removal for
 * the whole nested tree. Any child that is itself an IMyComponentAggregate is searched through its
 * own ChildList, depth first. Reader wraps the same list without copying it, so it shows later
 * additions and removals.
 */
using System.Collections.Generic;
using VRage.Collections;
using VRage.Game.Entity;
using VRage.Utils;

namespace VRage.Game.Components
{
    public sealed class MyAggregateComponentList
    {
        public ListReader<MyEntityComponent> Reader => new ListReader<MyEntityComponent>(m_components);


        private List<MyEntityComponent> m_components = new List<MyEntityComponent>();

        public void AddComponent(MyEntityComponent component)
        {
            m_components.Add(component);
        }

        public void RemoveComponentAt(int index)
        {
            m_components.RemoveAtFast(index);
        }

        public int GetComponentIndex(MyEntityComponent component)
        {
            return m_components.IndexOf(component);
        }

        public bool RemoveComponent(MyEntityComponent component)
        {
            // Contains searches nested aggregates too, so the component is told it is leaving
            // before either removal path runs. A component found nowhere gets no callback and the
            // method returns false.
            if (Contains(component))
            {
                component.OnBeforeRemovedFromContainer();
            }
            else
            {
                return false;
            }

            if (m_components.Remove(component))
                return true;
            // Not a direct child, so removal goes to the first nested aggregate that reports
            // success.
            foreach (var comp in m_components)
            {
                if (comp is IMyComponentAggregate && ((IMyComponentAggregate)comp).ChildList.RemoveComponent(component))
                    return true;
            }
            return false;
        }

        public bool Contains(MyEntityComponent component)
        {
            // Direct children are checked first, then each nested aggregate recursively.
            if (m_components.Contains(component))
                return true;
            foreach (var comp in m_components)
            {
                if (comp is IMyComponentAggregate && ((IMyComponentAggregate) comp).ChildList.Contains(component))
                    return true;
            }
            return false;
        }
    }
}
