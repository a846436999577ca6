/*
 * A double-precision 3-D vector used for world positions and by MatrixD and OrientedBoundingBoxD.
 * Vector3 and Vector3I widen into it implicitly, while going back to Vector3 needs an explicit
 * cast. Transform applies a MatrixD's rotation and translation, TransformNormal applies only its
 * 3×3 part, and the quaternion overload rotates without any matrix.
 */
using System;
using System.Globalization;

namespace VRageMath
{
    [Serializable]
    public struct Vector3D : IEquatable<Vector3D>
    {
        public double X, Y, Z;

        public static readonly Vector3D Zero = new Vector3D();
        public static readonly Vector3D UnitX = new Vector3D(1.0, 0.0, 0.0);
        public static readonly Vector3D UnitY = new Vector3D(0.0, 1.0, 0.0);
        public static readonly Vector3D UnitZ = new Vector3D(0.0, 0.0, 1.0);
        public static readonly Vector3D Up = UnitY;
        /// <summary>
        /// Seeds for running bounds: Min(MaxValue, p) and Max(MinValue, p) both return p.
        /// </summary>
        public static readonly Vector3D MaxValue = new Vector3D(double.MaxValue);
        public static readonly Vector3D MinValue = new Vector3D(double.MinValue);

        public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3D(double value) { X = Y = Z = value; }
        /// <summary>
        /// W is dropped.
        /// </summary>
        public Vector3D(Vector4 v) { X = v.X; Y = v.Y; Z = v.Z; }

        public double Length() { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        public double LengthSquared() { return X * X + Y * Y + Z * Z; }
        public double Dot(Vector3D v) { return X * v.X + Y * v.Y + Z * v.Z; }
        /// <summary>
        /// Forwards to the static Cross, so a.Cross(b) equals Cross(a, b), not Cross(b, a).
        /// </summary>
        public Vector3D Cross(Vector3D v) { return Cross(this, v); }

        /// <summary>Normalizes in place and returns the former length.</summary>
        public double Normalize()
        {
            double len = Length();
            // A zero length skips the division, so a zero vector stays zero and 0 is returned.
            if (len > 0.0) { double inv = 1.0 / len; X *= inv; Y *= inv; Z *= inv; }
            return len;
        }

        public static double Dot(Vector3D a, Vector3D b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static void Dot(ref Vector3D a, ref Vector3D b, out double result) { result = a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        /// <summary>
        /// Right-handed: Cross(UnitX, UnitY) is UnitZ, and swapping the arguments negates the
        /// result.
        /// </summary>
        public static Vector3D Cross(Vector3D a, Vector3D b) { return new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        public static double Distance(Vector3D a, Vector3D b) { return (a - b).Length(); }
        /// <summary>
        /// Skips the square root, which is enough when distances are only compared.
        /// </summary>
        public static double DistanceSquared(Vector3D a, Vector3D b) { return (a - b).LengthSquared(); }
        public static Vector3D Normalize(Vector3D v) { v.Normalize(); return v; }
        public static Vector3D Min(Vector3D a, Vector3D b) { return new Vector3D(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)); }
        public static Vector3D Max(Vector3D a, Vector3D b) { return new Vector3D(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z)); }
        /// <summary>+1 or -1 per component; zero counts as positive, so multiplying by the result twice restores a value.</summary>
        public static Vector3D Sign(Vector3D v) => new Vector3D(v.X < 0 ? -1 : 1, v.Y < 0 ? -1 : 1, v.Z < 0 ? -1 : 1);
        /// <summary>
        /// OrientedBoundingBoxD.GetAABB sums these to find the enclosing extents.
        /// </summary>
        public static Vector3D Abs(Vector3D v) { return new Vector3D(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z)); }
        /// <summary>
        /// If min exceeds max in a component, max wins.
        /// </summary>
        public static Vector3D Clamp(Vector3D v, Vector3D min, Vector3D max) { return Min(Max(v, min), max); }
        /// <summary>
        /// t is not clamped. Example: a = (0, 0, 0), b = (10, 0, 0) and t = 0.25 give (2.5, 0, 0),
        /// while t = 2 extrapolates to (20, 0, 0).
        /// </summary>
        public static Vector3D Lerp(Vector3D a, Vector3D b, double t) { return a + (b - a) * t; }

        public static Vector3D Transform(Vector3D v, MatrixD m) { Transform(ref v, ref m, out Vector3D r); return r; }
        public static Vector3D Transform(Vector3D v, ref MatrixD m) { Transform(ref v, ref m, out Vector3D r); return r; }
        /// <summary>
        /// Multiplies the point as a row vector with w taken as 1, so M41..M43 are added. The
        /// fourth column is ignored, so no projective divide happens.
        /// </summary>
        public static void Transform(ref Vector3D v, ref MatrixD m, out Vector3D result)
        {
            result = new Vector3D(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }
        public static Vector3D TransformNormal(Vector3D v, MatrixD m) { TransformNormal(ref v, ref m, out Vector3D r); return r; }
        /// <summary>
        /// The same product without row 4, for directions, since translation must not move a
        /// direction. OrientedBoundingBoxD.Transform uses it to measure scale along its axes.
        /// </summary>
        public static void TransformNormal(ref Vector3D v, ref MatrixD m, out Vector3D result)
        {
            result = new Vector3D(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
        }
        /// <summary>Rotates v by q (v + 2w(q x v) + 2q x (q x v)).</summary>
        public static Vector3D Transform(Vector3D v, Quaternion q)
        {
            // u is the vector part of q; q must be unit for the result to be a pure rotation.
            var u = new Vector3D(q.X, q.Y, q.Z);
            var t = 2.0 * Cross(u, v);
            // Example: q = (0, 0, √½, √½), a quarter turn about Z, with v = (1, 0, 0) gives t =
            // (0, 2·√½, 0), q.W·t = (0, 1, 0) and Cross(u, t) = (-1, 0, 0), so the result is (0,
            // 1, 0).
            return v + q.W * t + Cross(u, t);
        }

        public static Vector3D operator -(Vector3D v) { return new Vector3D(-v.X, -v.Y, -v.Z); }
        public static Vector3D operator +(Vector3D a, Vector3D b) { return new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3D operator +(Vector3D a, double b) { return new Vector3D(a.X + b, a.Y + b, a.Z + b); }
        public static Vector3D operator -(Vector3D a, Vector3D b) { return new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3D operator -(Vector3D a, double b) { return new Vector3D(a.X - b, a.Y - b, a.Z - b); }
        public static Vector3D operator *(Vector3D a, Vector3D b) { return new Vector3D(a.X * b.X, a.Y * b.Y, a.Z * b.Z); }
        public static Vector3D operator *(Vector3D a, double s) { return new Vector3D(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3D operator *(double s, Vector3D a) { return new Vector3D(a.X * s, a.Y * s, a.Z * s); }
        /// <summary>
        /// Component-wise; a zero divisor component yields infinity or NaN in that component only.
        /// </summary>
        public static Vector3D operator /(Vector3D a, Vector3D b) { return new Vector3D(a.X / b.X, a.Y / b.Y, a.Z / b.Z); }
        public static Vector3D operator /(Vector3D a, double s) { return new Vector3D(a.X / s, a.Y / s, a.Z / s); }
        /// <summary>
        /// Exact comparison with no tolerance; NaN components never compare equal.
        /// </summary>
        public static bool operator ==(Vector3D a, Vector3D b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3D a, Vector3D b) { return !(a == b); }
        public static implicit operator Vector3D(Vector3 v) { return new Vector3D(v.X, v.Y, v.Z); }
        /// <summary>
        /// Each int converts to double exactly.
        /// </summary>
        public static implicit operator Vector3D(Vector3I v) { return new Vector3D(v.X, v.Y, v.Z); }

        public bool Equals(Vector3D other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector3D v && this == v; }
        public override int GetHashCode() { return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2}", X, Y, Z); }
        /// <summary>
        /// Formats each component with the given numeric format under the current culture before
        /// placing it, so "F2" prints two decimals per component.
        /// </summary>
        public string ToString(string format) { return string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2}", X.ToString(format), Y.ToString(format), Z.ToString(format)); }
    }
}
