/*
 * Holds a rigid transform as a quaternion plus a float position. The constructor normalizes the
 * matrix and extracts both values, and TransformMatrix rebuilds a matrix from just these two
 * fields, so any scale in the source is not kept.
 */
using System;

namespace VRageMath
{
    /// <summary>A rigid transform: rotation, then translation by Position.</summary>
    [Serializable]
    public struct MyTransform
    {
        public Quaternion Rotation;
        public Vector3 Position;

        public MyTransform(ref Matrix matrix)
        {
            Rotation = Quaternion.CreateFromRotationMatrix(Matrix.Normalize(matrix));
            Position = matrix.Translation;
        }

        public Matrix TransformMatrix
        {
            get { var m = Matrix.CreateFromQuaternion(Rotation); m.Translation = Position; return m; }
        }
    }
}
