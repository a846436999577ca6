/*
 * Pair of From and To strings, stored as XML attributes whose names stay fixed.
 */
using System.Xml.Serialization;

namespace VRage.Game
{
    public struct MyVoxelMapModifierChange
    {
        [XmlAttribute(AttributeName = "From")]
        public string From;
        [XmlAttribute(AttributeName = "To")]
        public string To;
    }
}
