/*
 * Keeps the list of voxel postprocessing steps for a voxel mesher. The steps are read from the
 * builder and written back into a serializable list on save.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.Utils;
using VRageMath;

namespace VRage.Definitions.Components
{
    [MyDefinitionType(typeof (MyObjectBuilder_VoxelMesherComponentDefinition))]
    public class MyVoxelMesherComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Starts as an empty list, so a builder without steps still leaves a usable, empty list.
        /// </summary>
        public List<MyObjectBuilder_VoxelPostprocessing> PostProcessingSteps =
            new List<MyObjectBuilder_VoxelPostprocessing>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var mesherBuilder = (MyObjectBuilder_VoxelMesherComponentDefinition) builder;

            if (mesherBuilder.PostprocessingSteps != null)
            {
                // The field now refers to the builder's own list rather than a copy, so a change
                // made through either reference is seen by the other.
                this.PostProcessingSteps = mesherBuilder.PostprocessingSteps;
            }
        }

        /// <summary>
        /// Writes out the base fields and the postprocessing steps.
        /// </summary>
        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var builder = (MyObjectBuilder_VoxelMesherComponentDefinition) base.GetObjectBuilder();

            // A new MySerializableList instance is built from the stored steps on every call.
            builder.PostprocessingSteps = new MySerializableList<MyObjectBuilder_VoxelPostprocessing>(this.PostProcessingSteps);

            return builder;
        }
    }
}
