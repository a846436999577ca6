/*
 * Third-person camera that orbits its entity. MyThirdPersonCameraState holds the target offset,
 * pitch, yaw, distance and frame offset. Each setter clamps or wraps its value and invalidates the
 * owning camera's cache, so the next getter recomputes. ComputeWorldMatrix starts from the
 * entity's world matrix or a forced orientation, can realign up against gravity, applies yaw and
 * pitch, then shifts by target offset, distance and frame offset and adds shake. The state
 * round-trips through the third-person object builder, and OrientationLocked freezes the
 * orientation at the current world matrix.
 */
using VRageMath;
using VRageRender.Animations;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Definitions.Components.Camera;
using System;
using VRage.ObjectBuilders.Components.Camera;
using VRage.Components.Entity.Animations;

namespace VRage.Components.Entity.Camera
{ 
    /// <summary>
    /// Player state of a third-person camera.
    /// </summary>
    public struct MyThirdPersonCameraState
    {
        /// <summary>
        /// Offset on the X, Y, and Z axes applied to the target position in world space.
        /// </summary>
        private Vector3D m_targetOffset;

        /// <summary>
        /// Pitch of the camera orientation.
        /// </summary>
        private float m_pitch;

        /// <summary>
        /// Yaw of the camera orientation.
        /// </summary>
        private float m_yaw;

        /// <summary>
        /// Distance of the camera along the local Z axis of its transform, starting from the target.
        /// </summary>
        private float m_distance;

        /// <summary>
        /// Vertical and horizontal position of the camera in viewport coordinates (-1..1, -1..1).
        /// </summary>
        private Vector2 m_frameOffset;

        /// <summary>
        /// Back-reference so the setters can invalidate the cache and read Definition. The state is
        /// a struct, so copies share this reference but not the values.
        /// </summary>
        readonly MyThirdPersonCameraComponent m_camera;

        public float Pitch
        {
            get
            {
                return m_pitch;
            }
            set
            {
                // Limited to plus or minus a quarter turn so the orbit cannot pass over the top
                // and flip.
                m_pitch = MathHelper.Clamp(value, -MathHelper.PiOver2, MathHelper.PiOver2);
                m_camera.InvalidateCachedValues();
            }
        }

        public Vector3D TargetOffset
        {
            get
            {
                return m_targetOffset;
            }
            set
            {
                m_targetOffset = value;
                m_camera.InvalidateCachedValues();
            }
        }

        public float Yaw
        {
            get
            {
                return m_yaw;
            }
            set
            {
                // WrapAngle keeps yaw within -π..π, e.g. 4 becomes 4 - 2π ≈ -2.283.
                m_yaw = MathHelper.WrapAngle(value);
                m_camera.InvalidateCachedValues();
            }
        }

        public float Distance
        {
            get
            {
                return m_distance;
            }
            set
            {
                if (m_camera.Definition != null)
                {
                    // With a definition the distance is kept within its Min/MaxDistance, e.g. the
                    // default 4 with a range of 2 to 3 becomes 3; without one it is only kept
                    // non-negative.
                    m_distance = MathHelper.Clamp(value, m_camera.Definition.MinDistance, m_camera.Definition.MaxDistance);
                }
                else
                {
                    m_distance = MathHelper.Max(value, 0);
                }
                m_camera.InvalidateCachedValues();
            }
        }

        public Vector2 FrameOffset
        {
            get
            {
                return m_frameOffset;
            }
            set
            {
                m_frameOffset = value;
                m_camera.InvalidateCachedValues();
            }
        }

        /// <summary>
        /// When set, this replaces yaw, pitch and gravity alignment entirely; only its rotation is
        /// used, since the translation is overwritten with the entity's position.
        /// </summary>
        public MatrixD? ForcedOrientation;

        public MyThirdPersonCameraState(MyThirdPersonCameraComponent camera)
        {
            m_camera = camera;
            // Definition is still null when this runs from the component constructor, so the
            // offset is zero until Init re-creates the state.
            m_targetOffset = camera.Definition != null ? camera.Definition.TargetOffset : Vector3D.Zero;

            m_pitch = 0;

            m_yaw = 0;

            m_distance = 0;

            m_frameOffset = new Vector2();

            ForcedOrientation = null;
        }
    }

    /// <summary>
    /// Third person camera state, including position and orientation (giving behind the
    /// scene glimpse) targeting an entity and it's skeleton.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_ThirdPersonCameraComponent))]
    public class MyThirdPersonCameraComponent : MyCameraComponent
    {
        MyThirdPersonCameraComponentDefinition m_definition;
        public MyThirdPersonCameraState State;
        public MyThirdPersonCameraComponent()
        {
            // Created before any definition is known, so the distance here is only limited to be
            // non-negative.
            State = new MyThirdPersonCameraState(this);
            State.Distance = DEFAULT_CAMERA_DISTANCE;
        }

        public MyThirdPersonCameraComponentDefinition Definition { get { return m_definition; } }

        MyCharacterBone[] m_characterBones;
        public void TranslateBonesToMatchCamera()
        {
            if (m_characterBones == null)
            {
                return;
            }
            // Only acts when the distance is below MinDistance + UnsafeThreshold. For example,
            // with Min 1, threshold 0.5 and distance 1.2, diff is 1.2 - 1 + 0.5 = 0.7, and every
            // bone is shifted 0.7 along Z.
            if (State.Distance >= Definition.MinDistance + Definition.UnsafeThreshold)
            {
                return;
            }
            float diff = State.Distance - Definition.MinDistance + Definition.UnsafeThreshold;
            Vector3 translation = new Vector3(0, 0, diff);
            MyCharacterBone.TranslateAllBones(m_characterBones, translation);
        }

        public const float DEFAULT_CAMERA_DISTANCE = 4f;

        protected override MatrixD ComputeWorldMatrix()
        {
            if (Entity == null || Entity.PositionComp == null)
            {
                return MatrixD.Identity;
            }
            MatrixD entityMatrix = Entity.PositionComp.WorldMatrix;

            MatrixD result = entityMatrix;
            if (State.ForcedOrientation.HasValue)
            {
                MatrixD overridenOrientation = State.ForcedOrientation.Value;
                // Keeps the entity's position while taking the forced rotation.
                overridenOrientation.Translation = result.Translation;
                result = overridenOrientation;
            }
            else
            {
                // Rotate camera to face your view direction (based on mouse position).
                if (GravityVecProvider != null)
                {
                    Vector3D gravityVec = GravityVecProvider(result.Translation);
                    // A near-zero gravity vector is ignored and the entity's own up is kept.
                    if (gravityVec.LengthSquared() > 1e-10f)
                    {
                        gravityVec.Normalize();
                        var dot = Math.Abs(gravityVec.Dot(entityMatrix.Forward));
                        // Skips realignment when gravity is almost parallel to forward, where the
                        // cross products below would collapse toward zero.
                        if (dot <= 0.9999899864196777)
                        {
                            // Up is set to oppose gravity. Right and forward are then rebuilt from
                            // cross products so the three axes stay mutually perpendicular, and
                            // are normalised.
                            result.Up = -gravityVec;
                            result.Right = Vector3D.Cross(result.Forward, result.Up);
                            result.Forward = Vector3D.Cross(result.Up, result.Right);

                            result.Right = Vector3D.Normalize(result.Right);
                            result.Forward = Vector3D.Normalize(result.Forward);
                        }
                    }
                }
                Quaternion pitch = Quaternion.CreateFromAxisAngle(Vector3.Right, State.Pitch);
                // Yaw about up is combined with pitch about right, and the result is multiplied in
                // front of the base matrix, so both rotate within the camera's own frame.
                result = MatrixD.CreateFromQuaternion(Quaternion.CreateFromAxisAngle(Vector3.Up, State.Yaw) * pitch) * result;
            }

            // Translate the camera transform to target the world-space position for orientations.
            result.Translation += entityMatrix.Right * State.TargetOffset.X;
            // The target offset uses the entity's axes rather than the rotated camera's, so the
            // orbit pivot does not swing with yaw and pitch.
            result.Translation += entityMatrix.Up * State.TargetOffset.Y;
            result.Translation += entityMatrix.Backward * State.TargetOffset.Z;

            // Translate the camera transform along its local Z axis, starting from the target.
            result.Translation += result.Backward * State.Distance;

            // Offset the camera relative to the viewport.
            result.Translation += result.Right * State.FrameOffset.X;
            // The frame offset uses the camera's own right and up, shifting the view sideways and
            // vertically after the orbit.
            result.Translation += result.Up * State.FrameOffset.Y;

            // Add camera shake
            Shake.ComputeCameraShake(this, ref result);

            return result;
        }

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            var thirdPersonCameraDefinition = definition as MyThirdPersonCameraComponentDefinition;
            m_definition = thirdPersonCameraDefinition;
            // With a definition of another type, the state from the constructor is kept.
            if (m_definition == null)
            {
                return;
            }
            // Recreated so the target offset comes from the definition and the default distance is
            // clamped to its range.
            State = new MyThirdPersonCameraState(this);
            State.Distance = DEFAULT_CAMERA_DISTANCE;
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            // Assumes base.Serialize produced the third-person builder type named in the
            // MyComponent attribute.
            MyObjectBuilder_ThirdPersonCameraComponent serializedComponent = (MyObjectBuilder_ThirdPersonCameraComponent)base.Serialize(copy);
            serializedComponent.TargetOffset = State.TargetOffset;
            serializedComponent.Yaw = State.Yaw;
            serializedComponent.Pitch = State.Pitch;
            serializedComponent.Distance = State.Distance;
            serializedComponent.FrameOffset = State.FrameOffset;
            return serializedComponent;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            MyObjectBuilder_ThirdPersonCameraComponent thirdPersonCameraComponent = (MyObjectBuilder_ThirdPersonCameraComponent)builder;
            base.Deserialize(builder);

            // Values go through the setters, so loaded pitch, yaw and distance are clamped or
            // wrapped like live input.
            State.TargetOffset = thirdPersonCameraComponent.TargetOffset;
            State.Yaw = thirdPersonCameraComponent.Yaw;
            State.Pitch = thirdPersonCameraComponent.Pitch;
            State.Distance = thirdPersonCameraComponent.Distance;
            State.FrameOffset = thirdPersonCameraComponent.FrameOffset;
        }

        #region Debug functions
        public override string DebugName { get { return "Camera 3rd"; } }
        #endregion

        public bool OrientationLocked
        {
            get
            {
                return State.ForcedOrientation != null;
            }

            set
            {
                if (value)
                {
                    // Captures the current computed world matrix, recomputing it if the cache is
                    // stale; only its rotation takes effect later.
                    State.ForcedOrientation = GetWorldMatrix();
                }
                else
                {
                    State.ForcedOrientation = null;
                }
            }
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            var sk = Container.Get<MySkeletonComponent>();
            if (sk != null)
            {
                // Stores the bone array held by the skeleton at scene-add time;
                // TranslateBonesToMatchCamera shifts those bones.
                m_characterBones = sk.CharacterBones;
            }
        }
    }
}
