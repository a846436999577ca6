/*
 * Lists the definition ids of the stats and effects for an entity stat component. Each id is
 * written as a repeated Stat or Effect element, with no wrapping array element.
 */
using VRage.Game;
using VRage.ObjectBuilders.Definitions;
using VRage.Serialization.Xml;

using XmlElement = System.Xml.Serialization.XmlElementAttribute;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityStatComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        [XmlElement("Stat")]
        public SerializableDefinitionId[] Stats;

        [XmlElement("Effect")]
        public SerializableDefinitionId[] Effects;
    }
}
