using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;
using VRage.Utils;

namespace VRage.Definitions.Engine
{
    /// <summary>
    /// Missing builder values fall back to the defaults set in Init.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_PhysicalMaterialDefinition), null)]
    public class MyPhysicalMaterialDefinition : MyDefinitionBase
    {
        #region Fields

        /// <summary>
        /// The property defines a hardness of the material, and it is a generic integer number.
        /// </summary>
        public int Hardness;

        public bool Transparent;

        /// <summary>
        /// The property defines a density of the material, and it is a generic float number.
        /// </summary>
        public float Density;

        /// <summary>
        /// A value from 0.0 to 1.0.  
        /// </summary>
        public float HorisontalTransmissionMultiplier;

        /// <summary>
        /// The property defines a weighting coefficient in calculation of a fragility of a grid. High value means that elements of a grid are destroyed easier. 
        /// </summary>
        public float HorisontalFragility;

        /// <summary>
        /// reserved for now.
        /// </summary>
        public float SupportMultiplier;

        /// <summary>
        /// The property defines a stress in the material at the end of the elastic deformation interval. 
        /// </summary>
        public float BreachingStress;

        /// <summary>
        /// The property defines a weighting coefficient in calculation of a strength of a grid. 
        /// </summary>
        public float AxialStressMultiplier;

        /// <summary>
        /// The property defines a weighting coefficient in calculation of a strength of a grid. 
        /// </summary>
        public float BendingStressMultiplier;

        #endregion Fields

        #region Methods

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var physicalMaterialBuilder = (MyObjectBuilder_PhysicalMaterialDefinition)builder;

            // Defaults: hardness 10, density 320, breaching stress 100000, every multiplier and
            // fragility 1, not transparent.
            Hardness = physicalMaterialBuilder.Hardness ?? 10;
            Transparent = physicalMaterialBuilder.Transparent ?? false;
            Density = physicalMaterialBuilder.Density ?? 320f;
            HorisontalTransmissionMultiplier = physicalMaterialBuilder.HorisontalTransmissionMultiplier ?? 1f;
            HorisontalFragility = physicalMaterialBuilder.HorisontalFragility ?? 1f;
            SupportMultiplier = physicalMaterialBuilder.SupportMultiplier ?? 1f;
            BreachingStress = physicalMaterialBuilder.BreachingStress ?? 100000.0f;
            AxialStressMultiplier = physicalMaterialBuilder.AxialStressMultiplier ?? 1f;
            BendingStressMultiplier = physicalMaterialBuilder.BendingStressMultiplier ?? 1f;
        }

        public MyStringHash InheritFrom = MyStringHash.NullOrEmpty;
        #endregion Methods
    }
}
