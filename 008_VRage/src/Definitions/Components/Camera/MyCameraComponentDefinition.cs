/*
 * Empty camera definition bound to its object builder type. The first-person and third-person
 * camera definitions derive from it and add their own fields.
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
    [MyDefinitionType(typeof(MyObjectBuilder_CameraComponentDefinition))]
    public class MyCameraComponentDefinition : MyEntityComponentDefinition
    {
    }
}
