/*
 * Maps grid-local positions to integer cell coordinates for a grid of cubes with edge m_size, and
 * answers spatial queries within the occupied range m_min..m_max. RaycastBlocks scales a segment
 * into cell units and trims it to that range with ClipLine and IntersectionT. It then clamps the
 * ends with GetGridPoint and walks the crossed cells one face at a time. CubesInSphere and
 * CubesInOBB take the shape's axis-aligned box, clamp it to the range and keep each cell the shape
 * touches. Every check treats cell i as covering [i, i+1) in cell units, so the range's upper face
 * is max + 1.
 */
using VRage.Utils;
using System;
using System.Collections.Generic;
using VRage;
using VRageMath;

namespace VRage.Components.Entity.CubeGrid
{
    /// <summary>
    /// Defines the local coordinate system of a cube grid.
    /// </summary>
    public struct MyGridGeometry
    {
        /// <summary>
        /// References the associated cube grid's block size.
        /// </summary>
        private float m_size;
        /// <summary>
        /// References the associated cube grid's smallest coordinates for any occupied cell.
        /// </summary>
        private Vector3I m_min;
        /// <summary>
        /// References the associated cube grid's largest coordinates for any occupied cell.
        /// </summary>
        private Vector3I m_max;

        public MyGridGeometry(float size, Vector3I min, Vector3I max)
        {
            m_size = size;
            m_min = min;
            m_max = max;
        }

        /// <summary>
        /// Floors each axis, so negative positions round down: with size 2.5, x = -0.1 gives -0.04
        /// and cell -1, while x = 3 gives 1.2 and cell 1.
        /// </summary>
        public Vector3I GridPosition(Vector3D localPos) { return Vector3I.Floor(localPos / m_size); }

        /// <summary>
        /// Returns the cell centre: cell 1 with size 2.5 gives 2.5 + 1.25 = 3.75 on each axis.
        /// </summary>
        public Vector3 BlockPosition(Vector3I gridPos) { return gridPos * m_size + m_size * 0.5f; }

        public BoundingBox CalculateBounds(Vector3I min, Vector3I max)
        {
            // Throws when any axis is inverted; otherwise the box corners are just min and max
            // scaled by the cell size.
            if (min.X > max.X || min.Y > max.Y || min.Z > max.Z)
                throw new ArgumentOutOfRangeException(min.ToString(), min, "min > max.");
            var minCoord = min * m_size;
            var maxCoord = max * m_size;
            return new BoundingBox(minCoord, maxCoord);
        }

        public IEnumerable<Vector3I> RaycastBlocks(Vector3D localStart, Vector3D localEnd)
        {
            var dir = localEnd - localStart;
            var gridStart = localStart / m_size;
            // A segment shorter than epsilon is treated as a point and yields at most the one cell
            // that contains it.
            if (MathHelper.IsZero(dir, MathHelper.EPSILON))
            {
                if (IsPointInside(gridStart, m_min, m_max))
                    yield return GetGridPoint(ref gridStart, m_min, m_max);
                yield break;
            }

            var gridEnd = localEnd / m_size;
            // Both ends are now in cell units; the segment is trimmed to the grid's box, and
            // nothing is yielded if it misses the box.
            if (!ClipLine(ref gridStart, ref gridEnd, m_min, m_max))
                yield break;
            var signDir = Vector3D.Sign(dir);
            var sign = Vector3I.Sign(dir);
            Vector3I current, endPoint;
            // Axes with a negative direction are mirrored by multiplying by sign, so the walk
            // below only ever increments coordinates; each yield multiplies by sign again to undo
            // this.
            current = GetGridPoint(ref gridStart, m_min, m_max) * sign;
            endPoint = GetGridPoint(ref gridEnd, m_min, m_max) * sign;
            dir *= signDir;
            gridStart *= signDir;
            double tMaxX, tMaxY, tMaxZ;
            double tDeltaX, tDeltaY, tDeltaZ;

            // tDelta is the share of the segment's parameter t (0 at start, 1 at end) needed to
            // cross one whole cell on this axis, and tMax is the t of the first boundary crossing.
            // Example: a mirrored start x = -2.3 gives Floor(-1.3) + 2.3 = 0.3 cells to the face
            // at original x = 2.
            tDeltaX = 1.0 / dir.X;
            tMaxX = tDeltaX * (Math.Floor(gridStart.X + 1) - gridStart.X);

            tDeltaY = 1.0 / dir.Y;
            tMaxY = tDeltaY * (Math.Floor(gridStart.Y + 1) - gridStart.Y);

            tDeltaZ = 1.0 / dir.Z;
            tMaxZ = tDeltaZ * (Math.Floor(gridStart.Z + 1) - gridStart.Z);

            // Each step yields the current cell, then advances the axis whose next boundary comes
            // first; on ties Y wins over X and Z, and Z wins over X. Stepping past the end cell on
            // the advanced axis stops the walk.
            while (current != endPoint)
            {
                yield return current * sign;
                if (tMaxX < tMaxZ)
                {
                    if (tMaxX < tMaxY)
                    {
                        tMaxX = tMaxX + tDeltaX;
                        if (++current.X > endPoint.X) yield break;
                    }
                    else
                    {
                        tMaxY = tMaxY + tDeltaY;
                        if (++current.Y > endPoint.Y) yield break;
                    }
                }
                else
                {
                    if (tMaxZ < tMaxY)
                    {
                        tMaxZ = tMaxZ + tDeltaZ;
                        if (++current.Z > endPoint.Z) yield break;
                    }
                    else
                    {
                        tMaxY = tMaxY + tDeltaY;
                        if (++current.Y > endPoint.Y) yield break;
                    }
                }
            }
            // Reached when current equals the end cell, so the end cell itself is yielded last.
            yield return current * sign;
        }

        /// <summary>
        /// Enumerate all the cubes inside a sphere.
        /// </summary>
        public IEnumerable<Vector3I> CubesInSphere(Vector3D position, double radius)
        {
            // Because this is an iterator, the exception is raised when enumeration starts, not
            // when the method is called.
            if (radius <= 0) throw new InvalidOperationException("Radius must be positive");
            // The candidate range is the sphere's axis-aligned box in cell units, floored and
            // ceiled outward, then clamped to the occupied range.
            Vector3I c0 = Vector3I.Floor((position - radius) / m_size);
            c0 = Vector3I.Max(c0, m_min);
            Vector3I c1 = Vector3I.Ceiling((position + radius) / m_size);
            c1 = Vector3I.Min(c1, m_max);
            // Centre and radius are divided by the size so the test runs in cell units, where cell
            // c occupies the unit box from c to c + 1.
            var sphere = new BoundingSphereD(position / m_size, radius / m_size);
            foreach (var cube in Vector3I.EnumerateRange(c0, c1))
            {
                if (sphere.Intersects(new BoundingBoxD(cube, cube + Vector3I.One)))
                    yield return cube;
            }
        }

        public IEnumerable<Vector3I> CubesInOBB(OrientedBoundingBoxD obb)
        {
            // Candidates come from the OBB's enclosing axis-aligned box, clamped to the occupied
            // range as in CubesInSphere.
            var aabb = obb.GetAABB();
            Vector3I c0 = Vector3I.Floor((aabb.Min) / m_size);
            c0 = Vector3I.Max(c0, m_min);
            Vector3I c1 = Vector3I.Ceiling((aabb.Max) / m_size);
            c1 = Vector3I.Min(c1, m_max);
            // Dividing centre and half extents by the size scales the box about the grid origin
            // into cell units; a uniform scale leaves the orientation unchanged.
            obb.HalfExtent /= m_size;
            obb.Center /= m_size;
            foreach (var cube in Vector3I.EnumerateRange(c0, c1))
            {
                var cubeBox = new BoundingBox(cube, cube + 1);
                if (obb.Intersects(ref cubeBox))
                    yield return cube;
            }
        }

        /// <summary>
        /// Helper function that clamps the point to the grid.
        /// </summary>
        private Vector3I GetGridPoint(ref Vector3D v, Vector3I min, Vector3I max)
        {
            Vector3I returnVoxelCoords = new Vector3I();
            // On each axis a point below min snaps both point and cell to min. A point at or
            // beyond max + 1 moves just below max + 1, so it still floors to max; otherwise the
            // cell is the floor. The point is updated through ref so RaycastBlocks computes tMax
            // from the clamped start.
            if (v.X < min.X)
            {
                v.X = returnVoxelCoords.X = min.X;
            }
            else if (v.X >= max.X + 1)
            {
                v.X = BulletXNA.MathUtil.NextAfter(max.X + 1, float.NegativeInfinity);
                returnVoxelCoords.X = max.X;
            }
            else
            {
                returnVoxelCoords.X = (int)Math.Floor(v.X);
            }
            if (v.Y < min.Y)
            {
                v.Y = returnVoxelCoords.Y = min.Y;
            }
            else if (v.Y >= max.Y + 1)
            {
                v.Y = BulletXNA.MathUtil.NextAfter(max.Y + 1, float.NegativeInfinity);
                returnVoxelCoords.Y = max.Y;
            }
            else
            {
                returnVoxelCoords.Y = (int)Math.Floor(v.Y);
            }
            if (v.Z < min.Z)
            {
                v.Z = returnVoxelCoords.Z = min.Z;
            }
            else if (v.Z >= max.Z + 1)
            {
                v.Z = BulletXNA.MathUtil.NextAfter(max.Z + 1, float.NegativeInfinity);
                returnVoxelCoords.Z = max.Z;
            }
            else
            {
                returnVoxelCoords.Z = (int)Math.Floor(v.Z);
            }
            return returnVoxelCoords;
        }

        /// <summary>
        /// Helper function that helps clip a line segment to a certain range?
        /// </summary>
        private bool IntersectionT(double n, double d, ref double tE, ref double tL)
        {
            // n is how far the start lies outside this face (positive means outside), and d is how
            // fast the segment moves inward across it. d > 0 is an entering crossing that may
            // raise tE; d < 0 is a leaving one that may lower tL. The segment is rejected once tE
            // would pass tL.
            if (MathHelper.IsZero(d, MathHelper.EPSILON))
                // line segment is parallel to the given plane
                return n <= 0;
            double t = n / d;
            if (d > 0)
            {
                if (t > tL)
                    return false;
                if (t > tE)
                    tE = t;
            }
            else
            {
                if (t < tE)
                    return false;
                if (t < tL)
                {
                    tL = t;
                }
            }
            return true;
        }

        private bool ClipLine(ref Vector3D start, ref Vector3D end, Vector3I min, Vector3I max)
        {
            Vector3D dir = end - start;
            if (MathHelper.IsZero(dir, MathHelper.EPSILON))
            {
                return IsPointInside(start, min, max);
            }
            double tE = 0, tL = 1;
            // Tests the min face and the max + 1 face on each axis, stopping at the first face
            // that rejects the segment.
            if (IntersectionT(min.X - start.X, dir.X, ref tE, ref tL) &&
               IntersectionT(start.X - (max.X + 1), -dir.X, ref tE, ref tL) &&
               IntersectionT(min.Y - start.Y, dir.Y, ref tE, ref tL) &&
               IntersectionT(start.Y - (max.Y + 1), -dir.Y, ref tE, ref tL) &&
               IntersectionT(min.Z - start.Z, dir.Z, ref tE, ref tL) &&
               IntersectionT(start.Z - (max.Z + 1), -dir.Z, ref tE, ref tL))
            {
                // end is moved first because both updates read start; moving start first would
                // misplace end. Example: start x = -1, end x = 3 on a grid 0..1 gives tE = 0.25
                // and tL = 0.75, so the clipped segment runs from x = 0 to x = 2.
                if (tL < 1d)
                    end = start + tL * dir;
                if (tE > 0.0)
                    start = start + tE * dir;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Half-open test: a point exactly on the max + 1 face counts as outside, matching the
        /// clamping in GetGridPoint.
        /// </summary>
        private bool IsPointInside(Vector3D p, Vector3I min, Vector3I max) { return p.X >= min.X && p.X < max.X + 1 && p.Y >= min.Y && p.Y < max.Y + 1 && p.Z >= min.Z && p.Z < max.Z + 1; }
    }
}
