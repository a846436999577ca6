/*
 * Base class for components attached to an entity through a MyEntityComponentContainer.
 * SetContainer drives the lifecycle: it notifies the old container's side through
 * OnBeforeRemovedFromContainer, which raises the event and clears automatic members. It then
 * stores the new container, pushes it to any aggregate children, and finally calls
 * OnAddedToContainer to assign automatic members. Scene entry and exit register and unregister
 * updates with MyComponentFactory. Serialization goes through the shared factory, and the explicit
 * IMyObject members forward to the virtual Serialize and Deserialize.
 */
using System;
using VRage.Components;
using VRage.Components.Entity.Camera;
using VRage.Core;
using VRage.ObjectBuilder;
using VRage.Factory;
using VRage.Game.Entity;
using VRage.ModAPI;
using VRage.Network;
using VRage.Replication;
using VRage.Scene;
using VRage.Utils;
using VRageMath;
using VRage.Collections;
using VRage.Components.Session;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.Game.Components
{
    [MyFactorable(typeof(MyEntityComponentFactory))]
    [ComponentDebugger(typeof(MyEntityComponentDebugger))]
    public abstract class MyEntityComponent : MyComponentBase<MyEntityComponentContainer>, IMyObject<EntityComponentId>
    {
        public static MyEntityComponentFactory Factory => MyEntityComponentFactory.Get();

        protected override MyUpdateScheduler Scheduler 
        {
            // No scheduler is given unless the component has an entity and that entity is in a
            // scene.
            get { return (Entity?.InScene ?? false) ? Scene.Scheduler : null; }
        }

        /// <summary>
        /// Gets the Entity this component belongs to.
        /// </summary>
        public MyEntity Entity => Container?.Entity;

        public MyScene Scene => Container?.Entity.Scene;

        /// <summary>
        /// Built from the object builder type that the factory maps to this runtime type.
        /// </summary>
        public virtual MyDefinitionId DefinitionId => new MyDefinitionId(Factory.GetObjectBuilderType(GetType()));

        private MyEntityComponentContainer m_container;
        public sealed override MyEntityComponentContainer Container => m_container;
        public virtual string DebugName => Factory.GetPrettyName(this);

        public event Action<MyEntityComponent> BeforeRemovedFromContainer;

        public virtual void Init(MyEntityComponentDefinition definition)
        {
        }

        /// <summary>
        /// Adds itself to container after setting <see cref="Container"/>.
        /// </summary>
        internal virtual void SetContainer(MyEntityComponentContainer container)
        {
            // Reassigning the same container returns early, so no callbacks repeat.
            if (Container == container)
                return;

            // The removal callback runs before m_container changes, so handlers still see the old
            // container and entity.
            if (Container != null)
                OnBeforeRemovedFromContainer();

            m_container = container;
            var isAggregate = this as IMyComponentAggregate;
            if (isAggregate != null)
            {
                //Update childs
                foreach (MyEntityComponent childComponent in isAggregate.ChildList.Reader)
                {
                    // Each child is moved to the same container recursively and notifies its own
                    // old container first.
                    childComponent.SetContainer(container);
                }
            }

            // A null container detaches the component without any added callback.
            if (container != null)
                OnAddedToContainer();
        }

        public virtual void OnAddedToScene()
        {
            MyComponentFactory.Static.AddUpdates(this);
        }

        public virtual void OnRemovedFromScene()
        {
            MyComponentFactory.Static.RemoveUpdates(this);
        }

        /// <summary>
        /// Setups up components which are parented before being put to a container.
        /// </summary>
        public virtual void OnAddedToContainer()
        {
            MyComponentFactory.Static.AssignAutomatic(this);
        }

        public virtual void OnBeforeRemovedFromContainer()
        {
            BeforeRemovedFromContainer?.Invoke(this);
            MyComponentFactory.Static.ClearAutomatic(this);
        }

        public virtual bool IsSerialized => false;

        #region IEntityComponent interface

        public virtual MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            // if component can not be serialized, this method shouldn't be called at all
            return Factory.CreateObjectBuilder<MyObjectBuilder_EntityComponent>(this);
        }

        public virtual void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            // do nothing by default
        }

        #endregion

        public override string ToString()
        {
            // A detached component prints as "null/" followed by its DebugName.
            return $"{Entity?.ToString() ?? "null"}/{DebugName}";
        }

        /// <summary>
        /// A new identifier wrapping this instance is created on every read.
        /// </summary>
        public EntityComponentId Id => new EntityComponentId(this);
        IMyObjectIdentifier IMyObject.Id => Id;

        bool IMyObject.NeedsSerialize => IsSerialized;

        void IMyObject.Deserialize(MyObjectBuilder_Base builder)
        {
            // The cast throws InvalidCastException for any builder that is not a
            // MyObjectBuilder_EntityComponent.
            Deserialize((MyObjectBuilder_EntityComponent)builder);
        }

        MyObjectBuilder_Base IMyObject.Serialize()
        {
            return Serialize();
        }
    }
}
