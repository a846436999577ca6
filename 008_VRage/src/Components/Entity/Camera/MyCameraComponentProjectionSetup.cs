using VRageMath;

namespace VRage.Components.Entity.Camera
{
    /// <summary>
    /// Snapshot of camera projection and setup used by rendering. All units are in meters.
    /// </summary>
    public struct MyCameraComponentProjectionSetup
    {
        public Matrix ProjectionMatrix;
        public float AspectRatio;
        public float FieldOfView;
        public float NearPlane;
        public float FarPlane;

        /// <summary>
        /// FieldOfView is passed straight to the perspective builder, which takes it in radians.
        /// NearPlane must be above zero and below FarPlane.
        /// </summary>
        public void BuildPerspectiveMatrix()
        {
            this.ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(this.FieldOfView, this.AspectRatio, this.NearPlane, this.FarPlane);
        }
    }
}
