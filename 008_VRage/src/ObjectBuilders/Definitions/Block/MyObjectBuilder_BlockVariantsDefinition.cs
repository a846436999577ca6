/*
 * Definition listing block variants as a list of definition ids. Each id is a Block element
 * written without a wrapper element.
 */
using VRage.Game.ObjectBuilders.Definitions;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Definitions.Block
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_BlockVariantsDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        [XmlElement("Block")]
        public List<SerializableDefinitionId> Blocks;
    }
}
