using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders
{
    /// <summary>
    /// A localization descriptor (.sbl): one language of a resource, its entries kept in the .resx
    /// named by ResXName.
    /// </summary>
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Localization : MyObjectBuilder_Base
    {
        public struct KeyEntry
        {
            public string Key;
            public string Value;
        }

        public ulong Id;
        public string Language = "English";
        public string Context;
        public string ResourceName;
        public bool Default;
        public string ResXName;

        [XmlIgnore]
        public List<KeyEntry> Entries = new List<KeyEntry>();

        [XmlIgnore]
        public bool Modified;
    }
}
