/*
 * A font definition that gives a moddable path to the font file and a flag marking this font as
 * the default.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Definitions.GUI
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_FontDefinition : MyObjectBuilder_DefinitionBase
    {
        [XmlElement]
        public ModdablePath Font;

        [XmlElement]
        public bool Default;
    }
}
