/*
 * Serializable base for camera component state, built on the multi-component builder. The
 * first-person and third-person camera builders extend it with their angles.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRageMath;

namespace VRage.ObjectBuilders.Components.Camera
{
    [MyObjectBuilderDefinition]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CameraComponent : MyObjectBuilder_MultiComponent
    {
    }
}
