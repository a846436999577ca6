/*
 * Maps the six grid axis directions to unit integer vectors and back, and builds grid-aligned
 * rotations from them. Base6Directions keeps one vector table indexed by the enum value. Every
 * direction sits next to its opposite in the enum, so flipping is a single bit operation.
 * MyBlockOrientation stores only Forward and Up and derives Left by crossing them through that
 * table; from that it produces a Matrix or Quaternion. MatrixI stores the rotated Right, Up and
 * Backward as directions plus an integer translation. Crossing two parallel directions gives a
 * zero vector, which GetDirection rejects by throwing.
 */
using System;

namespace VRageMath
{
    /// <summary>The six axis directions of a grid; a direction and its opposite differ only in the lowest bit.</summary>
    public static class Base6Directions
    {
        /// <summary>
        /// Opposites are paired as 0/1, 2/3 and 4/5. The vector table, GetFlippedDirection and
        /// MatrixI.GetDirection all depend on this order.
        /// </summary>
        public enum Direction : byte { Forward, Backward, Left, Right, Up, Down }

        /// <summary>
        /// Entries must follow the enum order, because every lookup indexes this array by (int)dir.
        /// </summary>
        static readonly Vector3I[] m_intVectors = { Vector3I.Forward, Vector3I.Backward, Vector3I.Left, Vector3I.Right, Vector3I.Up, Vector3I.Down };

        public static Vector3I GetIntVector(Direction dir) => m_intVectors[(int)dir];
        public static Vector3 GetVector(Direction dir) => m_intVectors[(int)dir];
        /// <summary>
        /// XOR with 1 swaps the two members of a pair: Left (2) becomes Right (3), and Down (5)
        /// becomes Up (4).
        /// </summary>
        public static Direction GetFlippedDirection(Direction dir) => (Direction)((int)dir ^ 1);

        /// <summary>Forward for the vertical directions, Up for the others.</summary>
        public static Direction GetPerpendicular(Direction dir) => dir == Direction.Up || dir == Direction.Down ? Direction.Forward : Direction.Up;

        /// <summary>
        /// The integer cross product is looked up in the table. If a and b are equal or opposite,
        /// the cross is zero and GetDirection throws ArgumentException.
        /// </summary>
        public static Direction GetCross(Direction a, Direction b) => GetDirection(Vector3I.Cross(GetIntVector(a), GetIntVector(b)));

        public static Direction GetDirection(Vector3I v)
        {
            // Linear scan with exact integer equality. Anything but a unit axis vector falls
            // through to the throw, including zero or (2,0,0).
            for (int i = 0; i < 6; i++)
                if (m_intVectors[i] == v) return (Direction)i;
            throw new ArgumentException("Not a unit axis vector: " + v);
        }

        /// <summary>The axis direction of the largest component.</summary>
        public static Direction GetClosestDirection(Vector3D v)
        {
            double x = Math.Abs(v.X), y = Math.Abs(v.Y), z = Math.Abs(v.Z);
            // Ties go to X first, then Y. So (1,1,0) gives Right, (0,1,1) gives Up, and the zero
            // vector gives Right because every >= holds. Positive Z maps to Backward, not Forward.
            if (x >= y && x >= z) return v.X >= 0 ? Direction.Right : Direction.Left;
            if (y >= z) return v.Y >= 0 ? Direction.Up : Direction.Down;
            return v.Z >= 0 ? Direction.Backward : Direction.Forward;
        }
    }

    /// <summary>A grid-aligned rotation; Left is derived from Forward and Up.</summary>
    [Serializable]
    public struct MyBlockOrientation : IEquatable<MyBlockOrientation>
    {
        public static readonly MyBlockOrientation Identity = new MyBlockOrientation(Base6Directions.Direction.Forward, Base6Directions.Direction.Up);

        public Base6Directions.Direction Forward;
        public Base6Directions.Direction Up;

        /// <summary>
        /// Left is recomputed on every read from Up × Forward. If Forward and Up are equal or
        /// opposite, reading Left throws.
        /// </summary>
        public Base6Directions.Direction Left => Base6Directions.GetCross(Up, Forward);

        public MyBlockOrientation(Base6Directions.Direction forward, Base6Directions.Direction up) { Forward = forward; Up = up; }

        /// <summary>Snaps the matrix's forward and up to the closest axis directions.</summary>
        public MyBlockOrientation(ref Matrix m)
        {
            // Each axis is snapped on its own. If a skewed or degenerate matrix snaps Forward and
            // Up to the same axis, the result has no computable Left.
            Forward = Base6Directions.GetClosestDirection(m.Forward);
            Up = Base6Directions.GetClosestDirection(m.Up);
        }

        /// <summary>The block-local direction that this orientation maps to the given grid direction.</summary>
        public Base6Directions.Direction TransformDirectionInverse(Base6Directions.Direction gridDirection)
        {
            // The grid direction is compared with each stored axis and its flip, and the first
            // match wins. Example: with Forward = Up and Up = Backward, grid Down flips to Up,
            // which equals Forward, so the result is local Backward.
            var flip = Base6Directions.GetFlippedDirection(gridDirection);
            if (gridDirection == Forward) return Base6Directions.Direction.Forward;
            if (flip == Forward) return Base6Directions.Direction.Backward;
            if (gridDirection == Up) return Base6Directions.Direction.Up;
            if (flip == Up) return Base6Directions.Direction.Down;
            // After the four checks only Left and Right remain, so anything that is not Left is
            // taken as Right.
            return gridDirection == Left ? Base6Directions.Direction.Left : Base6Directions.Direction.Right;
        }

        public void GetMatrix(out Matrix result)
        {
            // Starting from Identity keeps column 4 and the translation row at 0,0,0,1. Only the
            // three basis rows are overwritten.
            result = Matrix.Identity;
            result.Forward = Base6Directions.GetVector(Forward);
            result.Up = Base6Directions.GetVector(Up);
            // Right is written as the flip of Left. All three rows therefore come from Forward and
            // Up alone.
            result.Right = Base6Directions.GetVector(Base6Directions.GetFlippedDirection(Left));
        }

        public void GetQuaternion(out Quaternion result)
        {
            GetMatrix(out Matrix m);
            // The matrix from GetMatrix holds only axis-aligned rotation rows, so the quaternion
            // carries no scale or translation.
            result = Quaternion.CreateFromRotationMatrix(m);
        }

        public static bool operator ==(MyBlockOrientation a, MyBlockOrientation b) => a.Forward == b.Forward && a.Up == b.Up;
        public static bool operator !=(MyBlockOrientation a, MyBlockOrientation b) => !(a == b);
        public bool Equals(MyBlockOrientation other) => this == other;
        public override bool Equals(object obj) => obj is MyBlockOrientation o && this == o;
        /// <summary>
        /// Both enum values fit in a byte. Shifting Forward into the upper half gives each
        /// (Forward, Up) pair its own hash.
        /// </summary>
        public override int GetHashCode() => (int)Forward << 16 | (int)Up;
        public override string ToString() => string.Format("[Forward:{0}, Up:{1}]", Forward, Up);
    }

    /// <summary>An integer grid transform: axis directions for the rotated Right, Up and Backward, plus a translation.</summary>
    [Serializable]
    public struct MatrixI
    {
        public Vector3I Translation;
        public Base6Directions.Direction Right, Up, Backward;

        public MatrixI(Base6Directions.Direction forward, Base6Directions.Direction up)
        {
            Translation = Vector3I.Zero;
            Backward = Base6Directions.GetFlippedDirection(forward);
            Up = up;
            // Right is the flip of Cross(up, forward), the same cross MyBlockOrientation uses for
            // Left. This keeps the two structs' handedness in step.
            Right = Base6Directions.GetFlippedDirection(Base6Directions.GetCross(up, forward));
        }

        public MatrixI(ref Vector3I translation, Base6Directions.Direction forward, Base6Directions.Direction up) : this(forward, up)
        {
            Translation = translation;
        }

        /// <summary>Where the transform takes the given direction.</summary>
        public Base6Directions.Direction GetDirection(Base6Directions.Direction direction)
        {
            // direction >> 1 picks the axis pair: 0 for Forward/Backward, 1 for Left/Right, 2 for
            // Up/Down. Each pair reads the stored field of its positive member. Example: Left (2)
            // gives pair 1, so it reads Right.
            Base6Directions.Direction axis = (int)direction >> 1 == 0 ? Backward : (int)direction >> 1 == 1 ? Right : Up;
            // Backward, Right and Up are the positive members. The other three get the flip of the
            // stored direction, so Left returns the opposite of Right.
            bool positive = direction == Base6Directions.Direction.Backward || direction == Base6Directions.Direction.Right || direction == Base6Directions.Direction.Up;
            return positive ? axis : Base6Directions.GetFlippedDirection(axis);
        }
    }
}
