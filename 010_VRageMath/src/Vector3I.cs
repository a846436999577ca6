/*
 * An integer 3D vector for grid and cell coordinates. It offers component-wise arithmetic,
 * conversions from Vector3D by floor, ceiling, rounding or sign, iteration over a box of cells,
 * and transforms by a MatrixI. It also provides equality and hashing, so values can serve as
 * dictionary keys through Comparer or the default comparer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VRageMath
{
    [Serializable]
    public struct Vector3I : IEquatable<Vector3I>
    {
        public int X, Y, Z;

        public static readonly Vector3I Zero = new Vector3I();
        public static readonly Vector3I One = new Vector3I(1);
        public static readonly Vector3I UnitX = new Vector3I(1, 0, 0);
        public static readonly Vector3I UnitY = new Vector3I(0, 1, 0);
        public static readonly Vector3I UnitZ = new Vector3I(0, 0, 1);
        public static readonly Vector3I Up = UnitY;
        /// <summary>
        /// Static readonly fields are initialized in textual order, so Up, Down, Right and Left
        /// must stay below UnitX and UnitY, or they would copy a still-zero vector.
        /// </summary>
        public static readonly Vector3I Down = -UnitY;
        public static readonly Vector3I Right = UnitX;
        public static readonly Vector3I Left = -UnitX;
        /// <summary>
        /// Forward is negative Z and Backward positive Z.
        /// </summary>
        public static readonly Vector3I Forward = -UnitZ;
        public static readonly Vector3I Backward = UnitZ;
        public static readonly Vector3I MaxValue = new Vector3I(int.MaxValue);
        public static readonly Vector3I MinValue = new Vector3I(int.MinValue);
        public static readonly EqualityComparer Comparer = new EqualityComparer();

        public Vector3I(int x, int y, int z) { X = x; Y = y; Z = z; }
        public Vector3I(int value) { X = Y = Z = value; }

        /// <summary>
        /// Floor and Ceiling differ from a plain int cast for negatives: Floor(-0.5) gives -1 where
        /// (int)-0.5 gives 0. Round uses Math.Round's default to-even rule, so 2.5 becomes 2 and
        /// 3.5 becomes 4.
        /// </summary>
        public static Vector3I Floor(Vector3D v) => new Vector3I((int)Math.Floor(v.X), (int)Math.Floor(v.Y), (int)Math.Floor(v.Z));
        public static Vector3I Ceiling(Vector3D v) => new Vector3I((int)Math.Ceiling(v.X), (int)Math.Ceiling(v.Y), (int)Math.Ceiling(v.Z));
        public static Vector3I Round(Vector3D v) => new Vector3I((int)Math.Round(v.X), (int)Math.Round(v.Y), (int)Math.Round(v.Z));
        /// <summary>+1 or -1 per component, zero counting as positive (see Vector3D.Sign).</summary>
        public static Vector3I Sign(Vector3D v) => new Vector3I(v.X < 0 ? -1 : 1, v.Y < 0 ? -1 : 1, v.Z < 0 ? -1 : 1);
        /// <summary>
        /// Math.Abs throws OverflowException for a component equal to int.MinValue.
        /// </summary>
        public static Vector3I Abs(Vector3I v) => new Vector3I(Math.Abs(v.X), Math.Abs(v.Y), Math.Abs(v.Z));
        public static Vector3I Min(Vector3I a, Vector3I b) => new Vector3I(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        public static Vector3I Max(Vector3I a, Vector3I b) => new Vector3I(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        public static void Min(ref Vector3I a, ref Vector3I b, out Vector3I result) { result = Min(a, b); }
        public static void Max(ref Vector3I a, ref Vector3I b, out Vector3I result) { result = Max(a, b); }
        /// <summary>
        /// Max is applied before Min, so where a component of min exceeds max, max wins: v=5,
        /// min=10, max=3 gives Max(5,10)=10, then Min(10,3)=3.
        /// </summary>
        public static Vector3I Clamp(Vector3I v, Vector3I min, Vector3I max) => Min(Max(v, min), max);
        /// <summary>
        /// Right-handed cross product: UnitX × UnitY = (0·0−0·1, 0·0−1·0, 1·1−0·0) = UnitZ.
        /// </summary>
        public static Vector3I Cross(Vector3I a, Vector3I b) => new Vector3I(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>Every cell from min to max, both inclusive, X fastest.</summary>
        public static IEnumerable<Vector3I> EnumerateRange(Vector3I min, Vector3I max)
        {
            // Lazy; yields nothing if any min component exceeds max. From (0,0,0) to (1,1,0) it
            // yields (0,0,0), (1,0,0), (0,1,0), (1,1,0).
            for (int z = min.Z; z <= max.Z; z++)
                for (int y = min.Y; y <= max.Y; y++)
                    for (int x = min.X; x <= max.X; x++)
                        yield return new Vector3I(x, y, z);
        }

        public static void Transform(ref Vector3I v, ref MatrixI m, out Vector3I result)
        {
            // Applies the rotation part first, then adds the translation.
            result = m.Translation + TransformNormal(v, ref m);
        }
        public static Vector3I TransformNormal(Vector3I v, ref MatrixI m)
        {
            // Each of the matrix's Right, Up and Backward is turned into an integer vector and
            // weighted by X, Y and Z; the sum is the transformed direction.
            return Base6Directions.GetIntVector(m.Right) * v.X + Base6Directions.GetIntVector(m.Up) * v.Y + Base6Directions.GetIntVector(m.Backward) * v.Z;
        }

        public static Vector3I operator -(Vector3I v) => new Vector3I(-v.X, -v.Y, -v.Z);
        public static Vector3I operator +(Vector3I a, Vector3I b) => new Vector3I(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        /// <summary>
        /// The int overloads add or subtract the scalar on every component.
        /// </summary>
        public static Vector3I operator +(Vector3I a, int b) => new Vector3I(a.X + b, a.Y + b, a.Z + b);
        public static Vector3I operator -(Vector3I a, Vector3I b) => new Vector3I(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3I operator -(Vector3I a, int b) => new Vector3I(a.X - b, a.Y - b, a.Z - b);
        public static Vector3I operator *(Vector3I a, Vector3I b) => new Vector3I(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Vector3I operator *(Vector3I a, int s) => new Vector3I(a.X * s, a.Y * s, a.Z * s);
        public static Vector3I operator *(int s, Vector3I a) => new Vector3I(a.X * s, a.Y * s, a.Z * s);
        /// <summary>
        /// Multiplying by a float leaves integers and returns a Vector3.
        /// </summary>
        public static Vector3 operator *(Vector3I a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator *(float s, Vector3I a) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        /// <summary>
        /// Integer division truncates toward zero, so (-3)/2 is -1, not the floor -2. A divisor of
        /// zero throws DivideByZeroException.
        /// </summary>
        public static Vector3I operator /(Vector3I a, int s) => new Vector3I(a.X / s, a.Y / s, a.Z / s);
        public static bool operator ==(Vector3I a, Vector3I b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3I a, Vector3I b) => !(a == b);
        public static implicit operator Vector3(Vector3I v) => new Vector3(v.X, v.Y, v.Z);

        public bool Equals(Vector3I other) => this == other;
        public override bool Equals(object obj) => obj is Vector3I v && this == v;
        /// <summary>
        /// Mixes components with 397, so axis-swapped vectors differ: (1,0,0) hashes to 157609 and
        /// (0,1,0) to 397.
        /// </summary>
        public override int GetHashCode() => (X * 397 ^ Y) * 397 ^ Z;
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "[X:{0}, Y:{1}, Z:{2}]", X, Y, Z);

        /// <summary>
        /// Uses the same equality and hash as the struct, for collections that take an explicit
        /// comparer.
        /// </summary>
        public class EqualityComparer : IEqualityComparer<Vector3I>
        {
            public bool Equals(Vector3I a, Vector3I b) => a == b;
            public int GetHashCode(Vector3I v) => v.GetHashCode();
        }
    }
}
