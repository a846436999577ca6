using VRage.ObjectBuilders.Definitions;
using VRage.Serialization;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity
{
    /// <summary>
    /// Declares an empty render component builder for ropes.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_RenderComponentRope : MyObjectBuilder_RenderComponent
    {
    }
}
