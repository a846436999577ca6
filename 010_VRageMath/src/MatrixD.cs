/*
 * A 4×4 double-precision matrix for transforms in which points are row vectors multiplied on the
 * left. Rows one to three hold the basis axes and row four holds the translation, which is how
 * Vector3D.Transform reads them. The Create methods build rotations, translations and world frames
 * from copies of Identity. Multiply chains transforms so that a * b applies a first and then b,
 * and Invert undoes one. Quaternion.CreateFromRotationMatrix reads only the upper 3×3 block, so
 * OrientedBoundingBoxD passes matrices through Normalize first to leave only the rotation.
 */
using System;
using System.Globalization;

namespace VRageMath
{
    [Serializable]
    public struct MatrixD : IEquatable<MatrixD>
    {
        /// <summary>
        /// Sixteen elements named by row, then column. Because this is a struct, an assignment
        /// copies all of them, and the Create methods rely on that when they edit a copy of
        /// Identity.
        /// </summary>
        public double M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        /// <summary>
        /// Ones on the diagonal, so it leaves any point unchanged. The Create methods copy it
        /// rather than share it, so their edits never reach it.
        /// </summary>
        public static readonly MatrixD Identity = new MatrixD(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        public MatrixD(double m11, double m12, double m13, double m14, double m21, double m22, double m23, double m24, double m31, double m32, double m33, double m34, double m41, double m42, double m43, double m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34; M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        // Row vectors: Right is row 1, Up row 2, Backward row 3, Translation row 4.
        public Vector3D Right { get => new Vector3D(M11, M12, M13); set { M11 = value.X; M12 = value.Y; M13 = value.Z; } }
        /// <summary>
        /// Each row setter writes only the first three columns, so M14, M24 and M34 keep their
        /// values.
        /// </summary>
        public Vector3D Up { get => new Vector3D(M21, M22, M23); set { M21 = value.X; M22 = value.Y; M23 = value.Z; } }
        public Vector3D Backward { get => new Vector3D(M31, M32, M33); set { M31 = value.X; M32 = value.Y; M33 = value.Z; } }
        /// <summary>
        /// Forward is stored negated in row 3: reading it flips Backward, and setting it writes the
        /// negation. For Identity, Forward is (0, 0, -1).
        /// </summary>
        public Vector3D Forward { get => -Backward; set => Backward = -value; }
        public Vector3D Translation { get => new Vector3D(M41, M42, M43); set { M41 = value.X; M42 = value.Y; M43 = value.Z; } }
        /// <summary>
        /// Lengths of the three basis rows, unaffected by translation. CreateWorld output gives (1,
        /// 1, 1), and a matrix whose rows were scaled by 2, 3 and 4 gives (2, 3, 4).
        /// </summary>
        public Vector3D Scale => new Vector3D(Right.Length(), Up.Length(), Backward.Length());

        /// <summary>
        /// Works on a copy of this struct and zeroes only the first three entries of row 4; M44 and
        /// the fourth column are kept.
        /// </summary>
        public MatrixD GetOrientation() { var m = this; m.M41 = m.M42 = m.M43 = 0; return m; }

        public static MatrixD CreateTranslation(Vector3D position) => CreateTranslation(position.X, position.Y, position.Z);
        /// <summary>
        /// Starts from Identity so the basis rows stay unit axes. Under Vector3D.Transform a point
        /// p then maps to p + (x, y, z).
        /// </summary>
        public static MatrixD CreateTranslation(double x, double y, double z) { var m = Identity; m.M41 = x; m.M42 = y; m.M43 = z; return m; }

        /// <summary>
        /// With row vectors, (0, 1, 0) becomes (0, cos, sin) and (0, 0, 1) becomes (0, -sin, cos).
        /// At 90 degrees, Y therefore maps to +Z and Z maps to -Y.
        /// </summary>
        public static MatrixD CreateRotationX(double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians);
            var m = Identity; m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c; return m;
        }

        /// <summary>
        /// Expects a unit quaternion, because the diagonal uses 1 - 2(...) in place of the w²
        /// terms, which is exact only when x² + y² + z² + w² = 1. Example: (sin(a/2), 0, 0,
        /// cos(a/2)) gives M22 = cos a and M23 = 2·x·w = sin a, the same as CreateRotationX(a). The
        /// identity quaternion gives Identity.
        /// </summary>
        public static MatrixD CreateFromQuaternion(Quaternion q)
        {
            double x = q.X, y = q.Y, z = q.Z, w = q.W;
            return new MatrixD(1 - 2 * (y * y + z * z), 2 * (x * y + z * w), 2 * (z * x - y * w), 0,
                2 * (x * y - z * w), 1 - 2 * (z * z + x * x), 2 * (y * z + x * w), 0,
                2 * (z * x + y * w), 2 * (y * z - x * w), 1 - 2 * (y * y + x * x), 0, 0, 0, 0, 1);
        }

        /// <summary>Forward and up need not be exactly perpendicular; up is re-orthogonalised.</summary>
        public static MatrixD CreateWorld(Vector3D position, Vector3D forward, Vector3D up)
        {
            // Backward is the negated forward, so the Forward property of the result points along
            // the given forward.
            Vector3D z = Vector3D.Normalize(-forward);
            // up × backward gives the right axis. If up is parallel to forward, the cross product
            // is zero, Normalize leaves it zero, and the basis collapses.
            Vector3D x = Vector3D.Normalize(Vector3D.Cross(up, z));
            // Computed rather than taken from up, so the three rows are mutually perpendicular.
            // Both inputs are already unit and perpendicular, so no normalizing is needed.
            // Example: forward (0, 0, -1) with up (0, 1, 0) gives the identity basis.
            Vector3D y = Vector3D.Cross(z, x);
            var m = Identity; m.Right = x; m.Up = y; m.Backward = z; m.Translation = position; return m;
        }
        /// <summary>
        /// Translation only; the orientation stays the identity.
        /// </summary>
        public static MatrixD CreateWorld(Vector3D position) => CreateTranslation(position);
        /// <summary>
        /// The ref arguments are only read. The quaternion's rotation fills the upper block, and
        /// position replaces the first three entries of row 4.
        /// </summary>
        public static MatrixD CreateTranslationOrientation(ref Vector3D position, ref Quaternion orientation)
        {
            var m = CreateFromQuaternion(orientation); m.Translation = position; return m;
        }

        /// <summary>Rescales Right, Up and Backward to unit length; translation is kept.</summary>
        public static MatrixD Normalize(MatrixD m)
        {
            // Each row is normalized on its own, so the angles between rows are unchanged and a
            // sheared matrix stays sheared. Zero-length rows stay zero, and the translation is
            // kept.
            m.Right = Vector3D.Normalize(m.Right); m.Up = Vector3D.Normalize(m.Up); m.Backward = Vector3D.Normalize(m.Backward);
            return m;
        }

        /// <summary>
        /// Works on its own copy of m and forwards to the ref overload.
        /// </summary>
        public static MatrixD Invert(MatrixD m) { Invert(ref m, out MatrixD r); return r; }
        public static void Invert(ref MatrixD m, out MatrixD result)
        {
            // The 2×2 minors of rows 1 and 2 (a0..a5) and of rows 3 and 4 (b0..b5). By Laplace
            // expansion, the determinant and every cofactor are built from these twelve values.
            double a0 = m.M11 * m.M22 - m.M12 * m.M21, a1 = m.M11 * m.M23 - m.M13 * m.M21, a2 = m.M11 * m.M24 - m.M14 * m.M21;
            double a3 = m.M12 * m.M23 - m.M13 * m.M22, a4 = m.M12 * m.M24 - m.M14 * m.M22, a5 = m.M13 * m.M24 - m.M14 * m.M23;
            double b0 = m.M31 * m.M42 - m.M32 * m.M41, b1 = m.M31 * m.M43 - m.M33 * m.M41, b2 = m.M31 * m.M44 - m.M34 * m.M41;
            double b3 = m.M32 * m.M43 - m.M33 * m.M42, b4 = m.M32 * m.M44 - m.M34 * m.M42, b5 = m.M33 * m.M44 - m.M34 * m.M43;
            // The determinant comes from the paired minors; its reciprocal is taken once and
            // multiplied into each cofactor. A singular matrix gives a zero determinant, so inv
            // becomes infinity and the result holds infinities or NaN; no exception is thrown.
            // Example: CreateTranslation(1, 2, 3) inverts to CreateTranslation(-1, -2, -3).
            double inv = 1 / (a0 * b5 - a1 * b4 + a2 * b3 + a3 * b2 - a4 * b1 + a5 * b0);
            result = new MatrixD(
                (m.M22 * b5 - m.M23 * b4 + m.M24 * b3) * inv, (-m.M12 * b5 + m.M13 * b4 - m.M14 * b3) * inv,
                (m.M42 * a5 - m.M43 * a4 + m.M44 * a3) * inv, (-m.M32 * a5 + m.M33 * a4 - m.M34 * a3) * inv,
                (-m.M21 * b5 + m.M23 * b2 - m.M24 * b1) * inv, (m.M11 * b5 - m.M13 * b2 + m.M14 * b1) * inv,
                (-m.M41 * a5 + m.M43 * a2 - m.M44 * a1) * inv, (m.M31 * a5 - m.M33 * a2 + m.M34 * a1) * inv,
                (m.M21 * b4 - m.M22 * b2 + m.M24 * b0) * inv, (-m.M11 * b4 + m.M12 * b2 - m.M14 * b0) * inv,
                (m.M41 * a4 - m.M42 * a2 + m.M44 * a0) * inv, (-m.M31 * a4 + m.M32 * a2 - m.M34 * a0) * inv,
                (-m.M21 * b3 + m.M22 * b1 - m.M23 * b0) * inv, (m.M11 * b3 - m.M12 * b1 + m.M13 * b0) * inv,
                (-m.M41 * a3 + m.M42 * a1 - m.M43 * a0) * inv, (m.M31 * a3 - m.M32 * a1 + m.M33 * a0) * inv);
        }

        /// <summary>
        /// Row-by-column product. All sixteen sums are evaluated before r is assigned, so r may be
        /// the same variable as a or b.
        /// </summary>
        public static void Multiply(ref MatrixD a, ref MatrixD b, out MatrixD r)
        {
            r = new MatrixD(
                a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41, a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
                a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43, a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
                a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41, a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
                a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43, a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
                a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41, a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
                a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43, a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
                a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41, a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
                a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43, a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44);
        }
        /// <summary>
        /// With points as row vectors, v * (a * b) applies a first and then b. So
        /// CreateRotationX(t) * CreateTranslation(p) rotates about the origin and then moves by p,
        /// while the reverse order also rotates the translation.
        /// </summary>
        public static MatrixD operator *(MatrixD a, MatrixD b) { Multiply(ref a, ref b, out MatrixD r); return r; }
        /// <summary>
        /// Exact element comparison with no tolerance; a NaN element makes a matrix unequal even to
        /// itself.
        /// </summary>
        public static bool operator ==(MatrixD a, MatrixD b)
        {
            return a.M11 == b.M11 && a.M12 == b.M12 && a.M13 == b.M13 && a.M14 == b.M14 && a.M21 == b.M21 && a.M22 == b.M22 && a.M23 == b.M23 && a.M24 == b.M24
                && a.M31 == b.M31 && a.M32 == b.M32 && a.M33 == b.M33 && a.M34 == b.M34 && a.M41 == b.M41 && a.M42 == b.M42 && a.M43 == b.M43 && a.M44 == b.M44;
        }
        public static bool operator !=(MatrixD a, MatrixD b) => !(a == b);

        public bool Equals(MatrixD other) => this == other;
        public override bool Equals(object obj) => obj is MatrixD m && this == m;
        /// <summary>
        /// Hashes only the first three columns (the Right, Up, Backward and Translation vectors),
        /// so M14, M24, M34 and M44 do not affect it, and equal matrices still hash alike. Because
        /// * binds tighter than ^, only the individual hashes are scaled before the XOR.
        /// </summary>
        public override int GetHashCode() => Right.GetHashCode() ^ Up.GetHashCode() * 7 ^ Backward.GetHashCode() * 13 ^ Translation.GetHashCode() * 31;
        public override string ToString()
        {
            // Uses the current culture, so the decimal separator follows the thread's settings.
            // The doubled braces print literal braces.
            return string.Format(CultureInfo.CurrentCulture, "{{M11:{0} M12:{1} M13:{2} M14:{3}}} {{M21:{4} M22:{5} M23:{6} M24:{7}}} {{M31:{8} M32:{9} M33:{10} M34:{11}}} {{M41:{12} M42:{13} M43:{14} M44:{15}}}",
                M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        /// <summary>
        /// Copies all sixteen elements of a Matrix. Because the conversion is implicit, a Matrix
        /// can be passed wherever a MatrixD parameter is expected.
        /// </summary>
        public static implicit operator MatrixD(Matrix m)
        {
            return new MatrixD(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
        }
    }
}
