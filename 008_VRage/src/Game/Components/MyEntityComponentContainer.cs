/*
 * Keeps an entity's components in one list ordered by the factory's dependency comparer. It
 * creates them from container definitions and serialized builders, attaches them to the container
 * and scene, and looks them up by type and optional subtype. Init fills the list, BatchAdd
 * attaches what was filled, and Deserialize then pushes saved state into the matching instances.
 * While a guarded loop over the list runs, adds and removes made by callbacks go into a per-thread
 * queue shared by all containers, and that queue is replayed when the outermost guard ends.
 * Lookups made during that time also see queued adds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using VRage;
using VRage.Components;
using VRage.Game.Entity;
using VRage.Game.ModAPI;
using VRage.ObjectBuilders;
using VRage.Game.ObjectBuilders;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Logging;
using VRage.Utils;
using VRage.Library.Collections;
using VRage.ObjectBuilders.Components;
using VRage.Game.Components;

namespace VRage.Game.Components
{
    [DebuggerDisplay("Count = {m_components.Count}")]
    [DebuggerTypeProxy(typeof(DebugProxy))]
    public sealed class MyEntityComponentContainer : IEnumerable<MyEntityComponent>, IComponentContainer
    {
        /// <summary>
        /// Lets the debugger show the container as a flat array of its components instead of its
        /// private fields.
        /// </summary>
        private sealed class DebugProxy
        {
            private readonly MyEntityComponentContainer m_container;

            public DebugProxy(MyEntityComponentContainer container)
            {
                m_container = container;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public MyEntityComponent[] Components
            {
                get { return m_container.ToArray(); }
            }
        }

        /// <summary>
        /// One deferred add or remove. The container is stored because the queue is shared by every
        /// container on the thread, and each container replays and searches only its own entries.
        /// </summary>
        private struct Operation
        {
            public readonly Action Action;
            public readonly MyEntityComponentContainer Container;
            public readonly MyEntityComponent Component;

            public Operation(Action action, MyEntityComponentContainer container, MyEntityComponent component)
            {
                Action = action;
                Container = container;
                Component = component;
            }
        }

        private enum Action : byte
        {
            Add,
            Remove,
        }

        /// <summary>
        /// Sets the enumerating flag on creation and clears it on Dispose, but only for the
        /// outermost token. A token made while the flag is already set holds null and its Dispose
        /// does nothing, so nested guards don't replay the queue early; a default-constructed token
        /// also does nothing.
        /// </summary>
        private struct EnumerationToken : IDisposable
        {
            private readonly MyEntityComponentContainer m_container;

            public EnumerationToken(MyEntityComponentContainer container)
            {
                if (!container.m_enumerating)
                {
                    container.BeginEnumeration();
                    m_container = container;
                }
                else
                {
                    m_container = null;
                }
            }


            public void Dispose()
            {
                if (m_container != null)
                {
                    m_container.EndEnumeration();
                }
            }
        }

        public MyEntity Entity { get; private set; }
        /// <summary>
        /// Kept sorted by InstanceDependencyComparer so dependencies come before the components
        /// that need them; scene callbacks and Deserialize's hinted search rely on this order.
        /// </summary>
        private readonly List<MyEntityComponent> m_components = new List<MyEntityComponent>();

        /// <summary>
        /// True while a guarded loop runs. AddToList and RemoveComponentInternal then queue instead
        /// of changing m_components, and lookups switch to IndexOfWithQueue.
        /// </summary>
        private bool m_enumerating;

        public MyEntityComponentContainer(MyEntity entity)
        {
            Entity = entity;
        }

        /// <summary>
        /// Full init from a definition: every listed component is created, not only the
        /// AlwaysCreate ones, and then all are attached.
        /// </summary>
        public void Init(MyContainerDefinition definition)
        {
            InitFromDefinition(definition, firstInit: true);
            BatchAdd();
        }

        public void Init(MyDefinitionId defId, MyObjectBuilder_ComponentContainer serializedData = null)
        {
            MyContainerDefinition definition;
            // Falls back to the definition for the type alone when the exact type/subtype id is
            // missing. If neither exists, definition stays null and only serialized components get
            // created.
            if (MyDefinitionManager.TryGet(defId, out definition) || MyDefinitionManager.TryGet(new MyDefinitionId(defId.TypeId), out definition))
            {
                // With firstInit false only AlwaysCreate components are made here; the rest are
                // expected to come from serializedData.
                InitFromDefinition(definition, firstInit: false);
            }

            if (serializedData != null)
            {
                AddComponentsFromBuilder(definition, serializedData);
            }

            BatchAdd();
            // Runs after BatchAdd so components are attached before their saved state is applied;
            // a null builder is ignored there.
            Deserialize(serializedData);
        }

        /// <summary>
        /// Attaches components that InitFromDefinition and AddComponentsFromBuilder put in the list
        /// without a container, and runs the factory's AssignAutomatic on the entity and on
        /// components already attached here.
        /// </summary>
        private void BatchAdd()
        {
            MyComponentFactory.Static.AssignAutomatic(Entity);
            // Guarded so anything added or removed by OnAddedToScene or the factory is queued. The
            // loop therefore visits only components present at its start, and the queue is
            // replayed when the using block ends.
            using (ProtectEnumeration())
            {
                for (int i = 0; i < m_components.Count; i++)
                {
                    var storage = m_components[i];
                    if (storage.Container != this)
                    {
                        SetContainer(storage);
                    }
                    else
                    {
                        MyComponentFactory.Static.AssignAutomatic(storage);
                    }
                }
            }
        }

        private void InitFromDefinition(MyContainerDefinition definition, bool firstInit)
        {
            var factory = MyEntityComponent.Factory;
            foreach (var containerComponent in definition.Components)
            {
                // Components skipped here when firstInit is false are not created at all.
                if (containerComponent.AlwaysCreate || firstInit)
                {
                    var comp = factory.CreateInstance(containerComponent.Type);
                    // The factory can yield null for a type it can't build; such entries are
                    // skipped without a log.
                    if (comp == null)
                    {
                        continue;
                    }

                    try
                    {
                        if (containerComponent.Definition != null)
                        {
                            comp.Init(containerComponent.Definition);
                        }
                    }
                    catch (InitializationException ex)
                    {
                        // A failed Init keeps the component out of the list; the full exception is
                        // written only when it wraps another one.
                        MyLog.Default.Error("Could not add component {0} to entity {1}: {2}", containerComponent.Definition, Entity, ex.Message);
                        if (ex.InnerException != null)
                            MyLog.Default.WriteLine(ex);
                        continue;
                    }

                    // AddToList only inserts; attaching happens later in BatchAdd.
                    AddToList(comp);
                }
            }
        }

        public void AddComponentsFromBuilder(MyContainerDefinition containerDefinition, MyObjectBuilder_ComponentContainer builder)
        {
            if (builder?.Components == null)
            {
                return;
            }

            var factory = MyEntityComponent.Factory;
            foreach (var serializedComponent in builder.Components)
            {
                var type = factory.GetProducedType(serializedComponent.TypeId);
                if (type == null)
                {
                    MyLog.Default.Error("Component container contains data for an unknown component {0}. Ignoring.", serializedComponent.TypeId);
                    continue;
                }
                // A component already created from the definition with the same type and subtype
                // wins, so no duplicate is added; its saved data is still applied later by
                // Deserialize.
                if (Contains(type, serializedComponent.SubtypeId))
                {
                    continue;
                }
                MyEntityComponent component = factory.CreateInstance(serializedComponent.TypeId);

                MyContainerDefinition.Component containerComponent;
                MyEntityComponentDefinition definition;
                // Definition lookup order is the container definition's own entry for this id,
                // then the global definition for the full id, then the one for the type alone. If
                // none is found, the component is added without Init.
                if (containerDefinition != null && containerDefinition.ComponentIndex.TryGetValue(serializedComponent.GetId(), out containerComponent))
                {
                    definition = containerComponent.Definition;
                }
                else if (!MyDefinitionManager.TryGet(serializedComponent.GetId(), out definition))
                {
                    MyDefinitionManager.TryGet(new MyDefinitionId(serializedComponent.TypeId), out definition);
                }

                if (definition != null)
                    component.Init(definition);

                AddToList(component);
            }
        }

        public void Clear()
        {
            int componentCount = m_components.Count;
            try
            {
                using (ProtectEnumeration())
                {
                    // Iterate backwards to keep order.
                    for (int i = componentCount - 1; i >= 0; i--)
                    {
                        UnSetContainer(m_components[i]);
                    }
                }
            }
            finally
            {
                // Runs even if an UnSetContainer call throws, so the list still ends up empty.
                m_components.Clear();
            }
        }

        /// <summary>
        /// Raised for components attached through Add or through AddToList's aggregate swap, and
        /// for components removed while attached here; Clear and BatchAdd raise neither event.
        /// </summary>
        public event Action<MyEntityComponent> ComponentAdded;
        public event Action<MyEntityComponent> ComponentRemoved;

        internal void OnAddedToScene()
        {
            using (ProtectEnumeration())
            {
                // Forward order starts dependencies before the components that need them.
                for (int i = 0; i < m_components.Count; ++i)
                {
                    m_components[i].OnAddedToScene();
                }
            }
        }

        internal void OnRemovedFromScene()
        {
            using (ProtectEnumeration())
            {
                // Reverse order stops dependents before the components they depend on.
                for (int i = m_components.Count - 1; i >= 0; --i)
                {
                    m_components[i].OnRemovedFromScene();
                }
            }
        }

        /// <summary>
        /// Attaches first and runs the scene callback only if the entity is already in a scene;
        /// otherwise the callback comes later through OnAddedToScene above.
        /// </summary>
        private void SetContainer(MyEntityComponent component)
        {
            component.SetContainer(this);

            if (Entity.InScene)
            {
                component.OnAddedToScene();
            }
        }

        private void HandleComponentAdded(MyEntityComponent added)
        {
            SetContainer(added);
            RaiseComponentAdded(added);
        }

        private void RaiseComponentAdded(MyEntityComponent added)
        {
            var handler = ComponentAdded;
            // The event is skipped for a null component, but the factory below is still notified
            // with it.
            if (handler != null && added != null)
            {
                handler(added);
            }

            // Guarded because List's enumerator throws if the list changes mid-loop; factory
            // handlers that add or remove components get queued instead.
            using (ProtectEnumeration())
            {
                // Notify factory event handlers of adding a component.
                MyEntityComponent.Factory.HandleComponentAdded(Entity, added);
                foreach (var storage in m_components)
                {
                    MyEntityComponent.Factory.HandleComponentAdded(storage, added);
                }
            }
        }

        /// <summary>
        /// Mirror of SetContainer: the scene callback runs before the component is detached.
        /// </summary>
        private void UnSetContainer(MyEntityComponent component)
        {
            if (Entity.InScene)
            {
                component.OnRemovedFromScene();
            }

            component.SetContainer(null);
        }

        private void OnComponentRemoved(MyEntityComponent removed)
        {
            // Handlers run before detaching, so they still see the component in its container.
            RaiseComponentRemoved(removed);
            UnSetContainer(removed);
        }

        private void RaiseComponentRemoved(MyEntityComponent removed)
        {
            var handler = ComponentRemoved;
            if (handler != null && removed != null)
            {
                handler(removed);
            }

            using (ProtectEnumeration())
            {
                // Notify factory event handlers of removing a component.
                MyEntityComponent.Factory.HandleComponentRemoved(Entity, removed);
                foreach (var storage in m_components)
                {
                    MyEntityComponent.Factory.HandleComponentRemoved(storage, removed);
                }
            }
        }

        /// <summary>
        /// Returns null when no component is marked serialized. A non-null builder may still be
        /// empty if every component's Serialize returns null.
        /// </summary>
        public MyObjectBuilder_ComponentContainer Serialize(bool copy = false)
        {
            // Pooled list, handed back to the pool on both return paths.
            var serializedComponents = PoolManager.Get<List<MyEntityComponent>>();
            foreach (var component in m_components)
            {
                if (component.IsSerialized)
                    serializedComponents.Add(component);
            }

            if (serializedComponents.Count == 0)
            {
                PoolManager.Return(ref serializedComponents);
                return null;
            }

            var builder = new MyObjectBuilder_ComponentContainer();
            foreach (var entityComponent in serializedComponents)
            {
                var componentBuilder = entityComponent.Serialize(copy);
                if (componentBuilder != null)
                    builder.AddComponent(componentBuilder);
            }
            PoolManager.Return(ref serializedComponents);
            return builder;
        }

        public void Deserialize(MyObjectBuilder_ComponentContainer builder)
        {
            if (builder == null || builder.Components == null)
            {
                return;
            }

            // Sorts the caller's builder list in place into the same dependency order as
            // m_components, so FindComponent's hint usually finds each match at or just after the
            // previous one.
            var factory = MyEntityComponent.Factory;
            // Assumption: MyEntityComponent.Serialize doesn't change component's dependencies.
            builder.Components.Sort(factory.BuilderDependencyComparer);

            // NOTE: Deserialization requires builders to appear at the same order as instances!
            int indexHint = 0;
            // The bound is re-read on each pass; a failing builder is retried after its component
            // has been removed.
            for (int i = 0; i < builder.Components.Count; i++)
            {
                var serializedComponent = builder.Components[i];

                // Find child builder by instance type, containing this builder.
                var type = factory.GetProducedType(serializedComponent.TypeId);
                // A builder for an unknown type gives a null type, for which FindComponent returns
                // null, so that builder is ignored.
                var entityComponent = FindComponent(type, serializedComponent.SubtypeId, ref indexHint);

                // Container might not have a component for a given builder.
                if (entityComponent != null)
                {
                    try
                    {
                        entityComponent.Deserialize(serializedComponent);
                    }
                    catch (InitializationException e)
                    {
                        Entity.Scene.Log.Error(e);
                        // The broken component is dropped and i-- reruns the same builder, which
                        // may then match another instance of the type or none.
                        Remove(entityComponent);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Searches from indexHint to the end, then wraps around from the start, and sets the hint
        /// to the match. Example: with components [A, B, C] and builders B then C, B is found at 1,
        /// so the C search starts at 1 and hits at 2 after two checks instead of three.
        /// </summary>
        private MyEntityComponent FindComponent(Type componentType, MyStringHash multiComponentSubtype, ref int indexHint)
        {
            if (componentType == null)
            {
                return null;
            }

            var components = m_components;
            // Search for type starting from indexHint (search in "new" components).
            for (int i = indexHint; i < components.Count; ++i)
            {
                var component = components[i];
                // An empty subtype matches any instance of the type; otherwise the component must
                // be a MyMultiComponent with that SubtypeId.
                if (componentType.IsInstanceOfType(component)
                    && (multiComponentSubtype == MyStringHash.NullOrEmpty || (component as MyMultiComponent)?.SubtypeId == multiComponentSubtype))
                {
                    indexHint = i;
                    return component;
                }
            }

            // Search for type in "old" components.
            for (int i = 0; i < indexHint; ++i)
            {
                var component = components[i];
                if (componentType.IsInstanceOfType(component)
                    && (multiComponentSubtype == MyStringHash.NullOrEmpty || (component as MyMultiComponent)?.SubtypeId == multiComponentSubtype))
                {
                    indexHint = i;
                    return component;
                }
            }

            return null;
        }

        /// <summary>
        /// Used in a using block; see EnumerationToken for how nested guards behave.
        /// </summary>
        private EnumerationToken ProtectEnumeration()
        {
            return new EnumerationToken(this);
        }

        /// <summary>
        /// A component that is only queued because the container is being enumerated is still found
        /// through the queue, so no second instance is made.
        /// </summary>
        public TComp GetOrAdd<TComp>() where TComp : MyEntityComponent, new()
        {
            TComp component;
            if (!TryGet(out component))
            {
                component = new TComp();
                Add(component);
            }
            return component;
        }

        public TComp Add<TComp>(TComp component) where TComp : MyEntityComponent
        {
            AddToList(component);

            // Only a component not yet attached here is attached and announced. While enumerating,
            // the insert is queued, but attaching and the events still happen at once.
            if (component.Container != this)
                HandleComponentAdded(component);

            return component;
        }

        /// <summary>
        /// Adds without attaching. The key is the factory's unique parent type plus subtype, so two
        /// components sharing both can't sit in the list side by side.
        /// </summary>
        internal void AddToList(MyEntityComponent component)
        {
            if (m_enumerating)
            {
                EnqueueOperation(Action.Add, component);
                return;
            }

            var parent = MyEntityComponent.Factory.GetUniqueParent(component.GetType());

            var subtype = (component as VRage.Components.MyMultiComponent)?.SubtypeId ?? MyStringHash.NullOrEmpty;
            int existingComponent = IndexOf(parent, subtype);

            // On a clash an aggregate already in the list absorbs the new component; a new
            // aggregate absorbs the old one and takes its slot; otherwise the old one is removed
            // and replaced.
            if (existingComponent >= 0)
            {
                // If container already contains composite component, add new component to it instead.
                var oldStorage = m_components[existingComponent];
                var compositeComponent = oldStorage as IMyComponentAggregate;
                if (compositeComponent != null)
                {
                    compositeComponent.AddComponent(component);
                    return;
                }

                compositeComponent = component as IMyComponentAggregate;
                if (compositeComponent != null)
                {
                    compositeComponent.AddComponent(oldStorage);
                    m_components[existingComponent] = component;
                    // The slot is reused, so no re-sort happens; the new aggregate is attached and
                    // announced here.
                    HandleComponentAdded(component);
                    return;
                }

                // Replace existing "singleton" storage.
                RemoveComponentInternal(existingComponent, oldStorage);
            }

            // Insert new storage in sorted position (dependencies first).
            var dependencyComparer = MyEntityComponent.Factory.InstanceDependencyComparer;
            // BinarySearch returns the bitwise complement of the insertion point when no equal
            // element exists, e.g. -3 means insert at 2. On a tie the found index is used, which
            // places the new component before the equal one.
            var index = m_components.BinarySearch(component, dependencyComparer);
            if (index < 0)
            {
                index = ~index;
            }
            m_components.Insert(index, component);
        }

        public void RemoveFirst<T>() where T : MyEntityComponent
        {
            RemoveFirst(typeof(T));
        }

        /// <summary>
        /// Matches subclasses too and removes the first match in dependency order. While
        /// enumerating it still returns true even though the removal is only queued.
        /// </summary>
        public bool RemoveFirst(Type componentType)
        {
            for (int i = 0, length = m_components.Count; i < length; i++)
            {
                if (componentType.IsInstanceOfType(m_components[i]))
                {
                    RemoveComponentInternal(i, m_components[i]);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches by reference only.
        /// </summary>
        public bool Remove(MyEntityComponent component)
        {
            for (int i = 0, length = m_components.Count; i < length; i++)
            {
                if (m_components[i] == component)
                {
                    RemoveComponentInternal(i, component);
                    return true;
                }
            }
            return false;
        }

        public void RemoveAll<T>() where T : MyEntityComponent
        {
            RemoveAll(typeof(T));
        }

        public void RemoveAll(Type type)
        {
            // Goes backwards so RemoveAt doesn't shift the entries not yet checked.
            for (int i = m_components.Count - 1; i >= 0; --i)
            {
                if (type.IsInstanceOfType(m_components[i]))
                {
                    RemoveComponentInternal(i, m_components[i]);
                }
            }
        }

        /// <summary>
        /// index is used only when not enumerating; a queued removal is looked up again by
        /// reference on replay. A component that is in the list but not attached here is removed
        /// without events or scene callbacks.
        /// </summary>
        private void RemoveComponentInternal(int index, MyEntityComponent component)
        {
            if (m_enumerating)
            {
                EnqueueOperation(Action.Remove, component);
                return;
            }

            bool isParent = component.Container == this;

            m_components.RemoveAt(index);

            if (isParent)
                OnComponentRemoved(component);
        }

        /// <summary>
        /// While a queue exists during enumeration, indexes past the list continue into the queue,
        /// matching what IndexOfWithQueue returns. For example, with 3 listed components, index 4
        /// yields the component of queue entry 1.
        /// </summary>
        public MyEntityComponent this[int index]
        {
            get
            {
                if (m_enumerating && m_queuedOperations != null)
                {
                    if (index < 0 || index >= m_components.Count + m_queuedOperations.Count)
                    {
                        throw new ArgumentOutOfRangeException("index");
                    }
                    if (index < m_components.Count)
                    {
                        return m_components[index];
                    }
                    return m_queuedOperations[index - m_components.Count].Component;
                }
                if (index < 0 || index >= m_components.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return m_components[index];
            }
        }

        /// <summary>
        /// Falls back to the entity's scene, treated as a container, when no local component
        /// matches.
        /// </summary>
        IComponent IComponentContainer.Get(Type componentType)
        {
            MyEntityComponent result;
            if (TryGet(componentType, out result))
            {
                return result;
            }
            return ((IComponentContainer)Entity.Scene)?.Get(componentType);
        }

        NamedLogger IComponentContainer.Logger => Entity.Scene.Log;

        /// <summary>
        /// Goes through the indexer, so a match found in the queue is returned as well.
        /// </summary>
        public TComp Get<TComp>() where TComp : class
        {
            int index = IndexOf<TComp>();
            return index >= 0 ? this[index] as TComp : null;
        }

        public TComp Get<TComp>(MyStringHash subtype) where TComp : MyMultiComponent
        {
            int index = IndexOf<TComp>(subtype);
            return index >= 0 ? this[index] as TComp : null;
        }

        public bool TryGet<TComp>(out TComp component) where TComp : class
        {
            int index = IndexOf<TComp>();
            if (index >= 0)
            {
                component = this[index] as TComp;
                return true;
            }
            component = null;
            return false;
        }

        public bool TryGet<TComp>(MyStringHash subtype, out TComp component) where TComp : MyMultiComponent
        {
            int index = IndexOf<TComp>(subtype);
            if (index >= 0)
            {
                component = this[index] as TComp;
                return true;
            }

            component = null;
            return false;
        }

        public bool TryGet(Type type, out MyEntityComponent component)
        {
            int index = IndexOf(type);
            if (index >= 0)
            {
                component = this[index];
                return true;
            }
            component = null;
            return false;
        }

        public bool TryGet(Type type, MyStringHash subtype, out MyEntityComponent component)
        {
            int index = IndexOf(type, subtype);
            if (index >= 0)
            {
                component = this[index];
                return true;
            }
            component = null;
            return false;
        }

        /// <summary>
        /// Resolves the type the factory builds for the id's TypeId; an unknown TypeId gives false.
        /// </summary>
        public bool TryGet(MyDefinitionId componentId, out MyEntityComponent component)
        {
            var type = MyEntityComponent.Factory.GetProducedType(componentId.TypeId);
            if (type == null)
            {
                component = null;
                return false;
            }
            return TryGet(type, componentId.SubtypeId, out component);
        }

        public bool Contains<TComp>(MyStringHash subtype = default(MyStringHash)) where TComp : class
        {
            return IndexOf<TComp>(subtype) >= 0;
        }

        public bool Contains(Type type, MyStringHash subtype = default(MyStringHash))
        {
            return IndexOf(type, subtype) >= 0;
        }

        /// <summary>
        /// Non-generic entry to IndexOf&lt;TComponent&gt;: the Type is turned into a cached
        /// delegate of the generic method, so the checks run against the closed type.
        /// </summary>
        public int IndexOf(Type componentType, MyStringHash subtype = default(MyStringHash), int searchStart = 0)
        {
            var searchMethod = GetIndexOfDelegate(componentType);
            return searchMethod(this, subtype, searchStart);
        }

        private static readonly Dictionary<Type, IndexOfDelegate> SearchMethodCache = new Dictionary<Type, IndexOfDelegate>();

        /// <summary>
        /// The public generic method named IndexOf, i.e. IndexOf&lt;TComponent&gt; below, found by
        /// reflection once when the class is initialized.
        /// </summary>
        private static readonly MethodInfo GenericSearchMethod =
            typeof(MyEntityComponentContainer).GetMethods().First(x => x.Name == "IndexOf" && x.IsGenericMethodDefinition);

        /// <summary>
        /// Open-instance signature: the container is passed as the first argument instead of being
        /// bound.
        /// </summary>
        private delegate int IndexOfDelegate(MyEntityComponentContainer container, MyStringHash subtype, int searchStart);

        private IndexOfDelegate GetIndexOfDelegate(Type lookupType)
        {
            // The cache is static and shared by all containers and threads, hence the lock.
            lock (SearchMethodCache)
            {
                IndexOfDelegate result;
                if (!SearchMethodCache.TryGetValue(lookupType, out result))
                {
                    var genericMethod = GenericSearchMethod.MakeGenericMethod(lookupType);
                    // A null target with an instance method gives an open delegate whose first
                    // parameter becomes the instance.
                    result = (IndexOfDelegate)Delegate.CreateDelegate(typeof(IndexOfDelegate), null, genericMethod);
                    SearchMethodCache[lookupType] = result;
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the first index at or after searchStart whose component is a TComponent and,
        /// when subtype isn't empty, a MyMultiComponent with that subtype; returns -1 if there is
        /// none.
        /// </summary>
        public int IndexOf<TComponent>(MyStringHash subtype = default(MyStringHash), int searchStart = 0)
        {
            // Once the thread's queue exists, lookups made during enumeration also consider queued
            // work.
            if (m_enumerating && m_queuedOperations != null)
            {
                return IndexOfWithQueue<TComponent>(subtype, searchStart);
            }

            if (subtype == MyStringHash.NullOrEmpty)
            {
                for (int i = searchStart; i < m_components.Count; i++)
                {
                    if (m_components[i] is TComponent)
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = searchStart; i < m_components.Count; i++)
                {
                    var component = m_components[i] as MyMultiComponent;
                    if (component is TComponent && component.SubtypeId == subtype)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Indexes below m_components.Count are list entries, and higher ones are queue positions
        /// offset by that count. In the list the first match decides: if it is queued for removal,
        /// the result is -1. Only this container's queued adds count.
        /// </summary>
        private int IndexOfWithQueue<TComponent>(MyStringHash subtype, int searchStart)
        {
            if (subtype == MyStringHash.NullOrEmpty)
            {
                if (searchStart < m_components.Count)
                {
                    for (var i = searchStart; i < m_components.Count; ++i)
                    {
                        if (m_components[i] is TComponent)
                        {
                            return IsRemoved(m_components[i]) ? -1 : i;
                        }
                    }
                    // Makes the subtraction below start the queue scan at entry 0.
                    searchStart = m_components.Count;
                }

                // A searchStart already past the list maps straight to a queue position, which
                // lets GetComponents resume inside the queue.
                searchStart -= m_components.Count;
                for (int i = searchStart; i < m_queuedOperations.Count; ++i)
                {
                    var op = m_queuedOperations[i];
                    if (op.Container == this && op.Action == Action.Add)
                    {
                        if (op.Component is TComponent)
                        {
                            return i + m_components.Count;
                        }
                    }
                }
            }
            else
            {
                if (searchStart < m_components.Count)
                {
                    for (int i = searchStart; i < m_components.Count; ++i)
                    {
                        var multicomponent = m_components[i] as MyMultiComponent;
                        if (multicomponent is TComponent && multicomponent.SubtypeId == subtype)
                        {
                            return IsRemoved(m_components[i]) ? -1 : i;
                        }
                    }
                    searchStart = m_components.Count;
                }

                searchStart -= m_components.Count;
                for (int i = searchStart; i < m_queuedOperations.Count; ++i)
                {
                    var op = m_queuedOperations[i];
                    if (op.Container == this && op.Action == Action.Add)
                    {
                        var multicomponent = op.Component as MyMultiComponent;
                        if (multicomponent is TComponent && multicomponent.SubtypeId == subtype)
                        {
                            return i + m_components.Count;
                        }
                    }
                }
            }
            return -1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void BeginEnumeration()
        {
            m_enumerating = true;
        }

        /// <summary>
        /// The flag is cleared first so the replayed AddToList inserts for real instead of queuing
        /// again. Only this container's entries are replayed, in queue order.
        /// </summary>
        private void EndEnumeration()
        {
            m_enumerating = false;
            if (m_queuedOperations != null)
            {
                int executed = 0;
                for (int i = 0; i < m_queuedOperations.Count; i++)
                {
                    var operation = m_queuedOperations[i];
                    if (operation.Container != this)
                    {
                        continue;
                    }
                    if (operation.Action == Action.Add)
                    {
                        // Replay goes through AddToList, so parent-type clashes, aggregates and
                        // sorted insertion apply as they do for a direct add.
                        AddToList(operation.Component);
                    }
                    else
                    {
                        // A replayed removal only takes the entry out of the list; no callback or
                        // event runs at this point.
                        int index = m_components.IndexOf(operation.Component);  // May already be gone if a replayed add replaced it
                        if (index >= 0)
                            m_components.RemoveAt(index);
                    }
                    executed++;
                }

                // If every entry belonged to this container the queue is cleared; otherwise only
                // this container's entries are removed, back to front, leaving other containers'
                // work for their own EndEnumeration.
                if (executed != m_queuedOperations.Count)
                {
                    for (int i = m_queuedOperations.Count - 1; i >= 0; --i)
                    {
                        if (m_queuedOperations[i].Container == this)
                        {
                            m_queuedOperations.RemoveAt(i);
                        }
                    }
                }
                else
                {
                    m_queuedOperations.Clear();
                }
            }
        }

        /// <summary>
        /// Per thread and shared by every container on it. The field has no initializer and starts
        /// null on each thread, so EnqueueOperation creates it lazily.
        /// </summary>
        [ThreadStatic]
        private static List<Operation> m_queuedOperations;

        private void EnqueueOperation(Action action, MyEntityComponent component)
        {
            if (m_queuedOperations == null)
            {
                m_queuedOperations = new List<Operation>();
            }

            // A component keeps at most one queued entry, whichever container queued it. An
            // opposite action cancels the pending one, so Add then Remove of X leaves nothing
            // queued, and a repeat of the same action is ignored.
            for (int i = 0; i < m_queuedOperations.Count; i++)
            {
                if (m_queuedOperations[i].Component == component)
                {
                    if (m_queuedOperations[i].Action != action)
                    {
                        // If Action.Remove of Action.Add is queued for same component,
                        // then only queued operation is removed, because operations do cancel out.
                        m_queuedOperations.RemoveAt(i);
                    }
                    return;
                }
            }
            m_queuedOperations.Add(new Operation(action, this, component));
        }

        /// <summary>
        /// Checks the whole thread queue, no matter which container queued the removal.
        /// </summary>
        private bool IsRemoved(MyEntityComponent component)
        {
            if (m_queuedOperations == null)
            {
                return false;
            }
            for (int i = 0; i < m_queuedOperations.Count; i++)
            {
                if (m_queuedOperations[i].Component == component && m_queuedOperations[i].Action == Action.Remove)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns List's struct enumerator so foreach over the container doesn't allocate. It is
        /// not guarded, so changing the container inside such a loop makes List throw.
        /// </summary>
        public List<MyEntityComponent>.Enumerator GetEnumerator()
        {
            return m_components.GetEnumerator();
        }

        IEnumerator<MyEntityComponent> IEnumerable<MyEntityComponent>.GetEnumerator()
        {
            return m_components.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Lazy: each step searches again from one past the last hit, so it follows the list, and
        /// during enumeration the queue, as they are at that moment.
        /// </summary>
        public IEnumerable<TComp> GetComponents<TComp>() where TComp : class
        {
            for (int index = 0; (index = IndexOf<TComp>(searchStart: index)) >= 0; ++index)
            {
                yield return this[index] as TComp;
            }
        }

        public IEnumerable<MyEntityComponent> GetComponents(Type componentType)
        {
            for (int index = 0; (index = IndexOf(componentType, searchStart: index)) >= 0; ++index)
            {
                yield return this[index];
            }
        }

        /// <summary>
        /// Calls to it are kept only when DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void AssertSorted()
        {
            var _ = MyEntityComponent.Factory.InstanceDependencyComparer;
        }
    }
}
