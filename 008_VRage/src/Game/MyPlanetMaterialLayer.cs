/*
 * Material name and depth, serialized both through protobuf tags and as XML attributes with fixed
 * names.
 */
using ProtoBuf;
using System.Xml.Serialization;

namespace VRage.Game
{
    [ProtoContract]
    public struct MyPlanetMaterialLayer
    {
        [ProtoMember(20)]
        [XmlAttribute(AttributeName = "Material")]
        public string Material;

        [ProtoMember(24)]
        [XmlAttribute(AttributeName = "Depth")]
        public float Depth;
    }
}
