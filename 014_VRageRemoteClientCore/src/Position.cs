using System;

namespace VRage.RemoteClient.Core
{
    /// <summary>
    /// Entity position as the server sends it. Compared by X, then Y, then Z, so the grids list can
    /// sort by it; equal coordinates count as no change.
    /// </summary>
    public class Position : IComparable
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public int CompareTo(object obj)
        {
            var other = obj as Position;
            if (other == null) return 1;
            int result = X.CompareTo(other.X);
            if (result == 0) result = Y.CompareTo(other.Y);
            return result != 0 ? result : Z.CompareTo(other.Z);
        }

        public override bool Equals(object obj) { return obj is Position && CompareTo(obj) == 0; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }
        public static bool operator ==(Position a, Position b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(Position a, Position b) { return !(a == b); }
        public override string ToString() { return string.Format("{0:0.#}, {1:0.#}, {2:0.#}", X, Y, Z); }
    }
}
