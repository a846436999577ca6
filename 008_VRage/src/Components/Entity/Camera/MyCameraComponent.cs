/*
 * Base camera component that derives view, view-projection and frustum matrices from a world
 * matrix and caches them until they are invalidated. Each getter recomputes lazily when the cache
 * flag is clear. InvalidateCachedValues clears the flag; it is marked as a fixed update and is
 * also called after every projection change. A static ActiveCamera holds one active camera, runs
 * the deactivate and activate hooks on a switch and raises OnActiveCameraChanged. Subclasses
 * supply their own placement by overriding ComputeWorldMatrix.
 */
using System;
using System.Linq;
using VRage.Game;
using VRageMath;
using VRage.ObjectBuilders.Components.Camera;
using VRageRender;
using VRageRender.Utils;
using VRage.Game.Components;
using VRage.Systems;
using VRage.Engine;
using VRage.Definitions.Components.Camera;

namespace VRage.Components.Entity.Camera
{
    [MyComponent(typeof(MyObjectBuilder_CameraComponent))]
    public class MyCameraComponent : MyMultiComponent
    {
        private MyCameraComponentProjectionSetup m_projection;

        #region Cached data

        private MatrixD m_cachedWorld = MatrixD.Identity;
        private MatrixD m_cachedView = MatrixD.Identity;
        private MatrixD m_cachedViewProj = MatrixD.Identity;
        private BoundingFrustumD m_cachedFrustum = new BoundingFrustumD(MatrixD.Identity);
        /// <summary>
        /// Starts false so the first getter call computes real values.
        /// </summary>
        private bool m_validCache = false;

        #endregion

        public readonly MyCameraShake Shake = new MyCameraShake();

        public static MyCameraComponentProjectionSetup DefaultProjectionSetup;

        public static MyViewport DefaultViewport;

        public static MyCameraComponent ActiveCamera
        {
            get { return m_activeCamera; }
            // A null assignment is ignored, so the active camera cannot be cleared through this
            // setter.
            set
            {
                if (value != null)
                {
                    var oldVal = m_activeCamera;
                    // The old camera is deactivated only while its entity exists and is not
                    // closed.
                    if (m_activeCamera != null && m_activeCamera.Entity != null && !m_activeCamera.Entity.Closed)
                    {
                        m_activeCamera.OnDeactivateCamera();
                    }
                    m_activeCamera = value;

                    value.OnActivateCamera();

                    // Reassigning the current camera still runs deactivate, activate and the
                    // event, with oldCamera equal to newCamera.
                    OnActiveCameraChanged?.Invoke(oldVal, m_activeCamera);
                }
            }
        }
        private static MyCameraComponent m_activeCamera;

        public delegate void ActiveCameraChangedDelegate(MyCameraComponent oldCamera, MyCameraComponent newCamera);
        public static event ActiveCameraChangedDelegate OnActiveCameraChanged;

        /// <summary>
        /// Function that will provide gravity vector for given world position. Can be null
        /// </summary>
        public static Func<Vector3D, Vector3D> GravityVecProvider;

        /// <summary>
        /// Fills in the shared defaults; an instance's own projection stays a default struct until
        /// SetProjection, which Init calls.
        /// </summary>
        static MyCameraComponent()
        {
            DefaultProjectionSetup.FieldOfView = 1.0f;
            DefaultProjectionSetup.AspectRatio = 1.0f;
            DefaultProjectionSetup.NearPlane = 0.10f;
            DefaultProjectionSetup.FarPlane = 10000.0f;

            DefaultProjectionSetup.BuildPerspectiveMatrix();
        }

        public override bool IsSerialized
        {
            get
            {
                return true;
            }
        }

        public MyCameraComponent()
        {
        }

        protected virtual MatrixD ComputeWorldMatrix()
        {
            return Entity.WorldMatrix;
        }

        private void RecomputeCachedValues()
        {
            if (Entity == null || Entity.MarkedForClose)
            {
                // Marks the cache valid without recomputing, so getters keep returning the last
                // values, or identity if nothing was ever computed.
                m_validCache = true;
                return;
            }

            m_cachedWorld = ComputeWorldMatrix();
            MatrixD.Invert(ref m_cachedWorld, out m_cachedView);

            // View comes first, then projection; the frustum is built from this combined matrix.
            m_cachedViewProj = m_cachedView * GetProjectionSetup().ProjectionMatrix;
            m_cachedFrustum = new BoundingFrustumD(m_cachedViewProj);
            m_validCache = true;
        }

        public MyCameraComponentProjectionSetup GetProjectionSetup()
        {
            return m_projection;
        }

        public void SetProjection(float? fieldOfView = null, float? aspectRatio = null, float? nearPlane = null, float? farPlane = null)
        {
            if (fieldOfView.HasValue)
            {
                // Field of view is clamped between 1e-05 and 3.141583.
                m_projection.FieldOfView = MathHelper.Clamp(fieldOfView.Value, 1e-05f, 3.141583f);
            }
            else
            {
                m_projection.FieldOfView = DefaultProjectionSetup.FieldOfView;
            }

            m_projection.AspectRatio = aspectRatio ?? DefaultProjectionSetup.AspectRatio;
            // Null arguments fall back to the defaults, so a plain SetProjection() restores them.
            // Near is at least 0.01 and far is at least near + 0.01, e.g. near 5 with far 2 gives
            // far 5.01.
            m_projection.NearPlane = MathHelper.Max(nearPlane ?? DefaultProjectionSetup.NearPlane, 0.01f);
            m_projection.FarPlane = MathHelper.Max(farPlane ?? DefaultProjectionSetup.FarPlane, m_projection.NearPlane + 0.01f);

            m_projection.BuildPerspectiveMatrix();
            InvalidateCachedValues();
        }

        [FixedUpdate(true, -1)]
        public void InvalidateCachedValues()
        {
            m_validCache = false;
        }

        public MatrixD GetViewMatrix()
        {
            if (!m_validCache)
            {
                RecomputeCachedValues();
            }
            return m_cachedView;
        }

        public MatrixD GetWorldMatrix()
        {
            if (!m_validCache)
            {
                RecomputeCachedValues();
            }
            return m_cachedWorld;
        }

        public Vector3D GetPosition()
        {
            if (!m_validCache)
            {
                RecomputeCachedValues();
            }
            return m_cachedWorld.Translation;
        }

        public MatrixD GetViewProjMatrix()
        {
            if (!m_validCache)
            {
                RecomputeCachedValues();
            }
            return m_cachedViewProj;
        }

        public BoundingFrustumD GetCameraFrustum()
        {
            if (!m_validCache)
            {
                RecomputeCachedValues();
            }
            return m_cachedFrustum;
        }

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            SetProjection();
        }

        public virtual void DebugDraw()
        {
            if (Entity == null || Entity.Closed)
            {
                MyUpdateComponent.Static.RemoveFixedUpdate(DebugDraw);
            }
            MatrixD viewMatrix = GetViewMatrix();
            // Inverting the view matrix gives back the world matrix, so this is the camera
            // position.
            Vector3D pos = MatrixD.Invert(viewMatrix).Translation;

            MatrixD projMatrix = GetProjectionSetup().ProjectionMatrix;

            MyDebugDrawHelper.DrawFrustum(viewMatrix * projMatrix);
            MyDebugDrawHelper.DrawNamedPoint(pos, DebugName);
        }

        protected virtual void OnActivateCamera()
        {
        }

        protected virtual void OnDeactivateCamera()
        {
        }
    }
}
