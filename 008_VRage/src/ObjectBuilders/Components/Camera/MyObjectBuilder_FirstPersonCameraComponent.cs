/*
 * Saved state of a first-person camera. It adds a single pitch angle, in radians in entity-local
 * space, to the camera builder base.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRageMath;

namespace VRage.ObjectBuilders.Components.Camera
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_FirstPersonCameraComponent : MyObjectBuilder_CameraComponent
    {
        [Description("Camera local pitch angle in radians, entity local space")]
        public float Pitch;
    }
}
