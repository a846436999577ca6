/*
 * Holds the base definition type for session components, which adds no fields, and a research
 * session component definition built on it. The research variant has a whitelist mode flag, false
 * by default, and a list of definition ids read from repeated Research elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;
using VRage;
using VRage.ObjectBuilders;
using VRage.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_SessionComponentDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_SessionComponentResearchDefinition : MyObjectBuilder_SessionComponentDefinition
    {
        public bool WhitelistMode = false;

        [XmlElement("Research")]
        public List<SerializableDefinitionId> Researches;
    }
}
