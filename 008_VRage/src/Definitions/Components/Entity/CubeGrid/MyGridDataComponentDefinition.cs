/*
 * Reads a grid Size from its builder and derives Diagonal as the diagonal of a square with that
 * side, sqrt(Size² + Size²). For example, a Size of 2.5 gives about 3.54.
 */
using System;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions.Components.Entity.CubeGrid;

namespace VRage.Definitions.Components.Entity.CubeGrid
{
	[MyDefinitionType(typeof(MyObjectBuilder_GridDataComponentDefinition))]
	public class MyGridDataComponentDefinition : MyEntityComponentDefinition
	{
		public float Size;
		public float Diagonal;

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
		{
			base.Init(builder);
			MyObjectBuilder_GridDataComponentDefinition objBuilder = builder as MyObjectBuilder_GridDataComponentDefinition;

			Size = objBuilder.Size;
			double sizeSquared = Math.Pow(Size, 2);
			Diagonal = (float)Math.Sqrt(sizeSquared + sizeSquared);
		}
	}
}
