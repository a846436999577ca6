using System.Xml.Serialization;
using VRage.Game;
using VRageMath;

namespace VRage.ObjectBuilders.Definitions.Grid
{
	/// <summary>
	/// Groups the definition ids for each grid stage, from ghost and blueprint grids to the final
	/// grid, together with a size tag.
	/// </summary>
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "It's better than the other options")]
	public class MyObjectBuilder_GridFamilyDefinition : MyObjectBuilder_DefinitionBase
	{
		/// <summary>
		/// Not nullable, so an element missing from the XML leaves the default id instead of null.
		/// </summary>
		public SerializableDefinitionId GhostGridDefinitionId;
		public SerializableDefinitionId GhostGridPastingDefinitionId;
		public SerializableDefinitionId BlueprintGhostGridDefinitionId;
		public SerializableDefinitionId BlueprintGridDefinitionId;
		public SerializableDefinitionId FinalGridDefinitionId;

		/// <summary>
		/// Name of the tag that is compatible with this family
		/// </summary>
		public string SizeTag;
	}

	/// <summary>
	/// Range of voxel submersion allowed for a block, with flags that snap to either bound.
	/// </summary>
	public struct BlockVoxelSubmersion
	{
		public float MinAllowed;
		public float MaxAllowed;
		public bool SnapMin;
		public bool SnapMax;

		/// <summary>
		/// If it's only grid or only voxel section, place for opposite section of grid. Else check both (true is valid only when both are voxels). If we know boundingbox of the grid, we can do faster operation
		/// </summary>
		public bool VoxelOnly;

		/// <summary>
		/// Swaps the bounds when they arrive reversed, so (0.8, 0.2) is stored as Min 0.2 and Max
		/// 0.8.
		/// </summary>
		public BlockVoxelSubmersion(float minAllowed, float maxAllowed, bool snapMin, bool snapMax, bool voxelOnly)
		{
			MinAllowed = MathHelper.Min(minAllowed, maxAllowed);
			MaxAllowed = MathHelper.Max(minAllowed, maxAllowed);
			SnapMin = snapMin;
			SnapMax = snapMax;
			VoxelOnly = voxelOnly;
		}

		/// <summary>
		/// Always true after the constructor, but a default struct or fields set directly from XML
		/// can break it.
		/// </summary>
		public bool IsValid 
		{
			get { return MinAllowed <= MaxAllowed; }
		}

		/// <summary>
		/// True only when the range covers both 0 and 1, for example Min 0 with Max 1.
		/// </summary>
		public bool BothInsideOutside
		{
			get { return MinAllowed <= 0 && MaxAllowed >= 1f; }
		}
	}
}
