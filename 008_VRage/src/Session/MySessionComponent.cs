/*
 * Base class for components that live in a session: the session attaches one, loads it into a
 * container, signals when the whole session is ready and unloads it, calling a protected hook at
 * each step. Loading wraps OnLoad with automatic reference assignment and update registration, and
 * UpdateModel picks the game or system scheduler that drives its updates. It also provides
 * factory-based serialization and a definition id for the object interface.
 */
using System;
using VRage.Network;
using VRage.Profiler;
using VRage.Scene;
using VRage.Factory;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.Components;
using VRage.Core;
using VRage.Game.Common;
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Replication;

namespace VRage.Session
{
	[MyFactorable(typeof(MySessionComponentFactory))]
	[ReplicableAttribute(typeof(MySceneComponentReplicable<>))]
	[ComponentDebugger(typeof(MySessionComponentDebugger))]
	public abstract class MySessionComponent : MyComponentBase<MySessionComponentContainer>,
		IMyObject<SessionComponentId>	
	{
		public static MySessionComponentFactory Factory => MySessionComponentFactory.Get();

		public bool Loaded { get; private set; }

		public MySession Session { get; internal set; }
		private MySessionComponentContainer m_container;

		/// <summary>
		/// Valid only after AddToSession has set Session; before that, reading it throws.
		/// </summary>
		public MyScene Scene => Session.Scene;
		public string DebugName { get; protected set; }

		protected MySessionComponent()
		{
			DebugName = GetType().Name;
		}
		protected enum UpdateType
		{
			Game,
			System
		}
		/// <summary>
		/// Stays at its default of Game unless a subclass sets it, and it is read each time
		/// Scheduler is requested.
		/// </summary>
		protected UpdateType UpdateModel;

		protected internal virtual void LoadDefinition(MySessionComponentDefinition definition) { }
		protected internal virtual void Deserialize(MyObjectBuilder_SessionComponent objectBuilder) { }
		protected internal virtual MyObjectBuilder_SessionComponent Serialize()
		{
			return Factory.CreateObjectBuilder<MyObjectBuilder_SessionComponent>(this);
		}

		/// <summary>
		/// False by default, so NeedsSerialize is false unless a subclass overrides this.
		/// </summary>
		protected internal virtual bool IsSerialized => false;

		protected virtual void OnAddedToSession() { }
		protected virtual void OnLoad() { }
		protected virtual void OnSessionReady() { }
		protected virtual void OnUnload() { }
		
		internal void AddToSession(MySession session)
		{
			Session = session;
			OnAddedToSession();
		}

		/// <summary>
		/// Automatic references are assigned before OnLoad so the hook can use them, and updates
		/// are registered only after it returns.
		/// </summary>
		internal void Load(MySessionComponentContainer container)
		{
			m_container = container;
			MyComponentFactory.Static.AssignAutomatic(this);
			OnLoad();
			MyComponentFactory.Static.AddUpdates(this);
			Loaded = true;
		}

		internal void SessionLoaded()
		{
			OnSessionReady();
		}

		/// <summary>
		/// Reverses Load: updates stop before OnUnload, and automatic references are cleared only
		/// after it.
		/// </summary>
		internal void Unload()
		{
			MyComponentFactory.Static.RemoveUpdates(this);
			OnUnload();
			MyComponentFactory.Static.ClearAutomatic(this);
			Loaded = false;
			m_container = null;
		}

		protected sealed override MyUpdateScheduler Scheduler
		{
			get
			{
				// Uses the static session, not the Session property.
				if (UpdateModel == UpdateType.Game)
					return MySession.Static.GameUpdateScheduler;
				if (UpdateModel == UpdateType.System)
					return MySession.Static.SystemUpdateScheduler;
				return null;
			}
		}

		public SessionComponentId Id => new SessionComponentId(this);
		IMyObjectIdentifier IMyObject.Id => Id;
		public MyDefinitionId DefinitionId => new MyDefinitionId(Factory.GetObjectBuilderType(this));
		public bool NeedsSerialize => IsSerialized;
		/// <summary>
		/// Casts the builder, so a builder that is not a session component builder throws
		/// InvalidCastException.
		/// </summary>
		public void Deserialize(MyObjectBuilder_Base builder)
		{
			Deserialize((MyObjectBuilder_SessionComponent) builder);
		}
		MyObjectBuilder_Base IMyObject.Serialize() { return this.Serialize(); }
		public sealed override MySessionComponentContainer Container => m_container;
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class MySessionComponentAttribute : MyFactoryTagAttribute, IComponentAttribute
	{
		public System.Type Override;
		public bool AllowAutomaticCreation;

		private bool? m_alwaysOn;
		public bool AlwaysOn 
		{
			// When not set explicitly, this is computed on first read as whether the produced type
			// comes from a compiled mod assembly, false if there is no mod manager, and then
			// cached.
			get { return m_alwaysOn ?? (m_alwaysOn = MySession.Static.ModManager != null && MySession.Static.ModManager.IsModAssembly(ProducedType.Assembly)).Value; }
			set { m_alwaysOn = value; }
		}

		public bool DefinitionRequired { get; internal set; }

		public MySessionComponentAttribute(System.Type obType = null)
            : base(obType, true)
        {
		}

		System.Type IComponentAttribute.ComponentType { get { return ProducedType; } }
		System.Type IComponentAttribute.DefaultImplementation { get { return null; } }
		bool IComponentAttribute.AllowDependencyCreation { get { return AllowAutomaticCreation; } }
		void IComponentAttribute.Init(System.Type annotatedType) { }
	}
}
