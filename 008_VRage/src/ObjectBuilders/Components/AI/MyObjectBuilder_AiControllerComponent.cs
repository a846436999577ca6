/*
 * Serialized state for an AI controller component. It adds no fields, so it stores what
 * MyObjectBuilder_EntityControllerComponentBase holds, including the controlling identity id.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Components.Character;

namespace VRage.ObjectBuilders.Components.AI
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_AiControllerComponent : MyObjectBuilder_EntityControllerComponentBase
    {
    }
}
