/*
 * Holds a list of ship blueprint definitions under a <Definitions> root. It can be serialized both
 * as XML and through protobuf with member 18.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;
using VRage.ObjectBuilder;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Definitions
{
    /// <summary>
    /// Uses the same root name as the general definitions builder, so the root element alone does
    /// not tell the two apart.
    /// </summary>
    [XmlRoot("Definitions")]
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_Blueprints : MyObjectBuilder_Base
    {
        [XmlElement]
        public string Version;

        /// <summary>
        /// Each entry is an element named ShipBlueprint that is read and written through the
        /// MyAbstractXmlSerializer wrapper type; the list starts empty rather than null.
        /// </summary>
        [ProtoMember(18), XmlArrayItem("ShipBlueprint", typeof(MyAbstractXmlSerializer<MyObjectBuilder_ShipBlueprintDefinition>))]
        public MySerializableList<MyObjectBuilder_ShipBlueprintDefinition> ShipBlueprints = new MySerializableList<MyObjectBuilder_ShipBlueprintDefinition>();
    }
}
