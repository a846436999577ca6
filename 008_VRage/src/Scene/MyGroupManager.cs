/*
 * Keeps, for one group type, a registry of listener objects keyed by the entity type each listener
 * handles. Init asks the group factory for the listeners registered for TGroup and creates each
 * one, reusing the manager itself when it is listed. It then adds the listener to one list per
 * entity type that the factory reports for it. GetListeners later hands back that list typed as
 * List<IMyGroupListener<TEntity>>, and CreateGroup makes new groups through TGroup's parameterless
 * constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VRage.Game.Entity;

namespace VRage.Scene
{
    public class MyGroupManager<TGroup> : MyGroupManager where TGroup : MyGroup, new()
    {
        /// <summary>
        /// Each value is a List&lt;IMyGroupListener&lt;T&gt;&gt; built by reflection for its key
        /// type T, which is what lets GetListeners cast it back to the typed list.
        /// </summary>
        private readonly Dictionary<Type, IList> m_listenersPerEntityType = new Dictionary<Type, IList>();

        public override void Init(MyScene scene)
        {
            base.Init(scene);
            foreach (var listenerEntry in MyGroup.Factory.GetListeners(typeof(TGroup)))
            {
                // Construction, Init, or list insertion failing for one listener is logged and
                // skipped, and the loop carries on with the remaining listeners.
                try
                {
                    IMyGroupListener listener;
                    if (listenerEntry == GetType()) // Self-reference.
                    {
                        // The manager is not initialized again here, because base.Init has already
                        // run at the top of this method.
                        listener = (IMyGroupListener)this;
                    }
                    else
                    {
                        listener = (IMyGroupListener) Activator.CreateInstance(listenerEntry);
                        listener.Init(scene);
                    }
                    foreach (var entityTypeEntry in MyGroupFactory.GetListenerEntityTypes(listenerEntry))
                    {
                        var entityListeners = GetOrCreateListenerList(entityTypeEntry);
                        // IList.Add on a List<IMyGroupListener<T>> throws if the listener does not
                        // implement that interface for T, and the catch below logs it.
                        entityListeners.Add(listener);
                    }
                }
                catch (Exception e)
                {
                    this.Scene.Log.Error($"Could not instantiate group listener {listenerEntry}: {e}");
                }
            }
        }
        
        internal sealed override MyGroup CreateGroup()
        {
            return new TGroup();
        }

        public sealed override void Disconnect(MyEntity entity)
        {
            Scene.Disconnect<TGroup, MyEntity>(entity);
        }

        private IList GetOrCreateListenerList(Type entityType)
        {
            if (!m_listenersPerEntityType.TryGetValue(entityType, out IList list))
            {
                // For entityType MyEntity, this creates a List<IMyGroupListener<MyEntity>> and
                // stores it for later calls with the same type.
                list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(IMyGroupListener<>).MakeGenericType(entityType)));
                m_listenersPerEntityType[entityType] = list;
            }
            return list;
        }

        internal List<IMyGroupListener<TEntity>> GetListeners<TEntity>()
        {
            if (m_listenersPerEntityType.TryGetValue(typeof(TEntity), out IList list))
            {
                return (List<IMyGroupListener<TEntity>>)list;
            }
            // Returns null rather than an empty list when no listener was registered for TEntity,
            // so callers must check for null.
            return null;
        }
    }
}
