/*
 * Abstract base for a running session that publishes the most recently constructed instance as
 * Static and exposes its session components through two lookup interfaces and through enumeration.
 * Lookups by id go through the component factory to get a type, while lookups by type go straight
 * to Components. GetSnapshot builds a delta from the session, and OnSaveComplete is an empty hook
 * that subclasses can override.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using VRage.Scene;
using VRage.Components;
using VRage.Engine;

using VRage.Game.Entity;
using VRage.Logging;
using VRage.Scripting;
using VRage.Session;

namespace VRage.Session
{

    public abstract class MySession :
        IMyObjectContainer<SessionComponentId, MySessionComponent>, IMySceneComponentContainer, IEnumerable<IMySceneComponent>
    {
        public abstract MySessionComponentContainer Components { get; }

        /// <summary>
        /// Translates the id into a component type through the factory and then looks that type up
        /// in Components, so an id whose produced type has no registered component returns false.
        /// </summary>
        bool IMyObjectContainer<SessionComponentId, MySessionComponent>.TryGetObject(SessionComponentId key, out MySessionComponent instance)
        {
            var factory = MySessionComponentFactory.Get();
            return Components.TryGet(factory.GetProducedType(key.Value), out instance);
        }

        /// <summary>
        /// Narrows the found session component to the scene component interface; on a miss it sets
        /// the out value to null and returns false.
        /// </summary>
        bool IMySceneComponentContainer.TryGetComponent(Type componentType, out IMySceneComponent component)
        {
            MySessionComponent sessionComponent;
            if (Components.TryGet(componentType, out sessionComponent))
            {
                component = sessionComponent;
                return true;
            }

            component = null;
            return false;
        }

        public static MySession Static { get; protected set; }
        public abstract MySessionPersistence Persistence { get; }
        public MyModManager ModManager { get; protected set; }
        public NamedLogger Log { get; private set; }

        protected MySession()
        {
            // Every construction overwrites Static, so the session created last becomes the global
            // one.
            Static = this;
            GameUpdateScheduler = new MyUpdateScheduler(TimeSpan.Zero);
            Log = new NamedLogger(MyLog.DefaultLogger, "Session");
        }

        public TimeSpan ElapsedGameTime { get; set; }

        public MyUpdateScheduler GameUpdateScheduler { get; protected set; }

        public MyUpdateScheduler SystemUpdateScheduler
        {
            // Unlike GameUpdateScheduler, this scheduler is not owned by the session; it is read
            // from the engine core on every access.
            get { return VRageCore.Instance.Update.Scheduler; }
        }

        public abstract bool IsDedicated { get; }
        public abstract bool IsServer { get; }
        public abstract MyEntity PlayerEntity { get; }

        public abstract bool IsPaused { get; }

        public abstract MySessionState State
        {
            get;
            protected set;
        }

        public abstract MyScene Scene
        {
            get;
        }

        public abstract string DataPath
        {
            get;
        }

        IEnumerator<IMySceneComponent> IEnumerable<IMySceneComponent>.GetEnumerator()
        {
            return Components.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Components.GetEnumerator();
        }

        protected internal virtual MySessionDelta GetSnapshot(string newSaveName)
        {
            var result = new MySessionDelta();
            result.Init(this);
            // The delta is initialised from this session before the scene's group consistency
            // check runs.
            Scene.CheckGroupConsistency(null);
            return result;
        }

        protected internal virtual void OnSaveComplete(MySessionDelta delta)
        {
        }
    }
}
