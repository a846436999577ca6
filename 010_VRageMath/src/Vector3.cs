/*
 * A single-precision 3-D vector for positions, directions and scales, with component-wise
 * operators, static helpers and a row-vector transform by Matrix that matches MatrixD's layout.
 * Rotation by a quaternion is done in double by Vector3D and narrowed back. The explicit cast from
 * Vector3D is where precision is lost.
 */
using System;
using System.Globalization;

namespace VRageMath
{
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X, Y, Z;

        public static readonly Vector3 Zero = new Vector3();
        public static readonly Vector3 One = new Vector3(1f);
        public static readonly Vector3 UnitX = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 UnitZ = new Vector3(0f, 0f, 1f);
        /// <summary>
        /// Static readonly fields initialize in textual order, so Up, Right, Forward and Backward
        /// must stay below the Unit fields they copy, or they would read zero.
        /// </summary>
        public static readonly Vector3 Up = UnitY;
        public static readonly Vector3 Right = UnitX;
        /// <summary>
        /// Forward is -Z, the same convention as MatrixD, whose Forward is the negated third row.
        /// </summary>
        public static readonly Vector3 Forward = -UnitZ;
        public static readonly Vector3 Backward = UnitZ;
        /// <summary>
        /// Min(MaxValue, p) returns p, so these values work as seeds for running minimum and
        /// maximum.
        /// </summary>
        public static readonly Vector3 MaxValue = new Vector3(float.MaxValue);
        public static readonly Vector3 MinValue = new Vector3(float.MinValue);

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        /// <summary>
        /// Each double is narrowed to float; values beyond the float range become infinity.
        /// </summary>
        public Vector3(double x, double y, double z) { X = (float)x; Y = (float)y; Z = (float)z; }
        public Vector3(float value) { X = Y = Z = value; }
        public Vector3(Vector2 v, float z) { X = v.X; Y = v.Y; Z = z; }
        /// <summary>
        /// W is dropped.
        /// </summary>
        public Vector3(Vector4 v) { X = v.X; Y = v.Y; Z = v.Z; }

        /// <summary>
        /// Product of the components: (2, 3, 4) gives 24, and a single negative component makes the
        /// result negative.
        /// </summary>
        public float Volume => X * Y * Z;

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
        public float LengthSquared() { return X * X + Y * Y + Z * Z; }
        public float Dot(Vector3 v) { return X * v.X + Y * v.Y + Z * v.Z; }

        /// <summary>Normalizes in place and returns the former length.</summary>
        public float Normalize()
        {
            // Example: (3, 4, 0) becomes (0.6, 0.8, 0) and 5 is returned; a zero vector stays zero
            // and 0 is returned.
            float len = Length();
            if (len > 0f) { float inv = 1f / len; X *= inv; Y *= inv; Z *= inv; }
            return len;
        }

        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static void Dot(ref Vector3 a, ref Vector3 b, out float result) { result = a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        public static float DistanceSquared(Vector3 a, Vector3 b) { return (a - b).LengthSquared(); }
        public static Vector3 Normalize(Vector3 v) { v.Normalize(); return v; }
        /// <summary>
        /// Narrows to float before normalizing, so the division runs in single precision.
        /// </summary>
        public static Vector3 Normalize(Vector3D v) { return Normalize((Vector3)v); }
        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z)); }
        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z)); }
        /// <summary>
        /// Takes Max against min first, then Min against max: v = 5 with the range 0 to 3 gives 3.
        /// If min exceeds max in a component, max wins.
        /// </summary>
        public static Vector3 Clamp(Vector3 v, Vector3 min, Vector3 max) { return Min(Max(v, min), max); }

        public static Vector3 Transform(Vector3 v, Matrix m) { Transform(ref v, ref m, out Vector3 r); return r; }
        public static Vector3 Transform(Vector3 v, ref Matrix m) { Transform(ref v, ref m, out Vector3 r); return r; }
        /// <summary>
        /// Row-vector product with an implied w of 1, so row 4 of the matrix is added. Example: (1,
        /// 0, 0) under a pure translation (0, 0, 5) gives (1, 0, 5).
        /// </summary>
        public static void Transform(ref Vector3 v, ref Matrix m, out Vector3 result)
        {
            result = new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }
        /// <summary>
        /// Widens to Vector3D, rotates there in double, and narrows back.
        /// </summary>
        public static Vector3 Transform(Vector3 v, Quaternion q) { return (Vector3)Vector3D.Transform(v, q); }

        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.X, -v.Y, -v.Z); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator +(Vector3 a, float b) { return new Vector3(a.X + b, a.Y + b, a.Z + b); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 a, float b) { return new Vector3(a.X - b, a.Y - b, a.Z - b); }
        public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3 operator *(float s, Vector3 a) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        /// <summary>
        /// Component-wise; a zero divisor component yields infinity or NaN in that component only.
        /// </summary>
        public static Vector3 operator /(Vector3 a, Vector3 b) { return new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z); }
        public static Vector3 operator /(Vector3 a, float s) { return new Vector3(a.X / s, a.Y / s, a.Z / s); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        /// <summary>
        /// Explicit because narrowing double to float can lose precision or overflow to infinity.
        /// </summary>
        public static explicit operator Vector3(Vector3D v) { return new Vector3(v.X, v.Y, v.Z); }

        public bool Equals(Vector3 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector3 v && this == v; }
        /// <summary>
        /// The two 397 multiplications make component order matter for the hash.
        /// </summary>
        public override int GetHashCode() { return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2}", X, Y, Z); }

        /// <summary>False when a component is not a number or infinite.</summary>
        public bool IsValid() { return !float.IsNaN(X) && !float.IsNaN(Y) && !float.IsNaN(Z) && !float.IsInfinity(X) && !float.IsInfinity(Y) && !float.IsInfinity(Z); }
    }
}
