/*
 * Registry of entity component types, filled from MyComponentAttribute descriptors.
 * RegisterDescriptor indexes and checks each type as it arrives. Process runs afterwards and
 * builds the dependency mapper and per-type HandlerInfo tables. HandleComponentAdded and
 * HandleComponentRemoved then use those tables to call IMyComponentChangeListener handlers and
 * fill automatic members on a listener. The factory also lazily computes each type's unique parent
 * and offers comparers that order types, instances and object builders by dependency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection;
using VRage.Utils.DependencyResolve;
using VRage.Factory;
using VRage.Library.Collections;
using VRage.Meta;
using VRage.Components;
using VRage.Logging;
using VRage.Collections;
using VRage.ObjectBuilder;
using VRage.Utils;

namespace VRage.Game.Components
{
    public sealed class MyEntityComponentFactory : MyObjectFactory<MyComponentAttribute, MyEntityComponent>
    {
        /// <summary>
        /// Stops the upward walk in ComputeUniqueInheritance.
        /// </summary>
        public static readonly Type ComponentType = typeof(MyEntityComponent);
        public static readonly Type MultiComponentType = typeof(MyMultiComponent);

        public MyEntityComponentFactory()
        {
            // The mapper must exist before the builder comparer, which wraps the mapper's type
            // comparer.
            m_mapper = new ComponentDependencyMapper<MyEntityComponent>(false, DependencyFlags.RequireProducedType);
            m_builderComparer = new BuilderComparer(m_mapper.Comparer, this);
        }

        /// <summary>
        /// Keyed by the exact runtime type of a listener. Only types with at least one handler or
        /// automatic member get an entry.
        /// </summary>
        private readonly Dictionary<Type, HandlerInfo> m_componentHandlerInfo = new Dictionary<Type, HandlerInfo>();
        /// <summary>
        /// Listener types registered through AddContainerEventListener; SetParent links this
        /// collection to the parent factory's.
        /// </summary>
        private readonly MyHierarchicalCollection<Type> m_additionalListeners = new MyHierarchicalCollection<Type>(new HashSet<Type>(), null);

        protected override void RegisterDescriptor(MyComponentAttribute descriptor, Type type)
        {
            // Indexing happens before validation and is skipped when MyComponentFactory.Static is
            // null.
            MyComponentFactory.Static?.Index(type);

            // A non-abstract CommonRoot type is only logged, and registration continues.
            if (descriptor.CommonRoot && !type.IsAbstract)
                this.GetLogger(type).Error($"Entity Component {type:F}: Components marked as a CommonRoot must be abstract.");

            var definition = type.GetCustomAttribute<MyComponentDefinitionTypeAttribute>();
            if (definition != null)
            {
                descriptor.DefinitionType = definition.DefinitionType;
                descriptor.DefinitionRequired = definition.Required;
            }

            // Types with neither ordering attribute are handed to the update priority manager.
            if (!type.HasAttribute<UpdateAfterAttribute>() && !type.HasAttribute<UpdateBeforeAttribute>())
                MyUpdatePriorityManager.Instance.IntroduceUpdateable(type);

            base.RegisterDescriptor(descriptor, type);
        }

        /// <summary>
        /// Types without an attribute accept any definition. A null definition passes unless one is
        /// required; otherwise it must be an instance of the declared definition type, if one is
        /// declared.
        /// </summary>
        public bool CheckDefinitionDefinition(Type componentType, MyEntityComponentDefinition definition)
        {
            if (!TryGetAttribute(componentType, out var attribute))
                return true;

            if(definition == null)
                return !attribute.DefinitionRequired;

            return attribute.DefinitionType == null || attribute.DefinitionType.IsInstanceOfType(definition);
        }

        public Type GetUniqueParent(Type componentType)
        {
            // Types without an attribute are their own unique parent.
            var attribute = GetAttribute(componentType, true);
            if (attribute == null)
                return componentType;

            if (!attribute.Computed)
                ComputeUniqueInheritance(attribute);
            return attribute.UniqueParent;
        }

        /// <summary>
        /// Walks base types to find the type that owns a component's unique slot. Example: A is
        /// CommonRoot and derives directly from MyEntityComponent, so its parent is null. B derives
        /// from A; A's parent is null but A is CommonRoot, so B's parent is B. C derives from B, so
        /// C inherits B as parent and shares B's slot.
        /// </summary>
        private void ComputeUniqueInheritance(MyComponentAttribute comp)
        {
            for (var parent = comp.ProducedType.BaseType; parent != null; parent = parent.BaseType)
            {
                if (parent == ComponentType)
                {
                    if (comp.CommonRoot)
                        comp.UniqueParent = null;
                    else
                        comp.UniqueParent = comp.ProducedType;
                    break;
                }
                var parentAttribute = GetAttribute(parent, false);
                // Base types without an attribute are skipped and the walk keeps going up.
                if (parentAttribute == null) 
                    continue;
                // Parents are resolved recursively first, so each attribute is computed at most
                // once.
                if (!parentAttribute.Computed)
                    ComputeUniqueInheritance(parentAttribute);
                if (parentAttribute.UniqueParent != null)
                {
                    comp.UniqueParent = parentAttribute.UniqueParent;
                    break;
                }
                if (parentAttribute.CommonRoot || comp.ForceUnique)
                {
                    comp.UniqueParent = comp.ProducedType;
                    break;
                }
                // A registered parent that is neither unique nor a CommonRoot, with ForceUnique
                // unset, leaves the type without a unique parent.
                comp.UniqueParent = null;
                break;

            }
            // Set even when the walk ends without a match, so the result is never recomputed.
            comp.Computed = true;
        }

        private MyEntityComponentFactory Parent => (MyEntityComponentFactory) im;

        public new static MyEntityComponentFactory Get()
        {
            return (MyEntityComponentFactory) MyObjectFactory<MyComponentAttribute, MyEntityComponent>.Get();
        }

        /// <summary>
        /// base.Process fills Attributes first. The error handler is set before indexing so mapper
        /// errors get logged. Handler tables come last because they query derived types from the
        /// mapper.
        /// </summary>
        public override void Process()
        {
            base.Process();
            m_mapper.ErrorHandler = HandleDependencyError;
            m_mapper.Index(Attributes);
            IndexHandlerInfo();
        }

        public override void SetParent(IMyMetadataIndexer indexer)
        {
            base.SetParent(indexer);
            // Links this factory's extra listener set to the parent factory's set, so the Parent
            // cast must succeed here.
            m_additionalListeners.Parent = Parent.m_additionalListeners;
        }

        public IComparer<Type> DependencyComparer => m_mapper.Comparer;
        public IComparer<MyEntityComponent> InstanceDependencyComparer => m_mapper.InstanceComparer;
        public IComparer<MyObjectBuilder_EntityComponent> BuilderDependencyComparer => m_builderComparer;

        private readonly ComponentDependencyMapper<MyEntityComponent> m_mapper;
        private readonly BuilderComparer m_builderComparer;

        /// <summary>
        /// Each borrowed resolver should go back through ReturnResolver.
        /// </summary>
        public TypeDependencyMapper.Resolver BorrowResolver()
        {
            return m_mapper.BorrowResolver();
        }

        public void ReturnResolver(TypeDependencyMapper.Resolver resolver)
        {
            m_mapper.ReturnResolver(resolver);
        }

        /// <summary>
        /// Per listener type, maps a component's runtime type to indexes in the handler array and
        /// the automatic member array.
        /// </summary>
        private class HandlerInfo
        {
            private readonly HandlerData[] m_handlers;

            private readonly MyComponentFactory.AutomaticInfo[] m_automaticMembers;

            public bool HasAny => m_handlers.Length != 0 || m_automaticMembers.Length != 0;

            public HandlerInfo(MyEntityComponentFactory factory, Type componentType)
            {
                m_handlers = Array.Empty<HandlerData>();
                List<HandlerData> foundHandlers = null;
                // Each IMyComponentChangeListener<T> interface gets one handler index. Every type
                // the mapper lists as derived from T points to that index. Example: listening to A
                // and B gives indexes 0 and 1, and a type derived from both maps to both.
                foreach (var i in componentType.GetInterfaces())
                {
                    if(!i.IsGenericType || i.GetGenericTypeDefinition() != typeof(IMyComponentChangeListener<>))
                        continue;
                    foundHandlers = foundHandlers ?? new List<HandlerData>();
                    // Stays null when the type implements no listener interface, which is why
                    // HandleAdd and HandleRemove test it for null.
                    m_listenerMap = m_listenerMap ?? new MyListDictionary<Type, int>();
                    var type = i.GenericTypeArguments[0];
                    var data = new HandlerData(type);
                    int id = foundHandlers.Count;
                    foundHandlers.Add(data);
                    foreach (var subType in factory.GetDerivedTypes(type))
                        m_listenerMap.Add(subType, id);
                }
                if (foundHandlers != null )
                    m_handlers = foundHandlers.ToArray();

                // Falls back to an empty array when MyComponentFactory.Static is null or returns
                // null.
                m_automaticMembers = MyComponentFactory.Static?.GetAutomatic(componentType) ?? new MyComponentFactory.AutomaticInfo[0];
                // Always created, so it needs no null check later.
                m_automaticMap = new MyListDictionary<Type, int>();
                for (int i = 0; i < m_automaticMembers.Length; ++i)
                {
                    var required = m_automaticMembers[i].MemberType;
                    foreach (var subType in factory.GetDerivedTypes(required))
                        m_automaticMap.Add(subType, i);
                }
            }

            public void HandleAdd(object listener, MyEntityComponent component)
            {
                // The lookup uses the exact runtime type, which works because the maps were
                // pre-filled with all derived types.
                if (m_listenerMap != null && m_listenerMap.TryGet(component.GetType(), out var listeners))
                    foreach (var i in listeners)
                        m_handlers[i].AddHandler.Invoke(listener, component);
                if (m_automaticMap.TryGet(component.GetType(), out listeners))
                    foreach (var i in listeners)
                        m_automaticMembers[i].Setter(listener, component);
            }

            public void HandleRemove(object listener, MyEntityComponent component)
            {
                if (m_listenerMap != null && m_listenerMap.TryGet(component.GetType(), out var listeners))
                    foreach (var i in listeners)
                        m_handlers[i].RemoveHandler.Invoke(listener, component);
                if (m_automaticMap.TryGet(component.GetType(), out listeners))
                    foreach (var i in listeners)
                        m_automaticMembers[i].Setter(listener, null);
            }

            private readonly MyListDictionary<Type, int> m_listenerMap;
            private readonly MyListDictionary<Type, int> m_automaticMap;


            private struct HandlerData
            {
                public readonly Handler RemoveHandler;
                public readonly Handler AddHandler;

                /// <summary>
                /// The templates are found by reflection once. Each HandlerData closes them over
                /// the listened type, so dispatch calls the typed interface without reflecting on
                /// each call.
                /// </summary>
                private static readonly MethodInfo AddMethod = typeof(HandlerData).GetMethod(nameof(AddTemplate), BindingFlags.Static | BindingFlags.NonPublic);
                private static readonly MethodInfo RemoveMethod = typeof(HandlerData).GetMethod(nameof(RemoveTemplate), BindingFlags.Static | BindingFlags.NonPublic);

                public HandlerData(Type listenedType)
                {
                    RemoveHandler = (Handler)Delegate.CreateDelegate(typeof(Handler), RemoveMethod.MakeGenericMethod(listenedType));
                    AddHandler = (Handler)Delegate.CreateDelegate(typeof(Handler), AddMethod.MakeGenericMethod(listenedType));
                }

                /// <summary>
                /// The component comes from a type derived from TComponent, so the as cast yields
                /// it rather than null.
                /// </summary>
                private static void AddTemplate<TComponent>(object listener, MyEntityComponent component) where TComponent : class
                {
                    ((IMyComponentChangeListener<TComponent>)listener).HandleAdded(component as TComponent);
                }

                private static void RemoveTemplate<TComponent>(object listener, MyEntityComponent component) where TComponent : class
                {
                    ((IMyComponentChangeListener<TComponent>)listener).HandleRemoved(component as TComponent);
                }
            }

            private delegate void Handler(object listener, MyEntityComponent component);
        }

        private void IndexHandlerInfo()
        {
            // Covers produced component types plus extra listener types. Open generics and
            // abstract types are skipped because no instance can have them as its runtime type.
            // Dictionary.Add throws if one type appears in both sources and qualifies.
            foreach (var type in Attributes.Select(x => x.ProducedType).Concat(m_additionalListeners))
            {
                if (type.IsGenericTypeDefinition || type.IsAbstract)
                    continue;
                HandlerInfo info = new HandlerInfo(this, type);
                if (info.HasAny)
                {
                    m_componentHandlerInfo.Add(type, info);
                }
            }
        }

        public void AddContainerEventListener(Type listenerType)
        {
            m_additionalListeners.Add(listenerType);
        }

        public void HandleComponentRemoved(object listener, MyEntityComponent removed)
        {
            // Listener types without an entry are ignored.
            if (m_componentHandlerInfo.TryGetValue(listener.GetType(), out var info))
                info.HandleRemove(listener, removed);
        }

        public void HandleComponentAdded(object listener, MyEntityComponent added)
        {
            if (m_componentHandlerInfo.TryGetValue(listener.GetType(), out var info))
                info.HandleAdd(listener, added);
        }

        private bool HandleDependencyError(DependencyResolveError error, string message)
        {
            MyLog.Default.Error(message);
            // Every dependency error is logged, and the handler then returns true.
            return true;
        }

        private CollectionReader<Type> GetDerivedTypes(Type targetType)
        {
            return m_mapper.GetDerivedTypes(targetType);
        }

        private class BuilderComparer : IComparer<MyObjectBuilder_EntityComponent>
        {
            private readonly IComparer<Type> m_typeComparer;
            private readonly MyEntityComponentFactory m_factory;

            public BuilderComparer(IComparer<Type> typeComparer, MyEntityComponentFactory factory)
            {
                m_typeComparer = typeComparer;
                m_factory = factory;
            }

            /// <summary>
            /// Identical references are equal, and null sorts first. Other builders are mapped to
            /// their produced component types and ordered by the dependency comparer.
            /// </summary>
            public int Compare(MyObjectBuilder_EntityComponent x, MyObjectBuilder_EntityComponent y)
            {
                if (ReferenceEquals(x, y))
                    return 0;
                if (x == null)
                    return -1;
                if (y == null)
                    return 1;
                var xType = m_factory.GetProducedType(x.GetType());
                var yType = m_factory.GetProducedType(y.GetType());
                return m_typeComparer.Compare(xType, yType);
            }
        }
    }
}
