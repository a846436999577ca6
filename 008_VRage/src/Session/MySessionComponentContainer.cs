using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using VRage.Components;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Definitions;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Utils;
using VRage.Utils.DependencyResolve;

namespace VRage.Session
{
    /// <summary>
    /// Container for all <see cref="MySessionComponent"/>s in the currently running game.
    /// </summary>
    public class MySessionComponentContainer : IEnumerable<MySessionComponent>, IComponentContainer
    {
        /// <summary>
        /// Index of components by base type.
        /// </summary>
        private readonly Dictionary<Type, MySessionComponent> m_componentIndex = 
            new Dictionary<Type, MySessionComponent>();

        /// <summary>
        /// Ordered list of registered components.
        /// </summary>
        private readonly List<MySessionComponent> m_components = new List<MySessionComponent>();

        /// <summary>
        /// List of components that should Draw. Unordered.
        /// </summary>
        private readonly List<IDraw> m_componentsDraw = new List<IDraw>();

        /// <summary>
        /// List of components that should eb loaded for this session.
        /// </summary>
        private HashSet<string> m_componentsToLoad;

        /// <summary>
        /// List of additional components that should be loaded for this session.
        /// </summary>
        public HashSet<string> SessionComponentsEnabled = new HashSet<string>();

        /// <summary>
        /// List of components that should not be loaded for this session.
        /// </summary>
        public HashSet<string> SessionComponentsDisabled = new HashSet<string>();

        /// <summary>
        /// Definition used in loading. Valid only in Load function.
        /// </summary>
        private MySessionDefinition m_sessionDefinition;

        /// <summary>
        /// Game session this container is a part of.
        /// </summary>
        private readonly MySession m_session;

        /// <summary>
        /// Logger for simpler access.
        /// </summary>
        private readonly NamedLogger m_log;

        /// <summary>
        /// Instantiate the session component container.
        /// </summary>
        public MySessionComponentContainer(MySession session)
        {
            m_session = session;
            m_log = m_session.Log;
        }

        /// <summary>
        /// Initializes the session components and starts loading them.
        /// </summary>
        public void Load(MySessionDefinition definition, MyObjectBuilder_Sector savedData = null)
        {
            List<MyObjectBuilder_SessionComponent> componentData = null;
            if (savedData != null)
            {
                // Saved enable and disable sets replace the current ones before registration, so a
                // reloaded session selects the same components it saved with.
                SessionComponentsDisabled = savedData.SessionComponentsDisabled;
                SessionComponentsEnabled = savedData.SessionComponentsEnabled;
                componentData = savedData.SessionComponents;
            }

            m_sessionDefinition = definition;
            // Components must exist and be indexed before saved data is applied, because data is
            // matched to a registered component through its produced type.
            RegisterComponents();

            // Deserialize data
            if (componentData != null)
            {
                var factory = MySessionComponentFactory.Get();
                foreach (var data in componentData)
                {
                    var componentType = factory.GetProducedType(data.GetType());
                    // Saved data whose component is unknown or was not created this session is
                    // silently dropped.
                    if (componentType != null && m_componentIndex.TryGetValue(componentType, out var component))
                    {
                        component.Deserialize(data);
                    }
                }
            }

            // Load runs after Deserialize, so each component starts with its saved state already
            // applied.
            for (var i = 0; i < m_components.Count; i++)
            {
                m_components[i].Load(this);
            }
        }

        /// <summary>
        /// Writes the data of all serialized session components into the given sector.
        /// </summary>
        public void Serialize(MyObjectBuilder_Sector target)
        {
            foreach (var component in m_components)
            {
                if (!component.IsSerialized)
                    continue;
                var data = component.Serialize();
                if (data != null)
                {
                    target.SessionComponents.Add(data);
                }
            }
            
            // The selection sets are written back so the next load makes the same choices.
            target.SessionComponentsDisabled = SessionComponentsDisabled;
            target.SessionComponentsEnabled = SessionComponentsEnabled;
        }

        /// <summary>
        /// Called after all components are loaded. Simulation and processing starts around here.
        /// </summary>
        public void SessionLoaded()
        {
            var startingStep = MySessionLoading.Static.GetProgressStep(MyLoadingProgressStep.LoadingSteps.StartingComponents);
            startingStep.Start(m_components.Count);
            for (int i = 0; i < m_components.Count; i++)
            {
                startingStep.Update(i);
                m_components[i].SessionLoaded();
            }

            startingStep.FinishStep();
        }

        /// <summary>
        /// All session components are being unloaded from the session.
        /// </summary>
        public void Unload()
        {
            // Unloading goes in reverse registration order, so a component is unloaded before the
            // components it depends on.
            for (var i = m_components.Count - 1; i >= 0; i--)
            {
                m_components[i].Unload();
            }
            m_componentIndex.Clear();
            m_components.Clear();
            m_componentsDraw.Clear();
        }

        /// <summary>
        /// Dispatches render events.
        /// </summary>
        public void DispatchDraw()
        {
            for (int i = 0; i < m_componentsDraw.Count; i++)
            {
                var component = m_componentsDraw[i];
                VRage.Profiler.ProfilerShort.Begin(component.ToString());
                component.Draw();
                VRage.Profiler.ProfilerShort.End();
            }
        }

        /// <summary>
        /// Registers all components: loads them into memory and then adds them to the session.
        /// Subscribes every session component into the <see cref="m_componentIndex"/> dictionary.
        /// </summary>
        private void RegisterComponents()
        {
            // set of components that definition defines and which are allowed to be created for the current session
            m_componentsToLoad = new HashSet<string>();
            // Start from the definition's components, remove the disabled ones, then add the
            // enabled ones. Because enabled is applied last, a name in both sets stays in the set
            // to load.
            m_componentsToLoad.UnionWith(m_sessionDefinition.SessionComponents.Keys);
            m_componentsToLoad.RemoveWhere(x => SessionComponentsDisabled.Contains(x));
            m_componentsToLoad.UnionWith(SessionComponentsEnabled);

            var factory = MySessionComponentFactory.Get();
            var visited = new HashSet<string>();
            // sort the dependencies of the components and return a list of types in correct order
            using var resolveOrder = PoolManager.Get(out List<Type> order);
            var definitions = new Dictionary<Type, MyDefinitionId?>();
            foreach (var attribute in factory.Attributes)
            {
                // AlwaysOn components are created even when the session definition does not list
                // them or disables them for this side. In that case data is the placeholder from
                // ShouldRegisterComponent, so its Definition is empty and no definition is loaded.
                if (ShouldRegisterComponent(attribute.ProducedType, out var data) || attribute.AlwaysOn)
                {
                    definitions.Add(attribute.ProducedType, data.Definition);
                    order.Add(attribute.ProducedType);
                }
                // Names are recorded whether or not the component was selected, so the check below
                // reports only names that match no known component type. A match on the full type
                // name still records the short name, so a component listed by full name is
                // reported as not found.
                visited.Add(data.Name);
            }

            foreach (var missing in m_componentsToLoad.Where(x => !visited.Contains(x)))
                m_log.Error($"A session component specified with name {missing} was not found. " +
                            "Possible causes are the name being misspelled or the component missing it's [MySessionComponent] attribute.");

            var resolver = factory.BorrowResolver();
            // models which components failed to initialize
            using var failedToLoad = PoolManager.Get(out HashSet<Type> failed);
            resolver.ErrorHandler = HandleDependencyError;
            // The resolver reorders the list so dependencies come before their dependents and
            // marks types it considers critical in failed. Components are then created, loaded and
            // started in this order and unloaded in the reverse order.
            resolver.Resolve(order, failed);

            foreach (var type in order)
            {
                // A critical type is cleared only once it has been created. Any that remain
                // afterwards abort loading.
                if (CreateComponent(type, definitions.GetValueOrDefault(type)))
                    failed.Remove(type);
            }

            if (failed.Count > 0)
            {
                foreach (var missing in failed)
                {
                    m_log.Error($"Session component {missing} is a critical for the current session but could not be loaded.");
                    // The throw is inside the loop, so only the first failed component is logged
                    // before loading stops.
                    throw new MySessionLoadException("Not all session components could be loaded.");
                }
            }

            for (var i = 0; i < m_components.Count; i++)
            {
                m_components[i].AddToSession(m_session);
            }

            // Draw components are collected only after overrides are settled, so a replaced
            // component is never drawn.
            m_componentsDraw.AddRange(m_components.OfType<IDraw>());
        }

        /// <summary>
        /// Simple handling for errors in dependency sorting.
        /// </summary>
        private bool HandleDependencyError(DependencyResolveError error, string message)
        {
            VRage.Logging.MyLog.Default.Error(message);
            // Returning true lets resolution continue after logging, rather than stopping at the
            // first error.
            return true;
        }

        /// <summary>
        /// Instantiate a component and load it.
        /// </summary>
        /// <param name="componentType">Type of the component to instantiate.</param>
        /// <param name="definitionId">Id of the definition to load into the component.</param>
        /// <returns>True if the component was created and loaded, false otherwise.</returns>
        private bool CreateComponent(Type componentType, MyDefinitionId? definitionId)
        {
            if (!MySessionComponent.Factory.TryGetAttribute(componentType, out var attribute))
            {
                return false;
            }
            MySessionComponent session;
            try
            {
                session = (MySessionComponent)Activator.CreateInstance(componentType);
            }
            catch (Exception e)
            {
                m_log.Error($"Failed to instantiate session component {componentType.PrettyFormat()}: {e:F}");
                return false;
            }

            MySessionComponentDefinition definition = null;
            // A definition that is missing only logs an error here. It stops the component only
            // when the attribute requires a definition.
            if (definitionId.HasValue && !MyDefinitionManager.TryGet(definitionId.Value, out definition))
                MyLog.Default.Error($"Session component definition {definitionId} could not be found.");

            if (definition != null)
            {
                try
                {
                    session.LoadDefinition(definition);
                }
                catch (Exception e)
                {
                    MyLog.Default.Error($"Exception while loading definition {definition} into session component {session.GetType()}: {e:F}");
                    return false;
                }
            }
            else if (attribute.DefinitionRequired)
            {
                MyLog.Default.Error($"Session component {session.GetType()} cannot be loaded without a definition, but one was either not provided or failed to load. The component will be skipped.");
                return false;
            }

            RegisterComponent(attribute, session);
            return true;
        }

        /// <summary>
        /// Registers this component by a base type.
        /// </summary>
        public void RegisterComponent(MySessionComponentAttribute attribute, MySessionComponent component)
        {
            // When an earlier component already owns the Override slot, it is dropped from the
            // ordered list and from its own concrete type's entry, so only the latest registration
            // for a given Override survives and is loaded, started and drawn.
            if (m_componentIndex.TryGetValue(attribute.Override, out var previous))
            {
                // this component overrides a previously registered one
                m_components.Remove(previous);
                m_componentIndex.Remove(previous.GetType());
            }

            m_componentIndex[attribute.Override] = component;

            var type = attribute.ProducedType;
            // Every type from ProducedType up to, but not including, Override is indexed to this
            // component, so lookups by any intermediate base type resolve to it. ProducedType must
            // derive from Override; otherwise BaseType runs past object to null and the loop never
            // meets Override.
            while (type != attribute.Override)
            {
                m_componentIndex[type] = component;
                type = type.BaseType;
            }

            m_components.Add(component);
        }

        /// <summary>
        /// Returns false if a component should be skipped (not registered & loaded).
        /// </summary>
        private bool ShouldRegisterComponent(Type type, out MySessionDefinition.ComponentData data)
        {
            var selected = m_componentsToLoad.Contains(type.Name) ||
                           (type.FullName != null && m_componentsToLoad.Contains(type.FullName));
            //map from the type.Name to the right one with Mod name lookup
            if (m_sessionDefinition.SessionComponents.TryGetValue(type.Name, out data) ||
                (type.FullName != null && m_sessionDefinition.SessionComponents.TryGetValue(type.FullName, out data)))
            {
                if (!selected)
                    return false;
                // Side checks: on a non-dedicated process (client) and on a server, each of the
                // two flags can allow the component. A listen host counts as both, so either flag
                // is enough there.
                var clientOnly = !m_session.IsDedicated;
                var serverOnly = m_session.IsServer;
                return (data.Server && serverOnly) || (data.Client && clientOnly);
            }

            // not found, no definition - register only when enabled for this session
            data = new MySessionDefinition.ComponentData {Name = type.Name};
            return selected;
        }

        /// <summary>
        /// Try to find a component instance by type.
        /// </summary>
        public bool TryGet(Type type, out MySessionComponent component)
        {
            if (m_componentIndex.TryGetValue(type, out component))
            {
                return true;
            }

            component = null;
            return false;
        }

        /// <summary>
        /// Try to find a component instance by type.
        /// </summary>
        public bool TryGet<T>(out T component) where T : MySessionComponent
        {
            if (m_componentIndex.TryGetValue(typeof(T), out var sessionComponent))
            {
                component = (T)sessionComponent;
                return true;
            }

            component = null;
            return false;
        }

        /// <summary>
        /// Gets a component register under the given type.
        /// </summary>
        public T Get<T>() where T : MySessionComponent
        {
            return m_componentIndex.TryGetValue(typeof(T), out var sessionComponent) ? (T)sessionComponent : null;
        }

        IComponent IComponentContainer.Get(Type componentType)
        {
            if (m_componentIndex.TryGetValue(componentType, out var sessionComponent))
                return sessionComponent;
            // Lookups that miss fall back to the engine-wide container, and the result is null
            // when there is no core instance.
            return ((IComponentContainer)VRageCore.Instance)?.Get(componentType);
        }

        NamedLogger IComponentContainer.Logger => m_session.Log;

        /// <summary>
        /// Enumerates all components that derive from a given type.
        /// </summary>
        public IEnumerable<T> GetAll<T>() where T : class
        {
            // Only components still registered are returned. Overridden ones have been removed.
            return m_components.Where(x => x is T).Cast<T>();
        }

        /// <summary>
        /// The struct enumerator lets foreach run over the components without allocating.
        /// </summary>
        public List<MySessionComponent>.Enumerator GetEnumerator()
        {
            return m_components.GetEnumerator();
        }

        IEnumerator<MySessionComponent> IEnumerable<MySessionComponent>.GetEnumerator()
        {
            return m_components.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
