/*
 * Small value types for two floats, two integers and four floats, each with component-wise
 * arithmetic, exact equality and a hash mixed with 397. Vector4 also feeds the Vector3 and
 * Vector3D constructors, which drop its W.
 */
using System;
using System.Globalization;

namespace VRageMath
{
    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X, Y;

        public static readonly Vector2 Zero = new Vector2();

        public Vector2(float x, float y) { X = x; Y = y; }
        /// <summary>
        /// Fills both components with the same value.
        /// </summary>
        public Vector2(float value) { X = Y = value; }

        public float Length() => (float)Math.Sqrt(X * X + Y * Y);

        public static Vector2 operator -(Vector2 v) => new Vector2(-v.X, -v.Y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        /// <summary>
        /// Component-wise product, not a dot product: (2, 3) * (4, 5) is (8, 15).
        /// </summary>
        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
        public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);
        public static Vector2 operator *(float s, Vector2 a) => new Vector2(a.X * s, a.Y * s);
        /// <summary>
        /// There is no zero check: dividing by 0 gives infinities, or NaN for a component that is
        /// itself zero.
        /// </summary>
        public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.X / s, a.Y / s);
        /// <summary>
        /// Exact float comparison with no tolerance: NaN components never compare equal, while 0
        /// and -0 do.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public bool Equals(Vector2 other) => this == other;
        public override bool Equals(object obj) => obj is Vector2 v && this == v;
        /// <summary>
        /// The 397 multiplier mixes X before the XOR, so swapped values such as (1, 2) and (2, 1)
        /// do not simply cancel to the same hash.
        /// </summary>
        public override int GetHashCode() => X.GetHashCode() * 397 ^ Y.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1}", X, Y);
    }

    [Serializable]
    public struct Vector2I : IEquatable<Vector2I>
    {
        public int X, Y;

        public Vector2I(int x, int y) { X = x; Y = y; }
        /// <summary>
        /// Fills both components with the same value.
        /// </summary>
        public Vector2I(int value) { X = Y = value; }

        /// <summary>
        /// Integer arithmetic on each component; this type has no division operator.
        /// </summary>
        public static Vector2I operator +(Vector2I a, Vector2I b) => new Vector2I(a.X + b.X, a.Y + b.Y);
        public static Vector2I operator -(Vector2I a, Vector2I b) => new Vector2I(a.X - b.X, a.Y - b.Y);
        public static Vector2I operator *(Vector2I a, int s) => new Vector2I(a.X * s, a.Y * s);
        public static bool operator ==(Vector2I a, Vector2I b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2I a, Vector2I b) => !(a == b);

        public bool Equals(Vector2I other) => this == other;
        public override bool Equals(object obj) => obj is Vector2I v && this == v;
        /// <summary>
        /// The multiplication happens before the XOR; unless overflow checking is turned on, a
        /// large X wraps silently.
        /// </summary>
        public override int GetHashCode() => X * 397 ^ Y;
        /// <summary>
        /// Unlike Vector2, the text is bracketed and comma-separated: (3, 4) prints as [X:3, Y:4].
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "[X:{0}, Y:{1}]", X, Y);
    }

    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        /// <summary>
        /// All four components, W included, take part in every operator.
        /// </summary>
        public static Vector4 operator +(Vector4 a, Vector4 b) => new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
        public static Vector4 operator *(Vector4 a, float s) => new Vector4(a.X * s, a.Y * s, a.Z * s, a.W * s);
        /// <summary>
        /// Scalar-first form that forwards to the vector-first operator.
        /// </summary>
        public static Vector4 operator *(float s, Vector4 a) => a * s;
        public static bool operator ==(Vector4 a, Vector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);

        public bool Equals(Vector4 other) => this == other;
        public override bool Equals(object obj) => obj is Vector4 v && this == v;
        /// <summary>
        /// Chains each component through the 397 multiplier so that order matters.
        /// </summary>
        public override int GetHashCode() => ((X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode()) * 397 ^ W.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "X:{0} Y:{1} Z:{2} W:{3}", X, Y, Z, W);
    }
}
