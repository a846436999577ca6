/*
 * Reads a targeting distance and a targeting position from the builder; the character detector
 * definition builds on it. The 0 initializer for the distance applies only until Init, which
 * overwrites both fields.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRageMath;

namespace VRage.Definitions.Components.Entity
{
    [MyDefinitionType(typeof(MyObjectBuilder_TargetingComponentDefinition))]
    public class MyTargetingComponentDefinition : MyEntityComponentDefinition
    {
        public float TargetingDistance = 0.0f;

        public Vector3 TargetingPosition;
        
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_TargetingComponentDefinition tcBuilder =
                (MyObjectBuilder_TargetingComponentDefinition)builder;

            TargetingDistance = tcBuilder.TargetingDistance;
            TargetingPosition = tcBuilder.TargetingPosition;
        }
    }
}
