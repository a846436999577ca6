/*
 * A float quaternion used for rotations. It is built from an axis and angle, from yaw, pitch and
 * roll, or from a rotation matrix, combined with the product operator, and consumed by
 * MatrixD.CreateFromQuaternion and Vector3D.Transform. Those consumers assume unit length, and
 * Normalize restores it after float arithmetic drifts.
 */
using System;
using System.Globalization;

namespace VRageMath
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X, Y, Z, W;

        /// <summary>
        /// (0, 0, 0, 1) is the no-rotation value; Zero, which is all zeros, is not a rotation.
        /// </summary>
        public static readonly Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);
        public static readonly Quaternion Zero = new Quaternion();

        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
        public void Normalize()
        {
            float len = Length();
            // A zero quaternion is left unchanged rather than divided by zero.
            if (len > 0f) { float inv = 1f / len; X *= inv; Y *= inv; Z *= inv; W *= inv; }
        }
        public static Quaternion Normalize(Quaternion q) { q.Normalize(); return q; }

        /// <summary>
        /// axis is not normalized, so the result is unit only if axis is. Example: axis (0, 1, 0)
        /// with angle π gives about (0, 1, 0, 0), a half turn about Y.
        /// </summary>
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float s = (float)Math.Sin(angle * 0.5f);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(angle * 0.5f));
        }

        /// <summary>Roll about Z, then pitch about X, then yaw about Y.</summary>
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            // The half-angle terms are computed in double and the result is narrowed to float
            // once; zero angles give Identity.
            double sr = Math.Sin(roll * 0.5), cr = Math.Cos(roll * 0.5);
            double sp = Math.Sin(pitch * 0.5), cp = Math.Cos(pitch * 0.5);
            double sy = Math.Sin(yaw * 0.5), cy = Math.Cos(yaw * 0.5);
            return new Quaternion((float)(cy * sp * cr + sy * cp * sr), (float)(sy * cp * cr - cy * sp * sr),
                (float)(cy * cp * sr - sy * sp * cr), (float)(cy * cp * cr + sy * sp * sr));
        }

        public static Quaternion CreateFromRotationMatrix(MatrixD m)
        {
            // Reads only the upper 3×3 block, which must be a pure rotation; callers holding
            // scaled matrices normalize them first.
            double x, y, z, w, trace = m.M11 + m.M22 + m.M33;
            // A positive trace means w² = (trace + 1) / 4 > 1/4, so dividing by s is well
            // conditioned. Otherwise the branch picks the largest diagonal element to keep s away
            // from zero. Example: Identity has trace 3, giving s = 2, w = 1 and x, y, z = 0.
            if (trace > 0.0)
            {
                double s = Math.Sqrt(trace + 1.0), inv = 0.5 / s;
                w = s * 0.5; x = (m.M23 - m.M32) * inv; y = (m.M31 - m.M13) * inv; z = (m.M12 - m.M21) * inv;
            }
            else if (m.M11 >= m.M22 && m.M11 >= m.M33)
            {
                // A half turn about X (diagonal 1, -1, -1, trace -1) lands here: s = 2, x = 1, and
                // the other components are 0.
                double s = Math.Sqrt(1.0 + m.M11 - m.M22 - m.M33), inv = 0.5 / s;
                x = 0.5 * s; y = (m.M12 + m.M21) * inv; z = (m.M13 + m.M31) * inv; w = (m.M23 - m.M32) * inv;
            }
            else if (m.M22 > m.M33)
            {
                double s = Math.Sqrt(1.0 + m.M22 - m.M11 - m.M33), inv = 0.5 / s;
                x = (m.M21 + m.M12) * inv; y = 0.5 * s; z = (m.M32 + m.M23) * inv; w = (m.M31 - m.M13) * inv;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m.M33 - m.M11 - m.M22), inv = 0.5 / s;
                x = (m.M31 + m.M13) * inv; y = (m.M32 + m.M23) * inv; z = 0.5 * s; w = (m.M12 - m.M21) * inv;
            }
            // Computed in double and narrowed to float only at the end.
            return new Quaternion((float)x, (float)y, (float)z, (float)w);
        }

        /// <summary>Hamilton product: the result rotates by b first, then by a.</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.X * b.W + b.X * a.W + (a.Y * b.Z - a.Z * b.Y),
                a.Y * b.W + b.Y * a.W + (a.Z * b.X - a.X * b.Z),
                a.Z * b.W + b.Z * a.W + (a.X * b.Y - a.Y * b.X),
                a.W * b.W - (a.X * b.X + a.Y * b.Y + a.Z * b.Z));
        }
        /// <summary>
        /// Exact component comparison, so q and -q describe the same rotation but compare unequal.
        /// </summary>
        public static bool operator ==(Quaternion a, Quaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion other) => this == other;
        public override bool Equals(object obj) => obj is Quaternion q && this == q;
        public override int GetHashCode() => ((X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode()) * 397 ^ W.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2} W:{3}", X, Y, Z, W);
    }
}
