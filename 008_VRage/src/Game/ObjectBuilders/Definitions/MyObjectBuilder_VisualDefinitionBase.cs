/*
 * An abstract base that adds display data to a definition: a display name, a description, icon
 * strings from repeated Icon elements, and a Public flag. The flag stays null when it is missing.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public abstract class MyObjectBuilder_VisualDefinitionBase : MyObjectBuilder_DefinitionBase
    {
        public string DisplayName;
        public string Description;
        [XmlElement("Icon")]
        public string[] Icons;
        public bool? Public;
    }
}
