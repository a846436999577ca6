/*
 * Builds a first-person camera matrix for an entity. When the component is added to a scene, it
 * finds the skeleton and the head bone named by the definition kept from Init. ComputeWorldMatrix
 * then places the camera at that bone's world position, or at the entity position when there is no
 * head bone. It orients the camera from CameraOffset and the entity's world matrix, can level it
 * against gravity, applies the clamped pitch and finally adds camera shake. Pitch is the only
 * value this class adds to its object builder.
 */
using System;
using VRage.Components.Entity.Animations;
using VRage.Components.Entity.Fractures;
using VRage.Components.Entity.Physics;
using VRage.Components.Scene;
using VRage.Definitions.Components.Camera;
using VRage.Entity;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.ObjectBuilders.Components.Camera;
using VRage.Scene;
using VRageMath;
using VRageRender;
using VRageRender.Animations;
using VRageRender.Import;

namespace VRage.Components.Entity.Camera
{
    [MyComponent(typeof(MyObjectBuilder_FirstPersonCameraComponent))]
    public class MyFirstPersonCameraComponent : MyCameraComponent
    {
        /// <summary>
        /// Only the rotation of this offset reaches the result; its translation is overwritten when
        /// ComputeWorldMatrix sets the final position.
        /// </summary>
        public MatrixD CameraOffset = MatrixD.Identity;

        private MyCharacterBone m_headBone;
        private float m_pitch;
        private MySkeletonComponent m_skeleton;

        private MyFirstPersonCameraComponentDefinition m_definition;

        public float Pitch
        {
            get
            {
                return m_pitch;
            }
            set
            {
                // Clamped to ±π/2, so setting 2.0 stores about 1.5708.
                m_pitch = MathHelper.Clamp(value, -MathHelper.PiOver2, MathHelper.PiOver2);
                InvalidateCachedValues();
            }
        }

        /// <summary>
        /// Shifts every bone by the head bone's horizontal offset with Y zeroed, so the head ends
        /// up over the skeleton origin on X and Z while heights stay unchanged; a head at (0.3,
        /// 1.7, -0.1) moves all bones by (-0.3, 0, 0.1).
        /// </summary>
        public void TranslateBonesToMatchCamera()
        {
            if (m_skeleton == null || m_skeleton.CharacterBones == null || m_headBone == null)
                return;

            // The cached bone is compared with the skeleton's bone at its index. A mismatch means
            // the bone array was replaced, so the head bone is looked up again by name, and the
            // method stops if none is found.
            if (m_skeleton.CharacterBones[m_headBone.Index] != m_headBone)
            {
                int index;
                m_headBone = m_skeleton.FindBone(m_definition.HeadBone, out index);
                if (m_headBone == null)
                    return;
            }

            Vector3 translation = m_headBone.Transform.AbsoluteTransform.Position;
            translation.Y = 0;

            MyCharacterBone.TranslateAllBones(m_skeleton.CharacterBones, -translation);
        }

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            var cameraDefinition = definition as MyFirstPersonCameraComponentDefinition;
            // A definition of any other type leaves m_definition as it was.
            if (cameraDefinition == null)
                return;
            m_definition = cameraDefinition;
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var ob = (MyObjectBuilder_FirstPersonCameraComponent)base.Serialize(copy);
            ob.Pitch = m_pitch;
            return ob;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            MyObjectBuilder_FirstPersonCameraComponent ob = (MyObjectBuilder_FirstPersonCameraComponent)builder;
            base.Deserialize(ob);
            // Assigned through the property so the loaded value is clamped.
            Pitch = ob.Pitch;
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            m_skeleton = Container.Get<MySkeletonComponent>();

            // Without a skeleton or a head bone name, m_headBone stays null and the camera uses
            // the entity position.
            if (m_skeleton != null
                && m_definition.HeadBone != null)
            {
                int boneIndex;
                m_headBone = m_skeleton.FindBone(m_definition.HeadBone, out boneIndex);
            }
        }

        protected override MatrixD ComputeWorldMatrix()
        {
            if (Entity == null || Entity.PositionComp == null) return MatrixD.Identity;

            Vector3D position;
            if (m_headBone != null)
            {
                // The bone position is in entity space and is carried into world space by the
                // entity's world matrix.
                Vector3D headPosition = m_headBone.Transform.AbsoluteTransform.Position;
                MatrixD entityWorld = Entity.PositionComp.WorldMatrix;
                position = Vector3D.Transform(ref headPosition, ref entityWorld);
            }
            else
            {
                position = Entity.PositionComp.GetPosition();
            }
            var world = CameraOffset * Entity.PositionComp.WorldMatrix;
            // With a gravity provider, the basis is rebuilt with Up opposite to gravity, Right and
            // Forward taken from cross products, then normalized. This is skipped for near-zero
            // gravity (squared length at most 1e-10) and when gravity is almost parallel to
            // Forward (|dot| above 0.99999), where the cross products would collapse.
            if (GravityVecProvider != null)
            {
                var grav = GravityVecProvider(world.Translation);
                if (grav.LengthSquared() > 0.0000000001f)
                {
                    grav.Normalize();
                    if (Math.Abs(grav.Dot(world.Forward)) <= 0.99999f)
                    {
                        world.Up = -grav;
                        world.Right = Vector3D.Cross(world.Forward, world.Up);
                        world.Forward = Vector3D.Cross(world.Up, world.Right);
                        world.Right = Vector3D.Normalize(world.Right);
                        world.Forward = Vector3D.Normalize(world.Forward);
                    }
                }
            }
            // Pitch is a rotation about the camera's own X axis, applied in front of the oriented
            // basis.
            world = MatrixD.CreateRotationX(m_pitch) * world;
            world.Translation = position;

            // Shake runs last so its offset lands on top of the final position.
            Shake.ComputeCameraShake(this, ref world);

            return world;
        }

        public override string DebugName
        {
            get
            {
                return "Camera 1st";
            }
        }
    }
}
