/*
 * Saves the name of an entity's current state. The name defaults to the empty string rather than
 * null when no state was set.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Definitions;
using VRage.Serialization;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityStateComponent : MyObjectBuilder_EntityComponent
    {
        public string CurrentState = string.Empty;
    }
}
