/*
 * Single-precision axis-aligned box and sphere for overlap, segment and transform queries. A box
 * from CreateInvalid grows through Include and passes IsValid only after taking in at least one
 * point or box. Include and Translate change the box in place, then return a copy of the updated
 * value. Chaining a second call onto that return therefore updates only the copy, not the stored
 * box. Transform leaves this box untouched and fits a new box around the transformed one.
 * Double-precision values convert in only explicitly, rounding each component to float.
 */
using System;
using System.Globalization;

namespace VRageMath
{
    [Serializable]
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        /// <summary>
        /// Both corners are inclusive, and every test uses &lt;= and &gt;=. Boxes that only touch
        /// count as intersecting.
        /// </summary>
        public Vector3 Min, Max;

        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }

        public Vector3 Center => (Min + Max) * 0.5f;
        public Vector3 Size => Max - Min;
        public Vector3 HalfExtents => (Max - Min) * 0.5f;

        /// <summary>Min above Max, so the first Include sets both.</summary>
        public static BoundingBox CreateInvalid() => new BoundingBox(Vector3.MaxValue, Vector3.MinValue);
        /// <summary>
        /// halfExtent is applied to every component, giving a cube of side 2 * halfExtent around
        /// center.
        /// </summary>
        public static BoundingBox CreateFromHalfExtent(Vector3 center, float halfExtent) => new BoundingBox(center - halfExtent, center + halfExtent);

        /// <summary>
        /// A flat box, with Min equal to Max on some axis, still counts as valid.
        /// </summary>
        public bool IsValid() => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        /// <summary>
        /// Because this is a struct, the returned value is a copy made after both corners were
        /// widened.
        /// </summary>
        public BoundingBox Include(Vector3 point) { Min = Vector3.Min(Min, point); Max = Vector3.Max(Max, point); return this; }
        public BoundingBox Include(ref Vector3 point) => Include(point);
        public BoundingBox Include(BoundingBox box) { Min = Vector3.Min(Min, box.Min); Max = Vector3.Max(Max, box.Max); return this; }
        public BoundingBox Include(ref BoundingBox box) => Include(box);
        /// <summary>
        /// A negative size shrinks the box. Shrinking past the centre leaves Min above Max, and
        /// IsValid then fails.
        /// </summary>
        public void Inflate(float size) { Min -= new Vector3(size); Max += new Vector3(size); }
        public BoundingBox Translate(Vector3 vctTranlsation) { Min += vctTranlsation; Max += vctTranlsation; return this; }

        public bool Intersects(BoundingBox box) => Intersects(ref box);
        public bool Intersects(ref BoundingBox box)
        {
            // Overlap on all three axes independently. For example, X ranges [0,1] and [1,2] touch
            // and count as intersecting.
            return Max.X >= box.Min.X && Min.X <= box.Max.X && Max.Y >= box.Min.Y && Min.Y <= box.Max.Y && Max.Z >= box.Min.Z && Min.Z <= box.Max.Z;
        }
        public bool Intersects(BoundingSphere sphere) => Intersects(ref sphere);
        public bool Intersects(ref BoundingSphere sphere)
        {
            // Clamping the sphere centre into the box gives the nearest box point. The squared
            // comparison avoids a square root, and a centre inside the box gives distance 0, so
            // the result is true.
            Vector3 closest = Vector3.Clamp(sphere.Center, Min, Max);
            return Vector3.DistanceSquared(sphere.Center, closest) <= sphere.Radius * sphere.Radius;
        }

        /// <summary>Slab test against the segment; distance is from line.From to where it enters (0 when it starts inside).</summary>
        public bool Intersects(Line line, ref float distance)
        {
            // t is measured in multiples of Direction and kept within [0, Length]. The far end of
            // the segment is therefore From + Direction * Length.
            float tMin = 0f, tMax = line.Length;
            for (int i = 0; i < 3; i++)
            {
                float o = i == 0 ? line.From.X : i == 1 ? line.From.Y : line.From.Z;
                float d = i == 0 ? line.Direction.X : i == 1 ? line.Direction.Y : line.Direction.Z;
                float lo = i == 0 ? Min.X : i == 1 ? Min.Y : Min.Z, hi = i == 0 ? Max.X : i == 1 ? Max.Y : Max.Z;
                // The segment runs parallel to this pair of planes. It can hit only if its origin
                // already lies between them, and then this axis adds no limit.
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                // These are the entry and exit parameters for the two planes. They come out
                // reversed when d is negative, hence the swap.
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                // An empty interval means a miss. Example: From (-2,0,0), Direction (1,0,0),
                // Length 5, box [-1,1] on every axis. X limits t to [1,3], Y and Z are parallel
                // and inside, so distance is 1.
                if (tMin > tMax) return false;
            }
            // distance is written only on a hit. On a miss the caller's value is left as it was.
            distance = tMin;
            return true;
        }

        /// <summary>Returns the axis-aligned box around this box transformed by m.</summary>
        public BoundingBox Transform(Matrix m) => Transform(ref m);
        public BoundingBox Transform(ref Matrix m)
        {
            // Each new half extent is the sum of absolute matrix entries times the old half
            // extents. Example: CreateRotationY of 90° has |M31| = 1 and |M11| = 0, so the new X
            // extent is the old Z extent.
            Vector3 c = Vector3.Transform(Center, ref m), h = HalfExtents;
            var e = new Vector3(Math.Abs(m.M11) * h.X + Math.Abs(m.M21) * h.Y + Math.Abs(m.M31) * h.Z,
                Math.Abs(m.M12) * h.X + Math.Abs(m.M22) * h.Y + Math.Abs(m.M32) * h.Z,
                Math.Abs(m.M13) * h.X + Math.Abs(m.M23) * h.Y + Math.Abs(m.M33) * h.Z);
            return new BoundingBox(c - e, c + e);
        }

        public static bool operator ==(BoundingBox a, BoundingBox b) => a.Min == b.Min && a.Max == b.Max;
        public static bool operator !=(BoundingBox a, BoundingBox b) => !(a == b);
        public bool Equals(BoundingBox other) => this == other;
        public override bool Equals(object obj) => obj is BoundingBox b && this == b;
        public override int GetHashCode() => Min.GetHashCode() * 397 ^ Max.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{{Min:{0} Max:{1}}}", Min, Max);
        /// <summary>
        /// Each double is narrowed to float, so large coordinates lose precision.
        /// </summary>
        public static explicit operator BoundingBox(BoundingBoxD box) => new BoundingBox((Vector3)box.Min, (Vector3)box.Max);
    }

    [Serializable]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        public static bool operator ==(BoundingSphere a, BoundingSphere b) => a.Center == b.Center && a.Radius == b.Radius;
        public static bool operator !=(BoundingSphere a, BoundingSphere b) => !(a == b);
        public bool Equals(BoundingSphere other) => this == other;
        public override bool Equals(object obj) => obj is BoundingSphere b && this == b;
        public override int GetHashCode() => Center.GetHashCode() * 397 ^ Radius.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{{Center:{0} Radius:{1}}}", Center, Radius);
        public static explicit operator BoundingSphere(BoundingSphereD s) => new BoundingSphere((Vector3)s.Center, (float)s.Radius);
    }
}
