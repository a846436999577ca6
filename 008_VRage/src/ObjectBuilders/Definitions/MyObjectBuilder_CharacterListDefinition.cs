/*
 * Lists character definitions, each with flags for playability and public visibility.
 */
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CharacterListDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// One &lt;Character&gt; element: Playable defaults to false and Public defaults to true.
        /// </summary>
        public class CharacterEntry
        {
            public SerializableDefinitionId Id;
            public bool Playable;
            public bool Public = true;
        }

        /// <summary>
        /// Each &lt;Character&gt; element adds one entry.
        /// </summary>
        [XmlElement("Character")]
        public CharacterEntry[] Characters;
    }
}
