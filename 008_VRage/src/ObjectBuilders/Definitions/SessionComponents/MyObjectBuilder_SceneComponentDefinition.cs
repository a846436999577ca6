/*
 * Extends session component definitions with tags to persist and a flag that defaults to true.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Definitions.SessionComponents
{
    [MyXmlSerializable]
    public class MyObjectBuilder_SceneComponentDefinition : MyObjectBuilder_SessionComponentDefinition
    {
        /// <summary>
        /// Each &lt;Persist&gt; element adds one tag; with none, the array stays null.
        /// </summary>
        [XmlElement("Persist")]
        public string[] PersistedTags;

        /// <summary>
        /// Defaults to true when the element is absent.
        /// </summary>
        public bool Default = true;
    }
}
