/*
 * Factory for session components that, beyond its base registration, normalizes each descriptor as
 * it is registered and then indexes the descriptors' dependencies so components can be ordered.
 * RegisterDescriptor runs per type, Process indexes all attributes once registration is done, and
 * the comparer and borrowed resolvers expose that dependency data to callers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRage.Utils.DependencyResolve;
using VRage.Library.Collections;
using VRage.Meta;
using VRage.Components;

namespace VRage.Session
{
    [MyAttributeMetadataIndexer(typeof(MySessionComponentDescriptorAttribute))]
    public class MySessionComponentFactory : MyObjectFactory<MySessionComponentAttribute, MySessionComponent>
    {
        private readonly ComponentDependencyMapper<MySessionComponent> m_mapper;

        private readonly Dictionary<System.Type, int> m_loadOrder = new Dictionary<System.Type, int>();

        private readonly MyHashSetDictionary<System.Type, System.Type> m_dependencies = new MyHashSetDictionary<System.Type, System.Type>();

        public MySessionComponentFactory()
        {
            m_mapper = new ComponentDependencyMapper<MySessionComponent>(false, DependencyFlags.HasDependencies);
        }

        public static MySessionComponentFactory Get()
        {
            return (MySessionComponentFactory)MyObjectFactory<MySessionComponentAttribute, MySessionComponent>.Get();
        }

        public bool RequiresDefinition(System.Type componentType)
        {
            MySessionComponentAttribute attr;
            // False for types with no registered attribute.
            return TryGetAttribute(componentType, out attr) && attr.DefinitionRequired;
        }

        public override void Process()
        {
            base.Process();
            // The error handler is set before indexing, so problems found while indexing reach the
            // log.
            m_mapper.ErrorHandler = HandleDependencyError;
            m_mapper.Index(Attributes);
        }

        protected override void RegisterDescriptor(MySessionComponentAttribute descriptor, System.Type type)
        {
            base.RegisterDescriptor(descriptor, type);
            MyComponentFactory.Static?.Index(type);
            // An Override that the produced type does not inherit from is logged and replaced, so
            // afterwards Override is always set, either to a base of the produced type or to the
            // produced type itself.
            if(descriptor.Override != null && !descriptor.Override.IsAssignableFrom(descriptor.ProducedType))
            {
                this.GetLogger(type).Error($"Component {descriptor.ProducedType} tries to override {descriptor.Override} which it does not inherit from. Ignoring...");
                descriptor.Override = descriptor.ProducedType;
            }
            else if(descriptor.Override == null)
            {
                descriptor.Override = descriptor.ProducedType;
            }
            // Types with neither UpdateAfter nor UpdateBefore are introduced to the update
            // priority manager here.
            if (!type.HasAttribute<UpdateAfterAttribute>() && !type.HasAttribute<UpdateBeforeAttribute>())
            {
                MyUpdatePriorityManager.Instance.IntroduceUpdateable(type, null);
            }
            descriptor.DefinitionRequired = type.HasAttribute<MyDefinitionRequiredAttribute>();
        }

        public override void Close()
        {
            base.Close();
            m_loadOrder.Clear();
            m_dependencies.Clear();
        }

        /// <summary>
        /// Cast of the base class's im field; when it is null, Dependencies stops there.
        /// </summary>
        private MySessionComponentFactory Parent => (MySessionComponentFactory)base.im;

        private IEnumerable<KeyValuePair<System.Type, HashSet<System.Type>>> Dependencies
        {
            get
            {
                if (Parent != null)
                {
                    // Walks up the parent chain, yielding the ancestors' entries before this
                    // factory's own.
                    return Parent.Dependencies.Concat(m_dependencies);
                }
                return m_dependencies;
            }
        }

        public IComparer<MySessionComponent> DependencyComparer => m_mapper.InstanceComparer;

        /// <summary>
        /// A borrowed resolver should be handed back through ReturnResolver.
        /// </summary>
        public TypeDependencyMapper.Resolver BorrowResolver() => m_mapper.BorrowResolver();
        public void ReturnResolver(TypeDependencyMapper.Resolver resolver) => m_mapper.ReturnResolver(resolver);

        private bool HandleDependencyError(DependencyResolveError error, string message)
        {
            MyLog.Default.Error(message);
            // Logs the message and returns true for every error kind.
            return true;
        }
    }
}
