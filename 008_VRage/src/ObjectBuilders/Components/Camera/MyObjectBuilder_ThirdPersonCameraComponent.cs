/*
 * Saved pose of a third-person camera: pitch and yaw angles in radians in entity space, a distance
 * to the target, a target offset and a frame offset in screen space.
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
    public class MyObjectBuilder_ThirdPersonCameraComponent : MyObjectBuilder_CameraComponent
    {
        [Description("Camera local pitch angle in radians, entity local space")]
        public float Pitch;

        [Description("Camera local yaw angle in radians, entity local space")]
        public float Yaw;

        [Description("Camera distance from the target")]
        public float Distance;

        /// <summary>
        /// This is a double-precision three-component vector. FrameOffset below is a
        /// single-precision two-component Vector2.
        /// </summary>
        [Description("Target offset in entity local space")]
        public Vector3D TargetOffset;

        [Description("Frame offset in screen space in meters")]
        public Vector2 FrameOffset;
    }
}
