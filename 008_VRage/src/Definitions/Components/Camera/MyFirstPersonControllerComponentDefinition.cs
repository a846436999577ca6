/*
 * Controller definition with no fields of its own. Init only runs the base initialization, and
 * GetObjectBuilder returns the base builder cast to the controller's builder type.
 */
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.ObjectBuilders.Definitions.Components.Camera;
using VRage.Utils;
using VRageMath;

namespace VRage.Definitions.Components.Camera
{
    [MyDefinitionType(typeof(MyObjectBuilder_FirstPersonControllerComponentDefinition))]
    public class MyFirstPersonControllerComponentDefinition : MyEntityComponentDefinition
    {
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            // Throws InvalidCastException if the base builder is not of the controller builder
            // type.
            var def = (MyObjectBuilder_FirstPersonControllerComponentDefinition)base.GetObjectBuilder();
            return def;
        }
    }
}
