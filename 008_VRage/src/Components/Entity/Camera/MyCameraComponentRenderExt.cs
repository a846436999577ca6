/*
 * Sends a camera component's current view to the renderer: cached values are invalidated, the
 * world matrix is inverted into a view matrix, and both go out with the projection setup.
 */
using VRage.Components.Scene;
using VRage.Scene;
using VRage.Session;
using VRageMath;
using VRageRender;

namespace VRage.Components.Entity.Camera
{
    public static class MyCameraComponentRenderExt
    {
        /// <summary>
        /// Updates the render camera.
        /// </summary>
        public static void SubmitToRender(this MyCameraComponent camera)
        {
            camera.InvalidateCachedValues();

            MatrixD worldMatrix = camera.GetWorldMatrix();
            MatrixD viewMatrix = MatrixD.Invert(ref worldMatrix);
            MyCameraComponentProjectionSetup projection = camera.GetProjectionSetup();
            // The world matrix is passed next to its inverse, and its translation serves as the
            // camera position.
            MyRenderProxy.SetCameraViewMatrix(viewMatrix, projection.ProjectionMatrix, projection.FieldOfView, projection.NearPlane, projection.FarPlane, worldMatrix.Translation, 1, worldMatrix);
        }
    }
}
