/*
 * Debug-only check that a block is the very object its grid data returns for the block's Id; calls
 * are dropped unless DEBUG is defined, and a mismatch throws InvalidOperationException.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using VRage.Entity.Block;
using VRage.Voxels;

namespace VRage.Components.Entity.CubeGrid
{
    internal static class MyCubeGridDebugging
    {
        [Conditional("DEBUG")]
        public static void AssertOwnership(MyGridDataComponent gridData, MyBlock block)
        {
            if (gridData.GetBlock(block.Id) != block)
            {
                throw new System.InvalidOperationException("Block " + block + "does not belong to grid " + gridData + ".");
            }
        }
    }
}
