/*
 * Double-precision box and sphere with the same inclusive-edge overlap tests as the
 * single-precision types. Boxes start from CreateInvalid and grow with Include. Spheres start from
 * CreateInvalid with a negative radius, which Include treats as empty and replaces with the first
 * sphere given. Both float types widen into these implicitly and exactly. The sphere's Transform
 * scales the radius by the largest scale component, so it is never shrunk below the largest
 * stretch.
 */
using System;
using System.Globalization;

namespace VRageMath
{
    [Serializable]
    public struct BoundingBoxD : IEquatable<BoundingBoxD>
    {
        public Vector3D Min, Max;

        public BoundingBoxD(Vector3D min, Vector3D max) { Min = min; Max = max; }

        public Vector3D Center => (Min + Max) * 0.5;
        public Vector3D Size => Max - Min;
        public Vector3D HalfExtents => (Max - Min) * 0.5;

        /// <summary>Min above Max, so the first Include sets both.</summary>
        public static BoundingBoxD CreateInvalid() => new BoundingBoxD(Vector3D.MaxValue, Vector3D.MinValue);

        /// <summary>
        /// True once Min is not above Max on any axis, so a fresh CreateInvalid box fails until
        /// something is included.
        /// </summary>
        public bool IsValid() => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;

        /// <summary>
        /// The same in-place update and returned copy as the single-precision Include.
        /// </summary>
        public BoundingBoxD Include(Vector3D point) { Min = Vector3D.Min(Min, point); Max = Vector3D.Max(Max, point); return this; }
        public BoundingBoxD Include(ref Vector3D point) => Include(point);
        public BoundingBoxD Include(BoundingBoxD box) { Min = Vector3D.Min(Min, box.Min); Max = Vector3D.Max(Max, box.Max); return this; }
        public BoundingBoxD Include(ref BoundingBoxD box) => Include(box);

        /// <summary>Squared distance from the point to the nearest point of the box; 0 inside.</summary>
        public double DistanceSquared(Vector3D point) => Vector3D.DistanceSquared(point, Vector3D.Clamp(point, Min, Max));

        public bool Intersects(BoundingBoxD box) => Intersects(ref box);
        public bool Intersects(ref BoundingBoxD box)
        {
            // Inclusive on every axis: boxes that share only a face, edge or corner still
            // intersect.
            return Max.X >= box.Min.X && Min.X <= box.Max.X && Max.Y >= box.Min.Y && Min.Y <= box.Max.Y && Max.Z >= box.Min.Z && Min.Z <= box.Max.Z;
        }
        public bool Intersects(BoundingSphereD sphere) => Intersects(ref sphere);
        public bool Intersects(ref BoundingSphereD sphere)
        {
            // The nearest box point to the centre, compared squared against the radius. A centre
            // inside the box always hits.
            Vector3D closest = Vector3D.Clamp(sphere.Center, Min, Max);
            return Vector3D.DistanceSquared(sphere.Center, closest) <= sphere.Radius * sphere.Radius;
        }

        /// <summary>Returns the axis-aligned box around this box transformed by m.</summary>
        public BoundingBoxD Transform(MatrixD m) => Transform(ref m);
        public BoundingBoxD Transform(ref MatrixD m)
        {
            // Same fit as the float version: the new half extent on each axis sums absolute matrix
            // entries times the old half extents, then is re-centred on the transformed centre.
            Vector3D c = Vector3D.Transform(Center, ref m), h = HalfExtents;
            var e = new Vector3D(Math.Abs(m.M11) * h.X + Math.Abs(m.M21) * h.Y + Math.Abs(m.M31) * h.Z,
                Math.Abs(m.M12) * h.X + Math.Abs(m.M22) * h.Y + Math.Abs(m.M32) * h.Z,
                Math.Abs(m.M13) * h.X + Math.Abs(m.M23) * h.Y + Math.Abs(m.M33) * h.Z);
            return new BoundingBoxD(c - e, c + e);
        }

        public static bool operator ==(BoundingBoxD a, BoundingBoxD b) => a.Min == b.Min && a.Max == b.Max;
        public static bool operator !=(BoundingBoxD a, BoundingBoxD b) => !(a == b);
        public bool Equals(BoundingBoxD other) => this == other;
        public override bool Equals(object obj) => obj is BoundingBoxD b && this == b;
        public override int GetHashCode() => Min.GetHashCode() * 397 ^ Max.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{{Min:{0} Max:{1}}}", Min, Max);
        /// <summary>
        /// float to double is exact, so this conversion is implicit.
        /// </summary>
        public static implicit operator BoundingBoxD(BoundingBox box) => new BoundingBoxD(box.Min, box.Max);
    }

    [Serializable]
    public struct BoundingSphereD : IEquatable<BoundingSphereD>
    {
        public Vector3D Center;
        public double Radius;

        public BoundingSphereD(Vector3D center, double radius) { Center = center; Radius = radius; }

        /// <summary>
        /// A negative radius marks the sphere as empty. Include replaces it with the first sphere
        /// passed.
        /// </summary>
        public static BoundingSphereD CreateInvalid() => new BoundingSphereD(Vector3D.Zero, -1);

        /// <summary>
        /// Delegates to the box test with the roles swapped, passing this sphere by reference.
        /// </summary>
        public bool Intersects(BoundingBoxD box) => box.Intersects(ref this);
        /// <summary>The centre is transformed; the radius grows by the largest axis scale.</summary>
        public BoundingSphereD Transform(MatrixD m)
        {
            // The radius is multiplied by the largest of the three Scale components. With a Scale
            // of (1,2,3), a radius of 2 becomes 6.
            var s = m.Scale;
            return new BoundingSphereD(Vector3D.Transform(Center, m), Radius * Math.Max(s.X, Math.Max(s.Y, s.Z)));
        }

        /// <summary>Grows the sphere just enough to hold the other one too.</summary>
        public BoundingSphereD Include(BoundingSphereD sphere)
        {
            // An empty sphere simply becomes the other one.
            if (Radius < 0) return this = sphere;
            double d = Vector3D.Distance(Center, sphere.Center);
            // The other sphere already lies inside this one, so nothing changes.
            if (d + sphere.Radius <= Radius) return this;
            // This sphere lies inside the other one, so it is replaced. Concentric spheres always
            // end here or in the check above, so d is never zero below.
            if (d + Radius <= sphere.Radius) return this = sphere;
            // The new diameter runs from the far side of this sphere to the far side of the other:
            // d + Radius + sphere.Radius.
            double r = (d + Radius + sphere.Radius) / 2;
            // The centre moves toward the other sphere by the growth in radius. Example: centres 0
            // and 4, both radius 1, give d 4 and r 3. The centre moves 4 * (2 / 4) = 2, so it
            // lands at 2 with radius 3 and covers -1 to 5.
            Center += (sphere.Center - Center) * ((r - Radius) / d);
            Radius = r;
            return this;
        }

        public static bool operator ==(BoundingSphereD a, BoundingSphereD b) => a.Center == b.Center && a.Radius == b.Radius;
        public static bool operator !=(BoundingSphereD a, BoundingSphereD b) => !(a == b);
        public bool Equals(BoundingSphereD other) => this == other;
        public override bool Equals(object obj) => obj is BoundingSphereD b && this == b;
        public override int GetHashCode() => Center.GetHashCode() * 397 ^ Radius.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{{Center:{0} Radius:{1}}}", Center, Radius);
        public static implicit operator BoundingSphereD(BoundingSphere s) => new BoundingSphereD(s.Center, s.Radius);
    }
}
