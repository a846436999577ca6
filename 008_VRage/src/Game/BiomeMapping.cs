/*
 * XML-mapped biome entry; XmlElement writes each array value as its own Value element, without a
 * wrapper.
 */
using System.Xml.Serialization;

namespace VRage.Game
{
    public struct BiomeMapping
    {
        [XmlAttribute("Type")]
        public string Type;

        [XmlAttribute("Subtype")]
        public string Subtype;

        [XmlElement("Value")]
        public int[] BiomeMapValues;
    }
}
