/*
 * Replicates scene groups and keeps groups that share entities in one closure, so they replicate
 * as a unit. The closure is a graph: group replicables are its vertices, and an edge joins two
 * groups that share an entity, with m_edgeCounts counting the links behind each edge. Adding an
 * entity that links to a group in another closure merges the two closures. Losing an edge or a
 * group marks the closure dirty, and the next read of Master splits it into connected components,
 * each with a new closure. The first vertex is the master, and every other group and member entity
 * depends on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using VRage.Collections.Graph;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Replication;
using VRage.Scene;
using VRage.Serialization;
using VRage.Session;
using VRageMath;

namespace VRage.Network
{
    /// <summary>
    /// Replicable that describes <see cref="MyGroup"/>
    /// </summary>
    public class MyGroupReplicable<TGroup> : MyExternalReplicableEvent<TGroup>, IMyGroupReplicableInternal
        where TGroup : MyGroup, IMyEventProxy
    {
        #region New group stuff

        private MyGroupClosure m_closure;

        #endregion

        public override float GetPriority(MyClientInfo client)
        {
            var worldBounds = Instance.GetWorldBounds();
            // Visibility priority of the group's world bounds centre and size, with a fixed
            // visibility value of 100.
            return CalculateVisibilityPriority(worldBounds.Center, (Vector3) worldBounds.Size, 100, client);
        }

        protected override void OnHook()
        {
            base.OnHook();
            // Reusing a closure already held by one of the group's entities lets a group hooked
            // after its entities join that existing closure.
            m_closure = MyGroupClosure.GetOrCreate(this);
            m_closure.AddGroup(this);
            foreach (var entity in Group.Entities)
            {
                IMyEntityReplicableInternal entityReplicable;
                if (MyExternalReplicable.TryGetByTarget(entity, out entityReplicable, false))
                {
                    // Only entities that already have a replicable are linked here; later ones
                    // arrive through ChildEntityAdded.
                    m_closure.ChildAdded(this, entityReplicable);
                }
            }
        }

        public override void OnDestroyedClient()
        {
            // On the client, destroying the replicable also destroys the group instance.
            Instance.Destroy();
            base.OnDestroyedClient();
        }

        public override void OnDestroyedServer()
        {
            // Removing the vertex marks the closure dirty, so the remaining groups may be split
            // into separate closures on the next Master read.
            m_closure.RemoveGroup(this);
            base.OnDestroyedServer();
        }

        public override IMyReplicable GetDependency()
        {
            // The master has no dependency; every other group in the closure depends on it.
            return m_closure.Master != this ? m_closure.Master : null;
        }

        public MyGroup Group => Instance;

        MyGroupClosure IMyGroupReplicableInternal.Closure => m_closure;

        void IMyGroupReplicableInternal.SetClosure(MyGroupClosure closure)
        {
            m_closure = closure;
            if (MyMultiplayer.Static.ReplicationLayer is MyReplicationServer replicationServer)
                replicationServer.Replicables.Refresh(this);
        }

        void IMyGroupReplicableInternal.ChildEntityRemoved(IMyEntityReplicableInternal entity)
        {
            m_closure.ChildRemoved(this, entity);
        }

        void IMyGroupReplicableInternal.ChildEntityAdded(IMyEntityReplicableInternal entity)
        {
            m_closure.ChildAdded(this, entity);
        }

        public override IMyReplicableSerializationData CreateSerializationData() 
            => new SerializationData();

        MyObjectBuilder_Group IMyGroupReplicableInternal.GetObjectBuilder()
        {
            return Instance.Serialize();
        }

        class SerializationData : IMyReplicableSerializationData
        {
            MyObjectBuilder_Group m_groupOb;
            bool IMyReplicableSerializationData.Store(IMyReplicable replicable)
            {
                IMyGroupReplicableInternal instance = (IMyGroupReplicableInternal) replicable;
                m_groupOb = instance.GetObjectBuilder();
                return m_groupOb != null;
            }

            MyReplicableLoadResult IMyReplicableSerializationData.LoadInto(NetworkId replicableId, IMyReplicable replicable, IMyReplicableSceneLoader sceneLoader)
            {
                if (m_groupOb == null)
                    return MyReplicableLoadResult.Retry;
                sceneLoader.AddGroupObjectBuilder(replicableId, replicable, m_groupOb);
                return MyReplicableLoadResult.Ok;
            }

            bool IMyReplicableSerializationData.Serialize(BitStream stream)
            {
                // Throws instead of returning false when Store produced no object builder.
                if (m_groupOb == null)
                    throw new NullReferenceException("GroupOb object builder was null!");
                try
                {
                    MySerializer.Write(stream, ref m_groupOb, MyObjectBuilderSerializer.Dynamic);
                }
                catch (Exception ex)
                {
                    MyLog.Default.Error("Exception during MyGroupReplicable.StreamData serialization: " + ex.Message);
                    return false;
                }

                return true;
            }

            bool IMyReplicableSerializationData.Deserialize(BitStream stream)
            {
                try
                {
                    m_groupOb = MySerializer.CreateAndRead<MyObjectBuilder_Group>(stream, MyObjectBuilderSerializer.Dynamic);
                    if (m_groupOb == null)
                        return false;
                }
                catch (Exception ex)
                {
                    MyLog.Default.Error("Exception during MyGroupReplicable.StreamData deserialization: " + ex.Message);
                    return false;
                }

                return true;
            }
        }
    }

    /// <summary>
    /// Replicable closure over whole group, when is implemented to cluster possible already discovered groups
    /// </summary>
    internal class MyGroupClosure : IGraphSplitHandler<IMyGroupReplicableInternal>
    {
        /// <summary>
        /// Graph of group replicables; its Closure field links each graph to a closure, which is
        /// how split components are given their new closures.
        /// </summary>
        private readonly GroupGraph m_groups;
        /// <summary>
        /// Entity replicables linked to groups in this closure.
        /// </summary>
        private readonly HashSet<IMyEntityReplicableInternal> m_childEntities = new HashSet<IMyEntityReplicableInternal>();
        /// <summary>
        /// Link counts per edge, keyed with GraphComparer. ChildAdded increments and ChildRemoved
        /// decrements; a count of 2 drops to 1 and the edge stays, while 1 drops to 0 and the edge
        /// is removed.
        /// </summary>
        private readonly Dictionary<GraphEdge<IMyGroupReplicableInternal>, int> m_edgeCounts = new Dictionary<GraphEdge<IMyGroupReplicableInternal>, int>(new GraphEdge<IMyGroupReplicableInternal>.GraphComparer());
        /// <summary>
        /// Set when an edge or a vertex is removed, and cleared once the graph has been split into
        /// connected components.
        /// </summary>
        private bool m_dirty;

        public MyGroupClosure()
        {
            m_groups = new GroupGraph(this);
        }

        /// <summary>
        /// Resolves any pending split before taking the first vertex, so the master comes from the
        /// graph as currently split.
        /// </summary>
        public IMyGroupReplicableInternal Master
        {
            get
            {
                CheckDirty();
                return m_groups.Vertices.First();
            }
        }

        public Dictionary<IMyGroupReplicableInternal, HashSet<IMyGroupReplicableInternal>>.KeyCollection Groups => m_groups.Vertices;
        public HashSet<IMyEntityReplicableInternal> Entities => m_childEntities;


        public void AddGroup(IMyGroupReplicableInternal replicable)
        {
            m_groups.AddVertex(replicable);
        }

        public void RemoveGroup(IMyGroupReplicableInternal replicable)
        {
            m_groups.RemoveVertex(replicable);
            m_dirty = true;
        }

        /// <summary>
        /// For each other replicated group of the entity, decrements the edge to that group and
        /// removes the edge at 0. If no such group was found, the entity leaves the closure and its
        /// closure is cleared.
        /// </summary>
        public void ChildRemoved(IMyGroupReplicableInternal group, IMyEntityReplicableInternal entity)
        {
            var groupCount = 0;
            foreach (var entityGroup in entity.GetGroups())
            {
                IMyGroupReplicableInternal replicable;
                if (entityGroup != group.Group && MyExternalReplicable.TryGetByTarget(entityGroup, out replicable, false))
                {
                    int edgeCount;
                    var edge = new GraphEdge<IMyGroupReplicableInternal>(group, replicable);
                    m_edgeCounts.TryGetValue(edge, out edgeCount);
                    // A missing edge reads as 0, drops below zero and is handled as removed.
                    if (--edgeCount <= 0)
                    {
                        m_groups.RemoveEdge(edge);
                        m_edgeCounts.Remove(edge);
                        m_dirty = true;
                    }
                    else
                    {
                        m_edgeCounts[edge] = edgeCount;
                    }
                    ++groupCount;
                }
            }
            if (groupCount == 0)
            {
                m_childEntities.Remove(entity);
                entity.SetClosure(null);
            }
        }

        /// <summary>
        /// Adds the entity, then for each other replicated group it belongs to, merges that group's
        /// closure in when the group is not yet a vertex here and increments the edge count.
        /// </summary>
        public void ChildAdded(IMyGroupReplicableInternal group, IMyEntityReplicableInternal entity)
        {
            m_childEntities.Add(entity);
            entity.SetClosure(this);
            foreach (var entityGroup in entity.GetGroups())
            {
                IMyGroupReplicableInternal replicable;
                if (entityGroup != group.Group && MyExternalReplicable.TryGetByTarget(entityGroup, out replicable, false))
                {
                    if (!m_groups.ContainsVertex(replicable))
                        MergeClosures(replicable);
                    int edgeCount;
                    var edge = new GraphEdge<IMyGroupReplicableInternal>(group, replicable);
                    if (!m_edgeCounts.TryGetValue(edge, out edgeCount))
                    {
                        m_groups.AddEdge(edge);
                    }
                    ++edgeCount;
                    m_edgeCounts[edge] = edgeCount;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CheckDirty()
        {
            if (m_dirty)
            {
                m_groups.SplitToConnectedComponents(this);
                m_dirty = false;
            }
        }

        /// <summary>
        /// Takes over all entities, groups and edge counts of the neighbour's closure, then points
        /// each of its groups and entities at this closure.
        /// </summary>
        private void MergeClosures(IMyGroupReplicableInternal neighbor)
        {
            var neighborClosure = neighbor.Closure;
            Debug.Assert(neighborClosure != this, "Tried to merge closure to itself!");
            m_childEntities.UnionWith(neighborClosure.m_childEntities);
            m_groups.UnionWith(neighborClosure.m_groups);
            foreach (var edgeCount in neighborClosure.m_edgeCounts)
                m_edgeCounts.Add(edgeCount.Key, edgeCount.Value);
            foreach (var group in neighborClosure.Groups)
                group.SetClosure(this);
            foreach (var entity in neighborClosure.Entities)
                entity.SetClosure(this);
        }


        /// <summary>
        /// Each component produced by a split gets a new closure through its own GroupGraph.
        /// </summary>
        public IGraph<IMyGroupReplicableInternal> CreateSplit()
        {
            return new GroupGraph(new MyGroupClosure());
        }

        public bool AllowSingleVertex(IMyGroupReplicableInternal vertex)
        {
            return true;
        }

        // Called by the algorithm *before* implementing the connected component
        //  graph and *before* calling HandleSplitVertex or AllowSingleVertex
        public void HandleSplitGraph(IGraph<IMyGroupReplicableInternal> split)
        {
            // Copies edge counts into the split's closure, points its vertices at it, and moves
            // each entity whose groups include a vertex of the split; the first such group
            // decides.
            var splitGraph = (GroupGraph) split;
            var closure = splitGraph.Closure;
            foreach (var edge in splitGraph.Edges)
            {
                closure.m_edgeCounts[edge] = m_edgeCounts[edge];
            }
            foreach (var vertex in splitGraph.Vertices)
                vertex.SetClosure(closure);
            foreach (var entity in Entities.ToList())
            {
                foreach (var group in entity.GetGroups())
                {
                    IMyGroupReplicableInternal replicable;
                    if (MyExternalReplicable.TryGetByTarget(group, out replicable, false) && splitGraph.ContainsVertex(replicable))
                    {
                        m_childEntities.Remove(entity);
                        closure.m_childEntities.Add(entity);
                        entity.SetClosure(closure);
                        break;
                    }
                }
            }
        }

        // Just for info, "vertex" is automatically removed from the graph if it should
        //  be split.
        public void HandleSplitVertex(IMyGroupReplicableInternal vertex)
        {
        }


        /// <summary>
        /// Retrieves backup group from original if possible - or create new one
        /// </summary>
        public static MyGroupClosure GetOrCreate(IMyGroupReplicableInternal replicable)
        {
            // Takes the first closure held by any of the group's entity replicables and creates a
            // new closure when none has one.
            MyGroupClosure replicables = null;
            foreach (var entity in replicable.Group.Entities)
            {
                IMyEntityReplicableInternal entityReplicable;
                if (MyExternalReplicable.TryGetByTarget(entity, out entityReplicable, false) && entityReplicable.Closure != null)
                {
                    replicables = entityReplicable.Closure;
                    break;
                }
            }

            return replicables ?? new MyGroupClosure();
        }

        class GroupGraph : AlGraph<IMyGroupReplicableInternal>
        {
            public readonly MyGroupClosure Closure;

            public GroupGraph(MyGroupClosure closure)
            {
                Closure = closure;
            }
        }
    }
}
