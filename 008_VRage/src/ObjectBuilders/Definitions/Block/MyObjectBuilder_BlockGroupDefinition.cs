/*
 * Definition listing a group's blocks as an array of definition ids. Each id is written as a Block
 * element with no wrapper element.
 */
using VRage.Game;
using VRage.Game.ObjectBuilders.Definitions;
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Definitions.Block
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_BlockGroupDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        [XmlElement("Block")]
        public SerializableDefinitionId[] Blocks;
    }
}
