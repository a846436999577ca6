using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Components.Entity
{
    /// <summary>
    /// Declares an empty XML-serializable builder for targeting detector components.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_TargetingDetectorComponent : MyObjectBuilder_EntityComponent
    {
    }
}
