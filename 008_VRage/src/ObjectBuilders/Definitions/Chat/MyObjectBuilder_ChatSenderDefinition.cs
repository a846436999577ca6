/*
 * Holds the serialized form of a chat sender definition, whose only own setting is an optional
 * range.
 */
using System;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Definitions.Chat
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ChatSenderDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// Null when the XML omits it.
        /// </summary>
        public float? Range;
    }
}
