using System;

namespace VRageMath
{
    [Serializable]
    public struct LineD
    {
        public Vector3D From, To, Direction;
        public double Length;

        public LineD(Vector3D from, Vector3D to)
        {
            From = from; To = to;
            Direction = to - from;
            Length = Direction.Normalize();
        }

        public LineD Transform(MatrixD matrix) => new LineD(Vector3D.Transform(From, matrix), Vector3D.Transform(To, matrix));

        public static explicit operator Line(LineD line) => new Line((Vector3)line.From, (Vector3)line.To);
    }

    [Serializable]
    public struct Line
    {
        public Vector3 From, To, Direction;
        public float Length;

        public Line(Vector3 from, Vector3 to)
        {
            From = from; To = to;
            Direction = to - from;
            Length = Direction.Normalize();
        }
    }

    /// <summary>Points p with Dot(Normal, p) + D == 0.</summary>
    [Serializable]
    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        /// <summary>Signed distance (for a unit normal) of the point from the plane.</summary>
        public float DotCoordinate(Vector3 point) => Vector3.Dot(Normal, point) + D;
    }

    /// <summary>The points within Radius of the segment P0-P1.</summary>
    [Serializable]
    public struct CapsuleD
    {
        public Vector3D P0, P1;
        public double Radius;

        public CapsuleD(Vector3D p0, Vector3D p1, double radius) { P0 = p0; P1 = p1; Radius = radius; }
    }

    /// <summary>The view volume of a view-projection matrix.</summary>
    public class BoundingFrustumD
    {
        public MatrixD Matrix;

        public BoundingFrustumD(MatrixD value) { Matrix = value; }
    }
}
