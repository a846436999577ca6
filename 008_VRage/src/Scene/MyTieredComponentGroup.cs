/*
 * Keeps a two-tier connectivity group: the parent graph of entities with TParentComponent comes
 * from the base group, and a second graph links entities with TChildComponent. Each child is
 * mapped to the nearest entity up its hierarchy that has a parent component. Child links are
 * indexed in ParentToChildConnections under the edge between the two children's parents, so
 * removing the last child link under a parent edge asks the tiered manager to unlink those
 * parents. Merge and split carry the child graph, both child maps and that index along with the
 * base parent data. On the authority they also move ParentChanged subscriptions, so a hierarchy
 * move can rebuild child links through the manager. Serialization writes children with their
 * component definitions, and child edges paired with parent edges; loading needs the parent data
 * restored first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Havok;
using VRage.Collections;
using VRage.Collections.Graph;
using VRage.Components;
using VRage.Network;
using VRage.ObjectBuilders.Scene;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Serialization;
using VRage.Library.Collections;

namespace VRage.Scene
{
    /// <summary>
    /// A group structure that contains 2 connection layers:
    /// 1) Parent connections - connections between entities of the first type.
    /// 2) Child connections - connections between entities of the second type.
    /// 
    /// The parent connections are contained inside a managed type that has group manager
    /// declared on it's own, and the child inside another type which references the connected
    /// parents and has a connection management type as well.
    /// </summary>
    /// <remarks>
    /// This inplementation does not have a base group system in it, so groups of this type follow the
    /// parent group (from TParentComponent) as a pilot, so it can merge groups but
    /// not entities (the group doesn't have the flexibility of removing a single child entity
    /// that was inside the group as a parent one because many entities could have been with those
    /// connection on it's hierarchy).
    /// </remarks>
    [MyTieredGroupManager]
    public class MyTieredComponentGroup<TParentComponent, TChildComponent> : MyComponentGroup<TParentComponent>, IMyGroup<TChildComponent> where
        TParentComponent : MyEntityComponent, IMyGroupNodeComponent<MyGroup> where
        TChildComponent : MyEntityComponent, IMyGroupNodeComponent<MyGroup>
    {
        /// <summary>
        /// Map from a parent edge to the child edges it holds.
        /// </summary>
        protected readonly MyHashSetDictionary<Edge, Edge> ParentToChildConnections;

        /// <summary>
        /// A child graph of entities.
        /// </summary>
        protected readonly AlGraph<MyEntity> ChildGraph;

        /// <summary>
        /// Translation of a direct entity child to it's parent entity.
        /// </summary>
        protected readonly Dictionary<MyEntity, MyEntity> Parents;

        /// <summary>
        /// A child components collection.
        /// </summary>
        protected readonly Dictionary<MyEntity, TChildComponent> ChildComponentMap;

        public MyTieredComponentGroup() : 
            base()
        {
            ChildGraph = new AlGraph<MyEntity>();
            Parents = new Dictionary<MyEntity, MyEntity>();
            ChildComponentMap = new Dictionary<MyEntity, TChildComponent>();
            // Keys are matched through Edge.Comparer rather than default equality, so every lookup
            // by a rebuilt Edge depends on that comparer.
            ParentToChildConnections = new MyHashSetDictionary<Edge, Edge>(Edge.Comparer);
        }

        /// <summary>
        /// A view of the parent collection.
        /// </summary>
        public IMyGroup<TParentComponent> ParentGroup { get { return this; } }

        /// <summary>
        /// A view of the child collection
        /// </summary>
        public IMyGroup<TChildComponent> ChildGroup { get { return this; } }

        /// <summary>
        /// Looks up the child links indexed under this parent edge and returns false when none are
        /// indexed. With an empty set it drops the entry and removes the base link directly.
        /// Otherwise it asks the manager to unlink every child pair and returns true without
        /// calling base.RemoveLink in that branch.
        /// </summary>
        public override bool RemoveLink(TParentComponent left, TParentComponent right)
        {
            var comparedEdge = new Edge(left, right);

            HashSet<Edge> childrenEdges;
            if (!ParentToChildConnections.TryGet(comparedEdge, out childrenEdges))
                return false;

            if (childrenEdges.Count == 0) // If there are no edges, we say the connection removal succeded.
            {
                ParentToChildConnections.Remove(comparedEdge);
                base.RemoveLink(left, right);

                return true;
            }

            // Stored edges hold entity ids, so each endpoint is resolved to its child component
            // through the scene and ChildComponentMap before the set is dropped.
            var activeEdges = new List<MyTuple<TChildComponent, TChildComponent>>(childrenEdges.Count);
            foreach (var edge in childrenEdges)
            {
                TChildComponent leftChild = GetChildEntity(edge.Left);
                TChildComponent rightChild = GetChildEntity(edge.Right);
                activeEdges.Add(MyTuple.Create(leftChild, rightChild));
            }

            // Removed before the unlinks, so a child RemoveLink on this group reached during them
            // finds no entry at its index lookup and returns without unlinking the parents a
            // second time.
            ParentToChildConnections.Remove(comparedEdge); // Remove from the collection
            if (activeEdges.Count > 0)
            {
                foreach (var edge in activeEdges)
                    Manager.Unlink(edge.Item1, edge.Item2);
            }

            return true;
        }

        /// <summary>
        /// Merge two groups of this type.
        /// </summary>
        /// <param name="mergeFrom">The group being merged from.</param>
        protected override void OnMerge(MyGroup mergeFrom)
        {
            // The base merge runs first, so parent vertices and ComponentMap already hold the
            // incoming parents when child data arrives.
            base.OnMerge(mergeFrom);

            // Merging is only defined between groups of this exact generic type; any other group
            // throws InvalidCastException here.
            var baseGroup = (MyTieredComponentGroup<TParentComponent, TChildComponent>)mergeFrom;

            // Union child
            ChildGraph.UnionWith(baseGroup.ChildGraph);
            // The child component and parent maps are merged keyed on the incoming child vertices,
            // and then the parent-edge index is merged.
            MyGroupHelpers.Merge(baseGroup.ChildGraph.Vertices, ChildComponentMap, baseGroup.ChildComponentMap);
            MyGroupHelpers.Merge(baseGroup.ChildGraph.Vertices, Parents, baseGroup.Parents);
            MyGroupHelpers.Merge(mergeFrom, ParentToChildConnections, baseGroup.ParentToChildConnections, true);

            // Copy events.
            if (IsAuthority)
            {
                // Handlers are re-pointed so ParentChanged on a moved child reaches this group,
                // which now holds its map entries.
                foreach (var entity in baseGroup.ChildGraph.Vertices)
                {
                    entity.Hierarchy.ParentChanged -= baseGroup.ChildOnParentChange;
                    entity.Hierarchy.ParentChanged += ChildOnParentChange;
                }
            }
        }
        /// <summary>
        /// Child data moves before base.OnSplit runs at the end, so the child selection relies on
        /// the split group's Contains for parent components at that point.
        /// </summary>
        protected override void OnSplit(MyGroup split)
        {
            var splitted = (MyTieredComponentGroup<TParentComponent, TChildComponent>)split;
            // Fix splitted child graph.
            var entitiesToSplit = new HashSet<MyEntity>(ChildGraph.Vertices.Where(x => splitted.Contains(GetParent(x))));
            // ExtractSubGraph moves the chosen vertices into the split graph; the map splits below
            // use that graph's vertices, so they must follow it.
            ChildGraph.ExtractSubGraph(entitiesToSplit, splitted.ChildGraph);

            MyGroupHelpers.Split(splitted.ChildGraph.Vertices, ChildComponentMap, splitted.ChildComponentMap);
            MyGroupHelpers.Split(splitted.ChildGraph.Vertices, Parents, splitted.Parents);
            MyGroupHelpers.Split(split, ParentToChildConnections, splitted.ParentToChildConnections, true);

            // Only the authority subscribes to hierarchy events, so only it has handlers to move
            // to the split group.
            if (IsAuthority)
            {
                // Split events.
                foreach (var entity in splitted.ChildGraph.Vertices)
                {
                    entity.Hierarchy.ParentChanged -= ChildOnParentChange;
                    entity.Hierarchy.ParentChanged += splitted.ChildOnParentChange;
                }
            }

            base.OnSplit(split);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribing stops a destroyed group's handler from running on later hierarchy
            // changes of entities it held.
            if (IsAuthority)
            {
                // Remove event handlers.
                foreach (var childEntity in ChildGraph.Vertices)
                {
                    childEntity.Hierarchy.ParentChanged -= ChildOnParentChange;
                }
            }
        }

        /// <summary>
        /// A lone entity may stay a group by itself only when a self edge (entity, entity) is
        /// indexed, meaning child links exist between two children that share that parent.
        /// </summary>
        protected override bool CanBeSingle(MyEntity entity)
        {
            return ParentToChildConnections.ContainsKey(new Edge(entity, entity));
        }

        /// <summary>
        /// Removes a simple entity from this group.
        /// Entity must be a simple entity.
        /// 
        /// Child entity removal might not work in this method, since it might cause
        /// connections to be destroyed. Therefore, when child entities should be removed,
        /// this method not always succeds removing it.
        /// 
        /// Consider use RemoveEntity(TChildComponent childModule) instead for removing a child component.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override bool RemoveEntity(MyEntity entity)
        {
            // One entity can be both a child vertex and a parent vertex, for example when it
            // carries both components, so both removals run and the results are OR-ed.
            bool result = false;
            if (ChildGraph.ContainsVertex(entity))
            {
                // The ChildComponentMap indexer throws KeyNotFoundException if a child vertex has
                // no component entry.
                result |= RemoveEntity(ChildComponentMap[entity]);
            }
            if (Graph.ContainsVertex(entity))
            {
                result |= base.RemoveEntity(entity);
            }

            return result;
        }

        public override bool Contains(MyEntity entity)
        {
            // True when the entity is in either tier.
            return Graph.ContainsVertex(entity) ||
                ChildGraph.ContainsVertex(entity);
        }

        public override bool Contains(MyEntity left, MyEntity right)
        {
            return Graph.ContainsEdge(left, right) ||
                ChildGraph.ContainsEdge(left, right);
        }

        public TParentComponent GetComponentFromParent(MyEntity parent)
        {
            TParentComponent result;
            // Returns null instead of throwing when the entity isn't a parent here.
            return ComponentMap.TryGetValue(parent, out result) ? result : null;
        }

        public TChildComponent GetComponentFromChild(MyEntity child)
        {
            TChildComponent result;
            return ChildComponentMap.TryGetValue(child, out result) ? result : null;
        }

        /// <summary>
        /// An entity that is not a parent vertex but carries a child component gets its child-graph
        /// neighbors. An entity present in both tiers gets its parent neighbors.
        /// </summary>
        public override HashSetReader<MyEntity> GetNeighbors(MyEntity entity)
        {
            TChildComponent cmp;
            // Child component neighboors.
            if (!base.Contains(entity) && entity.Components.TryGet<TChildComponent>(out cmp))
            {
                return ChildGraph.GetAdjacentVertices(cmp.Entity);
            }
            // Else, return parent neighboors.
            return base.GetNeighbors(entity);
        }

        /// <summary>
        /// Never returns null: a child not in the graph yields an empty collection, and neighbors
        /// are resolved to components through ChildComponentMap.
        /// </summary>
        public EntityNeighborCollection<TChildComponent> GetNeighbors(TChildComponent child)
        {
            HashSetReader<MyEntity> adjacentVertices = default(HashSetReader<MyEntity>);
            if (ChildGraph.TryGetAdjacentVertices(child.Entity, ref adjacentVertices))
            {
                return new EntityNeighborCollection<TChildComponent>(adjacentVertices, ChildComponentMap);  
            }
            return new EntityNeighborCollection<TChildComponent>(new HashSetReader<MyEntity>(), ChildComponentMap);
        }

        ICollection<TChildComponent> IMyGroup<TChildComponent>.GetNeighbors(TChildComponent entity)
        {
            return GetNeighbors(entity);
        }

        /// <summary>
        /// An unknown parent edge yields an empty reader rather than null.
        /// </summary>
        public HashSetReader<Edge> GetChildEdges(Edge edge)
        {
            HashSet<Edge> set;
            if (ParentToChildConnections.TryGet(edge, out set))
                return set;

            return new HashSetReader<Edge>();
        }

        public override IEnumerable<MyEntity> Entities
        {
            // Parent vertices come first, then child vertices; an entity that is in both tiers is
            // listed twice.
            get { return base.Entities.Concat(ChildGraph.Vertices); }
        }

        public ICollection<TParentComponent> ParentEntities
        {
            get { return Components; }
        }

        public override IEnumerable<Edge> Edges
        {
            // Child edges are converted to Edge so both tiers yield one type, parent edges first.
            get { return base.Edges.Concat(ChildGraph.Edges.Select(x => new Edge(x.Left, x.Right))); }
        }

        public override IEnumerable<MyTuple<MyEntity, MyEntity>> EdgeEntities
        {
            get { return base.EdgeEntities.Concat(ChildGraph.Edges.Select(x => MyTuple.Create(x.Left, x.Right))); }
        }

        public override MyObjectBuilder_Group Serialize()
        {
            // The cast requires base.Serialize to build a MyObjectBuilder_TieredGroup, otherwise
            // it throws InvalidCastException.
            var ob = (MyObjectBuilder_TieredGroup)base.Serialize();

            ob.ChildEntities = new List<ulong>(ChildComponentMap.Count);
            ob.ChildComponents = new List<SerializableDefinitionId>(ChildComponentMap.Count);
            // ChildEntities and ChildComponents are parallel lists, index i of both describing one
            // child. A vertex with no component entry is skipped in both, so they stay aligned.
            foreach (var entity in ChildGraph.Vertices)
            {
                TChildComponent entityComponent;
                if (ChildComponentMap.TryGetValue(entity, out entityComponent))
                {
                    ob.ChildEntities.Add(entity.Id.Value);
                    ob.ChildComponents.Add(entityComponent.DefinitionId);
                }
            }

            // ChildEdges and ChildParentEdges are parallel: each child edge is paired with the
            // edge between its endpoints' parents, which becomes its index key on load.
            ob.ChildEdges = new List<SerializableEdge>(ChildGraph.EdgeCount);
            ob.ChildParentEdges = new List<SerializableEdge>(ChildGraph.EdgeCount);
            foreach (var edge in ChildGraph.Edges)
            {
                ob.ChildEdges.Add(new Edge(edge.Left, edge.Right));
                // GetParent goes through Parents and ComponentMap, so a child without entries
                // throws during serialization.
                ob.ChildParentEdges.Add(new Edge(GetParent(edge.Left), GetParent(edge.Right)));
            }

            return ob;
        }

        public override void Deserialize(MyObjectBuilder_Group groupData)
        {
            // The base data loads first so parent entities and ComponentMap exist. Children load
            // before edges because edges need both endpoints in ChildComponentMap.
            base.Deserialize(groupData);
            var ob = (MyObjectBuilder_TieredGroup)groupData;

            DeserializeChildEntities(ob);
            DeserializeChildEdges(ob);
        }

        protected virtual void DeserializeChildEntities(MyObjectBuilder_TieredGroup ob)
        {
            // A missing entity or component is logged and skipped, and any edge touching that
            // child is later dropped by the edge loader.
            for (int i = 0; i < ob.ChildEntities.Count; i++)
            {
                ulong entityId = ob.ChildEntities[i];
                var defId = ob.ChildComponents[i];
                MyEntity entity;
                if (!Scene.TryGetEntity(entityId, out entity))
                {
                    this.GetLogger().Error($"Could not find entity {entityId:X}, referenced by {GetType()} {Id}");
                    continue;
                }
                MyEntityComponent component;
                if (!entity.Components.TryGet(defId, out component))
                {
                    this.GetLogger().Error($"Could not find component {defId} in entity {entityId}, referenced by {GetType()} {Id}");
                    continue;
                }
                // Throws InvalidCastException if the component found under that definition id is
                // not a TChildComponent.
                var child = (TChildComponent)component;
                ChildGraph.AddVertex(entity);
                ChildComponentMap[entity] = child;
                // The parent is recomputed from the live hierarchy rather than read from the data;
                // FindParent throws if no ancestor has a parent component.
                Parents[child.Entity] = FindParent(entity).Entity;
                OnEntityAdded(child);
            }
        }

        protected virtual void DeserializeChildEdges(MyObjectBuilder_TieredGroup ob)
        {
            for (int i = 0; i < ob.ChildEdges.Count; i++)
            {
                var edge = ob.ChildEdges[i];
                MyEntity leftChild, rightChild;
                // Edges whose endpoints were not restored as children are skipped without logging.
                if (!Scene.TryGetEntity(edge.Left, out leftChild) || !ChildComponentMap.ContainsKey(leftChild) ||
                    !Scene.TryGetEntity(edge.Right, out rightChild) || !ChildComponentMap.ContainsKey(rightChild))
                    continue;
                var parentEdge = ob.ChildParentEdges[i];
                var leftParent = GetEntity(parentEdge.Left);
                var rightParent = GetEntity(parentEdge.Right);
                // Both parents must resolve, and they must be the same entity (a self edge) or
                // already linked in the parent graph; otherwise the edge is skipped.
                if (leftParent == null || rightParent == null || 
                    (leftParent != rightParent && !Contains(leftParent, rightParent)))
                    continue;

                // Indexed under the stored parent edge, matching the pairing written by Serialize.
                ParentToChildConnections.GetOrAdd(parentEdge).Add(edge);
                ChildGraph.AddEdge(leftChild, rightChild);
                OnLinkAdded(ChildComponentMap[leftChild], ChildComponentMap[rightChild]);
            }
        }

        /// <summary>
        /// Only the authority tracks hierarchy changes, so only it subscribes; OnEntityRemoved
        /// mirrors this.
        /// </summary>
        protected virtual void OnEntityAdded(TChildComponent entity)
        {
            if (IsAuthority)
            {
                entity.Entity.Hierarchy.ParentChanged += ChildOnParentChange;
            }
        }

        protected virtual void OnEntityRemoved(TChildComponent entity)
        {
            if (IsAuthority)
            {
                entity.Entity.Hierarchy.ParentChanged -= ChildOnParentChange;
            }
        }

        /// <summary>
        /// Hook for subclasses, empty here; called after a child edge is added or restored.
        /// </summary>
        protected virtual void OnLinkAdded(TChildComponent left, TChildComponent right)
        {
              
        }

        /// <summary>
        /// Hook for subclasses, empty here; called after a child edge leaves the graph and before
        /// the index is updated.
        /// </summary>
        protected virtual void OnLinkRemoved(TChildComponent left, TChildComponent right)
        {

        }

        IEnumerable<TChildComponent> IMyGroup<TChildComponent>.Entities { get { return ChildEntities; } }

        public ICollection<TChildComponent> ChildEntities { get { return ChildComponentMap.Values; } }
        
        public bool AddEntity(TChildComponent entity)
        {
            // AddVertex returns false for a child already present, so existing map entries are
            // never overwritten.
            if (ChildGraph.AddVertex(entity.Entity))
            {
                // FindParent walks up from the child's entity and throws InvalidOperationException
                // when no ancestor carries a parent component.
                Parents[entity.Entity] = FindParent(entity).Entity;
                ChildComponentMap[entity.Entity] = entity;
                OnEntityAdded(entity);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters. Neighbors are read while the vertex still has edges, the vertex and its
        /// map entries are removed next, and manager calls run last so they see the child already
        /// gone.
        /// </summary>
        public bool RemoveEntity(TChildComponent entity)
        {
            if (ChildGraph.ContainsVertex(entity.Entity))
            {
                OnEntityRemoved(entity);

                List<MyTuple<TParentComponent, TParentComponent>> toUnlink = null;
                List<TChildComponent> toDisconnect = null;
                // The lists are created only when needed and stay null when nothing must be
                // disconnected or unlinked.
                UnlinkAll(entity, ref toUnlink, ref toDisconnect);
                ChildGraph.RemoveVertex(entity.Entity);
                Parents.Remove(entity.Entity);
                ChildComponentMap.Remove(entity.Entity);
                if (toDisconnect != null)
                {
                    for (int i = 0; i < toDisconnect.Count; i++)
                    {
                        Manager.Disconnect(toDisconnect[i]);
                    }
                }
                if (toUnlink != null)
                {
                    for (int i = 0; i < toUnlink.Count; i++)
                    {
                        Manager.Unlink(this, toUnlink[i].Item1, toUnlink[i].Item2);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// For each neighbor, fires OnLinkRemoved and removes the child edge from the set under the
        /// two parents' edge. A parent pair is queued for unlinking when its set becomes empty. A
        /// neighbor whose only link is to this child is queued for disconnecting, because it will
        /// be left with no links.
        /// </summary>
        private void UnlinkAll(TChildComponent entity, ref List<MyTuple<TParentComponent, TParentComponent>> toUnlink,
            ref List<TChildComponent> toDisconnect)
        {
            var parent = GetParent(entity);
            foreach (var adjacent in ChildGraph.GetAdjacentVertices(entity.Entity))
            {
                TChildComponent adjacentChild;
                if (!ChildComponentMap.TryGetValue(adjacent, out adjacentChild))
                {
                    this.GetLogger().Error($"Missing component for entity {adjacent} which should be in the group and have a connection to {entity}.");
                    continue;
                }
                OnLinkRemoved(entity, adjacentChild);

                var otherParent = GetParent(adjacentChild);
                var parentEdge = new Edge(parent, otherParent);
                HashSet<Edge> childEdges;
                if (ParentToChildConnections.TryGet(parentEdge, out childEdges))
                {
                    childEdges.Remove(new Edge(entity, adjacentChild));
                    // The emptied set stays in the index here; only the parent pair is queued.
                    if (childEdges.Count == 0)
                    {
                        toUnlink = toUnlink ?? new List<MyTuple<TParentComponent, TParentComponent>>();
                        toUnlink.Add(MyTuple.Create(parent, otherParent)); // Tuple used as a pair.
                    }
                }
                // The edge to the removed child still exists, so a count of 1 means this was the
                // neighbor's only link. Example: with links A-B and A-C where C also links D,
                // removing A queues B but not C (C has a count of 2).
                if (ChildGraph.GetAdjacentVertices(adjacent).Count == 1)
                {
                    toDisconnect = toDisconnect ?? new List<TChildComponent>();
                    toDisconnect.Add(adjacentChild);
                }
            }
        }

        public bool AddLink(TChildComponent left, TChildComponent right)
        {
            // AddEdge returns false for an existing link, so nothing is indexed twice.
            if (ChildGraph.AddEdge(left.Entity, right.Entity))
            {
                // Both children must already be in Parents, or the lookup throws. Example: c1
                // under P and c2 under Q go into the set for Edge(P,Q); two children both under P
                // go under Edge(P,P), which CanBeSingle checks.
                var comparedEdge = GetParentEdge(left, right);

                ParentToChildConnections.GetOrAdd(comparedEdge).Add(new Edge(left, right));
                OnLinkAdded(left, right);
                return true;
            }

            return false;
        }

        /// <summary>
        /// After removing the edge, any endpoint left with no links is disconnected. Then the edge
        /// leaves the index, and the parents are unlinked when it was the last child link between
        /// them. Returns false when no index entry exists, even though the graph edge was already
        /// removed.
        /// </summary>
        public bool RemoveLink(TChildComponent left, TChildComponent right)
        {
            if (ChildGraph.RemoveEdge(left.Entity, right.Entity))
            {
                OnLinkRemoved(left, right);

                var leftParent = GetParent(left);
                var rightParent = GetParent(right);
                var comparedEdge = new Edge(leftParent, rightParent);

                if(ChildGraph.GetAdjacentVertices(left.Entity).Count == 0)
                    Manager.Disconnect(left);
                if (ChildGraph.GetAdjacentVertices(right.Entity).Count == 0)
                    Manager.Disconnect(right);

                HashSet<Edge> collection;
                if (!ParentToChildConnections.TryGet(comparedEdge, out collection))
                    return false;

                var connectionEdge = new Edge(left, right);

                bool removed = ParentToChildConnections.Remove(comparedEdge, connectionEdge);
                // collection is the live set held in the index, so its count already reflects the
                // removal.
                if (removed && collection.Count == 0)
                {
                    Manager.Unlink(this, leftParent, rightParent);
                }
                return true;
            }

            return false;
        }

        public bool Contains(TChildComponent entity)
        {
            return ChildGraph.ContainsVertex(entity.Entity);
        }

        public bool Contains(TChildComponent left, TChildComponent right)
        {
            return ChildGraph.ContainsEdge(left.Entity, right.Entity);
        }

        public EntityId GetEntityId(TChildComponent entity)
        {
            return (EntityId)entity.Entity.EntityId;
        }

        public MyEntity GetEntity(TChildComponent entity)
        {
            return entity.Entity;
        }

        IMyEventProxy IMyGroup<TChildComponent>.GetSyncDependency(TChildComponent entity)
        {
            // Sync depends on the nearest entity up the hierarchy that carries a parent component.
            var parent = FindParent(entity.Entity);
            return parent?.Entity;
        }

        /// <summary>
        /// Returns null when the id is not in the scene or that entity is not a child of this
        /// group.
        /// </summary>
        public TChildComponent GetChildEntity(EntityId entityId)
        {
            MyEntity entity;
            TChildComponent component;
            return Scene.TryGetEntity(entityId, out entity) &&
                ChildComponentMap.TryGetValue(entity, out component) ? component : null;
        }

        TChildComponent IMyGroup<TChildComponent>.GetEntity(EntityId entityId)
        {
            return GetChildEntity(entityId);
        }

        /// <summary>
        /// Builds the index key from the Parents entries of both children, the first child's parent
        /// first.
        /// </summary>
        private Edge GetParentEdge(TChildComponent left, TChildComponent right)
        {
            MyEntity rightParent = GetParentEntity(left);
            MyEntity leftParent = GetParentEntity(right);

            var comparedEdge = new Edge(rightParent, leftParent);
            return comparedEdge;
        }

        protected MyEntity GetParentEntity(TChildComponent child)
        {
            // Throws KeyNotFoundException for an entity that is not a child of this group.
            return Parents[child.Entity];
        }

        protected MyEntity GetParentEntity(MyEntity child)
        {
            return Parents[child];
        }

        protected TParentComponent GetParent(MyEntity child)
        {
            // Two lookups, child to parent entity and then parent entity to component; either one
            // throws if its entry is missing.
            return ComponentMap[Parents[child]];
        }

        public TParentComponent GetParent(TChildComponent child)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            return ComponentMap[Parents[child.Entity]];
        }

        /// <summary>
        /// The search starts at the entity itself, so an entity carrying both components is its own
        /// parent. Example: a child two levels under a parent-component entity is resolved after
        /// two steps up.
        /// </summary>
        public static TParentComponent FindParent(MyEntity childEntity)
        {
            for (var current = childEntity; current != null; current = current.Parent)
            {
                TParentComponent correct;
                if (current.Components.TryGet(out correct))
                    return correct;
            }
            throw new InvalidOperationException($"Cannot connect component {childEntity}, not entity in it's hierarchy contains as {typeof(TParentComponent).PrettyFormat()}");
        }

        public static TParentComponent FindParent(TChildComponent child)
        {
            return FindParent(child.Entity);
        }

        /// <summary>
        /// Notify the hierarchy parent changed on the child.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="oldParent"></param>
        /// <param name="newParent"></param>
        private void ChildOnParentChange(
            MyHierarchyComponent target,
            MyHierarchyComponent oldParent,
            MyHierarchyComponent newParent)
        {
            // Runs only on the authority. The indexer throws if the changed entity is no longer in
            // ChildComponentMap.
            MyEntity childEntity = target.Entity;
            TChildComponent controller = ChildComponentMap[childEntity];
            TParentComponent parent = GetParent(controller);

            // Check the change comes from the parent node operation.
            if (parent.Entity == childEntity)
            {
                return;
            }

            // If that entity left the group for good, no new legit connection can happen for this node.
            if (newParent == null)
            {
                Manager.Disconnect(controller);
                return;
            }

            // We have to check the parent controller change, so the connection can be rebuilt.
            TParentComponent newEntityParent = (TParentComponent)FindParent(newParent.Entity);
            // When the nearest parent component is unchanged, the links keep their index keys.
            if (parent == newEntityParent)
                return;
            
            var adjacent = ChildGraph.GetAdjacentVertices(childEntity);
            // Copied to an array because RedoConnection unlinks and relinks, changing this
            // adjacency set during the loop.
            foreach (var adj in adjacent.ToArray())
                RedoConnection(controller, ChildComponentMap[adj]);
        }

        /// <summary>
        /// Rebuilds the link through the manager's unlink and link calls instead of editing this
        /// group's state directly.
        /// </summary>
        protected virtual void RedoConnection(TChildComponent left, TChildComponent right)
        {
            var mgr = Manager;
            mgr.Unlink(left, right);
            mgr.Link(left, right);
        }

        protected IMyTieredManager<TParentComponent, TChildComponent> Manager
        {
            // Resolved from the scene on each access, keyed on the runtime type of this group.
            get { return (IMyTieredManager<TParentComponent, TChildComponent>)Scene.GetGroupManager(GetType()); }
        }

        #region Consistency

        /// <summary>
        /// Checks the group invariants. Every child vertex must be mapped to this group by the
        /// scene, have a component entry pointing back to it, and have a parent that is a
        /// parent-graph vertex. Both child maps must hold no keys outside the child graph. Each
        /// index key must name parents in the group and be a parent-graph edge unless it is a self
        /// edge. Each indexed child edge must be in the child graph. Every failure is recorded and
        /// checking continues; the result is false if any check failed.
        /// </summary>
        protected internal override bool CheckConsistency()
        {
            bool consistent = base.CheckConsistency();

            foreach (var child in ChildGraph.Vertices)
            {
                if (Scene.GetGroup(GetType(), child) != this)
                {
                    this.GetLogger().Error($"Entity {child} contained is not mapped to it on the scene.");
                    consistent = false;
                }
                TChildComponent cmp;
                if (!ChildComponentMap.TryGetValue(child, out cmp) ||
                    cmp.Entity != child)
                {
                    this.GetLogger().Error($"Group {this}: Entity {child} is not in component map or the value on the map does not map to the entity.");
                    consistent = false;
                }
                MyEntity parentEntity;
                if (!Parents.TryGetValue(child, out parentEntity) ||
                    !Graph.Vertices.Contains(parentEntity))
                {
                    this.GetLogger().Error($"Group {this}: Child entity {child} does not have a parent, or parent is not on the graph.");
                    consistent = false;
                }
            }

            foreach (var childParentPair in Parents.Keys)
            {
                if (!ChildGraph.ContainsVertex(childParentPair))
                {
                    this.GetLogger().Error($"Group {this}: Entity {childParentPair} in child->parent map is not in the child graph.");
                    consistent = false;
                }
            }

            foreach (var child in ChildComponentMap.Keys)
            {
                if (!ChildGraph.ContainsVertex(child))
                {
                    this.GetLogger().Error($"Group {this}: Child entity {child} in component map is not in the child graph.");
                    consistent = false;
                }
            }

            foreach (var childParentPair in ParentToChildConnections)
            {
                var left = ParentGroup.GetEntity(childParentPair.Key.Left);
                var right = ParentGroup.GetEntity(childParentPair.Key.Right);
                // An unresolved parent pair makes the result false without writing a log entry.
                if(left == null || !Contains(left) || right == null || !Contains(right))
                {
                    consistent = false;
                }
                else if(left.Entity != right.Entity || !Graph.Vertices.Contains(right.Entity))
                {
                    if (!Graph.ContainsEdge(left.Entity, right.Entity))
                    {
                        this.GetLogger().Error($"Group {this}: Indexed parent edge {childParentPair.Key} is not in the parent graph.");
                        consistent = false;
                    }
                }
                foreach (var childEdge in childParentPair.Value)
                {
                    var childLeft = ChildGroup.GetEntity(childEdge.Left);
                    var childRight = ChildGroup.GetEntity(childEdge.Right);
                    if (childLeft == null || !Contains(childLeft) || childRight == null || !Contains(childRight))
                    {
                        this.GetLogger().Error($"Group {this}: Indexed child edge {childEdge} references one or more entities that are not in the graph.");
                        consistent = false;
                    }
                    else if (!ChildGraph.ContainsEdge(childLeft.Entity, childRight.Entity))
                    {
                        this.GetLogger().Error($"Group {this}: Indexed child edge {childEdge} is not in the child graph.");
                        consistent = false;
                    }
                }
            }

            return consistent;
        }

        #endregion
    }
}
