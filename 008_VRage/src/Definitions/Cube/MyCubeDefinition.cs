/*
 * Plain data holder for a cube's topology, edge display flag, models and pattern sizes.
 */
using VRage.ObjectBuilders;
using VRageMath;
using VRage.Game;

namespace VRage.Definitions.Cube
{            
    public class MyCubeDefinition
    {
        public MyCubeTopology CubeTopology;
        public bool ShowEdges;        
        public string[] Model;
        public Vector2I[] PatternSize;
    }
}
