using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using VRage.Collections;
using VRage.Collections.Graph;
using VRage.Components;
using VRage.Core;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Logging;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Replication;
using VRageMath;

namespace VRage.Scene
{
    /// <summary>
    /// Base class for scene groups (also called entity collections).
    /// </summary>
    /// <remarks>
    /// Groups can be:
    /// - temporary (span a single session) (in VRage.Game),
    /// - persistent (saved and part of scene data) (in VRage.Game),
    /// - local (exist only on the given side of network) (in VRage.Game),
    /// - synchronized (the same group on client and server, member list is the same)
    /// that concern of the creator of the group. Synchronized ones are a bit more complicated, because they need to implement logic for
    /// synchronizing their graph through network messages. At the end you should also implement networking messages and trigger them.
    /// ---
    /// All graph-modifying methods in VRage.Scene only work on synchronized and local groups. They take care of the
    /// synchronization automatically.
    /// </remarks>
    [MyFactorable(typeof(MyGroupFactory))]
    [Replicable(typeof(MyGroupReplicable<>))]
    [ComponentDebugger(typeof(MyGroupDebugger))]
    public abstract class MyGroup : MyComponentBase<MyScene>, IMyGroup<MyEntity>, IGraphSplitHandler<MyEntity>, IMyObject, IMyEventProxy, IMyEventOwner
    {
        /// <summary>
        /// Shorthand for accessing the instance with explicit type
        /// </summary>
        public new static MyGroupFactory Factory { get { return (MyGroupFactory) MyObjectFactory<MyGroupAttribute, MyGroup>.Get(); } }

        /// <summary>
        /// Represents a bi-directional graph edge between two entities.
        /// </summary>
        [DebuggerDisplay("[{Left} {Right}]")]
        public struct Edge
        {
            /// <summary>
            /// Results in true equality if the a and b are the same or if the a is the inverse of b.
            /// </summary>
            [DefaultComparer]
            public static readonly IEqualityComparer<Edge> Comparer = new LeftRightEqualityComparer();

            // left and right do not represent order
            public readonly EntityId Left;
            public readonly EntityId Right;

            public Edge(EntityId left, EntityId right) { Left = left; Right = right; }
            public Edge(MyEntity left, MyEntity right)
            {
                if (left == null) throw new ArgumentNullException("left");
                if (right == null) throw new ArgumentNullException("right");
                Left = left.Id;
                Right = right.Id;
            }

            /// <summary>
            /// Edge constructor for entity components.
            /// </summary>
            public Edge(MyEntityComponent left, MyEntityComponent right)
            {
                // Both the component and its entity must be non-null; a component not attached to
                // an entity is rejected as a null argument.
                if (right?.Entity == null) throw new ArgumentNullException("right");
                if (left?.Entity == null) throw new ArgumentNullException("left");
                Left = left.Entity.Id;
                Right = right.Entity.Id;
            }

            /// <summary>
            /// Converts a serializable edge to an edge with two entity endpoints.
            /// </summary>
            /// <param name="edge">The Serializable edge to convert into a Edge</param>
            /// <returns>An edge with entity endpoints.</returns>
            public static implicit operator Edge(SerializableEdge edge)
            {
                // Only the raw ids are converted; the endpoints are not looked up, so the edge may
                // name entities that no longer exist in the scene.
                return new Edge((EntityId)edge.Left, (EntityId)edge.Right);
            }

            /// <summary>
            /// Compares two <see cref="Edge"/> for equality allowing the inverse edge to compare as equal.
            /// </summary>
            /// <param name="other">The edge to compare to</param>
            /// <returns>Returns true if the two edges have the same endpoints in the same order or if the edges  are inverses of eachother.</returns>
            public bool Equals(Edge other)
            {
                // Endpoint order is ignored, so (a, b) and (b, a) are the same link in any set or
                // dictionary using this comparer.
                return (Left == other.Left && Right == other.Right) || (Left == other.Right && Right == other.Left);
            }

            /// <summary>
            /// Compares an object to this Edge
            /// </summary>
            /// <param name="obj">The object to compare to</param>
            /// <returns>True if the object equals this Edge, false otherwise.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null) return false;
                // Boxed values that are not an Edge become a null Edge? and compare unequal.
                var other = obj as Edge?;
                return other.HasValue && Equals(other.Value);
            }

            public override int GetHashCode()
            {
                // XOR of the two ids is symmetric, so an edge and its inverse hash alike, matching
                // Equals; edges with Left equal to Right all hash to zero.
                return Left.GetHashCode() ^ Right.GetHashCode();
            }

            // ReSharper disable once InconsistentNaming
            private sealed class LeftRightEqualityComparer : IEqualityComparer<Edge>
            {
                public bool Equals(Edge x, Edge y)
                {
                    return x.Equals(y);
                }

                public int GetHashCode(Edge obj)
                {
                    return obj.GetHashCode();
                }
            }
        }

        protected class GroupGraph : AlGraph<MyEntity>
        {
        }

        /// <summary>
        /// Id of the group.
        /// </summary>
        public GroupId Id { get; private set; }

        public MyScene Scene { get; private set; }

        public bool Save
        {
            get { return (m_soFlags & SceneObjectFlags.Persist) != 0; }
            set
            {
                // Only types registered with GroupFlags.Persisted may toggle saving; otherwise the
                // request is logged and ignored, leaving the flag unchanged.
                if ((m_groupFlags & GroupFlags.Persisted) == 0)
                {
                    Scene.Log.Error(
                        $"Cannot change save flag for group {this}, the group does not support persistence.");
                    return;
                }
                if (value)
                    m_soFlags |= SceneObjectFlags.Persist;
                else
                    m_soFlags &= ~SceneObjectFlags.Persist;
            }
        }

        public bool Active
        {
            get { return (m_soFlags & SceneObjectFlags.Active) != 0; }
            private set
            {
                if (value)
                    m_soFlags |= SceneObjectFlags.Active;
                else
                    m_soFlags &= ~SceneObjectFlags.Active;
            }
        }

        public bool Sync
        {
            get { return (m_soFlags & SceneObjectFlags.Sync) != 0; }
        }

        /// <summary>
        /// AlwaysConnected set means that this group will always be updated so it is guaranteed to be one continuous
        /// graph. Also in local-only groups nodes will be removed until the graph is connected. For example no single
        /// node groups.
        /// </summary>
        public bool AlwaysConnected
        {
            get { return (m_groupFlags & GroupFlags.AlwaysConnected) != 0; }
        }

        protected GroupGraph Graph { get; private set; }

        /// <summary>
        /// Enumerates entities in this group.
        /// </summary>
        public virtual IEnumerable<MyEntity> Entities { get { return Graph.Vertices; } }

        protected override MyUpdateScheduler Scheduler { get { return Scene.Scheduler; } }

        /// <summary>
        /// Scheduling of component lifetime.
        /// </summary>
        public override MyScene Container { get { return Scene; } }

        protected bool IsAuthority
        {
            // Local groups are their own authority on every side; synchronized groups are changed
            // only on the server, and clients follow through SplitClient events.
            get { return !Sync || MyMultiplayer.IsServer; }
        }

        // flags for the group
        private SceneObjectFlags m_soFlags;
        private GroupFlags m_groupFlags;

        protected MyGroup()
        {
            Graph = new GroupGraph();
            // Flags come from the MyGroupAttribute on the concrete type, so a type without the
            // attribute gets default flags: not synchronized and not persisted.
            var flags = Factory.GetFlags(this);
            m_groupFlags = flags;
            if ((flags & GroupFlags.Synchronized) != 0)
                m_soFlags |= SceneObjectFlags.Sync;
            if ((flags & GroupFlags.Persisted) != 0)
                m_soFlags |= SceneObjectFlags.Persist;
        }

        #region Lifetime management

        /// <summary>
        /// Initializes the group with an ID and a scene.
        /// </summary>        
        internal void Init(GroupId id, MyScene scene)
        {
            Id = id;
            Scene = scene;
            MyComponentFactory.Static.AssignAutomatic(this);
        }

        internal void SetScene(MyScene scene)
        {
            Scene = scene;
        }

        public virtual MyObjectBuilder_Group Serialize()
        {
            MyObjectBuilder_Group builder = Factory.CreateObjectBuilder<MyObjectBuilder_Group>(this);
            builder.Id = Id.Value;
            builder.Entities = new List<ulong>(Graph.VertexCount);
            builder.Entities.AddRange(Graph.Vertices.Select(x => x.Id.Value));
            builder.Edges = new List<SerializableEdge>(Graph.EdgeCount);
            builder.Edges.AddRange(Graph.Edges.Select(e => new SerializableEdge(e.Left.Id, e.Right.Id)));
            return builder;
        }

        public virtual void Deserialize(MyObjectBuilder_Group groupData)
        {
            // Entities must be loaded before edges, because DeserializeEdges drops any edge whose
            // endpoints are not already members.
            DeserializeEntities(groupData);
            DeserializeEdges(groupData);
        }

        protected virtual void DeserializeEntities(MyObjectBuilder_Group groupData)
        {
            foreach (var id in groupData.Entities)
            {
                MyEntity entity;
                // Missing entities are logged and skipped rather than failing, so a loaded group
                // may hold fewer members than were saved.
                if (!Scene.TryGetEntity((EntityId)id, out entity))
                {
                    this.GetLogger().Error($"Could not find entity {id:X}, referenced by {this.GetType().PrettyFormat()} {Id}");
                    continue;
                }
                Graph.AddVertex(entity);
                OnEntityAdded(entity);
            }
        }

        protected virtual void DeserializeEdges(MyObjectBuilder_Group groupData)
        {
            foreach (var e in groupData.Edges)
            {
                MyEntity left, right;
                // An edge is added only when both endpoints exist in the scene and are already
                // members; otherwise it is silently dropped.
                if (!Scene.TryGetEntity((EntityId)e.Left, out left) || !Scene.TryGetEntity((EntityId)e.Right, out right) || !Contains(left) || !Contains(right))
                    continue;
                Graph.AddEdge(left, right);
                OnLinkAdded(left, right);
            }
        }

        /// <summary>
        /// Called after an entity has been added to the group.
        /// </summary>
        /// <param name="entity">Entity added.</param>
        protected virtual void OnEntityAdded(MyEntity entity)
        {
        }

        /// <summary>
        /// Called before an entity has been removed from the group.
        /// </summary>
        /// <param name="entity">Entity removed.</param>
        protected virtual void OnEntityRemoved(MyEntity entity)
        {
        }

        /// <summary>
        /// Called after a pair of entities has been linked by group.
        /// </summary>
        /// <param name="left">First linked entity.</param>
        /// <param name="right">Second linked entity.</param>
        protected virtual void OnLinkAdded(MyEntity left, MyEntity right)
        {
        }

        protected virtual void OnLinkRemoved(MyEntity left, MyEntity right)
        {
        }

        protected virtual void OnMerge(MyGroup mergeFrom)
        {
            
        }

        protected virtual void OnSplit(MyGroup split)
        {
        }

        protected virtual void OnEntitySplit(MyEntity split)
        {
            // By default a split-off entity is treated like a removed entity.
            OnEntityRemoved(split);
        }

        /// <summary>
        /// Called after the group has become active. Derived classes can override this to populate the group or start
        /// simulation.
        /// </summary>
        protected virtual void OnActivate()
        {
        }

        /// <summary>
        /// Called before the group became inactive. Derived classes can override this to unsubscribe themselves from
        /// all simulation.
        /// </summary>
        protected virtual void OnDeactivate()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected internal bool IsMoreRelevantThan(MyGroup group)
        {
            // Relevance is judged by link count alone; with equal counts neither group is more
            // relevant than the other.
            return Graph.EdgeCount > group.Graph.EdgeCount;
        }

        /// <summary>
        /// Determines if a singular entity can exist without having an edge.
        /// Used to determine whether a group of size 1 can be destroyed when its edges wouldvd have no endpoint and when
        /// bringing in other groups without empty edges.
        /// </summary>
        /// <param name="entity">The entity being considered to be the singular vertex.</param>
        /// <returns>True if a vertex can exist without any edges</returns>
        protected virtual bool CanBeSingle(MyEntity entity)
        {
            // With NoSingleVertex set, a group left with one member gives that member up, since a
            // one-vertex group is not allowed.
            return (m_groupFlags & GroupFlags.NoSingleVertex) == 0;
        }

        /// <summary>
        /// Called after this group is connected to a scene and is active. Places simulation and state back on the scene.
        /// </summary>
        internal void Activate()
        {
            Active = true;
            OnActivate();
            MyComponentFactory.Static.AddUpdates(this);
        }

        /// <summary>
        /// Marks this group for destruction.
        /// </summary>
        internal void Destroy()
        {
            // Inactive groups are ignored, so calling Destroy twice, or before activation, does
            // nothing.
            if (!Active) return;
            Scene.Destroy(this, true);
        }

        /// <summary>
        /// Called after the group is deactivated, for when the group needs to join a new scene, to remove all simulation
        /// and state from the scene.
        /// </summary>
        internal void DestroyInternal()
        {
            // Updates are removed only if they were added by Activate; OnDestroy runs either way.
            if (Active)
            {
                OnDeactivate();
                MyComponentFactory.Static.RemoveUpdates(this);
            }
            OnDestroy();
            MyComponentFactory.Static.ClearAutomatic(this);
            Scene = null;
            Active = false;
        }
        #endregion

        #region Group modification
        /// <summary>
        /// Adds an entity to the group.
        /// </summary>
        /// <param name="entity">Entity to add.</param>
        /// <returns>True if entity was added.</returns>
        public virtual bool AddEntity(MyEntity entity)
        {
            if (!Graph.AddVertex(entity)) return false;
            OnEntityAdded(entity);
            return true;
        }

        /// <summary>
        /// Remove an entity from this group if the group becomes empty then it is destroyed.
        /// </summary>
        /// <param name="entity"> Entity to remove </param>
        /// <returns> True if entity was removed. </returns>
        public virtual bool RemoveEntity(MyEntity entity)
        {
            if (!Graph.ContainsVertex(entity)) return false;

            // Link callbacks run while the vertex and its edges are still in the graph, so
            // handlers can still query both endpoints.
            foreach (var adjacent in Graph.GetAdjacentVertices(entity))
                OnLinkRemoved(entity, adjacent);

            // OnEntityRemoved fires before the vertex leaves the graph, as its summary says.
            OnEntityRemoved(entity);
            Graph.RemoveVertex(entity);
            // Only the authority splits the group; clients receive the pieces through SplitClient
            // events instead.
            if (AlwaysConnected && IsAuthority)
            {   // Split graph into connected components.
                // Split pieces are moved to new groups through HandleSplitGraph; this group keeps
                // the remaining piece.
                Graph.SplitToConnectedComponents(this);
                // A lone remaining vertex is dropped unless CanBeSingle allows it to stay.
                if (Graph.VertexCount == 1)
                    RemoveSingleVertex();
            }
            // An empty group is destroyed, including when the last member is removed from a group
            // that is not always connected.
            if (EntityCount == 0)
                Scene.Destroy(this, true);
            return true;
        }

        /// <summary>
        /// Adds an edge to the group. The group does not check if the entities are contained in the group!
        /// </summary>
        /// <param name="left">Left entity of the pair.</param>
        /// <param name="right">Right entity of the pair.</param>
        public virtual bool AddLink(MyEntity left, MyEntity right)
        {
            if (!Graph.AddEdge(left, right)) return false;

            OnLinkAdded(left, right);
            return true;
        }

        /// <summary>
        /// Removes an edge from the group. The group does not check if the entities are contained in the group!
        /// </summary>
        /// <param name="left">Left entity of the pair.</param>
        /// <param name="right">Right entity of the pair.</param>
        public virtual bool RemoveLink(MyEntity left, MyEntity right)
        {
            if (AlwaysConnected && IsAuthority)
            {   // if group is always connected then this edge may split current group in many
                // Returns false if there was no such edge, and then no callback or split happens.
                if (Graph.RemoveEdgeAndSplit(left, right, this))
                {
                    OnLinkRemoved(left, right);
                    if (Graph.VertexCount == 1)
                        RemoveSingleVertex();
                    // Removing the single vertex can empty the group; an empty group is destroyed.
                    if (Graph.VertexCount == 0)
                        Scene.Destroy(this, true);
                    return true;
                }
            }
            else
            {   // this group is not always connected or is a local group - it does not need checking for splitting
                if (Graph.RemoveEdge(left, right))
                {
                    OnLinkRemoved(left, right);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Merges two same-type groups. The target group should then not be used.
        /// </summary>
        public void Merge(MyGroup target)
        {
            // Only the graph is merged; the scene's entity-to-group mapping must be updated by the
            // caller. The target's graph is left untouched, which is why target should not be used
            // afterwards.
            Graph.UnionWith(target.Graph);
            OnMerge(target);
        }

        /// <summary>
        /// Determines if an entity is contained in the group.
        /// </summary>
        /// <param name="entity">Entity to query.</param>
        /// <returns>True if the entity is contained.</returns>
        public virtual bool Contains(MyEntity entity)
        {
            return Graph.ContainsVertex(entity);
        }

        /// <summary>
        /// Determines if a pair of entities is linked.
        /// </summary>
        /// <param name="left">Left entity to query.</param>
        /// <param name="right">Right entity to query.</param>
        /// <returns>True if the pair of entities is linked.</returns>
        public virtual bool Contains(MyEntity left, MyEntity right)
        {
            return Graph.ContainsEdge(left, right);
        }

        EntityId IMyGroup<MyEntity>.GetEntityId(MyEntity entity) { return entity.Id; }
        MyEntity IMyGroup<MyEntity>.GetEntity(MyEntity entity) { return entity; }
        IMyEventProxy IMyGroup<MyEntity>.GetSyncDependency(MyEntity entity) { return entity; }

        public MyEntity GetEntity(EntityId entityId)
        {      
            MyEntity entity;
            if (Scene.TryGetEntity(entityId, out entity))
                return entity;
            return null;
        }
        ICollection<MyEntity> IMyGroup<MyEntity>.GetNeighbors(MyEntity entity) { return Graph.GetAdjacentVertices(entity); }

        public virtual HashSetReader<MyEntity> GetNeighbors(MyEntity entity)
        {
            return Graph.GetAdjacentVertices(entity);
        }

        public IEnumerable<Edge> GetEdges(MyEntity entity)
        {
            return GetNeighbors(entity).Select(x => new Edge(entity, x));
        }

        IEnumerable<MyEntity> IMyGroup<MyEntity>.Entities { get { return Graph.Vertices; } }
        #endregion

        #region Queries

        public virtual IEnumerable<Edge> Edges { get { return Graph.Edges.Select(x => new Edge(x.Left, x.Right)); } }
        public virtual IEnumerable<MyTuple<MyEntity, MyEntity>> EdgeEntities { get { return Graph.Edges.Select(x => MyTuple.Create(x.Left, x.Right)); } }

        public int EntityCount { get { return Graph.VertexCount; } }
        public int LinkCount { get { return Graph.EdgeCount; } }

        public BoundingBoxD GetWorldBounds()
        {
            var box = BoundingBoxD.CreateInvalid();
            foreach (var entity in Entities)
            {
                // Closed entities are skipped; if every member is closed, the box returned is
                // still the invalid box.
                if (entity.Closed) continue;
                var entityBox = entity.PositionComp.WorldAABB;
                box.Include(ref entityBox);
            }
            return box;
        }
        #endregion

        public override string ToString()
        {
            return $"{Factory.GetPrettyName(this)} {{{Id}}}";
        }

        #region Folder hell

        IGraph<MyEntity> IGraphSplitHandler<MyEntity>.CreateSplit() { return new GroupGraph(); }
        bool IGraphSplitHandler<MyEntity>.AllowSingleVertex(MyEntity vertex) { return CanBeSingle(vertex); }

        void IGraphSplitHandler<MyEntity>.HandleSplitGraph(IGraph<MyEntity> split)
        {
            // Each connected piece becomes a new group of the same concrete type in this scene.
            var target = Scene.CreateGroup(GetType());
            HandleSplitSynchronized(target, (GroupGraph)split);
        }

        private void HandleSplitInternal(MyGroup group, GroupGraph graph)
        {
            group.Graph = graph;
            OnSplit(group);
            Scene.HandleSplit(this, group);
        }

        void IGraphSplitHandler<MyEntity>.HandleSplitVertex(MyEntity vertex)
        {
            HandleSplitSynchronized(vertex);
        }

        private void HandleSplitInternal(MyEntity vertex)
        {
            OnEntitySplit(vertex);
            Scene.HandleSplit(this, vertex);
        }

        private void RemoveSingleVertex()
        {
            // Callers ensure VertexCount is exactly 1, so First() does not throw.
            var vertex = Graph.Vertices.First();
            // Returns without change when a lone vertex is allowed to stay, so callers may call
            // this even when a single vertex is valid.
            if (CanBeSingle(vertex)) return;
            Graph.RemoveVertex(vertex);
            ((IGraphSplitHandler<MyEntity>)this).HandleSplitVertex(vertex);
        }

        #endregion
        #region Component folder hell

        protected bool Synchronizes { get { return MyMultiplayer.IsServer && Sync; } }

        private void HandleSplitSynchronized(MyGroup splitTo, GroupGraph graph)
        {
            if (Synchronizes)
            {
                // The new group is replicated before the event is raised, so clients can resolve
                // splitTo.Id when SplitClient arrives.
                MyMultiplayer.ReplicateImmediately(splitTo, this);

                ulong[] vertices, edges;
                SerializeGraph(graph, out vertices, out edges);

                // The event is blocking and tied to splitTo, so clients do not process it before
                // the target group exists on their side.
                MyMultiplayer.RaiseBlockingEvent(this, splitTo, x => x.SplitClient, splitTo.Id, vertices, edges);
            }
            // The local split always happens, and on the server it happens after the event is
            // queued.
            HandleSplitInternal(splitTo, graph);
        }

        private void HandleSplitSynchronized(MyEntity splitEntity)
        {
            if (Synchronizes)
                MyMultiplayer.RaiseEvent(this, x => x.SplitClient, splitEntity.Id);
            HandleSplitInternal(splitEntity);
        }

        [Event, Reliable, Blocking, Broadcast]
        private void SplitClient(GroupId splitTo, ulong[] vertices, ulong[] edges)
        {
            // The event can arrive after the group was destroyed on this client, when Scene is
            // already null.
            if (Scene == null)
            {
                this.GetLogger().Error("Attempt to split a client group that was already closed.");
                return;
            }

            var split = DeserializeGraph(vertices, edges);
            MyGroup group;
            // If the target group is not known here the event is dropped, leaving this client's
            // graph unsplit.
            if (!Scene.TryGetGroup(splitTo, out group)) return;
            // Only vertices and edges resolved on this client are removed; unknown ids were
            // already skipped in DeserializeGraph.
            Graph.ExceptWith(split);
            HandleSplitInternal(group, split);
        }

        [Event, Reliable, Broadcast]
        private void SplitClient(EntityId splitEntityId)
        {
            if (Scene == null)
            {
                this.GetLogger().Error("Attempt to split a client group that was already closed.");
                return;
            }

            MyEntity entity;
            if (Scene.TryGetEntity(splitEntityId, out entity))
            {
                Graph.RemoveVertex(entity);
                HandleSplitInternal(entity);
            }
        }

        private void SerializeGraph(GroupGraph graph, out ulong[] vertices, out ulong[] edges)
        {
            vertices = new ulong[graph.VertexCount];
            // Edges are flattened as id pairs: 3 edges give 6 values, left then right, so the
            // reader steps by 2.
            edges = new ulong[graph.EdgeCount * 2];

            var i = 0;
            foreach (var vertex in graph.Vertices)
                vertices[i++] = vertex.Id.Value;
            i = 0;
            foreach (var edge in graph.Edges)
            {
                edges[i++] = edge.Left.Id.Value;
                edges[i++] = edge.Right.Id.Value;
            }
        }

        private GroupGraph DeserializeGraph(ulong[] vertices, ulong[] edges)
        {
            var graph = new GroupGraph();

            for (int v = 0; v < vertices.Length; v++)
            {
                MyEntity e;
                if (Scene.TryGetEntity((EntityId)vertices[v], out e))
                    graph.AddVertex(e);
            }

            for (int e = 0; e < edges.Length; e += 2)
            {
                MyEntity left, right;
                // An edge is added only when both endpoint ids resolve; unknown ids are dropped
                // without logging.
                if (Scene.TryGetEntity((EntityId)edges[e], out left) && Scene.TryGetEntity((EntityId)edges[e + 1], out right))
                    graph.AddEdge(left, right);
            }

            return graph;
        }

        #endregion

        MyObjectBuilder_Base IMyObject.Serialize() { return Serialize(); }
        IMyObjectIdentifier IMyObject.Id { get { return Id; } }
        public MyDefinitionId DefinitionId { get { return new MyDefinitionId(Factory.GetObjectBuilderType(this)); } }
        bool IMyObject.NeedsSerialize { get { return Save; } }

        void IMyObject.Deserialize(MyObjectBuilder_Base builder)
        {
            Deserialize((MyObjectBuilder_Group) builder);
        }

        protected internal virtual bool CheckConsistency()
        {
            bool result = true;
            // Every member must map back to this group in the scene's per-type lookup; each
            // mismatch is logged and the check continues.
            foreach (var item in Graph.Vertices)
                if (Scene.GetGroup(GetType(), item) != this)
                {
                    this.GetLogger().Error($"Group {this}: Entity {item} contained in group is not mapped to it on the scene.");
                    result = false;
                }
            return result;
        }
    }

    /// <summary>
    /// Base class for scene groups allowing link data.
    /// </summary>
    /// <typeparam name="TLink">Type of a single link data.</typeparam>
    public abstract class MyGroup<TLink> : MyGroup, IMyGroup<MyEntity, TLink>, IMyGroup<MyEntity>
    {
        /// <summary>
        /// Sets user data for a link.
        /// </summary>
        /// <param name="left">Left node of a link.</param>
        /// <param name="right">Right node of a link.</param>
        /// <param name="link">Custom user data to associate with the link.</param>
        public abstract void SetLinkData(MyEntity left, MyEntity right, TLink link);

        /// <summary>
        /// Gets associated link data.
        /// </summary>
        /// <param name="left">Left node of the link.</param>
        /// <param name="right">Right node of the link.</param>
        /// <param name="link">User data associated with the link.</param>
        /// <returns>True if link user data were obtained.</returns>
        public abstract bool TryGetLinkData(MyEntity left, MyEntity right, out TLink link);

        /// <summary>
        /// Sealed empty so that link notification happens only in the overload that carries link
        /// data, called once per added link.
        /// </summary>
        protected sealed override void OnLinkAdded(MyEntity left, MyEntity right)
        {
        }

        protected virtual void OnLinkAdded(MyEntity left, MyEntity right, TLink link)
        {
        }

        public sealed override bool AddLink(MyEntity left, MyEntity right)
        {
            // The plain overload forwards with default link data, so subclasses see every link
            // through the three-argument overload.
            return AddLink(left, right, default(TLink));
        }

        public virtual bool AddLink(MyEntity left, MyEntity right, TLink link)
        {
            if (!base.AddLink(left, right)) return false;

            OnLinkAdded(left, right, link);
            return true;
        }
    }
}
