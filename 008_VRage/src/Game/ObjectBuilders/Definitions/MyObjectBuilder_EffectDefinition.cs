/*
 * An effect definition that pairs a sound cue id with a particle id and a particle scale. Both ids
 * start as empty strings rather than null, and the scale starts at 1.
 */
using ProtoBuf;
using VRage;
using VRage.ObjectBuilders;
using VRage.Serialization;
using System.Xml.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EffectDefinition : MyObjectBuilder_DefinitionBase
    {
        public string CueId = "";

        public string ParticleId = "";

        public float ParticleScale = 1;

    }
}
