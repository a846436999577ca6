using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders
{
    /// <summary>
    /// The component that plays an animation controller; controller definitions are typed by it.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationControllerComponent : MyObjectBuilder_ComponentBase
    {
    }
}
