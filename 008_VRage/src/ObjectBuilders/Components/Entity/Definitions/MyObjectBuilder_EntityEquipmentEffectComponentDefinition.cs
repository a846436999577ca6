/*
 * Declares an empty definition builder for equipment effect components. XmlSerializer uses the
 * pregenerated serializers in the assembly named by XmlSerializerAssembly, as it does for the
 * other builders here.
 */
using VRage.Game;
using VRage.ObjectBuilders.Components.Entity.Stats;
using VRage.ObjectBuilders.Definitions;
using XmlElement = System.Xml.Serialization.XmlElementAttribute;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Definitions
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityEquipmentEffectComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
    }
}
