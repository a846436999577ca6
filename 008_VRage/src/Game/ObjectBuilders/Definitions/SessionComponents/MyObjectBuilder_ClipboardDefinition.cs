/*
 * A session component definition for the clipboard that holds one MyPlacementSettings value named
 * PastingSettings.
 */
using ProtoBuf;
using VRage;
using VRage.Library;
using VRage.ObjectBuilders;
using VRage.Serialization;
using System.Xml.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions.SessionComponents
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ClipboardDefinition : MyObjectBuilder_SessionComponentDefinition
    {
        public MyPlacementSettings PastingSettings;
    }
}
