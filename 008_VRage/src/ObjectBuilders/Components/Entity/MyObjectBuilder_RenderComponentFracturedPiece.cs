/*
 * Empty render state for fractured pieces, adding no data to the render component base.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilders.Components.Entity;

namespace VRage.ObjectBuilders.Components.Entity
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RenderComponentFracturedPiece : MyObjectBuilder_RenderComponent
    {
    }
}
