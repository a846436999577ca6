/*
 * Saved state for a third-person controller, holding one float: the camera's distance from its
 * target.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Camera
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ThirdPersonControllerComponent : MyObjectBuilder_EntityComponent
    {
        [Description("Camera distance from the target")]
        public float TargetDistance;
    }
}
