/*
 * Saved flight component state holding one Enabled flag, which is false unless set because bool
 * fields default to false.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Entity
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_FlightComponent : MyObjectBuilder_EntityComponent
    {
        public bool Enabled;
    }
}
