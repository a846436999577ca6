/*
 * An oriented box in double precision: built from a matrix, or from an axis-aligned box plus a
 * transform, then moved by further matrices and tested against axis-aligned boxes. Orientation is
 * a float quaternion whose rotated unit axes, returned by Axis, form the box's local frame, and
 * HalfExtent is measured along those axes. Transform, GetAABB and Intersects rebuild the axes from
 * Orientation on every call, so Orientation must stay a unit quaternion.
 */
using System;

namespace VRageMath
{
    /// <summary>A box of half size HalfExtent around Center, rotated by Orientation.</summary>
    [Serializable]
    public struct OrientedBoundingBoxD
    {
        public Vector3D Center;
        public Vector3D HalfExtent;
        public Quaternion Orientation;

        public OrientedBoundingBoxD(Vector3D center, Vector3D halfExtents, Quaternion orientation)
        {
            Center = center; HalfExtent = halfExtents; Orientation = orientation;
        }

        /// <summary>The box in the space that transform maps it to; scale along the rows scales the extents.</summary>
        public OrientedBoundingBoxD(BoundingBoxD box, MatrixD transform)
        {
            // The center goes through the full transform, translation included.
            Center = Vector3D.Transform(box.Center, transform);
            // Component-wise product: half extents (1, 1, 1) under a matrix whose rows have
            // lengths (2, 3, 4) give HalfExtent (2, 3, 4).
            HalfExtent = box.HalfExtents * transform.Scale;
            Orientation = Quaternion.CreateFromRotationMatrix(MatrixD.Normalize(transform));
        }

        /// <summary>The unit cube (half extent 0.5) mapped by the matrix.</summary>
        public OrientedBoundingBoxD(MatrixD matrix)
        {
            Center = matrix.Translation;
            // Half the row lengths: a matrix with scale (10, 2, 2) gives HalfExtent (5, 1, 1).
            HalfExtent = matrix.Scale * 0.5;
            Orientation = Quaternion.CreateFromRotationMatrix(MatrixD.Normalize(matrix));
        }

        /// <summary>
        /// World direction of the box's local axis i. Any i other than 0 or 1 yields the Z axis,
        /// and Get treats the index the same way.
        /// </summary>
        Vector3D Axis(int i) => Vector3D.Transform(i == 0 ? Vector3D.UnitX : i == 1 ? Vector3D.UnitY : Vector3D.UnitZ, Orientation);
        static double Get(Vector3D v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;

        public void Transform(MatrixD matrix) => Transform(ref matrix);
        /// <summary>Exact for rotation, translation and scale along the box's own axes.</summary>
        public void Transform(ref MatrixD matrix)
        {
            // The scale along each box axis is the length of that axis after the matrix's 3×3
            // part, so a matrix that scales only along the box's own axes multiplies the extents
            // exactly.
            Vector3D scale = new Vector3D(Vector3D.TransformNormal(Axis(0), matrix).Length(),
                Vector3D.TransformNormal(Axis(1), matrix).Length(), Vector3D.TransformNormal(Axis(2), matrix).Length());
            Center = Vector3D.Transform(Center, matrix);
            HalfExtent *= scale;
            // By the quaternion product order, the old orientation applies first and the matrix's
            // rotation second. Normalizing keeps the float quaternion at unit length across
            // repeated calls.
            Orientation = Quaternion.Normalize(Quaternion.CreateFromRotationMatrix(MatrixD.Normalize(matrix)) * Orientation);
        }

        public BoundingBoxD GetAABB()
        {
            // e sums the absolute components of each scaled axis, which is the half-size of the
            // smallest enclosing axis-aligned box. Example: half extents (1, 1, 1) rotated 45
            // degrees about Y give e ≈ (1.414, 1, 1.414).
            Vector3D a0 = Axis(0) * HalfExtent.X, a1 = Axis(1) * HalfExtent.Y, a2 = Axis(2) * HalfExtent.Z;
            Vector3D e = Vector3D.Abs(a0) + Vector3D.Abs(a1) + Vector3D.Abs(a2);
            return new BoundingBoxD(Center - e, Center + e);
        }

        public bool Intersects(ref BoundingBox box)
        {
            BoundingBoxD b = box;
            return Intersects(ref b);
        }

        /// <summary>Separating axis test over the 3 + 3 face axes and the 9 edge cross axes.</summary>
        public bool Intersects(ref BoundingBoxD box)
        {
            // t0 is the offset from this box's center to the other box's center, in world axes.
            Vector3D hb = box.HalfExtents, t0 = box.Center - Center;
            var R = new double[3, 3];
            var AbsR = new double[3, 3];
            var t = new double[3];
            for (int i = 0; i < 3; i++)
            {
                Vector3D a = Axis(i);
                // t holds that offset in this box's axes. R[i, j] is world component j of axis i,
                // which also rotates the world-aligned box into this box's frame.
                t[i] = Vector3D.Dot(t0, a);
                for (int j = 0; j < 3; j++)
                {
                    R[i, j] = Get(a, j);
                    // The small constant keeps the nine cross-axis tests from rejecting when two
                    // edges are nearly parallel and their cross product nearly vanishes.
                    AbsR[i, j] = Math.Abs(R[i, j]) + 1e-9;
                }
            }
            // Tests this box's axes: the projected center distance is compared with this half
            // extent plus the other box's projected radius.
            for (int i = 0; i < 3; i++)
            {
                double rb = hb.X * AbsR[i, 0] + hb.Y * AbsR[i, 1] + hb.Z * AbsR[i, 2];
                if (Math.Abs(t[i]) > Get(HalfExtent, i) + rb) return false;
            }
            // Tests the world axes: the offset's world component j is rebuilt from t and R.
            for (int j = 0; j < 3; j++)
            {
                double ra = HalfExtent.X * AbsR[0, j] + HalfExtent.Y * AbsR[1, j] + HalfExtent.Z * AbsR[2, j];
                if (Math.Abs(t[0] * R[0, j] + t[1] * R[1, j] + t[2] * R[2, j]) > ra + Get(hb, j)) return false;
            }
            // Tests the nine cross products of this box's axis i with world axis j. Any separating
            // axis means no overlap, and boxes that only touch count as intersecting because the
            // tests use >.
            for (int i = 0; i < 3; i++)
            {
                int i1 = (i + 1) % 3, i2 = (i + 2) % 3;
                for (int j = 0; j < 3; j++)
                {
                    int j1 = (j + 1) % 3, j2 = (j + 2) % 3;
                    double ra = Get(HalfExtent, i1) * AbsR[i2, j] + Get(HalfExtent, i2) * AbsR[i1, j];
                    double rb = Get(hb, j1) * AbsR[i, j2] + Get(hb, j2) * AbsR[i, j1];
                    if (Math.Abs(t[i2] * R[i1, j] - t[i1] * R[i2, j]) > ra + rb) return false;
                }
            }
            return true;
        }
    }
}
