/*
 * Replicates a whole entity and links it into the group closures, so that grouped entities
 * replicate as one unit. Priority comes from PriorityFunction when one is set. Otherwise it is a
 * visibility calculation on the entity position and local bounds size, with BaseVisibility as the
 * visibility value. On the server, OnHook subscribes to group changes and to close, then replays
 * the current groups as if each had just been added, so every group replicable learns of this
 * entity. The dependency is the closure master when the entity is in a closure, otherwise the
 * parent entity's replicable.
 */
using System;
using System.Runtime.CompilerServices;
using VRage.Entity;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRage.Replication;
using VRage.Scene;
using VRage.Serialization;
using VRage.Session;
using VRageMath;


namespace VRage.Network
{
    public class MyEntityReplicable<TEntity> : MyExternalReplicableEvent<TEntity>, IMyEntityReplicableInternal
        where TEntity : MyEntity, IMyEventProxy
    {
        /// <summary>
        /// Visibility value passed to CalculateVisibilityPriority when no PriorityFunction is set.
        /// </summary>
        protected float BaseVisibility = 130;

        /// <summary>
        /// When false, Store records only the entity id, and LoadInto hands that id to the loader
        /// instead of an object builder.
        /// </summary>
        public bool ShouldStreamObjectBuilder = true;

        public PriorityCalculator PriorityFunction { get; set; }

        /// <summary>
        /// Always the default visibility priority, ignoring PriorityFunction.
        /// </summary>
        public float CalculateBasePriority(MyClientInfo client)
        {
            return GetBasePriority(Instance.PositionComp.GetPosition(), Instance.PositionComp.LocalAABB.Size, client);
        }

        public float GetBasePriority(Vector3D position, Vector3 size, MyClientInfo client)
        {
            return CalculateVisibilityPriority(position, size, BaseVisibility, client);
        }

        public override float GetPriority(MyClientInfo client)
        {
            return PriorityFunction != null ? PriorityFunction(this, client) : GetBasePriority(Instance.PositionComp.GetPosition(), Instance.PositionComp.LocalAABB.Size, client);
        }

        protected override void OnHook()
        {
            if (MyMultiplayer.Static.IsServer)
            {
                Instance.GroupChanged += InstanceOnGroupChanged;
                Instance.OnClose += OnClose;

                foreach (var group in Instance.GetGroups())
                {
                    // Passing null as the previous group makes each existing group register this
                    // entity as a newly added child.
                    InstanceOnGroupChanged(Instance, group.GetType(), null, group);
                }
            }
        }

        /// <summary>
        /// Closes the entity unless it is already closing or closed, then processes the scene's
        /// pending operations at once.
        /// </summary>
        public override void OnDestroyedClient()
        {
            if (Instance != null && !Instance.MarkedForClose && !Instance.Closed)
            {
                Instance.Close();
                Instance.Scene.ProcessPendingOperations();
            }
        }

        /// <summary>
        /// Server side: when the entity closes, its replicable is destroyed.
        /// </summary>
        public void OnClose(MyEntity ent)
        {
            Destroy();
        }

        public override IMyReplicable GetDependency()
        {
            // Closure membership is checked first, so a grouped entity depends on the closure
            // master even when it also has a parent entity.
            if (m_closure != null) return m_closure.Master;
            if (Instance?.Parent != null)
            {
                var parentReplicable = MyExternalReplicable.FindByObject(Instance.Parent);
                if (parentReplicable != null)
                    return parentReplicable;
            }

            return null;
        }

        public override IMyReplicableSerializationData CreateSerializationData()
        {
            return new SerializationData();
        }

        public virtual MyObjectBuilder_EntityBase GetObjectBuilder()
        {
            return Instance.GetObjectBuilder(false);
        }

        #region New group stuff

        /// <summary>
        /// Closure this entity belongs to, set by MyGroupClosure through SetClosure; null while the
        /// entity is in no closure.
        /// </summary>
        private MyGroupClosure m_closure;

        internal class SerializationData : IMyReplicableSerializationData
        {
            /// <summary>
            /// Store sets at most one of these two fields; both empty means no successful Store
            /// yet.
            /// </summary>
            private long m_serializedEntityId = 0;
            private MyObjectBuilder_EntityBase m_serializedObjectBuilder = null;

            public override string ToString()
            {
                return m_serializedObjectBuilder?.ToString() ?? "Unknown Entity";
            }

            public bool Store(IMyReplicable replicable)
            {
                var instance = (MyEntityReplicable<TEntity>)replicable;
                // Exceptions from building the object builder are logged and turned into a failed
                // store instead of propagating.
                try
                {
                    if (instance.ShouldStreamObjectBuilder)
                    {
                        m_serializedObjectBuilder = instance.GetObjectBuilder();
                        m_serializedEntityId = 0;
                    }
                    else
                    {
                        m_serializedObjectBuilder = null;
                        m_serializedEntityId = instance.Instance.EntityId;
                    }
                }
                catch (Exception ex)
                {
                    MyLog.Default.Error("Exception during MyEntityReplicable.StreamData serialization: " + ex.Message);
                    return false;
                }

                return true;
            }

            public MyReplicableLoadResult LoadInto(NetworkId replicableId, IMyReplicable replicable, IMyReplicableSceneLoader sceneLoader)
            {
                // Nothing has been stored or read yet, so the loader is told to retry.
                if (m_serializedObjectBuilder == null && m_serializedEntityId == 0)
                    return MyReplicableLoadResult.Retry;

                if (m_serializedObjectBuilder != null)
                    sceneLoader.AddEntityObjectBuilder(replicableId, replicable, m_serializedObjectBuilder);
                else
                    sceneLoader.AddEntity(replicableId, replicable, m_serializedEntityId);

                return MyReplicableLoadResult.Ok;
            }

            public bool Serialize(BitStream stream)
            {
                if (m_serializedObjectBuilder == null && m_serializedEntityId == 0)
                    return false;

                var read = m_serializedObjectBuilder != null;
                // Leading flag tells Deserialize which of the two payloads follows.
                stream.WriteBool(read);
                if (read)
                    MySerializer.Write(stream, ref m_serializedObjectBuilder, MyObjectBuilderSerializer.Dynamic);
                else
                    stream.WriteInt64(m_serializedEntityId);
                return true;
            }

            public bool Deserialize(BitStream stream)
            {

                if (stream.ReadBool())
                {
                    m_serializedObjectBuilder = MySerializer.CreateAndRead<MyObjectBuilder_EntityBase>(stream, MyObjectBuilderSerializer.Dynamic);
                    m_serializedEntityId = 0;
                    return m_serializedObjectBuilder != null;
                }
                else
                {
                    m_serializedObjectBuilder = null;
                    m_serializedEntityId = stream.ReadInt64();
                    // An id of 0 counts as a failed read, the same empty case that Serialize
                    // refuses to write.
                    return m_serializedEntityId != 0;
                }
            }
        }


        MyGroupClosure IMyEntityReplicableInternal.Closure => m_closure;


        void IMyEntityReplicableInternal.SetClosure(MyGroupClosure closure)
        {
            // Skips the refresh when the closure is unchanged. Otherwise the replication server
            // re-evaluates this replicable, because its dependency depends on the closure.
            if (m_closure == closure)
                return;
            m_closure = closure;
            if (MyMultiplayer.Static.ReplicationLayer is MyReplicationServer replicationServer)
                replicationServer.Replicables.Refresh(this);
        }

        public MyScene.EntityGroupEnumerable GetGroups()
        {
            return Instance.GetGroups();
        }


        /// <summary>
        /// Moves the entity between group replicables: the old group's closure drops it and the new
        /// group's closure adds it. Groups without a replicable are ignored.
        /// </summary>
        private void InstanceOnGroupChanged(MyEntity entity, Type groupType, MyGroup previous, MyGroup current)
        {
            IMyGroupReplicableInternal parent;
            if (previous != null && MyExternalReplicable.TryGetByTarget(previous, out parent, false))
                parent.ChildEntityRemoved(this);
            if (current != null && MyExternalReplicable.TryGetByTarget(current, out parent, false))
                parent.ChildEntityAdded(this);
        }

        #endregion
    }
}
