/*
 * Maps world-space points, rays, spheres and boxes onto a grid's block coordinates and back, by
 * pairing a grid-local geometry with the position component that places the grid in the world.
 * World-space queries are first moved into grid-local space with the inverse world matrix, then
 * answered by the local geometry. Results that leave the grid go back out through the world
 * matrix. The matrix is read on every call, so answers follow the grid's current placement, not
 * its placement when the struct was built.
 */
using System.Collections.Generic;
using VRage.Game.Components;
using VRage.Library.Utils;
using VRageMath;

namespace VRage.Components.Entity.CubeGrid
{
	/// <summary>
	/// Helpers for solving grid defined in world space.
	/// Strictly rigid transformations supported.
	/// </summary>
	public struct MyGridWorldGeometry
	{
		private readonly MyPositionComponentBase m_transform;

		public MyGridGeometry LocalGeometry { get; private set; }

		public MyGridWorldGeometry(MyGridGeometry localGeometry, MyPositionComponentBase transform)
		{
			LocalGeometry = localGeometry;
			m_transform = transform;
		}

		public MyGridWorldGeometry(float size, Vector3I min, Vector3I max, MyPositionComponentBase transform)
		{
			LocalGeometry = new MyGridGeometry(size, min, max);
			m_transform = transform;
		}

		public Vector3I GridPosition(Vector3D world)
		{
			Vector3D local = Vector3D.Transform(world, m_transform.WorldMatrixInvScaled);
			return LocalGeometry.GridPosition(local);
		}

		public Vector3D BlockPosition(Vector3I blockPositionInGrid)
		{
			Vector3D local = LocalGeometry.BlockPosition(blockPositionInGrid);
			return Vector3D.Transform(local, m_transform.WorldMatrix);
		}

		public MatrixD BlockWorldTransform(Vector3I blockPositionInGrid, MyBlockOrientation orientation)
		{
			// Only the rotation part is taken here, because the block's center, computed through
			// the full world matrix, replaces the translation afterwards.
			MatrixD rotation = m_transform.WorldMatrix.GetOrientation();
			orientation.GetMatrix(out var orientationMatrix);
			MatrixD result = orientationMatrix * rotation;
			Vector3D position = BlockPosition(blockPositionInGrid);
			result.Translation = position;
			return result;
		}

		public void TransformTo(ref MyGridWorldGeometry other, Vector3I gridPos, MyBlockOrientation orientation, out Vector3I resultPosition, out MyBlockOrientation resultOrientation)
		{
			Vector3D world = BlockPosition(gridPos);
			resultPosition = other.GridPosition(world);

			orientation.GetMatrix(out Matrix rotation);
			MatrixD thisRotation = m_transform.WorldMatrix.GetOrientation();
			MatrixD otherRotation = other.m_transform.WorldMatrix.GetOrientation();
			// The orientation goes from the block to this grid, then to world space, then into the
			// other grid. When both grids share the same world rotation, the last two factors
			// cancel and the block keeps its orientation.
			Matrix result = (Matrix)(rotation * thisRotation * MatrixD.Invert(otherRotation));

			resultOrientation = new MyBlockOrientation(ref result);
		}

		public OrientedBoundingBoxD CalculateBounds(Vector3I min, Vector3I max)
		{
			var bb = LocalGeometry.CalculateBounds(min, max);
			// The local box starts with an identity frame, so the single world transform below
			// both rotates and places it.
			var result = new OrientedBoundingBoxD(bb, MatrixD.Identity);
			var transform = m_transform.WorldMatrix;
			result.Transform(ref transform);
			return result;
		}

		public IEnumerable<Vector3I> RaycastBlocks(Vector3D worldStart, Vector3D worldEnd)
		{
			// Both endpoints are converted separately, so the whole segment is expressed in
			// grid-local coordinates before the local raycast.
			Vector3D localStart = Vector3D.Transform(worldStart, m_transform.WorldMatrixInvScaled);
			Vector3D localEnd = Vector3D.Transform(worldEnd, m_transform.WorldMatrixInvScaled);
			return LocalGeometry.RaycastBlocks(localStart, localEnd);
		}

		public IEnumerable<Vector3I> CubesInSphere(Vector3D worldPosition, double radius)
		{
			Vector3D localPos = Vector3D.Transform(worldPosition, m_transform.WorldMatrixInvScaled);
			return LocalGeometry.CubesInSphere(localPos, radius);
		}

		public IEnumerable<Vector3I> CubesInOBB(OrientedBoundingBoxD worldObb)
		{
			var inverse = m_transform.WorldMatrixInvScaled;
			worldObb.Transform(ref inverse);
			return LocalGeometry.CubesInOBB(worldObb);
		}
	}
}
