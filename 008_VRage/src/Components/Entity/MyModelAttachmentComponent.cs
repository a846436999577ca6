/*
 * Places child entities at named attachment points from a MyModelAttachmentComponentDefinition;
 * each point has an offset and optionally a bone. An attached entity's local matrix is its
 * additional matrix times the point's position, which is the offset times the bone transform. When
 * the component is added to the scene, it creates and attaches each point's default entity. With
 * DisableDynamicPhysics, it also follows the nearest ancestor physics body so default entities
 * lose physics while that body is dynamic. With a skeleton, UpdateAttachments moves attached
 * entities whenever the pose version changes; unmanaged points are skipped. Model, color-mask and
 * HSV changes on this entity are passed on to the default entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Game.Entity;
using VRage.Utils;
using VRageMath;
using Havok;
using VRage.Collections;
using VRage.Library.Collections;
using VRage.Entity.EntityComponents;
using VRage.Components.Entity.Animations;
using VRageRender;
using VRageRender.Import;
using VRage.Definitions.Components;
using VRage.Components.Block;
using VRage.Components;
using VRage.Components.Physics;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders.Components;
using System.Reflection.Emit;
using VRage.Library;
using VRage.Models;

namespace VRage.Components.Entity
{
    [MyComponent(typeof(MyObjectBuilder_ModelAttachmentComponent))]
    [MyDependency(typeof(MyModelComponent), Critical = true)]
    [MyDependency(typeof(MySkeletonComponent))]
    [MyDependency(typeof(MyBlockComponent))]
    [UpdateAfter(typeof(MyAnimationControllerComponent.AnimIkUpdateProxy))]
    public class MyModelAttachmentComponent : MyEntityComponent, IComponentDebugDraw, IUpdatableComponent
    {
        public delegate void EntityAttachDelegate(MyModelAttachmentComponent modelAttachmentComponent, MyEntity entity);

        /// <summary>
        /// Raised inside TryAttachEntityToPoint before UpdateAttachmentState runs; OnEntityDetached
        /// is raised by TryRemoveEntity and ClearAttachments.
        /// </summary>
        public event EntityAttachDelegate OnEntityAttached;
        public event EntityAttachDelegate OnEntityDetached;

        private MyModelAttachmentComponentDefinition m_definition;
        [Automatic]
        private readonly MyModelComponent m_modelComponent;
        [Automatic]
        private readonly MySkeletonComponent m_skeletonComponent;

        /// <summary>
        /// Maps a point name to its attached entities. A set is created on first attach and stays
        /// in place when emptied. An entity's point is found by scanning every set.
        /// </summary>
        private Dictionary<MyStringHash, HashSet<MyEntity>> m_attachments = new Dictionary<MyStringHash, HashSet<MyEntity>>();
        /// <summary>
        /// Entities created from the definition in OnAddedToScene. TryRemoveEntity refuses to
        /// remove them, and OnRemovedFromScene closes them.
        /// </summary>
        private Dictionary<MyStringHash, MyEntity> m_defaultEntities = new Dictionary<MyStringHash, MyEntity>();
        /// <summary>
        /// Per-entity local transform multiplied in front of the attachment position, Identity when
        /// none is given. UpdateAttachments and ComputeLocalMatrixForEntity index it directly, so
        /// TryAttachEntityToPoint always writes an entry.
        /// </summary>
        private Dictionary<MyEntity, MatrixD> m_additionalMatrix = new Dictionary<MyEntity, MatrixD>();
        /// <summary>
        /// Last computed local matrix per entity. Attach, detach and SetAdditionalMatrix drop an
        /// entry, model changes clear it all, and UpdateAttachments refreshes it.
        /// </summary>
        private Dictionary<MyEntity, MatrixD> m_matrixCache = new Dictionary<MyEntity, MatrixD>();
        /// <summary>
        /// Points made unmanaged through SetAttachmentPointManagedState. Their entities are not
        /// moved by UpdateAttachments, attaching or SetAdditionalMatrix.
        /// </summary>
        private HashSet<MyStringHash> m_ignoredAttachmentPoints = new HashSet<MyStringHash>();

        /// <summary>
        /// Starts at 0, so UpdateAttachments does nothing until the skeleton's PoseVersion differs
        /// from 0.
        /// </summary>
        private int m_lastSkeletonVersion;

        /// <summary>
        /// Nearest physics component found up the parent chain, subscribed to only when
        /// DisableDynamicPhysics is set.
        /// </summary>
        private MyPhysicsComponentBase m_trackedPhysics;

        public override string DebugName => "Model Attachment Component";

        /// <summary>
        /// Returned by GetAttachedEntities for unknown or empty points.
        /// </summary>
        private static CollectionReader<MyEntity> m_emptyList;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            // The cast throws InvalidCastException if the definition is of another type.
            m_definition = (MyModelAttachmentComponentDefinition)definition;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // These handlers are removed again in OnBeforeRemovedFromContainer; the render handler
            // is attached only when a render component exists.
            m_modelComponent.OnColorMaskChanged += m_modelComponent_OnColorMaskChanged;

            m_modelComponent.ModelChanged += m_modelComponent_OnModelChanged;

            if (Entity.Render != null)
            {
                Entity.Render.OnEnableColorMaskHsvChanged += Render_OnEnableColorMaskHsvChanged;
            }
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            foreach (var attachmentPoint in m_definition.AttachmentPoints.Values)
            {
                // Points without a DefaultEntity get no entity here; they are filled only through
                // TryAttachEntityToPoint.
                if (attachmentPoint.DefaultEntity != null && attachmentPoint.DefaultEntity.HasValue)
                {
                    var entity = Scene.CreateEntity(attachmentPoint.DefaultEntity.Value);

                    if (entity != null)
                    {
                        // Default entities are created from the definition on every scene add and
                        // closed on removal, so they are kept out of saves.
                        entity.Save = false;

                        if (entity.Physics?.RigidBody != null)
                        {
                            entity.Physics.RigidBody.ContactPointCallbackEnabled = true;
                        }

                        TryAttachEntityToPoint(entity, attachmentPoint.Name);

                        m_defaultEntities[attachmentPoint.Name] = entity;

                        // Hides the entity and disables its physics when the point's bone is
                        // missing from the current model.
                        UpdateAttachmentState(entity, attachmentPoint);
                    }
                }
            }

            if (m_definition.DisableDynamicPhysics)
            {
                // Walks up the parents to the first entity that has physics, e.g. from a block
                // entity without physics up to a parent that has it.
                MyEntity p = Entity;
                var currentPhysics = p.Physics;
                while (currentPhysics == null && p.Parent != null)
                {
                    p = p.Parent;
                    currentPhysics = p.Physics;
                }

                if (currentPhysics != null)
                {
                    m_trackedPhysics = currentPhysics;
                    m_trackedPhysics.OnPhysicsChanged += entity_OnPhysicsChanged;
                    m_trackedPhysics.OnFlagsChanged += m_trackedPhysics_OnFlagsChanged;
                }           
            }

            // Without a skeleton, positions come from the model's static bones and change only on
            // attach, SetAdditionalMatrix or a model change.
            if (m_skeletonComponent != null)
            {
                AddFixedUpdate(UpdateAttachments);
            }


            Entity.Hierarchy.ParentChanged += HandleParentChange;
        }

        /// <summary>
        /// Shows the entity only if the point has no bone or the current model has a bone of that
        /// name; a bone point on an entity with no model stays hidden. Physics follows visibility.
        /// A ClusterObjectId of ulong.MaxValue is treated as inactive, so Activate is called only
        /// then and Deactivate only otherwise.
        /// </summary>
        private void UpdateAttachmentState(MyEntity entity, MyModelAttachmentComponentDefinition.AttachmentPoint attachmentPoint)
        {
            bool attach = string.IsNullOrWhiteSpace(attachmentPoint.Bone);

            if (Entity.Model != null)
            {
                foreach (var bone in Entity.Model.Bones)
                {
                    if (bone.Name == attachmentPoint.Bone)
                    {
                        attach = true;
                        break;
                    }
                }
            }

            var oldVisible = entity.Render.Visible;
            entity.Render.Visible = attach;
            if (entity.Physics != null)
            {
                if (attach)
                {
                    if (entity.Physics.ClusterObjectId == ulong.MaxValue)
                    {
                        entity.Physics.Activate();
                    }
                }
                else if (entity.Physics.ClusterObjectId != ulong.MaxValue)
                {
                    entity.Physics.Deactivate();
                }
            }


            // The entity is repositioned only when it was hidden before. For example, when a model
            // swap adds the missing bone, the entity is shown and snapped to it.
            if (!oldVisible)
            {
                var matrix = GetAttachmentPosition(attachmentPoint);

                MatrixD localOffset;
                if (m_additionalMatrix.TryGetValue(entity, out localOffset))
                {
                    matrix = localOffset * matrix;
                }

                entity.PositionComp.LocalMatrix = matrix;
            }
        }

        /// <summary>
        /// Moves the physics subscriptions to the nearest physics in the new hierarchy. With
        /// DisableDynamicPhysics, default-entity physics is re-enabled under a static or
        /// physics-less parent and disabled under a dynamic one.
        /// </summary>
        void HandleParentChange(MyHierarchyComponent target, MyHierarchyComponent oldParent, MyHierarchyComponent newParent)
        {
            if (oldParent == newParent) return;

            if (m_trackedPhysics != null)
            {
                m_trackedPhysics.OnPhysicsChanged -= entity_OnPhysicsChanged;
                m_trackedPhysics.OnFlagsChanged -= m_trackedPhysics_OnFlagsChanged;
                m_trackedPhysics = null;
            }

            if (m_definition.DisableDynamicPhysics)
            {
                MyEntity p = Entity;
                var currentPhysics = p.Physics;
                while (currentPhysics == null && p.Parent != null)
                {
                    p = p.Parent;
                    currentPhysics = p.Physics;
                }

                if (currentPhysics != null)
                {
                    m_trackedPhysics = currentPhysics;
                    m_trackedPhysics.OnPhysicsChanged += entity_OnPhysicsChanged;
                    m_trackedPhysics.OnFlagsChanged += m_trackedPhysics_OnFlagsChanged;
                }

                // Only default entities whose physics is currently disabled are reactivated, with
                // contact-point callbacks turned back on.
                if (newParent?.Entity?.Physics == null || newParent.Entity.Physics.IsStatic)
                {
                    foreach (var key in m_defaultEntities)
                    {
                        if (key.Value.Physics != null)
                        {
                            if (!key.Value.Physics.Enabled)
                            {
                                key.Value.Physics.RigidBody.ContactPointCallbackEnabled = true;
                                key.Value.Physics.Activate();
                            }
                        }
                    }
                }
                else
                {
                    foreach (var key in m_defaultEntities)
                    {
                        if (key.Value.Physics != null)
                        {
                            key.Value.Physics.RigidBody.ContactPointCallbackEnabled = false;
                            key.Value.Physics.Deactivate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attached entities that are not default entities are only forgotten here, not closed;
        /// default entities are closed unless they are already closing.
        /// </summary>
        public override void OnRemovedFromScene()
        {
            Entity.Hierarchy.ParentChanged -= HandleParentChange;

            if (m_trackedPhysics != null)
            {
                m_trackedPhysics.OnPhysicsChanged -= entity_OnPhysicsChanged;
                m_trackedPhysics.OnFlagsChanged -= m_trackedPhysics_OnFlagsChanged;
                m_trackedPhysics = null;
            }


            foreach (HashSet<MyEntity> entityList in m_attachments.Values)
            {
                entityList.Clear();
            }
            m_attachments.Clear();

            foreach (var entity in m_defaultEntities.Values)
            {
                if (!entity.MarkedForClose)
                {
                    entity.Close();
                }
            }
            m_defaultEntities.Clear();
            m_additionalMatrix.Clear();
            m_ignoredAttachmentPoints.Clear();
            m_matrixCache.Clear();

            base.OnRemovedFromScene();
        }

        public override void OnBeforeRemovedFromContainer()
        {
            if(Entity.Render != null)
            {
                Entity.Render.OnEnableColorMaskHsvChanged -= Render_OnEnableColorMaskHsvChanged;
            }

            if (m_modelComponent != null)
            {
                m_modelComponent.OnColorMaskChanged -= m_modelComponent_OnColorMaskChanged;

                m_modelComponent.ModelChanged -= m_modelComponent_OnModelChanged;
            }
            base.OnBeforeRemovedFromContainer();
        }

        [FixedUpdate(false, -1)]
        public void UpdateAttachments()
        {
            // Bone positions only change with the pose, so an unchanged PoseVersion means there is
            // nothing to move.
            if (m_skeletonComponent.PoseVersion == m_lastSkeletonVersion)
            {
                return;
            }
            m_lastSkeletonVersion = m_skeletonComponent.PoseVersion;

            foreach (var attachmentPoint in m_definition.AttachmentPoints.Values)
            {
                // Unmanaged points and points without a bone do not follow the pose.
                if (m_ignoredAttachmentPoints.Contains(attachmentPoint.Name) || string.IsNullOrWhiteSpace(attachmentPoint.Bone))
                {
                    continue;
                }
                HashSet<MyEntity> entitiesSet = null;

                m_attachments.TryGetValue(attachmentPoint.Name, out entitiesSet);

                if (entitiesSet == null || entitiesSet.Count == 0)
                {
                    continue;
                }
                foreach (var entity in entitiesSet)
                {
                    var transform = (m_additionalMatrix[entity] * GetAttachmentPosition(attachmentPoint));

                    m_matrixCache[entity] = transform;

                    entity.PositionComp.LocalMatrix = transform;
                }
            }
        }

        /// <summary>
        /// Called when the tracked component's physics is replaced; moves the flags subscription to
        /// the new component. A null component is ignored.
        /// </summary>
        void entity_OnPhysicsChanged(MyPhysicsComponentBase physComp)
        {
            if (physComp != null)
            {

                if (m_trackedPhysics != null)
                {
                    m_trackedPhysics.OnFlagsChanged -= m_trackedPhysics_OnFlagsChanged;
                    m_trackedPhysics = null;
                }

                m_trackedPhysics = physComp;
                m_trackedPhysics.OnFlagsChanged += m_trackedPhysics_OnFlagsChanged;
            }
        }

        /// <summary>
        /// Reacts only to a static-to-dynamic change, turning off default-entity physics and
        /// contact callbacks. The reverse is handled in HandleParentChange when the parent changes.
        /// </summary>
        private void m_trackedPhysics_OnFlagsChanged(RigidBodyFlag oldFlags, RigidBodyFlag newFlags)
        {
            var wasStatic = ((oldFlags & RigidBodyFlag.RBF_STATIC) == RigidBodyFlag.RBF_STATIC);
            var isStatic = ((newFlags & RigidBodyFlag.RBF_STATIC) == RigidBodyFlag.RBF_STATIC);

            if (wasStatic && !isStatic && m_definition.DisableDynamicPhysics)
            {
                foreach (var defaultEntity in m_defaultEntities)
                {
                    if (!defaultEntity.Value.MarkedForClose && defaultEntity.Value.Physics != null)
                    {
                        defaultEntity.Value.Physics.RigidBody.ContactPointCallbackEnabled = false;
                        defaultEntity.Value.Physics.Deactivate();
                    }
                }
            }
        }

        /// <summary>
        /// Only default entities receive the new color mask; other attached entities are left as
        /// they are.
        /// </summary>
        private void m_modelComponent_OnColorMaskChanged(Vector3 colorMask)
        {
            foreach (var entity in m_defaultEntities.Values)
            {
                if (entity.ModelComp != null)
                {
                    entity.ModelComp.ColorMask = colorMask;
                }
            }
        }

        /// <summary>
        /// Bone transforms may differ in the new model, so the whole cache is dropped. Only
        /// bone-bound default entities are re-evaluated for visibility and position.
        /// </summary>
        private void m_modelComponent_OnModelChanged(MyModelComponent.ModelChangedArgs modelChangedArgs)
        {
            m_matrixCache.Clear();

            foreach (var keyValuePair in m_defaultEntities)
            {
                MyModelAttachmentComponentDefinition.AttachmentPoint point;
                if (m_definition.AttachmentPoints.TryGetValue(keyValuePair.Key, out point) && !string.IsNullOrWhiteSpace(point.Bone))
                {
                    UpdateAttachmentState(keyValuePair.Value, point);
                }
            }
        }

        private void Render_OnEnableColorMaskHsvChanged(MyRenderComponentBase renderComponent, bool enableColorMaskHsv)
        {
            foreach (var entity in m_defaultEntities.Values)
            {
                if (entity.Render != null)
                {
                    entity.Render.EnableColorMaskHsv = enableColorMaskHsv;
                }
            }
        }

        /// <summary>
        /// Returns the point's offset times its bone transform, in this entity's local space. With
        /// no bone, or no usable model, the bone transform is Identity and the result is just the
        /// offset.
        /// </summary>
        private MatrixD GetAttachmentPosition(MyModelAttachmentComponentDefinition.AttachmentPoint attachmentPoint)
        {
            MatrixD matrix = MatrixD.Identity;
            if (!string.IsNullOrWhiteSpace(attachmentPoint.Bone))
            {
                if (m_skeletonComponent != null)
                {
                    int skeletonBoneIndex = 0;
                    m_skeletonComponent.FindBone(attachmentPoint.Bone, out skeletonBoneIndex);

                    // With a skeleton, the posed bone's absolute transform is combined with the
                    // inverse root-bone orientation.
                    matrix =
                        m_skeletonComponent.RootBoneMatrixInv.GetOrientation() * m_skeletonComponent.BoneAbsoluteTransforms[skeletonBoneIndex];
                }
                else
                {
                    var model = m_modelComponent.Model as MyModel;
                    
                    if (model == null)
                    {
                        MyFracturedCompoundModel fracturedModel;
                        // A fractured compound model is resolved to its original model to look up
                        // the bones.
                        if ((fracturedModel = m_modelComponent.Model as MyFracturedCompoundModel) != null)
                        {
                            model = fracturedModel.OriginalModel as MyModel;
                        }
                    }

                    if (model != null)
                    {
                        var currentBone = model.GetBoneByName(attachmentPoint.Bone);


                        // Builds the bone's transform from the named bone up through its parents,
                        // multiplying each bone's own matrix after those below it. For a chain
                        // Hand, Arm, Root with Root's parent at -1, this gives Hand * Arm * Root.
                        // It stops at a negative or out-of-range parent index.
                        while (currentBone != null)
                        {
                            var transform = MatrixD.CreateWorld(currentBone.Transform.Translation, currentBone.Transform.Forward, currentBone.Transform.Up);
                            matrix *= transform;

                            if (currentBone.Parent < 0 || currentBone.Parent >= model.Bones.Length)
                            {
                                break;
                            }
                            currentBone = model.Bones[currentBone.Parent];
                        }
                    }
                }
            }

            return attachmentPoint.Offset * matrix;
        }

        /// <summary>
        /// Returns false when the entity is closing, is already a child attached to any point here,
        /// the point is unknown, or the entity is already in that point's set. Otherwise it adds
        /// the entity as a child, stores its matrix, positions it unless the point is unmanaged,
        /// raises OnEntityAttached and applies bone visibility.
        /// </summary>
        public bool TryAttachEntityToPoint(MyEntity entity, MyStringHash attachmentPointName, MatrixD? additionalMatrix = null)
        {
            if (entity.MarkedForClose) return false;

            var oldPoint = GetEntityAttachmentPoint(entity);
            if (MyStringHash.NullOrEmpty != oldPoint) return false;

            MyModelAttachmentComponentDefinition.AttachmentPoint point;
            if (!m_definition.AttachmentPoints.TryGetValue(attachmentPointName, out point)) return false;

            HashSet<MyEntity> attachmentSet = null;

            if (!m_attachments.TryGetValue(point.Name, out attachmentSet))
            {
                attachmentSet = new HashSet<MyEntity>();
                m_attachments[point.Name] = attachmentSet;
            }

            // This catches an entity still listed here whose parent has changed, since
            // GetEntityAttachmentPoint returns NullOrEmpty for that case.
            if (attachmentSet.Contains(entity)) return false;

            attachmentSet.Add(entity);

            // Dont save the entity with this as the parent.
            // If we do, then loading the entity will cause a crash as this
            // component doesnt like not being initilized by the time the child
            // wants to attach itself
            Entity.Hierarchy.AddChild(entity, save: false, updateTransform: false);
            m_additionalMatrix[entity] = additionalMatrix ?? MatrixD.Identity;
            m_matrixCache.Remove(entity);

            if (!m_ignoredAttachmentPoints.Contains(attachmentPointName))
            {
                entity.PositionComp.LocalMatrix = m_additionalMatrix[entity] * GetAttachmentPosition(point);
            }

            if (OnEntityAttached != null)
            {
                OnEntityAttached(this, entity);
            }

            UpdateAttachmentState(entity, point);

            return true;
        }

        /// <summary>
        /// Default entities cannot be removed this way. The hierarchy link is cut only if the
        /// entity is still a child here, while the bookkeeping is cleared either way.
        /// </summary>
        public bool TryRemoveEntity(MyEntity entity)
        {
            // only allow removing attachments, not default entities
            foreach (var defaultEntity in m_defaultEntities.Values)
            {
                if(ReferenceEquals(defaultEntity, entity))
                {
                    return false;
                }
            }


            foreach (HashSet<MyEntity> entityList in m_attachments.Values)
            {
                if (entityList.Contains(entity))
                {
                    if (entity.Hierarchy != null && Entity.Hierarchy != null)
                    {
                        if (Entity.Hierarchy.Children.Contains(entity.Hierarchy))
                        {
                            Entity.Hierarchy.RemoveChild(entity);
                        }
                    }
                   
                    m_additionalMatrix.Remove(entity);
                    m_matrixCache.Remove(entity);
                    entityList.Remove(entity);

                    if (OnEntityDetached != null)
                    {
                        OnEntityDetached(this, entity);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Iterates a copy because entityList is modified in the loop, and changing a HashSet
        /// during its own foreach throws. Unlike TryRemoveEntity, this also detaches a point's
        /// default entity, which stays in m_defaultEntities.
        /// </summary>
        public void ClearAttachments(MyStringHash attachmentPointName)
        {
            HashSet<MyEntity> entityList;

            if (!m_attachments.TryGetValue(attachmentPointName, out entityList) || entityList.Count == 0)
            {
                return;
            }
            var attachmentCopy = new HashSet<MyEntity>(entityList);
            foreach (var entity in attachmentCopy)
            {
                Entity.Hierarchy.RemoveChild(entity);
                m_additionalMatrix.Remove(entity);
                entityList.Remove(entity);
                m_matrixCache.Remove(entity);
                if (OnEntityDetached != null)
                {
                    OnEntityDetached(this, entity);
                }
            }
        }

        /// <summary>
        /// Returns NullOrEmpty for a closing entity, one that is not a direct child of this entity,
        /// or one found in no set.
        /// </summary>
        public MyStringHash GetEntityAttachmentPoint(MyEntity entity)
        {
            if (entity.MarkedForClose) return MyStringHash.NullOrEmpty;

            if (entity.Hierarchy.Parent != Entity.Hierarchy) return MyStringHash.NullOrEmpty;

            foreach (var pair in m_attachments)
            {
                if (pair.Value.Contains(entity))
                {
                    return pair.Key;
                }
            }
            return MyStringHash.NullOrEmpty;
        }

        public CollectionReader<MyEntity> GetAttachedEntities(MyStringHash attachmentPointName)
        {
            HashSet<MyEntity> entityList;

            if (!m_attachments.TryGetValue(attachmentPointName, out entityList) || entityList.Count == 0)
            {
                return m_emptyList;
            }
            return entityList;
        }

        /// <summary>
        /// Returns null when the point has no default entity.
        /// </summary>
        public MyEntity GetDefaultEntity(MyStringHash attachmentPointName)
        {
            MyEntity result = null;
            m_defaultEntities.TryGetValue(attachmentPointName, out result);
            return result;
        }

        /// <summary>
        /// Applies only to entities currently attached here. The new matrix is used at once unless
        /// the point is unmanaged, and the cache entry is dropped so the next lookup recomputes it.
        /// </summary>
        public void SetAdditionalMatrix(MyEntity entity, MatrixD matrix)
        {
            if (entity.MarkedForClose) return;

            var attachmentPoint = GetEntityAttachmentPoint(entity);

            if (attachmentPoint == MyStringHash.NullOrEmpty) return;

            MyModelAttachmentComponentDefinition.AttachmentPoint point;
            if (!m_definition.AttachmentPoints.TryGetValue(attachmentPoint, out point)) return;

            m_additionalMatrix[entity] = matrix;

            if (!m_ignoredAttachmentPoints.Contains(attachmentPoint))
            {
                entity.PositionComp.LocalMatrix = m_additionalMatrix[entity] * GetAttachmentPosition(point);
            }
            m_matrixCache.Remove(entity);
        }

        /// <summary>
        /// Uses the cached matrix if present. An entity not attached here gets Identity, which is
        /// also cached until a later attach removes the entry.
        /// </summary>
        public MatrixD ComputeLocalMatrixForEntity(MyEntity entity)
        {
            MatrixD matrix;

            if (m_matrixCache.TryGetValue(entity, out matrix))
            {
                return matrix;
            }
            var attachmentPoint = GetEntityAttachmentPoint(entity);
            if (attachmentPoint == MyStringHash.NullOrEmpty)
            {
                m_matrixCache[entity] = MatrixD.Identity;
                return MatrixD.Identity;
            }
            MyModelAttachmentComponentDefinition.AttachmentPoint point;
            if (!m_definition.AttachmentPoints.TryGetValue(attachmentPoint, out point))
            {
                m_matrixCache[entity] = MatrixD.Identity;
                return MatrixD.Identity;
            }

            var collection = m_additionalMatrix[entity] * GetAttachmentPosition(point);

            m_matrixCache[entity] = collection;

            return collection;
        }

        /// <summary>
        /// Returns false for unknown point names. Setting managed to false leaves the entity's
        /// LocalMatrix entirely to the caller.
        /// </summary>
        public bool SetAttachmentPointManagedState(MyStringHash attachmentPointName, bool managed)
        {
            if (!m_definition.AttachmentPoints.ContainsKey(attachmentPointName))
            {
                return false;
            }
            if (managed)
            {
                m_ignoredAttachmentPoints.Remove(attachmentPointName);
            }
            else
            {
                m_ignoredAttachmentPoints.Add(attachmentPointName);
            }
            return true;
        }

        /// <summary>
        /// Draws only for block entities within 5 units of the camera. Each nearby point gets an
        /// axis and a label, named "Point(Bone)" when the bone name differs from the point name.
        /// </summary>
        public void DebugDraw()
        {

            var blockComponent = Entity.Components.Get<MyBlockComponent>();
            if (blockComponent == null) return;

            var cameraMatrix = Camera.MyCameraComponent.ActiveCamera.GetWorldMatrix();
            var worldMatrix = blockComponent.GridData.GetBlockWorldMatrix(blockComponent.Block, true);
            var distance = (worldMatrix.Translation - cameraMatrix.Translation).Length();

            float maxDistance = 5;
            if (distance >= maxDistance) return;

            Color c = Color.White;
            foreach (var attachmentPoint in m_definition.AttachmentPoints)
            {
                // Turns the block-local attachment position into world space using the block's
                // world matrix.
                var matrix = GetAttachmentPosition(attachmentPoint.Value) * worldMatrix;
                var thisDistance = (matrix.Translation - cameraMatrix.Translation).Length();

                maxDistance = 5;
                if (thisDistance >= maxDistance)
                {
                    continue;
                }

                MyRenderProxy.DebugDrawAxis(matrix, 0.25f, false);

                // Alpha fades from 255 at the camera to 50 at 5 units; for example, at 2.5 units
                // it is Lerp(50, 255, 0.5) = 152.5, which is stored as 152.
                c.A = (byte)MathHelper.Lerp(50d, 255d, 1d - (thisDistance / maxDistance));

                string drawText = attachmentPoint.Key.String;

                if (!string.IsNullOrWhiteSpace(attachmentPoint.Value.Bone) && attachmentPoint.Value.Bone != drawText)
                {
                    drawText += "(" + attachmentPoint.Value.Bone + ")";
                }

                MyRenderProxy.DebugDrawText3D(matrix.Translation, drawText, c, 0.5f, depthRead: false);

            }
        }
    }

}
