/*
 * Declares a direct chat sender definition that adds no fields to the base sender builder and so
 * serializes the same Range setting.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Definitions.Chat;

namespace VRage.ObjectBuilders.Definitions.Chat
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_DirectChatSenderDefinition : MyObjectBuilder_ChatSenderDefinition
    {
    }
}
