/*
 * Builds a runtime skeleton for an entity from its model component's bones and rebuilds it
 * whenever the model changes. ReloadBones creates one MyCharacterBone per model bone, all sharing
 * one absolute-transform array. It also caches the root bone's rig matrix and inverse bind
 * transform and looks up the first-person camera bone named in the definition. When the definition
 * has ragdoll bone mappings, each mapping becomes a capsule between its first and last bone, used
 * for hit tests. PoseVersion is a counter raised on pose changes so readers can detect stale data,
 * and OnReloadBones and OnPoseChanged notify listeners. CopyStateFrom and GetClosestBone work on
 * the same bone arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Collections;
using VRage.Components.Entity.Camera;
using VRage.Definitions.Components.Entity;
using VRage.Entity.EntityComponents;
using VRage.Game;
using VRage.Game.Components;
using VRage.ObjectBuilders.Components.Camera;
using VRageMath;
using VRageRender;
using VRage.Definitions.Components.Camera;
using VRage.Components.Entity.Animations;
using VRageRender.Animations;
using static VRage.Definitions.Components.Entity.MySkeletonComponentDefinition;

namespace VRage.Components.Entity.Animations
{
    [MyComponent(typeof(MyObjectBuilder_SkeletonComponent), AllowAutomaticCreation = true)]
    [MyDependency(typeof(MyModelComponent), Critical = true, Recursive = true)]
    public class MySkeletonComponent : MyEntityComponent
    {
        /// <summary>
        /// Bone1 and Bone2 are the first and last bones of a mapping in the mapping's own order.
        /// AscendantBone and DescendantBone are the same two indices, reordered so that the
        /// shallower bone comes first.
        /// </summary>
        public class MyBoneCapsuleInfo
        {
            public int Bone1 { get; set; }
            public int Bone2 { get; set; }
            public int AscendantBone { get; set; }
            public int DescendantBone { get; set; }
            public float Radius { get; set; }
        }
        public MyCharacterBone[] CharacterBones { get; private set; }
        public Matrix[] BoneAbsoluteTransforms { get; private set; }
        public Matrix RootBoneMatrix = Matrix.Identity;
        public Matrix RootBoneMatrixInv = Matrix.Identity;
        public MySkeletonComponentDefinition Definition { get; private set; }

        public ListReader<MyBoneCapsuleInfo> BodyCapsuleInfo { get { return m_bodyCapsuleInfo; } }
        private List<MyBoneCapsuleInfo> m_bodyCapsuleInfo = new List<MyBoneCapsuleInfo>();
        /// <summary>
        /// Stays -1 when there is no definition, the name is null or no bone has that name.
        /// </summary>
        public int BoneIndexFirstPersonCamera = -1;
        /// <summary>
        /// Incremented every time any bone is changed.
        /// </summary>
        public int PoseVersion { get; private set; }

        /// <summary>
        /// Bumps the version and raises the event; ComputeAbsoluteTransforms bumps the version
        /// without raising it.
        /// </summary>
        public void MarkPoseChanged()
        {
            PoseVersion++;
            OnPoseChanged?.Invoke(this);
        }

        public event Action<MySkeletonComponent> OnReloadBones;
        public event Action<MySkeletonComponent> OnPoseChanged;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            // The cast leaves Definition null for other definition types, and the rest of the
            // class checks for that.
            Definition = definition as MySkeletonComponentDefinition;
        }

        private void CreateBodyCapsulesForHits(Dictionary<string, MySkeletonComponentDefinition.RagdollBoneSet> bonesMappings)
        {
            // Rebuilt from scratch on every call so capsules from a previous model do not survive.
            m_bodyCapsuleInfo.Clear();
            foreach (var boneSetPair in bonesMappings)
            {
                // Any exception from a malformed set, such as First on an empty bone list, is
                // swallowed and only that mapping is skipped.
                try
                {
                    var bonesSet = boneSetPair.Value.Bones;
                    var first = FindBone(bonesSet.First(), out var ascendantIndex);
                    var last = FindBone(bonesSet.Last(), out var descendantIndex);
                    // Skips mappings that name a bone this model does not have.
                    if (first == null || last == null)
                        continue;

                    // A larger Depth is deeper in the hierarchy. For example, if first is index 7
                    // at depth 3 and last is index 2 at depth 1, the result is Ascendant 2 and
                    // Descendant 7, while Bone1 is 7 and Bone2 is 2.
                    if (first.Depth > last.Depth)
                    {
                        var tmp = ascendantIndex;
                        ascendantIndex = descendantIndex;
                        descendantIndex = tmp;
                    }
                    m_bodyCapsuleInfo.Add(new MyBoneCapsuleInfo() { Bone1 = first.Index, Bone2 = last.Index, AscendantBone = ascendantIndex, DescendantBone = descendantIndex, Radius = boneSetPair.Value.CollisionRadius });
                }
                catch (Exception)
                {

                }
            }

        }
        #region Life cycle

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            // Read without a null check; the critical dependency attribute declares the model
            // component as required.
            m_modelComponent = Container.Get<MyModelComponent>();
            m_modelComponent.ModelChanged += OnEntityModelsRefreshed;


            var modelChangedArgs = new MyModelComponent.ModelChangedArgs() { Model = m_modelComponent.Model, ModelCollision = m_modelComponent.ModelCollision,OldModelCollision=null,OldModel=null };
            // Runs the model-change handler once for the model already present, as though it
            // replaced no model, so bones and capsules exist right after attaching.
            OnEntityModelsRefreshed(modelChangedArgs);
            ReloadBones();
        }


        public override void OnBeforeRemovedFromContainer()
        {
            base.OnRemovedFromScene();
            m_modelComponent.ModelChanged -= OnEntityModelsRefreshed;

         
        }
        #endregion
        MyModelComponent m_modelComponent;
        #region Bone logic

        public void ReloadBones()
        {
            // With no model the method returns before clearing anything, so the previous bone
            // arrays stay in place.
            if (m_modelComponent == null || m_modelComponent.Model == null)
                return;

            CharacterBones = null;
            BoneAbsoluteTransforms = null;

            var model = m_modelComponent.Model;

            // Initialize local bones
            int bonesCount = model.Bones.Count();
            // The loop reads bones[bone.Parent] while building, so each parent must have a lower
            // index than its children for the parent to be filled in already.
            var bones = new MyCharacterBone[bonesCount];
            var absoluteTransforms = new Matrix[bonesCount];

            for (int i = 0; i < bonesCount; i++)
            {
                var bone = model.Bones.ElementAt(i);

                Matrix transform = bone.Transform;
                MyCharacterBone parent = bone.Parent != -1 ? bones[bone.Parent] : null;

                // Every bone gets the same absoluteTransforms array, which is later exposed as
                // BoneAbsoluteTransforms.
                MyCharacterBone temp = new MyCharacterBone(i, bone.Name, parent, transform, absoluteTransforms);

                bones[i] = temp;
            }
            CharacterBones = bones;
            BoneAbsoluteTransforms = absoluteTransforms;
            // Bone 0 is treated as the root; with no bones both root matrices fall back to
            // identity.
            RootBoneMatrix = bones.Length > 0 ? bones[0].Transform.GetAbsoluteRigMatrix() : Matrix.Identity;
            RootBoneMatrixInv = bones.Length > 0 ? bones[0].Transform.AbsoluteBindTransformInv : Matrix.Identity;
            BoneIndexFirstPersonCamera = -1;
            if (Definition != null)
                FindBone(Definition.BoneFirstPersonCamera, out BoneIndexFirstPersonCamera);

            // A reload counts as a pose change, so OnPoseChanged fires before OnReloadBones.
            MarkPoseChanged();
            OnReloadBones?.Invoke(this);
        }

        public void ComputeAbsoluteTransforms()
        {
            // Needs CharacterBones from a prior ReloadBones.
            MyCharacterBone.ComputeAbsoluteTransforms(CharacterBones);
            PoseVersion++;
        }

        /// <summary>
        /// Linear search that returns the first bone with an equal name. It gives null and index -1
        /// when the name is null, no bones are loaded or nothing matches.
        /// </summary>
        public MyCharacterBone FindBone(string name, out int index)
        {
            if (name != null && CharacterBones != null)
            {
                for (int i = 0; i < CharacterBones.Length; i++)
                {
                    if (CharacterBones[i].Name == name)
                    {
                        index = i;
                        return CharacterBones[i];
                    }
                }
            }
            index = -1;
            return null;
        }
        #endregion

        /// <summary>
        /// Copies bone transform state from source skeleton into this skeleton
        /// </summary>
        /// <param name="sourceSkeleton">Source skeleton</param>
        /// <returns>Returns true, if the state could be copied</returns>
        public bool CopyStateFrom(MySkeletonComponent sourceSkeleton)
        {
            if (sourceSkeleton == null)
                return false;

            if (sourceSkeleton.Definition == null || this.Definition == null)
                return false;

            // State is copied index by index, so both skeletons must come from the same definition
            // for the bone indices to line up.
            if (sourceSkeleton.Definition.Id != this.Definition.Id)
                return false;

            if (this.BoneAbsoluteTransforms == null || this.CharacterBones == null || sourceSkeleton.BoneAbsoluteTransforms == null || sourceSkeleton.CharacterBones == null ||
                this.BoneAbsoluteTransforms.Length != sourceSkeleton.BoneAbsoluteTransforms.Length || this.CharacterBones.Length != sourceSkeleton.BoneAbsoluteTransforms.Length)
                return false;

            for (int i = 0; i < this.CharacterBones.Length; i++)
            {
                this.CharacterBones[i].Transform.CopyAnimationStateFrom(ref sourceSkeleton.CharacterBones[i].Transform);
                this.BoneAbsoluteTransforms[i] = sourceSkeleton.BoneAbsoluteTransforms[i];
            }


            MarkPoseChanged();

            return true;
        }

        #region Event handling

        private void OnEntityModelsRefreshed(MyModelComponent.ModelChangedArgs modelChangedArgs)
        {
            ReloadBones();

            // Capsules are cleared when there is no definition or no mappings, so hit capsules
            // always match the current model.
            if (Definition != null && Definition.RagdollBonesMappings.Count > 0)
            {
                CreateBodyCapsulesForHits(Definition.RagdollBonesMappings);
            }
            else
            {
                m_bodyCapsuleInfo.Clear();
            }
        }

        #endregion

        #region Helper methods

        public MyCharacterBone GetClosestBone(Vector3D worldPos, out Matrix transform)
        {
            transform = Matrix.Identity;
            if (Entity == null || Entity.MarkedForClose || CharacterBones == null || BoneAbsoluteTransforms == null) 
                return null;

            // Moves the query point into the entity's unscaled local frame, where the bone
            // translations are compared.
            var localPos = Vector3D.Transform(worldPos, Entity.PositionComp.WorldMatrixInvScaled);

            MyCharacterBone bone = null;
            double closestDistanceSq = double.MaxValue;

            for (int i = 0; i < CharacterBones.Length; i++)
            {
                var distanceSq = (BoneAbsoluteTransforms[i].Translation - localPos).LengthSquared();
              
                // The bone == null test makes the first bone the initial candidate. Ties keep the
                // earlier bone, and null is returned only when there are no bones.
                if (bone == null || distanceSq < closestDistanceSq)
                {
                    bone = CharacterBones[i];
                    closestDistanceSq = (BoneAbsoluteTransforms[i].Translation - localPos).LengthSquared(); ;
                    transform = BoneAbsoluteTransforms[i];
                }
            }

            return bone;
        }

        #endregion
    }
}
