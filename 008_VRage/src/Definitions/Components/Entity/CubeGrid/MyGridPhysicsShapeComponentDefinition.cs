/*
 * Reads a grid cell size for a grid physics shape from the builder. The property defaults to 8,
 * but Init always replaces it with the builder's value.
 */
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.ObjectBuilders.Definitions.Components.Entity.CubeGrid;
using VRage.Utils;
using VRageMath;

namespace VRage.Definitions.Components.Entity.CubeGrid
{
    [MyDefinitionType(typeof(MyObjectBuilder_GridPhysicsShapeComponentDefinition))]
    public class MyGridPhysicsShapeComponentDefinition : MyEntityComponentDefinition
    {
        public int GridCellSize { get; private set; } = 8;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            // The cast runs before base.Init, so a builder of another type throws
            // InvalidCastException before any base fields are set.
            MyObjectBuilder_GridPhysicsShapeComponentDefinition gridPhysicsShapeComponentDefinition = 
                (MyObjectBuilder_GridPhysicsShapeComponentDefinition)builder;

            base.Init(gridPhysicsShapeComponentDefinition);

            this.GridCellSize = gridPhysicsShapeComponentDefinition.GridCellSize;
        }
    }
}
