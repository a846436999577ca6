/*
 * Groups entity components into a graph keyed by their owning entities: the base MyGroup keeps the
 * entity graph, and each class here pairs it with a ComponentMap from entity to component so
 * callers and subclass hooks work with components instead of entities. Entity-level hooks from the
 * base are sealed so that removal from the map happens in one place, while typed hooks such as
 * OnEntityAdded(TComponent) are left for subclasses. Split and merge move map entries along with
 * the graph, and serialization writes one component definition id per vertex, which
 * DeserializeEntities reads back by index. The two-type-argument variants add a TLink value to
 * links: one leaves link storage to abstract members, the other builds on MyGroupMultiLink, whose
 * link operations take that value.
 */
using System.Collections.Generic;
using VRage.Collections;
using VRage.Components;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Serialization;
using VRageMath;

namespace VRage.Scene
{
    /// <summary>
    /// The component group is a group of entities each of is guaranteed to posses a specialized
    /// component. This component group removes the notion of entities themselves and only operates on the
    /// components embodying each of the entities.
    /// </summary>
    public abstract class MyComponentGroup<TComponent> : MyGroup, IMyGroup<TComponent>
        where TComponent : MyEntityComponent, IMyGroupNodeComponent<MyGroup>
    {
        /// <summary>
        /// Maps each vertex entity of Graph to its component; CheckConsistency expects exactly one
        /// entry per vertex, with the value's Entity pointing back at its key.
        /// </summary>
        protected Dictionary<MyEntity, TComponent> ComponentMap = new Dictionary<MyEntity, TComponent>();

        protected MyComponentGroup() { }

        #region virtualization

        /// <summary>
        /// Sealed no-op: map entries are added by AddEntity(TComponent) and DeserializeEntities,
        /// which have the component at hand, so subclasses cannot hook the untyped event.
        /// </summary>
        sealed protected override void OnEntityAdded(MyEntity entity) { }

        /// <summary>
        /// Sealed so the map entry is dropped whenever the base reports an entity leaving;
        /// Dictionary.Remove returns false without throwing when the entry is already gone.
        /// </summary>
        sealed protected override void OnEntityRemoved(MyEntity entity)
        {
            // Ho-ho, the component might have got already removed, if the componebt was removed first
            ComponentMap.Remove(entity);
        }

        sealed protected override void OnLinkAdded(MyEntity left, MyEntity right) { }

        sealed protected override void OnLinkRemoved(MyEntity left, MyEntity right) { }

        protected override void OnSplit(MyGroup split)
        {
            // The base split runs first, then MyGroupHelpers.Split moves this group's map entries
            // into the new group's map; the cast assumes the split-off group has this same generic
            // type.
            base.OnSplit(split);
            var groupSplit = (MyComponentGroup<TComponent>) split;
            MyGroupHelpers.Split(groupSplit, ComponentMap, groupSplit.ComponentMap);
        }

        /// <summary>
        /// Invoked after entity has been split off to a new group (which we are not a part of anymore)
        /// The entity is still part of the original group and this instance though
        /// </summary>
        protected override void OnEntitySplit(MyEntity entity)
        {
            TComponent component;
            // Raises the typed removal hook while the entity and its component are still in this
            // group, before the base processes the split.
            if (ComponentMap.TryGetValue(entity, out component))
            {
                OnEntityRemoved(component);
            }
            base.OnEntitySplit(entity);
        }

        protected override void OnMerge(MyGroup mergeFrom)
        {
            // The base merge runs first, then the other group's map entries are merged into this
            // one; the cast assumes both groups share this generic type.
            base.OnMerge(mergeFrom);
            var group = (MyComponentGroup<TComponent>)mergeFrom;
            MyGroupHelpers.Merge(group, ComponentMap, group.ComponentMap);
        }

        public override bool AddEntity(MyEntity entity)
        {
            // base.AddEntity calls MyGroup directly, and the sealed untyped hook adds nothing to
            // the map, so ComponentMap[entity] below throws KeyNotFoundException unless this
            // entity already has an entry.
            if (base.AddEntity(entity))
            {
                OnEntityAdded(ComponentMap[entity]);
                return true;
            }
            return false;
        }

        public override bool RemoveEntity(MyEntity entity)
        {
            // Typed hooks run before base.RemoveEntity so every ComponentMap lookup still finds
            // its entry: each neighbour gets one OnLinkRemoved call, then the entity gets
            // OnEntityRemoved. A non-vertex returns false with no hook.
            if (Graph.ContainsVertex(entity))
            {
                foreach (var neighbour in Graph.GetAdjacentVertices(entity))
                {
                    OnLinkRemoved(ComponentMap[entity], ComponentMap[neighbour]);
                }

                OnEntityRemoved(ComponentMap[entity]);
                return base.RemoveEntity(entity);
            }

            return false;
        }

        public override bool AddLink(MyEntity left, MyEntity right)
        {
            // The typed link hook fires only when the base actually added the link, and both
            // endpoints must already be in ComponentMap.
            if (base.AddLink(left, right))
            {
                OnLinkAdded(ComponentMap[left], ComponentMap[right]);
                return true;
            }

            return false;
        }

        public override bool RemoveLink(MyEntity left, MyEntity right)
        {
            if (base.RemoveLink(left, right))
            {
                OnLinkRemoved(ComponentMap[left], ComponentMap[right]);
                return true;
            }

            return false;
        }

        public override MyObjectBuilder_Group Serialize()
        {
            // The cast requires base.Serialize to produce a MyObjectBuilder_ComponentGroup.
            // Components gets one entry per vertex in Graph.Vertices order, a vertex without a map
            // entry getting a default SerializableDefinitionId; DeserializeEntities pairs
            // Components[i] with Entities[i].
            var objBuilder = (MyObjectBuilder_ComponentGroup) base.Serialize();
            objBuilder.Components = new List<SerializableDefinitionId>(objBuilder.Entities.Count);
            foreach (var entity in Graph.Vertices)
            {
                TComponent component;
                if (ComponentMap.TryGetValue(entity, out component))
                {
                    objBuilder.Components.Add(component.DefinitionId);
                }
                else
                {
                    objBuilder.Components.Add(new SerializableDefinitionId());
                }
            }

            return objBuilder;
        }

        protected override void DeserializeEntities(MyObjectBuilder_Group groupData)
        {
            var componentData = (MyObjectBuilder_ComponentGroup) groupData;
            // Rebuilds vertices and map entries from the parallel Entities and Components lists.
            // For example, index 2 combines Entities[2] and Components[2] into one
            // EntityComponentId resolved in Scene. An unresolved id is logged and skipped, so the
            // restored group can hold fewer vertices than were saved; links are not restored by
            // this method.
            for (var i = 0; i < componentData.Entities.Count; i++)
            {
                var entityId = componentData.Entities[i];
                var componentDataId = componentData.Components[i];

                var entityComponentId = new EntityComponentId(entityId, componentDataId);
                MyEntityComponent component;
                if (!entityComponentId.TryGetObject(Scene, out component))
                {
                    this.GetLogger().Error($"Could not find component {entityComponentId}, referenced by {GetType()} {Id}");
                    continue;
                }
                // The cast throws InvalidCastException if the resolved component is not a
                // TComponent. Vertex and map key both come from the component's own Entity.
                var gridComponent = (TComponent) component;
                Graph.AddVertex(gridComponent.Entity);
                ComponentMap[gridComponent.Entity] = gridComponent;
                OnEntityAdded(gridComponent);
            }
        }

        #endregion

        #region type virtualization

        /// <summary>
        /// Typed hooks for subclasses, all no-ops by default; they receive components looked up in
        /// ComponentMap or passed in by the caller.
        /// </summary>
        protected virtual void OnEntityAdded(TComponent component) {}

        protected virtual void OnEntityRemoved(TComponent component) { }

        protected virtual void OnLinkAdded(TComponent left, TComponent right) { }

        protected virtual void OnLinkRemoved(TComponent left, TComponent right) { }

        #endregion

        #region Modification

        /// <summary>
        /// base.AddEntity goes to MyGroup non-virtually, bypassing the MyEntity override above,
        /// which would index the not-yet-filled map. The entry is added only after the graph
        /// accepted the entity; Dictionary.Add throws if this entity already has an entry.
        /// </summary>
        public virtual bool AddEntity(TComponent entity)
        {
            if (base.AddEntity(entity.Entity))
            {
                ComponentMap.Add(entity.Entity, entity);
                OnEntityAdded(entity);
                return true;
            }
            return false;
        }

        public virtual bool RemoveEntity(TComponent entity)
        {
            // Here the typed hook runs after the base removal and no per-neighbour OnLinkRemoved
            // calls are made; the component is passed in, so the hook does not depend on the map.
            if (base.RemoveEntity(entity.Entity))
            {
                OnEntityRemoved(entity);
                return true;
            }
            return false;
        }

        public virtual bool AddLink(TComponent left, TComponent right)
        {
            // The hook fires only if the base added the link; a false return leaves hooks
            // untouched.
            if (base.AddLink(left.Entity, right.Entity))
            {
                OnLinkAdded(left, right);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove the link between two vertices
        /// </summary>
        /// <param name="left">The node the link comes from</param>
        /// <param name="right">The node the link leads to</param>
        public virtual bool RemoveLink(TComponent left, TComponent right)
        {
            if (base.RemoveLink(left.Entity, right.Entity))
            {
                OnLinkRemoved(left, right);
                return true;
            }
            return false;
        }

        #endregion

        #region Queries

        public bool Contains(TComponent entity)
        {
            return base.Contains(entity.Entity);
        }

        public bool Contains(TComponent left, TComponent right)
        {
            return base.Contains(left.Entity, right.Entity);
        }

        public EntityId GetEntityId(TComponent entity)
        {
            return entity.Entity.EntityId;
        }

        public MyEntity GetEntity(TComponent entity)
        {
            return entity.Entity;
        }

        /// <summary>
        /// The owning entity serves as the event proxy for syncing this component.
        /// </summary>
        IMyEventProxy IMyGroup<TComponent>.GetSyncDependency(TComponent entity)
        {
            return entity.Entity;
        }

        /// <summary>
        /// Returns null both when Scene does not know the id and when the entity exists but has no
        /// component in this group.
        /// </summary>
        public TComponent GetEntity(EntityId entityId)
        {
            MyEntity entity;
            TComponent component;
            if (Scene.TryGetEntity(entityId, out entity) && ComponentMap.TryGetValue(entity, out component))
            {
                return component;
            }
            return null;
        }

        /// <summary>
        /// Null when the entity is not a member of this group.
        /// </summary>
        public TComponent GetComponent(MyEntity entity) { 
            TComponent component;
            if (!ComponentMap.TryGetValue(entity, out component)) {
                return null;
            }
            return component;
        }

        public EntityNeighborCollection<TComponent> GetNeighbors(TComponent entity)
        {
            HashSetReader<MyEntity> neighbors;
            // Wraps the live adjacency set with ComponentMap so neighbours are read as components;
            // a component whose entity is not a vertex gets an empty collection instead of an
            // exception.
            if (Graph.TryGetAdjacentVertices(entity.Entity, out neighbors))
            {
                return new EntityNeighborCollection<TComponent>(neighbors, ComponentMap);
            }

            return new EntityNeighborCollection<TComponent>(new HashSetReader<MyEntity>(), ComponentMap);
        }

        ICollection<TComponent> IMyGroup<TComponent>.GetNeighbors(TComponent entity)
        {
            return GetNeighbors(entity);
        }

        IEnumerable<TComponent> IMyGroup<TComponent>.Entities
        {
            // Returns the map's live value collection, not a copy, so it reflects later additions
            // and removals.
            get { return ComponentMap.Values; }
        }

        public virtual ICollection<TComponent> Components
        {
            get { return ComponentMap.Values; }
        }
        #endregion

        protected internal override bool CheckConsistency()
        {
            // Checks both directions between Graph and ComponentMap, logging every mismatch rather
            // than stopping at the first, and returns false if the base check or any of these
            // checks fails.
            bool consistent = base.CheckConsistency();

            // Check all vertices are in map
            foreach (var vertex in Graph.Vertices)
            {
                TComponent component;
                if (!ComponentMap.TryGetValue(vertex, out component) || component.Entity != vertex)
                {
                    this.GetLogger().Error($"Group {this}: Entity {vertex} is not in component map or the value on the map does not point to the entity.");
                    consistent = false;
                }
            }

            // Check all entities in map are vertices
            foreach (var entity in ComponentMap.Keys)
            {
                if (!Graph.ContainsVertex(entity))
                {
                    this.GetLogger().Error($"Group {this}: Entity {entity} in component map is not in the graph.");
                    consistent = false;
                }
            }

            return consistent;
        }
    }

    /// <summary>
    /// A component group with directed of links with link data
    /// </summary>
    public abstract class MyComponentGroup<TComponent, TLink> : MyComponentGroup<TComponent>, IMyGroup<TComponent, TLink> where TComponent : MyEntityComponent,
        IMyGroupNodeComponent<MyGroup>
    {
        /// <summary>
        /// Link data storage is left to subclasses; AddLink below never calls SetLinkData, the
        /// value only reaches the three-argument OnLinkAdded.
        /// </summary>
        public abstract void SetLinkData(TComponent left, TComponent right, TLink link);

        public abstract bool TryGetLinkData(TComponent left, TComponent right, out TLink link);

        /// <summary>
        /// Sealed no-op, so the inherited MyEntity AddLink override, which dispatches here, raises
        /// nothing and the three-argument hook is the one subclasses see for added links.
        /// </summary>
        sealed protected override void OnLinkAdded(TComponent left, TComponent right) { }

        protected virtual void OnLinkAdded(TComponent left, TComponent right, TLink link) {}

        public sealed override bool AddLink(TComponent left, TComponent right)
        {
            // Forwards with default(TLink), e.g. null for a reference type or 0 for an int, so
            // every added link goes through the link-aware overload.
            return AddLink(left, right, default(TLink));
        }

        public virtual bool AddLink(TComponent left, TComponent right, TLink link)
        {
            // base.AddLink resolves to MyComponentGroup<TComponent>.AddLink(MyEntity, MyEntity),
            // which also requires both entities to be in ComponentMap before it calls the sealed
            // two-argument hook.
            if (base.AddLink(left.Entity, right.Entity))
            {
                OnLinkAdded(left, right, link);
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The same as component group with undirected links, except we allow links between same nodes with different arbitrary link data
    /// </summary>
    public abstract class MyComponentGroupMultiLink<TComponent, TLink> : MyGroupMultiLink<TLink>,
        IMyGroupMultiLink<TComponent, TLink>
        where TComponent : MyEntityComponent
    {
        /// <summary>
        /// Same role as the map in MyComponentGroup&lt;TComponent&gt;: entity to component for
        /// every vertex of the multi-link graph.
        /// </summary>
        protected Dictionary<MyEntity, TComponent> ComponentMap = new Dictionary<MyEntity, TComponent>();

        protected MyComponentGroupMultiLink() : base(null) { }

        #region Virtualizations

        sealed protected override void OnEntityAdded(MyEntity entity) { }

        /// <summary>
        /// Sealed so the map entry goes away whenever the base reports a removal;
        /// RemoveEntity(TComponent) below reaches it by passing the entity.
        /// </summary>
        sealed protected override void OnEntityRemoved(MyEntity entity)
        {
            // Ho-ho, the component might have got already removed, if the componebt was removed first
            ComponentMap.Remove(entity);
        }

        sealed protected override void OnLinkAdded(MyEntity left, MyEntity right, TLink link) { }

        sealed protected override void OnLinkRemoved(MyEntity left, MyEntity right) { }

        sealed protected override void OnLinkRemoved(MyEntity left, MyEntity right, TLink link) { }

        protected override void OnSplit(MyGroup split)
        {
            // As in MyComponentGroup<TComponent>, the base split runs first and then map entries
            // for the split-off entities move to the new group; the cast assumes the same generic
            // type.
            base.OnSplit(split);
            var groupSplit = (MyComponentGroupMultiLink<TComponent, TLink>) split;
            MyGroupHelpers.Split(groupSplit, ComponentMap, groupSplit.ComponentMap);
        }

        protected override void OnMerge(MyGroup mergeFrom)
        {
            // The base merge runs first, then the other group's map entries are merged into this
            // one.
            base.OnMerge(mergeFrom);
            var group = (MyComponentGroupMultiLink<TComponent, TLink>)mergeFrom;
            MyGroupHelpers.Merge(group, ComponentMap, group.ComponentMap);
        }

        #endregion

        /// <summary>
        /// Typed hooks for subclasses, all no-ops by default.
        /// </summary>
        protected virtual void OnEntityAdded(TComponent component) { }

        protected virtual void OnEntityRemoved(TComponent component) { }

        protected virtual void OnLinkAdded(TComponent left, TComponent right, TLink link) { }

        protected virtual void OnLinkRemoved(TComponent left, TComponent right) { }

        protected virtual void OnLinkRemoved(TComponent left, TComponent right, TLink link) { }

        #region Modification

        public bool AddEntity(TComponent entity)
        {
            // The map entry is added only once the graph accepted the entity; Dictionary.Add
            // throws if this entity already has one.
            if (base.AddEntity(entity.Entity))
            {
                ComponentMap.Add(entity.Entity, entity);
                OnEntityAdded(entity.Entity);
                return true;
            }
            return false;
        }

        public bool RemoveEntity(TComponent entity)
        {
            if (base.RemoveEntity(entity.Entity))
            {
                // Passing the entity selects the sealed MyEntity overload above, which removes the
                // map entry once the base removal succeeded.
                OnEntityRemoved(entity.Entity);
                return true;
            }
            return false;
        }

        public bool AddLink(TComponent left, TComponent right)
        {
            if (base.AddLink(left.Entity, right.Entity))
            {
                OnLinkAdded(left.Entity, right.Entity);
                return true;
            }
            return false;
        }

        public bool AddLink(TComponent left, TComponent right, TLink link)
        {
            // A false return from the base means nothing was added and no hook runs.
            if (base.AddLink(left.Entity, right.Entity, link))
            {
                OnLinkAdded(left.Entity, right.Entity, link);
                return true;
            }
            return false;
        }

        public bool RemoveLink(TComponent left, TComponent right, TLink link)
        {
            // Which link matches this value is decided by the base; on success the components and
            // value go to the typed hook.
            if (base.RemoveLink(left.Entity, right.Entity, link))
            {
                OnLinkRemoved(left, right, link);
                return true;
            }
            return false;
        }

        public bool RemoveLink(TComponent left, TComponent right)
        {
            if (base.RemoveLink(left.Entity, right.Entity))
            {
                OnLinkRemoved(left.Entity, right.Entity);
                return true;
            }
            return false;
        }

        #endregion

        public bool ContainsLink(TComponent left, TComponent right, TLink link)
        {
            return base.ContainsLink(left.Entity, right.Entity, link);
        }
        
        /// <summary>
        /// Delegates to the base for the TLink values held between the two entities.
        /// </summary>
        public IEnumerable<TLink> GetLinks(TComponent left, TComponent right)
        {
            return base.GetLinks(left.Entity, right.Entity);
        }

        #region Queries

        public bool Contains(TComponent entity)
        {
            return base.Contains(entity.Entity);
        }

        public bool Contains(TComponent left, TComponent right)
        {
            return base.Contains(left.Entity, right.Entity);
        }

        public EntityId GetEntityId(TComponent entity)
        {
            return entity.Entity.EntityId;
        }

        public MyEntity GetEntity(TComponent entity)
        {
            return entity.Entity;
        }

        public IMyEventProxy GetSyncDependency(TComponent entity)
        {
            return entity.Entity;
        }

        public TComponent GetEntity(EntityId entityId)
        {
            MyEntity entity;
            TComponent component;
            if (Scene.TryGetEntity(entityId, out entity) && ComponentMap.TryGetValue(entity, out component))
            {
                return component;
            }
            return null;
        }
        public EntityNeighborCollection<TComponent> GetNeighbors(TComponent entity)
        {
            HashSetReader<MyEntity> neighbors;
            // Same as the other GetNeighbors: live adjacency read as components, or an empty
            // collection when the entity is not a vertex.
            if(Graph.TryGetAdjacentVertices(entity.Entity, out neighbors)) {
                return new EntityNeighborCollection<TComponent>(neighbors, ComponentMap);
            }

            return new EntityNeighborCollection<TComponent>(new HashSetReader<MyEntity>(), ComponentMap);
        }

        ICollection<TComponent> IMyGroup<TComponent>.GetNeighbors(TComponent entity)
        {
            return GetNeighbors(entity);
        }

        /// <summary>
        /// Live value collection of ComponentMap, not a copy.
        /// </summary>
        public IEnumerable<TComponent> Entities { get { return ComponentMap.Values; } }
        #endregion
    }
}
