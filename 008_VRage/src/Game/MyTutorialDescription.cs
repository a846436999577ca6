/*
 * Tutorial name and UnlockedBy names; XML writes each UnlockedBy entry as a Tutorial element.
 */
using System.Xml.Serialization;
using ProtoBuf;

namespace VRage.Game {
    [ProtoContract]
    public struct MyTutorialDescription {
        [ProtoMember(10)]
        public string Name;

        [ProtoMember(13)]
        [XmlArrayItem("Tutorial")]
        public string[] UnlockedBy;
    }
}
