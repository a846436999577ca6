/*
 * Forms the top-level <Definitions> document for general definitions. Every child <Definition>
 * element goes through MyDefinitionXmlSerializer into one list of base-typed builders, and the
 * class also carries protobuf markings.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilder;

namespace VRage.ObjectBuilders.Definitions
{
    [XmlRoot("Definitions")]
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_Definitions : MyObjectBuilder_Base
    {
        /// <summary>
        /// The list starts empty, so a document with no Definition elements still leaves it
        /// non-null.
        /// </summary>
        [XmlElement("Definition", typeof(MyDefinitionXmlSerializer))]
        public MySerializableList<MyObjectBuilder_DefinitionBase> Definitions = new MySerializableList<MyObjectBuilder_DefinitionBase>();
    }
}
