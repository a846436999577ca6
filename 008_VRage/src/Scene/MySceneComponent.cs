/*
 * Session component that owns the game's main scene. When added to a session it builds the scene
 * through a factory, wiring in persistence, the session's component container, the update
 * scheduler, a logger and an id allocator, and then creates the debug drawer over it. Deserialize
 * only stores the saved scene builder, and the scene is filled later by LoadScene, so Deserialize
 * has to run first. Serialize writes persisted groups back into a scene builder, and Draw forwards
 * to the debug drawer while the static switch is on.
 */
using System.Collections.Generic;
using System.Linq;
using VRage.Components.Entity.Camera;
using VRage.Definitions.SessionComponents;
using VRage.Game;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.ObjectBuilders.Session;
using VRage.Session;
using VRage.Utils;

namespace VRage.Scene
{
    /// <summary>
    /// Holds reference to main scene of the game.
    /// </summary>
    [MySessionComponent(typeof(MyObjectBuilder_SceneComponent), AlwaysOn = true)]
    public class MySceneComponent : MySessionComponent, IMyPersistenceComponent, IDraw
    {
        public readonly HashSet<MyEntity> EntitiesToPersist = new HashSet<MyEntity>();
        public readonly HashSet<MyGroup> GroupsToPersist = new HashSet<MyGroup>();
        private MyObjectBuilder_Scene m_sceneToLoad;
        public static bool EnableDebugDraw;
        public MySceneDebugDraw DebugDraw;

        public MyScene Scene { get; private set; }

        protected internal override void LoadDefinition(MySessionComponentDefinition definition)
        {
            base.LoadDefinition(definition);
            // A definition of any other type makes this cast throw.
            var sceneDef = (MySceneComponentDefinition)definition;
            m_tags = sceneDef.PersistedTags;
            Default = sceneDef.Default;
        }

        protected override void OnAddedToSession()
        {
            base.OnAddedToSession();

            IMyScenePersistence persistence;
            // Only the server registers persistence handlers: every session component implementing
            // IMyPersistenceComponent, this one included, is added to the session's persistence.
            // Clients use the null persistence instead.
            if (Session.IsServer)
            {
                var sessionPersistence = Session.Persistence;
                foreach (var c in Session.Components.Where(x => x is IMyPersistenceComponent).Cast<IMyPersistenceComponent>())
                {
                    sessionPersistence.AddPersistenceHandler(c);
                }
                persistence = sessionPersistence;
            }
            else
            {
                persistence = MyNullPersistence.Instance;
            }

            var sceneFactory = new MySceneFactory()
                .WithPersistence(persistence)
                .WithComponentContainer(Session)
                .WithUpdateScheduler(Session.GameUpdateScheduler)
                .WithLogger(VRage.Logging.MyLog.DefaultLogger)
                .WithIdAllocator(new MyClientServerIdAllocator(Session.IsServer));

            // The scene has to exist before the debug drawer is created, because the drawer's
            // constructor subscribes to the scene's events.
            Scene = sceneFactory.Create("Main Scene");

            DebugDraw = new MySceneDebugDraw(this);
        }

        public void LoadScene()
        {
            // Without a deserialized builder nothing is loaded. The stored builder is dropped
            // either way, so a second call does nothing.
            if(m_sceneToLoad != null)
            {
                // Blocks until the asynchronous load finishes, then runs pending worker callbacks
                // on this thread.
                Scene.LoadAsync(m_sceneToLoad).ExecuteOrWait();
                VRage.ParallelWorkers.Workers.RunCallbacks();
            }
            // Clear loaded value.
            m_sceneToLoad = null;    
        }

        protected override void OnUnload()
        {
            base.OnUnload();

            // The drawer is disposed first, detaching its handlers from the scene's events before
            // the scene itself is disposed.
            DebugDraw.Dispose();

            Scene.Dispose();
        }

        protected internal override bool IsSerialized
        {
            get { return true; }
        }

        protected internal override MyObjectBuilder_SessionComponent Serialize()
        {
	        var ob = (MyObjectBuilder_SceneComponent) base.Serialize();

            IEnumerable<MyObjectBuilder_EntityBase> entityObs = Enumerable.Empty<MyObjectBuilder_EntityBase>();

            // Only groups in GroupsToPersist whose Save flag is set are written. The query is
            // deferred and runs when the serializable list below enumerates it.
            IEnumerable<MyObjectBuilder_Group> groupObs = GroupsToPersist.Where(x => x.Save).Select(x => x.Serialize());

	        // The written scene carries these groups and an empty entity list.
	        ob.Scene = new MyObjectBuilder_Scene
	        {
				Entities = new MySerializableList<MyObjectBuilder_EntityBase>(entityObs),
				Groups = new MySerializableList<MyObjectBuilder_Group>(groupObs)
	        };

	        return ob;
        }

        protected internal override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder)
        {
            base.Deserialize(objectBuilder);
            var ob = (MyObjectBuilder_SceneComponent)objectBuilder;
            // Only stored here; LoadScene performs the actual load.
            m_sceneToLoad = ob.Scene;
        }

        /// <summary>
        /// Starts empty and is replaced by the definition's persisted tags in LoadDefinition.
        /// </summary>
        private MyStringHash[] m_tags = new MyStringHash[0];
        public IEnumerable<MyStringHash> PersistedTags { get { return m_tags; } }

        public IEnumerable<string> DataFolders { get { yield break; } }

	    public bool Default { get; private set; }

        public void Save()
        {
        }

        public void AddEntity(MyEntity entity)
        {
            EntitiesToPersist.Add(entity);
        }

        public void RemoveEntity(MyEntity entity)
        {
            EntitiesToPersist.Remove(entity);
        }

        public void AddGroup(MyGroup group)
        {
            GroupsToPersist.Add(group);
        }

	    public void RemoveGroup(MyGroup group)
        {
            GroupsToPersist.Remove(group);
	    }

	    public void Draw()
	    {
            // The switch is static, so it turns debug drawing on or off for every scene component
            // at once.
            if(EnableDebugDraw)
                DebugDraw.Draw();
	    }
    }
}
