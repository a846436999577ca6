/*
 * Checks MyGridGeometry with 2.5-unit cells and cell bounds of -4 to 4 on each axis. It covers
 * mapping between world positions and cells, raycasts, and sphere and box queries.
 */
using System.Linq;
using VRage.Components.Entity.CubeGrid;
using VRageMath;
using Xunit;

namespace VRage.Tests.Engine
{
    public class MyGridGeometryTests
    {
        private readonly MyGridGeometry m_grid = new MyGridGeometry(2.5f, new Vector3I(-4, -4, -4), new Vector3I(4, 4, 4));

        [Fact]
        public void WorldPositionsMapToCellsAndBack()
        {
            // Each coordinate is divided by 2.5 and floored: -0.1 becomes -0.04 and then -1, 0.1
            // becomes 0, and 2.6 becomes 1.04 and then 1.
            Assert.Equal(new Vector3I(-1, 0, 1), m_grid.GridPosition(new Vector3D(-0.1, 0.1, 2.6)));
            // A cell maps to its centre, (index + 0.5) × 2.5, so 1 gives 3.75, 0 gives 1.25 and -1
            // gives -1.25.
            Assert.Equal(new Vector3(3.75f, 1.25f, -1.25f), m_grid.BlockPosition(new Vector3I(1, 0, -1)));
            Assert.Equal(new Vector3I(1, 0, -1), m_grid.GridPosition(m_grid.BlockPosition(new Vector3I(1, 0, -1))));
            var bounds = m_grid.CalculateBounds(new Vector3I(0, 0, 0), new Vector3I(2, 1, 1));
            // The expected max corner is the max cell times 2.5, so (2, 1, 1) gives (5, 2.5, 2.5).
            Assert.Equal(new Vector3(5, 2.5f, 2.5f), bounds.Max);
        }

        [Fact]
        public void RaycastListsTheCellsAlongTheSegmentInOrder()
        {
            // The ray runs from the centre of cell 0 to x 8.75, which is 3.5 cells, so it yields
            // cells 0 to 3 in the order it reaches them.
            var cells = m_grid.RaycastBlocks(new Vector3D(1.25, 1.25, 1.25), new Vector3D(8.75, 1.25, 1.25)).ToList();
            Assert.Equal(new[] { new Vector3I(0, 0, 0), new Vector3I(1, 0, 0), new Vector3I(2, 0, 0), new Vector3I(3, 0, 0) }, cells);

            // Towards negative x, -6.25 / 2.5 = -2.5, so the ray ends in cell -3.
            var backwards = m_grid.RaycastBlocks(new Vector3D(-1.25, 1.25, 1.25), new Vector3D(-6.25, 1.25, 1.25)).ToList();
            Assert.Equal(new[] { new Vector3I(-1, 0, 0), new Vector3I(-2, 0, 0), new Vector3I(-3, 0, 0) }, backwards);

            // This segment lies wholly outside the -4 to 4 cell bounds.
            Assert.Empty(m_grid.RaycastBlocks(new Vector3D(100, 100, 100), new Vector3D(200, 100, 100)));
        }

        [Fact]
        public void SphereAndBoxQueriesListTheCellsTheyTouch()
        {
            var sphere = m_grid.CubesInSphere(new Vector3D(1.25, 1.25, 1.25), 1).ToList();
            Assert.Equal(new[] { new Vector3I(0, 0, 0) }, sphere);

            // Centred on the face between cells 0 and 1, the radius-1 sphere spans x 1.5 to 3.5
            // and so touches both cells.
            var bigger = m_grid.CubesInSphere(new Vector3D(2.5, 1.25, 1.25), 1).ToList();
            Assert.Equal(2, bigger.Count);
            Assert.Contains(new Vector3I(1, 0, 0), bigger);

            // A half-extent of 0.5 at x 2.5 covers x 2 to 3, across the same face.
            var box = new OrientedBoundingBoxD(new Vector3D(2.5, 1.25, 1.25), new Vector3D(0.5, 0.5, 0.5), Quaternion.Identity);
            Assert.Equal(new[] { new Vector3I(0, 0, 0), new Vector3I(1, 0, 0) }, m_grid.CubesInOBB(box).OrderBy(c => c.X).ToList());
        }
    }
}
