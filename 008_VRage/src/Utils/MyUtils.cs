using System.Collections.Generic;
using VRageMath;

namespace VRage.Utils
{
    public static class MyUtils
    {
        /// <summary>
        /// A palette of distinct colours: twelve hues, each at three brightnesses.
        /// </summary>
        public static Color[] GenerateBoxColors()
        {
            var colors = new List<Color>();
            foreach (float value in new[] { 1f, 0.7f, 0.4f })
                for (int hue = 0; hue < 12; hue++)
                    colors.Add(new Vector3(hue / 12f, 1f, value).HSVtoColor());
            return colors.ToArray();
        }

        /// <summary>
        /// True for a triangle with no area: two corners in one place, all three on a line, or a corner not a number.
        /// </summary>
        public static bool IsWrongTriangle(Vector3 v0, Vector3 v1, Vector3 v2)
        {
            Vector3 edge1 = v1 - v0, edge2 = v2 - v0;
            return !(Vector3.Cross(edge1, edge2).LengthSquared() > 1e-10f * edge1.LengthSquared() * edge2.LengthSquared());
        }

        /// <summary>
        /// Adds the two ends of every edge that only one triangle has. Edges are matched by the positions of their
        /// ends, so vertices split for texturing still close the surface.
        /// </summary>
        public static void GetOpenBoundaries(Vector3[] vertices, int[] indices, List<Vector3> boundaries)
        {
            var edgeCounts = new Dictionary<KeyValuePair<Vector3, Vector3>, int>();
            for (int pass = 0; pass < 2; pass++)
                for (int i = 0; i + 2 < indices.Length; i += 3)
                    for (int j = 0; j < 3; j++)
                    {
                        Vector3 a = vertices[indices[i + j]], b = vertices[indices[i + (j + 1) % 3]];
                        var edge = Less(a, b) ? new KeyValuePair<Vector3, Vector3>(a, b) : new KeyValuePair<Vector3, Vector3>(b, a);
                        int count;
                        edgeCounts.TryGetValue(edge, out count);
                        if (pass == 0)
                            edgeCounts[edge] = count + 1;
                        else if (count == 1)
                        {
                            boundaries.Add(a);
                            boundaries.Add(b);
                        }
                    }
        }

        private static bool Less(Vector3 a, Vector3 b)
        {
            return a.X != b.X ? a.X < b.X : a.Y != b.Y ? a.Y < b.Y : a.Z < b.Z;
        }
    }
}
