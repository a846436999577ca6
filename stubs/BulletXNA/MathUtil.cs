// Stand-in for the math helpers of the BulletXNA physics library, written from this project's callers
// (008 MyGridGeometry). Only the member they call.
using System;

namespace BulletXNA
{
    public static class MathUtil
    {
        /// <summary>
        /// The next float after x in the direction of y.
        /// </summary>
        public static float NextAfter(float x, float y)
        {
            if (float.IsNaN(x) || float.IsNaN(y))
                return float.NaN;
            if (x == y)
                return y;
            if (x == 0)
                return y > 0 ? float.Epsilon : -float.Epsilon;
            int bits = BitConverter.ToInt32(BitConverter.GetBytes(x), 0);
            bits += (x < y) == (x > 0) ? 1 : -1;
            return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
        }
    }
}
