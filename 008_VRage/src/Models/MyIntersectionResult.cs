/*
 * Holds the line–triangle intersection result of a model query.
 */
namespace VRage.Models
{
    public class MyIntersectionResult
    {
        public VRage.Game.Models.MyIntersectionResultLineTriangleEx Triangle;
    }
}
