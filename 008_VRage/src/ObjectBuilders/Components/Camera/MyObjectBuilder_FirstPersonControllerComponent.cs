/*
 * Empty serialized state for a first-person controller component. It stores nothing beyond the
 * entity-component base.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Camera
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_FirstPersonControllerComponent : MyObjectBuilder_EntityComponent
    {
    }
}
