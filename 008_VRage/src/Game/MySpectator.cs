using VRageMath;

namespace VRage.Game
{
    public enum MySpectatorCameraMovementEnum
    {
        UserInput
    }

    /// <summary>
    /// A free camera: a position and an orientation. Moves are along the camera's own axes (X right, Y up,
    /// -Z forward), 0.01 units per input unit; rotations are 0.005 radians per input unit, pitch about the camera's
    /// right, yaw about the world up and roll about the view direction.
    /// </summary>
    public class MySpectator
    {
        private const double MOVE_SPEED = 0.01, ROTATION_SPEED = 0.005;
        private MatrixD m_orientation = MatrixD.Identity;

        public Vector3D Position { get; set; }
        public Vector3D Target { get; set; }
        public MySpectatorCameraMovementEnum SpectatorCameraMovement { get; set; }

        /// <summary>
        /// Turns the camera to look from Position at Target with the world up above; looking straight up or down,
        /// world -Z is above. A target at the position leaves the orientation as it is.
        /// </summary>
        public void UpdateOrientation()
        {
            Vector3D forward = Target - Position;
            if (forward.LengthSquared() < 1e-12)
                return;
            forward.Normalize();
            Vector3D up = Vector3D.Cross(forward, Vector3D.Up).LengthSquared() < 1e-12 ? -Vector3D.UnitZ : Vector3D.Up;
            m_orientation = MatrixD.CreateWorld(Vector3D.Zero, forward, up);
        }

        public MatrixD GetViewMatrix()
        {
            return MatrixD.Invert(MatrixD.CreateWorld(Position, m_orientation.Forward, m_orientation.Up));
        }

        public void MoveAndRotate(Vector3 moveIndicator, Vector2 rotationIndicator, float rollIndicator)
        {
            Position += Vector3D.TransformNormal(moveIndicator, m_orientation) * MOVE_SPEED;
            m_orientation = m_orientation * Rotation(m_orientation.Right, rotationIndicator.X) * Rotation(Vector3D.Up, rotationIndicator.Y);
            m_orientation = m_orientation * Rotation(m_orientation.Forward, rollIndicator);
            m_orientation = MatrixD.CreateWorld(Vector3D.Zero, m_orientation.Forward, m_orientation.Up);
        }

        private static MatrixD Rotation(Vector3D axis, float amount)
        {
            return MatrixD.CreateFromQuaternion(Quaternion.CreateFromAxisAngle((Vector3)axis, (float)(amount * ROTATION_SPEED)));
        }
    }
}
