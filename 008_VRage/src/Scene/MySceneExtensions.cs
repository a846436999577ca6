/*
 * Loads entity and group builders into a scene asynchronously. Each load takes a pooled work item
 * and a pooled staging scene. On a worker it loads every entity, then each group once the members
 * the target scene lacks have been loaded. On completion it merges the staging scene into the
 * target and returns both objects to their pools. Optional listeners see the staging scene before
 * the merge and are told after it. A per-thread collector for connected entities and helpers that
 * remap ids with a borrowed remapper round this out.
 */
using System.Collections.Generic;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.ParallelWorkers;
using System;
using System.Linq;
using VRage.Game;
using VRage.Library.Collections;
using VRage.Library.Threading;
using VRage.Logging;
using VRage.Session;

namespace VRage.Scene
{
    public static class MySceneExtensions
    {
        /// <summary>
        /// One collector per thread, so threads never share it. Callers on the same thread reuse it
        /// and lose earlier results on the next GetCollector call.
        /// </summary>
        [ThreadStatic] private static MySceneCollector m_collector;
        /// <summary>
        /// Caps both pools: surplus staging scenes are disposed on return and surplus work items
        /// are dropped.
        /// </summary>
        private const int MaximumPoolSize = 32;
        private static readonly Stack<MyStagingScene> StagingScenePool = new Stack<MyStagingScene>();
        private static readonly Stack<MySceneLoadWork> LoadWorkPool = new Stack<MySceneLoadWork>();


        public static WorkHandle LoadAsync(this MyScene self, MyObjectBuilder_Scene subScene, ISceneLoadListener listener = null)
        {
            return LoadAsync(self, subScene.Entities, subScene.Groups, listener);
        }

        public static WorkHandle LoadAsync(this MyScene self,
            IEnumerable<MyObjectBuilder_EntityBase> entities,
            IEnumerable<MyObjectBuilder_Group> groups,
            ISceneLoadListener listener = null)
        {
            MySceneLoadWork work;
            // Both pools are static and locked on every access.
            lock (LoadWorkPool)
            {
                work = LoadWorkPool.Count > 0 ? LoadWorkPool.Pop() : new MySceneLoadWork();
            }
            work.Prepare(self, entities, groups, listener);
            var handle = Workers.Do(work);
            // The same object is both the work and its completion, so Completed runs after DoWork
            // and performs the merge and the pool return.
            handle.OnComplete(work);
            return handle;
        }

        /// <summary>
        /// Loads an entity into the current scene, optionally executing <paramref name="onComplete"/> just before the entity
        /// is added to the scene.
        /// </summary>
        /// <param name="self">The scene to load this entity into</param>
        /// <param name="entityOb">The entity builder to load</param>
        /// <param name="onComplete">An action to execute immediately before the entity is added to the scene. MyEntity given will be null if the
        /// target is not included in the given builder.</param>
        public static WorkHandle LoadAsync(this MyScene self, MyObjectBuilder_EntityBase entityOb, Action<MyEntity> onComplete = null)
        {
            ISceneLoadListener listener = null;
            if (onComplete != null)
            {
                // After the load, the listener looks up the entity with the builder's EntityId in
                // the staging scene. After the merge, it calls onComplete with that entity, or
                // with null if none was loaded.
                listener = new TargetEntityListener(entityOb.EntityId, onComplete);
            }
            // Passes no groups, so only this single builder is loaded.
            return LoadAsync(self, Enumerable.Repeat(entityOb, 1), null, listener);
        }

        public static MySceneCollector GetCollector(this MyScene scene)
        {
            m_collector = m_collector ?? new MySceneCollector();
            // Clearing here discards whatever an earlier caller on this thread collected.
            m_collector.Clear();
            return m_collector;
        }

        public static void GetConnected(this MyScene scene, MyEntity entity, ICollection<MyEntity> outResults)
        {
            var collector = GetCollector(scene);
            // Uses the one-hop walk: entities sharing a group with this one, plus parents of those
            // members, are copied out before the collector is cleared.
            collector.CollectConnectedEntities(entity);
            foreach (var e in collector.Entities)
            {
                outResults.Add(e);
            }
            collector.Clear();
        }

        private class MySceneLoadWork : IWork, ICompletion
        {
            private MyStagingScene m_scene;
            private MyScene m_targetScene;
            private ISceneLoadListener m_listener;

            public void Prepare(MyScene target, IEnumerable<MyObjectBuilder_EntityBase> entities, IEnumerable<MyObjectBuilder_Group> groups, ISceneLoadListener listener)
            {
                m_targetScene = target;
                // The staging scene is borrowed per load and parented to the target.
                m_scene = BorrowStagingScene(target);
                m_listener = listener;
                if (groups != null)
                {
                    foreach (var group in groups)
                    {
                        // Counts the members the target scene does not already hold and records
                        // each as a dependency of this group. Example: members 1, 2 and 3 with 1
                        // already present give a count of 2, with entity 2 and entity 3 each
                        // mapped to the group.
                        var remainingEntities = 0;
                        for (var i = 0; i < group.Entities.Count; i++)
                        {
                            if (!m_targetScene.ContainsEntity(group.Entities[i]))
                            {
                                m_groupDependencies.Add(group.Entities[i], (GroupId)group.Id);
                                ++remainingEntities;
                            }
                        }
                        // A group with no missing members goes straight to the ready list and
                        // loads once the entities are done.
                        if (remainingEntities > 0)
                        {
                            m_pendingGroups[(GroupId)group.Id] = new GroupData(group, remainingEntities);
                        }
                        else
                        {
                            m_readyToLoadGroups.Add(@group);
                        }
                    }
                }
                if (entities != null)
                {
                    m_entitiesToLoad.AddRange(entities);
                }
            }

            public void DoWork()
            {
                // Entity indexing stays suspended while this thread loads entities and groups, and
                // is switched back on afterwards.
                MyEntityIdentifier.LazyInitPerThreadStorage(0);
                MyEntityIdentifier.IndexingSuspended = true;
                // All entities load before any group, so every group released by an entity of this
                // load is already in the ready list when groups start.
                while (TryLoadEntity()) { }
                while (TryLoadGroup()) { }
                MyEntityIdentifier.IndexingSuspended = false;
            }

            private bool TryLoadEntity()
            {
                MyObjectBuilder_EntityBase ob = null;
                lock (m_entitiesToLoad)
                {
                    int numLeft = m_entitiesToLoad.Count;
                    if (numLeft > 0)
                    {
                        // Taken from the end of the list, so builders load in reverse order and
                        // removal shifts nothing.
                        ob = m_entitiesToLoad[numLeft - 1];
                        m_entitiesToLoad.RemoveAt(numLeft - 1);
                    }
                }
                if (ob == null) return false;
                m_scene.LoadEntity(ob, skipChildren: true);
                // Dependency and pending-group data are guarded by the ready list's lock.
                lock (m_readyToLoadGroups)
                {
                    HashSet<GroupId> groupIds;
                    if (m_groupDependencies.TryGet(ob.EntityId, out groupIds))
                    {
                        foreach (var groupId in groupIds)
                        {
                            GroupData groupData;
                            if (m_pendingGroups.TryGetValue(groupId, out groupData))
                            {
                                // GroupData is a struct, so the decremented copy is written back
                                // in the else branch. At zero, the group moves to the ready list
                                // instead and leaves the pending set.
                                groupData.Count--;
                                if (groupData.Count == 0)
                                {
                                    m_readyToLoadGroups.Add(groupData.Group);
                                    m_pendingGroups.Remove(groupId);
                                }
                                else
                                {
                                    m_pendingGroups[groupId] = groupData;
                                }
                            }
                        }
                        // With its entry removed, a later builder with the same id decrements
                        // nothing.
                        m_groupDependencies.Remove(ob.EntityId);
                    }
                }
                return true;
            }

            private bool TryLoadGroup()
            {
                MyObjectBuilder_Group ob = null;
                lock (m_readyToLoadGroups)
                {
                    int numLeft = m_readyToLoadGroups.Count;
                    if (numLeft > 0)
                    {
                        ob = m_readyToLoadGroups[numLeft - 1];
                        m_readyToLoadGroups.RemoveAt(numLeft - 1);
                    }
                }
                if (ob == null) return false;
                // The flag passed to LoadGroup is true on clients and false on the server.
                m_scene.LoadGroup(ob, !MySession.Static.IsServer);
                return true;
            }

            public void Completed()
            {
                // Groups still waiting for members that were not part of this load are loaded
                // anyway, with the flag false.
                if (m_pendingGroups.Count > 0)
                {
                    foreach (var pendingGroup in m_pendingGroups.Values)
                    {
                        m_scene.LoadGroup(pendingGroup.Group, false);
                    }
                }
                // OnLoaded sees the staging scene before the merge, and OnAddedToScene runs once
                // the target holds the new content.
                m_listener?.OnLoaded(m_scene);
                m_targetScene.Merge(m_scene);
                m_listener?.OnAddedToScene();

                // Comes last because it clears everything this load used and may hand the object
                // to the next LoadAsync call.
                ReturnToPool();
            }

            private void ReturnToPool()
            {
                m_targetScene = null;
                m_listener = null;
                m_readyToLoadGroups.Clear();
                m_entitiesToLoad.Clear();
                m_groupDependencies.Clear();
                m_pendingGroups.Clear();
                MySceneExtensions.ReturnStagingScene(ref m_scene);
                lock (LoadWorkPool)
                {
                    if (LoadWorkPool.Count < MaximumPoolSize)
                    {
                        LoadWorkPool.Push(this);
                    }
                }
            }

            /// <summary>
            /// Maps each missing entity id to the groups waiting for it. Pending groups carry their
            /// remaining counts, and the ready list holds groups with all members present.
            /// </summary>
            private readonly MyHashSetDictionary<EntityId, GroupId> m_groupDependencies = new MyHashSetDictionary<EntityId, GroupId>();
            private readonly Dictionary<GroupId, GroupData> m_pendingGroups = new Dictionary<GroupId, GroupData>();

            private readonly List<MyObjectBuilder_Group> m_readyToLoadGroups = new List<MyObjectBuilder_Group>();
            private readonly List<MyObjectBuilder_EntityBase> m_entitiesToLoad = new List<MyObjectBuilder_EntityBase>();

            private struct GroupData
            {
                public MyObjectBuilder_Group Group;
                public int Count;

                public GroupData(MyObjectBuilder_Group group, int count)
                {
                    Group = group;
                    Count = count;
                }
            }
        }

        /// <summary>
        /// Only numbers staging scene names and is incremented under the pool lock.
        /// </summary>
        private static int m_instanceIndex = 0;
        public static MyStagingScene BorrowStagingScene(MyScene parent)
        {
            lock (StagingScenePool)
            {
                MyStagingScene scene;
                if (StagingScenePool.Count > 0)
                {
                    scene = StagingScenePool.Pop();
                }
                else
                {
                    scene = new MyStagingScene($"Staging Scene #{m_instanceIndex++}");
                }
                // Reparented on every borrow, since a pooled scene may have served a different
                // target.
                scene.SetParent(parent);
                return scene;
            }
        }

        public static void ReturnStagingScene(ref MyStagingScene scene)
        {
            lock (StagingScenePool)
            {
                // Cleared before pooling so every borrowed scene starts empty.
                scene.Clear();
                if (StagingScenePool.Count < MaximumPoolSize)
                {
                    StagingScenePool.Push(scene);
                }
                else
                {
                    scene.Dispose();
                }
            }
            // Nulls the caller's reference, since the scene may now be disposed or lent out again.
            scene = null;
        }

        public static void RemapObject(this MyScene scene, IMyRemappable subScene)
        {
            // The remapper is borrowed from the scene and handed back once the object is remapped.
            MyRemapperBase remapper = scene.BorrowRemapper();
            subScene.Remap(remapper);
            scene.ReturnRemapper(remapper);
        }

        public static void RemapEntities(this MyScene scene, IEnumerable<MyObjectBuilder_EntityBase> entities)
        {
            // One remapper serves every builder in the sequence and is returned once, after the
            // loop.
            MyRemapperBase remapper = scene.BorrowRemapper();
            foreach (var ob in entities)
            {
                ob.Remap(remapper);
            }
            scene.ReturnRemapper(remapper);
        }

        private class TargetEntityListener : ISceneLoadListener
        {
            private readonly Action<MyEntity> m_action;
            private readonly EntityId m_targetId;
            /// <summary>
            /// Filled in OnLoaded, and stays null if the staging scene holds no entity with the
            /// target id.
            /// </summary>
            private MyEntity m_targetEntity;

            public TargetEntityListener(EntityId targetId, Action<MyEntity> action)
            {
                m_action = action;
                m_targetId = targetId;
            }

            public void OnLoaded(MyScene loadingScene)
            {
                loadingScene.TryGetEntity(m_targetId, out m_targetEntity);
            }

            public void OnAddedToScene()
            {
                m_action(m_targetEntity);
            }
        }
    }
}
