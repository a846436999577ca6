/*
 * XML-serializable controls configuration. It holds a game version string and a list of control
 * sets. Each set may carry a mod id and holds actions, each paired with an array of nullable
 * shortcut definitions.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.Definitions.Input;

namespace VRage.Input
{
    [System.Serializable]
    public class ControlsFile
    {
        public string GameVersion;

        [XmlElement("Controls")]
        public List<ControlSet> Sets = new List<ControlSet>();

        public struct ControlSet
        {
            [XmlAttribute]
            public string ModId;

            [XmlElement("Control")]
            public List<ControlData> Controls;

            /// <summary>
            /// This follows the XmlSerializer ShouldSerialize convention, so the ModId attribute is
            /// left out when ModId is null or empty.
            /// </summary>
            public bool ShouldSerializeModId() { return !string.IsNullOrEmpty(ModId); }
        }

        public struct ControlData
        {
            [XmlAttribute]
            public string Action;

            [XmlElement("Element")]
            public MyObjectBuilder_ControlDefinition.ShortcutDefinition?[] Shortcuts;
        }
    }
}
