/*
 * Replicates an entity component by binding a replicable to it and tying its lifetime to the
 * owning entity. On the server, OnHook subscribes to the entity's close event, the component's
 * removal from its container and hierarchy parent changes, and the first two of these end in
 * Destroy. Dependency and priority come from the nearest ancestor entity that has its own
 * replicable. GetParent finds it lazily, and m_parent caches it until a parent change marks it
 * dirty. The replicable is its own serialization data: only the owning entity id is stored and
 * sent, and the loader attaches the component to that entity by type.
 */
using System;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Replication;
using VRage.Session;

namespace VRage.Network
{
    public class MyComponentReplicable<T> : MyExternalReplicableEvent<T>, IMyReplicableSerializationData where T : MyEntityComponent, IMyEventProxy
    {
        /// <summary>
        /// Set on construction and whenever the hierarchy parent changes, and cleared only once a
        /// parent has been found, so a null result is looked up again on the next query.
        /// </summary>
        private bool m_parentDirty;
        private IMyReplicable m_parent;
        /// <summary>
        /// Kept in a field so the same delegate instance can later be removed from OnClose; a new
        /// lambda would not match on unsubscribe.
        /// </summary>
        private readonly Action<MyEntity> m_raiseDestroyedHandler;

        public T Component => Instance;

        public MyComponentReplicable()
        {
            m_parentDirty = true;
            m_parent = null;
            m_raiseDestroyedHandler = entity =>
            {
                Destroy();
            };
        }

        protected override void OnHook()
        {
            base.OnHook();
            if (MyMultiplayer.Static.IsServer)
            {
                // When the owning entity closes, the replicable is destroyed with it.
                Component.Entity.OnClose += m_raiseDestroyedHandler;
                Component.BeforeRemovedFromContainer += component =>
                {
                    OnComponentRemovedFromContainer();
                };
                if (Component.Entity != null && Component.Entity.Hierarchy != null)
                {
                    Component.Entity.Hierarchy.ParentChanged += OnParentChanged;
                }
            }
        }

        /// <summary>
        /// Removes both entity subscriptions before destroying the replicable, so a later close of
        /// the entity no longer reaches this replicable's close handler.
        /// </summary>
        private void OnComponentRemovedFromContainer()
        {
            if (Component != null && Component.Entity != null)
            {
                Component.Entity.OnClose -= m_raiseDestroyedHandler;
                if (Component.Entity.Hierarchy != null)
                {
                    Component.Entity.Hierarchy.ParentChanged -= OnParentChanged;
                }
                Destroy();
            }
        }

        private void OnParentChanged(MyHierarchyComponent target, MyHierarchyComponent oldParent, MyHierarchyComponent newParent)
        {
            m_parentDirty = true;
        }

        /// <summary>
        /// Recomputes the cached parent only when dirty. For example, if GetParent returns null,
        /// the flag stays true and the next GetDependency or GetPriority walks the hierarchy again.
        /// </summary>
        private void UpdateParent()
        {
            if (m_parentDirty)
            {
                m_parent = GetParent();
                m_parentDirty = m_parent == null;
            }
        }

        /// <summary>
        /// Checks the component's own entity first, then moves up the hierarchy one parent at a
        /// time. It returns the first ancestor entity that has a replicable, or null when the root
        /// is passed without a match.
        /// </summary>
        protected virtual IMyReplicable GetParent()
        {
            IMyReplicable parent = MyExternalReplicable.FindByObject(Component.Entity);
            if (parent == null)
            {
                var current = Component.Entity.Hierarchy;
                while (current != null)
                {
                    current = current.Parent;

                    if (current == null)
                        break;

                    parent = MyExternalReplicable.FindByObject(current.Entity);
                    if (parent != null)
                        break;
                }
            }
            return parent;
        }

        public override IMyReplicable GetDependency()
        {
            UpdateParent();
            return m_parent;
        }

        public override float GetPriority(MyClientInfo client)
        {
            UpdateParent();
            // Until a parent replicable is found, the priority is 0.
            return m_parent?.GetPriority(client) ?? 0f;
        }

        public override IMyReplicableSerializationData CreateSerializationData()
        {
            return this;
        }

        /// <summary>
        /// On the client this only removes the close handler; the entity itself is not closed here.
        /// </summary>
        public override void OnDestroyedClient()
        {
            if (Component?.Entity != null)
            {
                Component.Entity.OnClose -= m_raiseDestroyedHandler;
            }
        }

        #region Serialization

        /// <summary>
        /// Entity id captured by Store or read by Deserialize; 0 stands for no owning entity.
        /// </summary>
        long m_serializationEntityId;

        bool IMyReplicableSerializationData.Store(IMyReplicable replicable)
        {
            var instance = (MyComponentReplicable<T>) replicable;
            m_serializationEntityId = instance.Component.Entity?.EntityId ?? 0;
            // A component without an entity yields id 0, and Store then reports failure.
            return m_serializationEntityId != 0;
        }

        MyReplicableLoadResult IMyReplicableSerializationData.LoadInto(NetworkId replicableId, IMyReplicable replicable, IMyReplicableSceneLoader sceneLoader)
        {
            // The client finds the component by its entity id and the component type T, so no
            // component state is sent.
            sceneLoader.AddEntityComponent(replicableId, replicable, m_serializationEntityId, typeof(T));
            return MyReplicableLoadResult.Ok;
        }

        bool IMyReplicableSerializationData.Serialize(BitStream stream)
        {
            stream.WriteInt64(m_serializationEntityId);
            return true;

        }

        bool IMyReplicableSerializationData.Deserialize(BitStream stream)
        {
            m_serializationEntityId = stream.ReadInt64();
            return true;
        }

        #endregion
    }
}
