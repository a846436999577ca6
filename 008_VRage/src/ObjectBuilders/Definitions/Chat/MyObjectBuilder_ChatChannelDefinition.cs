/*
 * Declares the serialized form of a chat channel definition. Repeated Key and Sender elements fill
 * the arrays, and nullable fields stay null when their element is absent.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Definitions.Chat
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ChatChannelDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        /// <summary>
        /// Each &lt;Key&gt; element adds one entry; with no Key elements the array stays null.
        /// </summary>
        [XmlElement("Key")]
        public string[] Keys;

        public ColorDefinitionRGBA? DefaultColor;

        /// <summary>
        /// Values a channel's Format may hold.
        /// </summary>
        public enum MessageFormat
        {
            Full,
            Simple,
            Channel,
            Emote
        }

        /// <summary>
        /// Each &lt;Sender&gt; element holds one definition id.
        /// </summary>
        [XmlElement("Sender")]
        public SerializableDefinitionId[] Senders;

        /// <summary>
        /// Read from an attribute on the definition element, not from a child element.
        /// </summary>
        [XmlAttribute]
        public bool IsDefault;

        /// <summary>
        /// Null when the element is absent, so a reader can tell "unset" apart from an explicit
        /// Full.
        /// </summary>
        public MessageFormat? Format;

        /// <summary>
        /// Starts as true before deserialization and keeps that value unless the XML gives one.
        /// </summary>
        public bool? AllowInput = true;
    }
}
