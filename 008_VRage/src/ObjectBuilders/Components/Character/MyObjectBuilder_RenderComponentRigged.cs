/*
 * Empty render state for rigged models. The character render builder derives from it.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilders.Components.Entity;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RenderComponentRigged : MyObjectBuilder_RenderComponent
    {
    }
}
