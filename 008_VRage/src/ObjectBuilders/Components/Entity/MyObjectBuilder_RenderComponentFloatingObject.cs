using System.Xml.Serialization;
using VRage.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Components.Entity
{
    /// <summary>
    /// Declares an empty render builder for floating objects.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RenderComponentFloatingObject : MyObjectBuilder_RenderComponent
    {
    }
}
