/*
 * Reads one head bone name from the object builder into a camera definition, and writes it back
 * into a builder when the definition is saved.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.ObjectBuilders.Definitions.Components.Camera;

namespace VRage.Definitions.Components.Camera
{
    [MyDefinitionType(typeof(MyObjectBuilder_FirstPersonCameraComponentDefinition))]
    public class MyFirstPersonCameraComponentDefinition : MyCameraComponentDefinition
    {
        public string HeadBone;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            // A builder of another type is accepted without error: base.Init still runs, and
            // HeadBone keeps its previous value, which is null on a fresh instance.
            var obj = builder as MyObjectBuilder_FirstPersonCameraComponentDefinition;
            if (obj == null) return;

            HeadBone = obj.HeadBone;
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            // The direct cast assumes base.GetObjectBuilder returns this builder type; any other
            // type throws InvalidCastException.
            var def = (MyObjectBuilder_FirstPersonCameraComponentDefinition)base.GetObjectBuilder();
            def.HeadBone = HeadBone;
            return def;
        }
    }
}
