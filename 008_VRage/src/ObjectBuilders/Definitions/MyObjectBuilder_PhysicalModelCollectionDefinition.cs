/*
 * Defines a weighted collection of physical models. Each item names a model by type and subtype
 * id, with a weight that defaults to 1. All fields carry protobuf member numbers along with their
 * XML attribute names.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions
{
    /// <summary>
    /// One model entry; TypeId, SubtypeId and Weight are all written as XML attributes.
    /// </summary>
    [ProtoContract]
    public class MyPhysicalModelItem
    {
        [ProtoMember(10), XmlAttribute(AttributeName = "TypeId")]
        public string TypeId;

        [ProtoMember(14), XmlAttribute(AttributeName = "SubtypeId")]
        public string SubtypeId;

        [ProtoMember(18), XmlAttribute(AttributeName = "Weight")]
        public float Weight = 1f;
    }

    /// <summary>
    /// The explicit XML type name replaces the class name in serialized output.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlType("VR.PhysicalModelCollectionDefinition")]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_PhysicalModelCollectionDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// Serialized as a wrapper element containing one &lt;Item&gt; child per entry.
        /// </summary>
        [ProtoMember(29), XmlArrayItem("Item")]
        public MyPhysicalModelItem[] Items;
    }
}
