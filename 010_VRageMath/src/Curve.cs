using System.Collections.Generic;

namespace VRageMath
{
    public class CurveKey
    {
        public float Position, Value;

        public CurveKey(float position, float value) { Position = position; Value = value; }
    }

    /// <summary>A curve given by its keys, in the order they were added.</summary>
    public class Curve
    {
        public readonly List<CurveKey> Keys = new List<CurveKey>();
    }
}
