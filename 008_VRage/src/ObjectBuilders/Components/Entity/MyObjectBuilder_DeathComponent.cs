/*
 * Saved death component state with a single Respawning flag, which is false unless set.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Entity
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_DeathComponent : MyObjectBuilder_EntityComponent
    {
        public bool Respawning;
    }
}
