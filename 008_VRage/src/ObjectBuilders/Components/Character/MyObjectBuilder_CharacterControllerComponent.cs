/*
 * Empty serialized state for a character controller. Like the AI controller builder, it inherits
 * the controlling identity id from the shared entity-controller base.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Components.AI;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CharacterControllerComponent : MyObjectBuilder_EntityControllerComponentBase
    {
    }
}
