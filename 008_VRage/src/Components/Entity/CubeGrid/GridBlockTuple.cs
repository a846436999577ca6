using VRageMath;
using VRage.Entity.Block;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Game.Simulation;
using VRage.ObjectBuilders.Components.Entity.Grid;
using VRage.Scene;

namespace VRage.Components.Entity.CubeGrid
{
	/// <summary>
	/// A reference to a block in a grid. Using a struct with two pointers works around the issue that IMyHandleMap doesn't support multi-keys.
	/// Using a struct with a grid entity and slim block also supports queries about a block's entity. The entity reference is volatile and might be null.
	/// </summary>
	public struct GridBlockTuple
	{
		/// <summary>
		/// Holds no grid and no block, so IsValid is false and queries return their defaults.
		/// </summary>
		public static readonly GridBlockTuple Null = new GridBlockTuple(null, null);

		public readonly MyGridDataComponent GridData;
		public readonly MyBlock Block;
        public GridBlockTuple(MyGridDataComponent gridData, MyBlock block)
        {
            GridData = gridData;
            Block = block;
        }

		public bool IsValid
		{
			// A tuple stops being valid once the grid entity is closing, even though the
			// references it holds stay set.
			get { return GridData != null && GridData.Entity != null && !GridData.Entity.MarkedForClose && Block != null; }
		}

		/// <summary>
		/// Returns false if the tuple is invalid, the hierarchy is not a
		/// MyGridHierarchyIdsComponent, or the block has no entity.
		/// </summary>
		public bool TryGetBlockEntity(out MyEntity blockEntity)
		{
			blockEntity = null;

			if (!IsValid)
				return false;

			MyGridHierarchyComponent hierarchy = GridData.Entity.Hierarchy as MyGridHierarchyComponent;
			if (hierarchy == null)
				return false;

			blockEntity = hierarchy.GetBlockEntity(Block.Id);
			return blockEntity != null;
		}

		/// <summary>
		/// Returns Vector3D.Zero for an invalid tuple, so callers cannot tell that apart from a
		/// block placed at the world origin.
		/// </summary>
		public Vector3D BlockWorldPosition
		{
			get
			{
				if (!IsValid)
					return Vector3D.Zero;

				MatrixD blockWorldMatrix = GridData.GetBlockWorldMatrix(Block, false);
				return blockWorldMatrix.Translation;
			}
		}

        public override string ToString()
        {
            var gridEntityRef = "GridBlockTuple ";
            if (GridData != null)
                gridEntityRef += GridData.Entity;
            else
                gridEntityRef += "(null)";
            gridEntityRef += "/";
            if (Block != null)
                gridEntityRef += Block.DefinitionId;
            else
                gridEntityRef += "(null)";
            return gridEntityRef;
        }
    }
}
