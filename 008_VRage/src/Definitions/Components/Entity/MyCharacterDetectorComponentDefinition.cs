/*
 * Extends the targeting definition with an interaction distance. base.Init first loads
 * TargetingDistance and TargetingPosition, and then this Init reads the interaction distance from
 * the same builder.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;

namespace VRage.Definitions.Components.Entity
{
    [MyDefinitionType(typeof(MyObjectBuilder_CharacterDetectorComponentDefinition))]
    public class MyCharacterDetectorComponentDefinition : MyTargetingComponentDefinition
    {
        public float InteractionDistance;
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            InteractionDistance = (builder as MyObjectBuilder_CharacterDetectorComponentDefinition).InteractionDistance;
        }
    }
}
