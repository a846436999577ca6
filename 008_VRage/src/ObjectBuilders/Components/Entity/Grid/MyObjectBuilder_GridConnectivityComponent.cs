/*
 * Declares an empty XML-serializable builder for grid connectivity components. It adds no fields
 * to MyObjectBuilder_EntityComponent.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Serialization;
using XmlElement = System.Xml.Serialization.XmlElementAttribute;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Grid
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridConnectivityComponent : MyObjectBuilder_EntityComponent
    {
    }
}
