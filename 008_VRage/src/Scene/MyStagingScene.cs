/*
 * Wraps a scene so that entity and group lookups search this scene, or every scene in a shared
 * sibling set, before falling back to a parent scene. SetParent runs once to adopt the parent's id
 * allocator and log, and it points the private component container, which only forwards calls, at
 * the parent's components. AddSiblingScene merges sibling sets so linked staging scenes answer
 * each other's lookups. Clear detaches the parent and the sibling set so the instance can be given
 * a parent again.
 */
using System;
using System.Collections.Generic;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders;
using VRage.Logging;
using VRage.Game;


namespace VRage.Scene
{
    /// <summary>
    /// A staging scene is used when partially adding objects to the world.
    /// Queries check this scene (or its sibling scenes) first and are then forwarded to the parent scene.
    /// This is useful when you want to pass a scene/world instance to initialize an object without exposing partially initialized state from other objects.
    /// </summary>
    public sealed class MyStagingScene : MyScene
    {
        // Sibling scenes that are generated together, e.g. container scene for each individual object.
        // Queries on one scene will check other sibling scenes to improve performance e.g. in containers with many objects.
        HashSet<MyStagingScene> m_siblings;
        /// <summary>
        /// Null until SetParent is called; Clear sets it back to null, and that is what lets
        /// SetParent succeed a second time.
        /// </summary>
        private MyScene m_parent;

        public MyScene Parent => m_parent;

        public MyStagingScene(string name) : base(name, true)
        {
            Components = new StagingContainer();
        }

        public void SetParent(MyScene scene)
        {
            if (m_parent != null)
            {
                throw new InvalidOperationException("Cannot change the parent of a staging scene once it has been set.");
            }

            m_parent = scene ?? throw new ArgumentNullException(nameof(scene));

            // The staging scene now uses the same allocator object as its parent, so ids come from
            // the same source.
            IdAllocator = scene.IdAllocator;
            Log = scene.Log;
            ((StagingContainer)Components).Parent = scene.Components;
        }

        /// <summary>
        /// Both scenes end up referencing one HashSet that contains both of them. If only one side
        /// already has a set, the other side joins it. If both sides have one, this scene's members
        /// are unioned into the other scene's set and this scene switches to that set. Example: A
        /// has no set, and C holds {C, D}; after A.AddSiblingScene(C), A and C share {A, C, D}.
        /// </summary>
        public void AddSiblingScene(MyStagingScene scene)
        {
            if (m_siblings == null)
            {
                if (scene.m_siblings == null)
                {
                    scene.m_siblings = m_siblings = new HashSet<MyStagingScene>();
                }
                else
                {
                    m_siblings = scene.m_siblings;
                }
            }
            else
            {
                if (scene.m_siblings == null)
                {
                    scene.m_siblings = m_siblings;
                }
                else
                {
                    scene.m_siblings.UnionWith(m_siblings);
                    m_siblings = scene.m_siblings;
                }
            }

            // Both scenes are added even when the set was just created, so a scene's non-null set
            // includes the scene itself, and the lookups search it that way.
            m_siblings.Add(this);
            m_siblings.Add(scene);
        }

        public override bool ContainsEntity(EntityId entityId)
        {
            // Because the set includes this scene, the loop replaces the local check. Each sibling
            // is queried through its Base method, so it does not search its own siblings again or
            // forward to its parent.
            if (m_siblings != null)
            {
                foreach (MyStagingScene scene in m_siblings)
                {
                    if (scene.ContainsEntityBase(entityId))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (base.ContainsEntity(entityId))
                {
                    return true;
                }
            }
            
            // Reached only when neither this scene nor any sibling matched; the parent then runs
            // its own full lookup.
            if (m_parent != null)
            {
                return m_parent.ContainsEntity(entityId);
            }

            return false;
        }

        /// <summary>
        /// Uses the same search order as ContainsEntity and returns the first entity found. Sibling
        /// order follows HashSet enumeration, which is unspecified.
        /// </summary>
        public override bool TryGetEntity(EntityId entityId, out MyEntity entity)
        {
            if (m_siblings != null)
            {
                foreach (MyStagingScene scene in m_siblings)
                {
                    if (scene.TryGetEntityBase(entityId, out entity))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (base.TryGetEntity(entityId, out entity))
                {
                    return true;
                }
            }

            if (m_parent != null)
            {
                return m_parent.TryGetEntity(entityId, out entity);
            }

            // An out parameter must be assigned on every path; this path reports no match.
            entity = null;
            return false;
        }

        public override bool ContainsGroup(GroupId group)
        {
            if (m_siblings != null)
            {
                foreach (MyStagingScene scene in m_siblings)
                {
                    if (scene.ContainsGroupBase(group))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (base.ContainsGroup(group))
                {
                    return true;
                }
            }

            if (m_parent != null)
            {
                return m_parent.ContainsGroup(group);
            }

            return false;
        }

        public override bool TryGetGroup(GroupId id, out MyGroup group)
        {
            if (m_siblings != null)
            {
                foreach (MyStagingScene scene in m_siblings)
                {
                    if (scene.TryGetGroupBase(id, out group))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (base.TryGetGroup(id, out group))
                {
                    return true;
                }
            }

            if (m_parent != null)
            {
                return m_parent.TryGetGroup(id, out group);
            }

            group = null;
            return false;
        }

        /// <summary>
        /// Stores no components of its own: enumeration and lookups go to Parent, which is the
        /// dummy instance until SetParent runs and again after Clear.
        /// </summary>
        private class StagingContainer : IMySceneComponentContainer
        {
            public IMySceneComponentContainer Parent = MyDummySceneComponentContainer.Instance;

            public IEnumerator<IMySceneComponent> GetEnumerator() => Parent.GetEnumerator();

            public bool TryGetComponent(Type componentType, out IMySceneComponent component)
            {
                return Parent.TryGetComponent(componentType, out component);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// Undoes SetParent and AddSiblingScene: the allocator, log and component container return
        /// to their defaults. Only this scene leaves the shared set, and the remaining siblings
        /// keep using it. The base clear runs last.
        /// </summary>
        protected internal override void Clear()
        {
            m_parent = null;
            IdAllocator = MyDefaultIdAllocator.Instance;
            Log = default(NamedLogger);
            ((StagingContainer)Components).Parent = MyDummySceneComponentContainer.Instance;

            if (m_siblings != null)
            {
                m_siblings.Remove(this);
                m_siblings = null;
            }

            base.Clear();
        }

        // Base lookups of this scene alone, used when querying sibling scenes.

        public bool ContainsEntityBase(EntityId entityId)
        {
            // Calling base directly bypasses the override, which would otherwise go through the
            // siblings and the parent again.
            return base.ContainsEntity(entityId);
        }

        public bool TryGetEntityBase(EntityId entityId, out MyEntity entity)
        {
            return base.TryGetEntity(entityId, out entity);
        }

        public bool ContainsGroupBase(GroupId group)
        {
            return base.ContainsGroup(group);
        }

        public bool TryGetGroupBase(GroupId id, out MyGroup group)
        {
            return base.TryGetGroup(id, out group);
        }
    }
}
