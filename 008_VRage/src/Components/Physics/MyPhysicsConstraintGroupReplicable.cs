/*
 * Attaches a network state group to the constraint group's replicable. The state group collects
 * the child state groups of its entities' physics replicables, uses the earliest sync schedule
 * among them, and writes a stream made of a count of constraints with changing state, each such
 * constraint's edge ids and state, and then each ready child group's network id and data, ended by
 * an invalid id. Read consumes the same layout in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Collections;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Network;
using VRage.Replication;
using VRage.Scene;
using VRage.Serialization;

namespace VRage.Components.Physics
{
    /// <summary>
    /// Sends replication data for a group of constraints and their child entities.
    /// </summary>
    public class MyPhysicsConstraintGroupReplicable : MyGroupReplicable<MyPhysicsConstraintGroup>
    {
        protected override void OnHook()
        {
            // The state group is created once the replicable is hooked to its group instance and
            // is registered in StateGroups so the replication layer serializes it.
            base.OnHook();
            StateGroup = new MyPhysicsConstraintStateGroup(Instance);
            StateGroups.Add(StateGroup);
        }

        public MyPhysicsConstraintStateGroup StateGroup { get; private set; }
    }

    public class MyPhysicsConstraintStateGroup : IMyStateGroup
    {
        private MyPhysicsConstraintGroup m_group;
        private HashSet<IMyChildStateGroup> m_childGroups;

        public MyPhysicsConstraintStateGroup(MyPhysicsConstraintGroup group)
        {
            m_childGroups = new HashSet<IMyChildStateGroup>();
            m_group = group;
            MyExternalReplicable replicable = default;
            // Every entity with a physics component and an external replicable contributes each of
            // its state groups that is a child state group. Entities without either are skipped.
            foreach (MyEntity entity in group.Entities)
            {
                if (entity.Physics == null)
                    continue;
                MyExternalReplicable.TryGetByTarget(entity.Physics, out replicable);
                if (replicable == null)
                    continue;
                foreach (var sg in replicable.GetStateGroups())
                {
                    if (sg is IMyChildStateGroup child)
                    {
                        AddChildGroup(child);
                    }
                }
            }
        }

        /// <summary>
        /// The HashSet stores each child once, but OnAddedToParent is called on every add.
        /// </summary>
        public void AddChildGroup(IMyChildStateGroup child)
        {
            m_childGroups.Add(child);
            child.OnAddedToParent(this);
        }

        public void RemoveChildGroup(IMyChildStateGroup child)
        {
            // After detaching, the replication server is asked to awake the child's state group
            // now that it no longer has this parent.
            m_childGroups.Remove(child);
            child.OnRemovedFromParent();
            ((MyReplicationServer)MyMultiplayer.ReplicationLayer).AwakeStateGroup(child);
        }

        public void CreateClientData(MyClientStateBase forClient)
        {
            
        }

        public void DestroyClientData(MyClientStateBase forClient)
        {
            
        }

        public void Destroy()
        {
            
        }

        public int? GetSyncTimeSchedule(MyClientInfo forClient, bool firstTime)
        {
            // The smallest non-null child schedule wins. Children returning 50, null and 20 give
            // 20; when all return null, or there are no children, the base schedule applies.
            int? schedule = null;
            if (m_childGroups.Count > 0)
            {
                foreach (var childGroup in m_childGroups)
                {
                    int? childSchedule = childGroup.GetChildSyncTimeSchedule(this, forClient, firstTime);
                    if (childSchedule.HasValue)
                    {
                        if (!schedule.HasValue || childSchedule.Value < schedule.Value)
                            schedule = childSchedule;
                    }
                }
            }
            return schedule ?? GetBaseSchedule(forClient, firstTime);
        }

        public int? GetBaseSchedule(MyClientInfo forClient, bool firstTime)
        {
            // First-time sync uses 1 and later syncs use 100, in milliseconds per the comments.
            if (firstTime)
                return 1; // 1 ms when creating.
            return 100; // 10x per second
        }

        public bool Serialize(BitStream stream, EndpointId forClient, long timestamp, byte packetId, int maxBitPosition)
        {
            if (stream.Writing)
            {
                Write(stream, forClient, timestamp, packetId, maxBitPosition);
            }
            else
            {
                Read(stream, forClient, timestamp, packetId, maxBitPosition);
            }
            // Returns true in every case, for both writing and reading.
            return true;
        }

        private void Write(BitStream stream, EndpointId forClient, long timestamp, byte packetId, int maxBitPosition)
        {
            // The count is computed with the same HasChangingState filter the loop uses, so the
            // number written matches the entries that follow it.
            var constraintCount = m_group.Constraints.Count(x => x.Value.HasChangingState);
            stream.WriteVariantSigned(constraintCount);
            foreach (var pair in m_group.Constraints)
            {
                var constraint = pair.Value;
                if (!constraint.HasChangingState)
                    continue;
                var key = pair.Key;
                // The edge is written as two raw 64-bit ids, and Read rebuilds the Edge from them
                // in the same order.
                stream.WriteUInt64(key.Left.Value);
                stream.WriteUInt64(key.Right.Value);
                constraint.WriteState(stream);
            }
            MyReplicationServer replication = (MyReplicationServer)MyMultiplayer.Static.ReplicationLayer;
            foreach (IMyChildStateGroup childGroup in m_childGroups)
            {
                // Only children the server reports ready for this client are written, each
                // preceded by its network id. When a child's Serialize returns false, the bit
                // position is rewound to before the id, so nothing of that child stays in the
                // stream.
                if (replication.IsReady(childGroup, forClient))
                {
                    NetworkId id = MyMultiplayer.Static.ReplicationLayer.GetNetworkIdByObject(childGroup);
                    int cachedPos = stream.BitPosition;
                    stream.WriteNetworkId(id);
                    if (!childGroup.Serialize(stream, forClient, timestamp, packetId, maxBitPosition))
                        stream.SetBitPositionWrite(cachedPos);
                }
            }
            // The invalid id marks the end of the child list for Read.
            stream.WriteNetworkId(NetworkId.Invalid);
        }

        private void Read(BitStream stream, EndpointId forClient, long timestamp, byte packetId, int maxBitPosition)
        {
            // Reads the count written by WriteVariantSigned. State is applied with ForDynamic
            // correction to each constraint whose edge exists in the local group.
            int count = stream.ReadInt32Variant();
            for (int i = 0; i < count; i++)
            {
                EntityId left = (EntityId)stream.ReadUInt64();
                EntityId right = (EntityId)stream.ReadUInt64();
                var edge = new MyGroup.Edge(left, right);
                if (m_group.Constraints.TryGetValue(edge, out var constraint))
                {
                    constraint.ReadState(stream, timestamp, PhysicsCorrectionType.ForDynamic);
                }
            }
            // Reads child entries until the invalid id that ends the list. Each id that resolves
            // to a local object is cast to a child state group, which reads its own data from the
            // stream.
            while (true)
            {
                var id = stream.ReadNetworkId();
                if (!id.IsValid) 
                    break;
                if (MyMultiplayer.Static.ReplicationLayer.TryGetObjectByNetworkId(id, out IMyNetObject obj))
                {
                    var childGroup = (IMyChildStateGroup) obj;
                    childGroup.Serialize(stream, forClient, timestamp, packetId, maxBitPosition);
                }
            }
        }
        public void OnAck(MyClientStateBase forClient, byte packetId, bool delivered)
        {
            
        }

        public void TimestampReset(long timestamp)
        {
            
        }
    }
}
