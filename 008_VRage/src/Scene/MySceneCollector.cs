/*
 * Gathers the entities and groups reachable from a starting entity or group by walking
 * entity-to-group and group-to-entity links breadth first. Results land in two sets that callers
 * read through Entities and Groups. Each Collect method clears the sets, seeds one queue and runs
 * CollectQueued, which drains the two queues in turn until neither refills the other.
 * SerializeContents then turns whatever the last walk gathered into one scene builder.
 */
using System.Collections.Generic;
using VRage.Game.Entity;
using VRage.ObjectBuilders.Scene;
using VRage.Serialization;
using VRageMath;

namespace VRage.Scene
{
    /// <summary>
    /// Simple class used to collect entities of given scene.
    /// </summary>
    public class MySceneCollector
    {
        private readonly Queue<MyEntity> m_entityQueue;
        private readonly Queue<MyGroup> m_groupQueue;
        private readonly HashSet<MyEntity> m_entities;
        private readonly HashSet<MyGroup> m_groups;
        /// <summary>
        /// Decides which groups a walk may cross; a rejected group is neither recorded nor used to
        /// reach more entities.
        /// </summary>
        private GroupFilter m_filter;

        public MySceneCollector()
        {
            m_groups = new HashSet<MyGroup>();
            m_entities = new HashSet<MyEntity>();
            m_entityQueue = new Queue<MyEntity>();
            m_groupQueue = new Queue<MyGroup>();
            m_filter = Default;
        }

        public HashSet<MyEntity> Entities { get { return m_entities; } }
        public HashSet<MyGroup> Groups { get { return m_groups; } }

        /// <summary>
        /// Accepts every group, so a walk without a filter follows all groups.
        /// </summary>
        private static readonly GroupFilter Default = x => true;

        public void CollectConnectedEntities(MyEntity entity, GroupFilter filter = null)
        {
            if (filter != null)
                m_filter = filter;
            m_entities.Clear();
            m_groups.Clear();
            m_entityQueue.Enqueue(entity);
            // Immediate mode stops after one hop: entities met inside a group are recorded but not
            // walked further, except their parents.
            CollectQueued(true);
        }

        public void CollectAllConnectedEntities(MyEntity entity, GroupFilter filter = null)
        {
            m_filter = filter ?? Default;
            m_entities.Clear();
            m_groups.Clear();
            m_entityQueue.Enqueue(entity);
            CollectQueued(false);
        }

        public void CollectAllGroups(MyGroup group, GroupFilter filter = null)
        {
            m_filter = filter ?? Default;
            m_entities.Clear();
            m_groups.Clear();
            m_groupQueue.Enqueue(group);
            CollectQueued(false);
        }

        /// <summary>
        /// The outer loop repeats because each inner loop can feed the other queue, and it ends
        /// once a pass leaves both empty. Example in immediate mode: entity A belongs to group G
        /// with entity B, whose parent is P. A queues G; G records B without queueing it, and
        /// records and queues P, whose own groups are then walked.
        /// </summary>
        private void CollectQueued(bool immediate)
        {
            while (m_entityQueue.Count > 0 || m_groupQueue.Count > 0)
            {
                MyEntity entity;
                while (m_entityQueue.TryDequeue(out entity))
                {
                    m_entities.Add(entity);
                    foreach (var group in entity.GetGroups())
                    {
                        // Set membership doubles as the visited check, so a group reached from
                        // several entities is queued once.
                        if (m_filter(group) && m_groups.Add(group))
                        {
                            m_groupQueue.Enqueue(group);
                        }
                    }
                }

                MyGroup element;
                while (m_groupQueue.TryDequeue(out element))
                {
                    // A group seeded by CollectAllGroups arrives here without having been
                    // recorded, so this add is what puts the starting group in the set.
                    m_groups.Add(element);
                    foreach (var e in element.Entities)
                    {
                        if (m_entities.Add(e) && !immediate)
                        {
                            m_entityQueue.Enqueue(e);
                        }
                        // Parents of group members are recorded and walked in both modes, even
                        // when immediate mode stops at the member itself.
                        if (e.Parent != null && m_entities.Add(e.Parent))
                        {
                            m_entityQueue.Enqueue(e.Parent);
                        }
                    }
                }
            }
        }

        public MyObjectBuilder_Scene SerializeContents()
        {
            var scene = new MyObjectBuilder_Scene();
            BoundingSphereD sphere = BoundingSphereD.CreateInvalid();
            BoundingBoxD bb = BoundingBoxD.CreateInvalid();

            // Only root entities are written and measured. The bounds start invalid and grow by
            // each root's world sphere and box, so with no roots they stay invalid.
            foreach (var entity in Entities)
            {
                if (entity.Parent == null)
                {
                    sphere.Include(entity.PositionComp.WorldVolume);
                    bb.Include(entity.PositionComp.WorldAABB);
                    scene.Entities.Add(entity.GetObjectBuilder(false));
                }
            }

            // Every collected group is written, whether or not any of its entities is a root.
            foreach (var g in this.Groups)
            {
                scene.Groups.Add(g.Serialize());
            }

            scene.BoundingSphere = sphere;
            scene.BoundingBox = bb;
            return scene;
        }

        public void Clear()
        {
            m_entities.Clear();
            m_groups.Clear();
        }
    }
}
