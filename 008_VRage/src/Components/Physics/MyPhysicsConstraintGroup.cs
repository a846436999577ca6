/*
 * Keeps one physics constraint per child edge (a pair of attachment components) in a tiered group
 * whose parent vertices are physics components. While the group is active, each constraint is
 * activated against the rigid bodies of its two parents, but only when both are in the scene and
 * in the physics world. Subscriptions to each entity's physics-change, activation and deactivation
 * events re-create or drop those constraints as bodies come and go. Constraints that need per-tick
 * work sit in a queue, and a fixed update is registered only while that queue is non-empty. Merge
 * and split move constraints, queued updates and event subscriptions between group instances, and
 * serialization stores one constraint per child edge by index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Havok;
using VRage.Collections;
using VRage.Components.Session;
using VRage.Engine;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Replication;
using VRage.Scene;
using VRage.Serialization;
using VRage.Utils;

namespace VRage.Components.Physics
{
    /// <summary>
    /// Represents a group of entities where edges correspond to constraints between two objects.
    /// </summary>
    [MyGroup(typeof(MyObjectBuilder_PhysicsConstraintGroup), true,
        Flags = GroupFlags.Persisted | GroupFlags.AlwaysConnected | GroupFlags.Synchronized)]
    [Replicable(typeof(MyPhysicsConstraintGroupReplicable))]
    public sealed class MyPhysicsConstraintGroup : MyTieredComponentGroup<MyPhysicsComponentBase, MyConstraintAttachmentComponent>, IMyGroup<MyConstraintAttachmentComponent, MyConstraint>
    {
        /// <summary>
        /// Maps each child edge to its constraint, using Edge.Comparer. Every entry added through
        /// AddLink, SetLinkData or deserialization has had Init called with that edge's two
        /// attachments.
        /// </summary>
        private readonly Dictionary<Edge, MyConstraint> m_constraints = new Dictionary<Edge, MyConstraint>(Edge.Comparer);
        public DictionaryReader<Edge, MyConstraint> Constraints => m_constraints;
        /// <summary>
        /// Lazily created queue of activated constraints whose NeedsUpdate was true. AddUpdate
        /// registers the fixed update when the queue goes from empty to one entry, and RemoveUpdate
        /// unregisters it when the queue becomes empty again.
        /// </summary>
        private List<MyConstraint> m_toUpdate;

        protected override void OnMerge(MyGroup mergeFrom)
        {
            base.OnMerge(mergeFrom);
            var other = (MyPhysicsConstraintGroup)mergeFrom;
            // Moves the merged-away group's constraint entries into this group's map.
            MyGroupHelpers.Merge(other, m_constraints, other.m_constraints);
            // Pending updates are queued one by one so this group registers its own fixed update.
            if (other.m_toUpdate != null)
            {
                // Each queued constraint goes through AddUpdate, so this group registers its own
                // fixed update on the first one and duplicates are skipped.
                foreach (var constraint in other.m_toUpdate)
                    AddUpdate(constraint);
            }

            // The event handlers are bound to a specific group instance. Each moved entity's
            // subscriptions are therefore swapped from the old group to this one; otherwise
            // physics and activation events would still reach the group that no longer owns the
            // entity.
            foreach (MyEntity entity in other.Graph.Vertices)
            {
                if (entity.Physics != null)
                {
                    entity.Physics.OnPhysicsChanged -= other.HandlePhysicsChange;
                    entity.Physics.OnPhysicsChanged += HandlePhysicsChange;
                }
                entity.Activated -= other.HandleParentActivate;
                entity.Activated += HandleParentActivate;
                entity.Deactivated -= other.HandleParentDeactivated;
                entity.Deactivated += HandleParentDeactivated;
            }
        }
        
        protected override void OnSplit(MyGroup split)
        {
            base.OnSplit(split);

            var splitGroup = (MyPhysicsConstraintGroup) split;
            // After this call, splitGroup.m_constraints holds exactly the constraints that moved
            // to the new group.
            MyGroupHelpers.Split(this, m_constraints, splitGroup.m_constraints);
            if (m_toUpdate != null)
            {
                // Each moved constraint that was queued here is taken out of this queue, which can
                // unregister this group's fixed update, and is queued on the split group, which
                // registers that group's fixed update if needed.
                foreach (var constraint in splitGroup.m_constraints.Values)
                {
                    if (m_toUpdate.Contains(constraint))
                    {
                        RemoveUpdate(constraint);
                        splitGroup.AddUpdate(constraint);
                    }
                }
            }
            // Entities that now belong to the split group have their event handlers rebound from
            // this instance to the split group's instance.
            foreach (MyEntity entity in splitGroup.Graph.Vertices)
            {
                if (entity.Physics != null)
                {
                    entity.Physics.OnPhysicsChanged -= HandlePhysicsChange;
                    entity.Physics.OnPhysicsChanged += splitGroup.HandlePhysicsChange;
                }
                entity.Activated -= HandleParentActivate;
                entity.Activated += splitGroup.HandleParentActivate;
                entity.Deactivated -= HandleParentDeactivated;
                entity.Deactivated += splitGroup.HandleParentDeactivated;
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            foreach (var pair in m_constraints)
            {
                // Child edge endpoints are attachment ids. GetChildEntity followed by GetParent
                // resolves each one to the physics component that owns it, and Activate then skips
                // pairs whose bodies are not both in the world.
                var leftPhys = GetParent(GetChildEntity(pair.Key.Left));
                var rightPhys = GetParent(GetChildEntity(pair.Key.Right));
                var constraint = pair.Value;
                Activate(constraint, leftPhys, rightPhys);
            }
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            foreach (var constraint in m_constraints.Values)
            {
                constraint.Deactivate();
            }
            // The whole queue is dropped at once, so the fixed update is removed directly here
            // rather than through RemoveUpdate, which only unregisters when a single removal
            // empties the list.
            if (m_toUpdate != null && m_toUpdate.Count > 0)
            {
                m_toUpdate.Clear();
                Scene.Scheduler.RemoveFixedUpdate(Update);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes this instance from every vertex entity so a destroyed group no longer
            // receives their events.
            foreach (MyEntity entity in Graph.Vertices)
            {
                if (entity.Physics != null)
                {
                    entity.Physics.OnPhysicsChanged -= HandlePhysicsChange;
                }

                entity.Activated -= HandleParentActivate;
                entity.Deactivated -= HandleParentDeactivated;
            }
        }

        protected override void OnEntityAdded(MyPhysicsComponentBase phys)
        {
            base.OnEntityAdded(phys);
            // An entity without a physics component gets no physics-change subscription, but it is
            // still tracked for activation and deactivation.
            if (phys.Entity.Physics != null)
            {
                phys.Entity.Physics.OnPhysicsChanged += HandlePhysicsChange;
            }
            phys.Entity.Activated += HandleParentActivate;
            phys.Entity.Deactivated += HandleParentDeactivated;
        }

        protected override void OnEntityRemoved(MyPhysicsComponentBase phys)
        {
            base.OnEntityRemoved(phys);
            if (phys.Entity.Physics != null)
            {
                phys.Entity.Physics.OnPhysicsChanged -= HandlePhysicsChange;
            }
            phys.Entity.Activated -= HandleParentActivate;
            phys.Entity.Deactivated -= HandleParentDeactivated;
        }

        protected override void OnLinkRemoved(MyConstraintAttachmentComponent left, MyConstraintAttachmentComponent right)
        {
            base.OnLinkRemoved(left, right);
            var edge = new Edge(left, right);
            // Only an active group has constraints live in the physics world, so deactivation and
            // dequeuing happen only then. The map entry is removed in both cases.
            if (Active && m_constraints.TryGetValue(edge, out var constraint))
            {
                constraint.Deactivate();
                RemoveUpdate(constraint);
            }
            m_constraints.Remove(edge);
        }

        private void HandlePhysicsChange(MyPhysicsComponentBase physicsComponent)
        {
            // Runs only on the authority instance; the early return keeps clients from re-creating
            // constraints on their own.
            if (!IsAuthority)
            {
                // This only applies to authority instances.
                // If constraints are implemented on clients, and replicated in their simulation, then this would be wrongly executed on clients.
                return;
            }
            var entity = physicsComponent.Entity;
            // Entities that are not in this group's component map are ignored.
            if (!ComponentMap.TryGetValue(entity, out var prevComponent))
                return;
            var component = entity.Physics;
            if (component == null)
            {
                // A removed physics component disconnects the entity from the group instead of
                // updating the map.
                Manager.Disconnect(entity); // Physics removed.
                return;
            }
            if (component != prevComponent)
            {
                // Storing the new component keeps later ComponentMap lookups, such as the neighbor
                // lookup below and HandleParentActivate, pointing at the live body.
                ComponentMap[entity] = component; // Physics component changed.
            }
            if (Active)
            {
                // For every neighbor, each constraint on a child edge between the two parents is
                // torn down and activated again against the new component, so no constraint keeps
                // a reference to the replaced rigid body.
                foreach (var neighbor in Graph.GetAdjacentVertices(entity))
                {
                    if (ParentToChildConnections.TryGet(new Edge(entity, neighbor), out var constraintEdges))
                    {
                        foreach (var constraintEdge in constraintEdges)
                        {
                            if (m_constraints.TryGetValue(constraintEdge, out var constraint))
                            {
                                constraint.Deactivate();
                                RemoveUpdate(constraint);
                                Activate(constraint, component, ComponentMap[neighbor]);
                            }
                        }
                    }
                }
            }
        }

        private void HandleParentDeactivated(MyEntity obj)
        {
            foreach (MyEntity neighbor in Graph.GetAdjacentVertices(obj))
            {
                // Constraints toward neighbors that are not in the scene are skipped. Constraints
                // that are found are deactivated but stay in the map, so HandleParentActivate can
                // bring them back.
                if (ParentToChildConnections.TryGet(new Edge(obj, neighbor), out var constraintEdges) && neighbor.InScene)
                {
                    foreach (var constraintEdge in constraintEdges)
                    {
                        if (m_constraints.TryGetValue(constraintEdge, out var constraint))
                        {
                            constraint.Deactivate();
                        }
                    }
                }
            }
        }

        private void HandleParentActivate(MyEntity obj)
        {
            // An inactive group keeps its constraints off, so a single entity's activation must
            // not turn them on.
            if (!Active)
                return;
            foreach (MyEntity neighbor in Graph.GetAdjacentVertices(obj))
            {
                if (neighbor.InScene && ParentToChildConnections.TryGet(new Edge(obj, neighbor), out var constraintEdges))
                {
                    // Arguments are given in (activated entity, neighbor) order; Activate swaps
                    // them when the constraint's Left attachment belongs to the neighbor.
                    var left = ComponentMap[obj];
                    var right = ComponentMap[neighbor];
                    foreach (var constraintEdge in constraintEdges)
                    {
                        if (m_constraints.TryGetValue(constraintEdge, out var constraint))
                        {
                            Activate(constraint, left, right);
                        }
                    }
                }
            }
        }

        protected override void RedoConnection(MyConstraintAttachmentComponent left, MyConstraintAttachmentComponent right)
        {
            var edge = new Edge(left, right);
            // When the edge has a constraint, the same constraint object is handed to the scene's
            // group manager in the Link call after Unlink, so the relinked edge keeps its data. An
            // edge without a constraint is only unlinked.
            if (this.m_constraints.TryGetValue(edge, out MyConstraint constraint))
            {
                // Relink the constraint
                var scene = Scene;
                Manager.Unlink(left, right);
                scene.Groups<MyPhysicsConstraintGroup>().Link(left, right, constraint);
                return;
            }
            Manager.Unlink(left, right);
        }

        /// <inheritdoc />
        public override MyObjectBuilder_Group Serialize()
        {
            MyObjectBuilder_PhysicsConstraintGroup ob = (MyObjectBuilder_PhysicsConstraintGroup) base.Serialize();
            // The Constraints list is index-aligned with ChildEdges: entry i belongs to
            // ChildEdges[i], and it is null when that edge has no constraint. For example, edges
            // [A-B, C-D] with only A-B constrained give [A-B's builder, null].
            ob.Constraints = new List<MyObjectBuilder_Constraint>(ob.ChildEdges.Count);
            for (int i = 0; i < ob.ChildEdges.Count; i++)
            {
                SerializableEdge edge = ob.ChildEdges[i];
                if (m_constraints.TryGetValue((Edge)edge, out var constraint))
                {
                    ob.Constraints.Add(constraint.Serialize());
                }
                else
                {
                    ob.Constraints.Add(null);
                }
            }

            return ob;
        }

        protected override void DeserializeChildEdges(MyObjectBuilder_TieredGroup builder)
        {
            base.DeserializeChildEdges(builder);

            var physObB = (MyObjectBuilder_PhysicsConstraintGroup) builder;
            // Reads back the index-aligned lists written by Serialize. An edge whose endpoints
            // cannot be resolved, or that is not linked in this group, is skipped and keeps its
            // link without a constraint.
            for (int i = 0; i < physObB.Constraints.Count; i++)
            {
                var edgeOb = physObB.ChildEdges[i];
                var linkOb = physObB.Constraints[i];
                var left = ((IMyGroup<MyConstraintAttachmentComponent>)this).GetEntity((EntityId)edgeOb.Left);
                var right = ((IMyGroup<MyConstraintAttachmentComponent>)this).GetEntity((EntityId)edgeOb.Right);
                if (left != null && right != null && Contains(left, right))
                {
                    if (linkOb == null)
                    {
                        // A null entry means the edge had no constraint when saved, and the link
                        // is dropped so every remaining child edge in the group carries a
                        // constraint.
                        Manager.Unlink(left, right);
                    }
                    else
                    {
                        // A builder the factory cannot turn into a constraint yields null, and
                        // that edge is unlinked as well.
                        var link = (MyConstraint)MyConstraint.Factory.CreateAndDeserialize(linkOb);
                        if (link == null)
                        {
                            Manager.Unlink(left, right);
                            continue;
                        }
                        link.Init(left, right);
                        // The constraint is stored but not activated here; OnActivate activates
                        // every stored constraint once the group becomes active.
                        m_constraints[(Edge)edgeOb] = link;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a link along with its associated data.
        /// </summary>
        public bool AddLink(MyConstraintAttachmentComponent left, MyConstraintAttachmentComponent right, MyConstraint constraint)
        {
            // A null constraint is rejected before the base link is added, so this overload never
            // creates an edge without a constraint.
            if (constraint == null)
            {
                throw new ArgumentNullException(nameof(constraint));
            }
            // When the base AddLink returns false, the constraint is neither stored nor
            // initialized, and the caller gets false.
            if (AddLink(left, right))
            {
                m_constraints.Add(new Edge(left, right), constraint);
                constraint.Init(left, right);
                if (Active)
                {
                    Activate(constraint, GetParent(left), GetParent(right));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Changes the constraint associated with the specified link.
        /// </summary>
        public void SetLinkData(MyConstraintAttachmentComponent left, MyConstraintAttachmentComponent right, MyConstraint link)
        {
            var edge = new Edge(left, right);
            // Does nothing when the edge has no constraint, so this call cannot create a link. The
            // previous constraint is deactivated and dequeued only when the group is active.
            if (m_constraints.TryGetValue(edge, out var previous))
            {
                m_constraints[edge] = link;
                link.Init(left, right);
                if (Active)
                {
                    previous.Deactivate();
                    RemoveUpdate(previous);
                    Activate(link, GetParent(left), GetParent(right));
                }
            }
        }

        /// <summary>
        /// Tries to get the constraint associated with the link between the two attachments.
        /// </summary>
        public bool TryGetLinkData(MyConstraintAttachmentComponent left, MyConstraintAttachmentComponent right, out MyConstraint link)
        {
            return m_constraints.TryGetValue(new Edge(left, right), out link);
        }

        /// <summary>
        /// Tries to get the constraint associated with the specified edge.
        /// </summary>
        public bool TryGetLinkData(Edge edge, out MyConstraint link)
        {
            return m_constraints.TryGetValue(edge, out link);
        }

        private void Activate(MyConstraint constraint, MyPhysicsComponentBase left, MyPhysicsComponentBase right)
        {
            // Both entities must be in the scene and both rigid bodies must exist and be in the
            // world; otherwise the constraint is left inactive without any error.
            if (left.Entity.InScene && left.RigidBody != null && left.RigidBody.InWorld && right.Entity.InScene &&
                right.RigidBody != null && right.RigidBody.InWorld)
            {
                // Callers pass parents in whichever order they hold them. If the constraint's Left
                // attachment belongs to the right-hand body, the pair is swapped, so
                // constraint.Activate always gets Left's body first.
                if (GetParent(constraint.Left) == right)
                {
                    Utils.MyUtils.Swap(ref left, ref right);
                }
                constraint.Activate(left, right);
                // Only constraints that report NeedsUpdate after activation are queued for the
                // per-tick Update.
                if (constraint.NeedsUpdate)
                {
                    AddUpdate(constraint);
                }
            }
        }

        private void AddUpdate(MyConstraint constraint)
        {
            // The Contains check keeps each constraint in the queue at most once, so it is updated
            // once per tick. The fixed update is registered on the first entry, with a priority
            // placed after MyPhysicsUpdateProxy.
            m_toUpdate = m_toUpdate ?? new List<MyConstraint>();
            if (!m_toUpdate.Contains(constraint))
            {
                m_toUpdate.Add(constraint);
                if (m_toUpdate.Count == 1)
                {
                    AddFixedUpdate(Update, MyUpdateScheduler.GetUpdatePriorityAfter(typeof(MyPhysicsUpdateProxy)));
                }
            }
        }
        private void RemoveUpdate(MyConstraint constraint)
        {
            // The fixed update is unregistered only when this removal actually takes an entry out
            // and leaves the list empty.
            if (m_toUpdate != null && m_toUpdate.Remove(constraint) && m_toUpdate.Count == 0)
            {
                RemoveFixedUpdate(Update);
            }
        }
        [FixedUpdate(false)]
        private void Update()
        {
            // Called only while the fixed update is registered, which happens only after AddUpdate
            // has created the list with at least one entry.
            for (int i = 0; i < m_toUpdate.Count; i++)
            {
                var constraint = m_toUpdate[i];
                constraint.Update();
            }
        }

        [SuppressMessage("ReSharper", "ForCanBeConvertedToForeach")]
        protected internal override bool CheckConsistency()
        {
            // Checks that every constraint key resolves to two attachments in the group and to an
            // edge on the child graph, and that every queued constraint is still in the map. Each
            // problem is logged, checking goes on, and the result is false if any check failed.
            var consistent = base.CheckConsistency();
            foreach (var constraintEdge in m_constraints.Keys)
            {
                var first = ChildGroup.GetEntity(constraintEdge.Left);
                var second = ChildGroup.GetEntity(constraintEdge.Right);
                if (first == null || !Contains(first) || second == null || !Contains(second))
                {
                    this.GetLogger().Error($"Constraint {constraintEdge} references one or more entities that are not on the graph.");
                    consistent = false;
                    continue;
                }
                if (!ChildGraph.ContainsEdge(first.Entity, second.Entity))
                {
                    this.GetLogger().Error($"Constraint {constraintEdge} is defined for an edge that is not contained on the child graph.");
                    consistent = false;
                }
            }
            if (m_toUpdate != null)
            {
                foreach (var constraint in m_toUpdate)
                {
                    if (!m_constraints.ContainsValue(constraint))
                    {
                        this.GetLogger().Error($"Constraint {constraint} is on the update queue but is not contained in the graph.");
                        consistent = false;
                    }
                }
            }
            return consistent;
        }
    }
}
