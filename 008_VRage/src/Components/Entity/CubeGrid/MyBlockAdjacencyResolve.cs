/*
 * Connects a block to each adjacent block in its grid that the connectivity component accepts. The
 * constructor stores the block, grid data and connectivity component, rejecting any null. Perform
 * asks the grid data for the block's neighbours, passing the definition's CheckNeighbouringEdges
 * setting, and collects them into a pooled list. For each neighbour it asks connectivity whether
 * the pair can connect and, if so, links them using the bounding box that check produced.
 */
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Library.Collections;
using VRage.Voxels;

namespace VRage.Components.Entity.CubeGrid
{
    public struct MyBlockAdjacencyResolve
    {
        private readonly MyBlock m_block;
        private readonly MyGridDataComponent m_gridData;
        private readonly MyGridConnectivityComponent m_gridConnectivity;

        public MyBlockAdjacencyResolve(MyBlock block, MyGridDataComponent gridData, MyGridConnectivityComponent gridConnectivity)
        {
            this = default(MyBlockAdjacencyResolve);
            if (block == null)
                throw new System.ArgumentNullException("block");

            if(gridData == null)
                throw new System.ArgumentNullException("gridData");

            if(gridConnectivity == null)
                throw new System.ArgumentNullException("gridConnectivity");

            m_block = block;
            m_gridData = gridData;
            m_gridConnectivity = gridConnectivity;
        }

        public void Perform()
        {
            var neighbors = PoolManager.Get<System.Collections.Generic.List<MyBlock>>();
            // A pooled list may still hold items from its last use, so it is emptied before
            // GetNeighbors fills it.
            neighbors.Clear();

            m_gridData.GetNeighbors(m_block, neighbors, m_block.Definition.CheckNeighbouringEdges);
            foreach (var neighbor in neighbors)
            {
                VRageMath.BoundingBox localAabb;
                if (m_gridConnectivity.CanConnectAdjacentBlocks(m_block, neighbor, out localAabb))
                {
                    m_gridConnectivity.ConnectBlocks(m_block, neighbor, ref localAabb);
                }
            }

            // Emptied before going back to the pool so the pooled list keeps no references to
            // these blocks.
            neighbors.Clear();
            PoolManager.Return(ref neighbors);
        }
    }
}
