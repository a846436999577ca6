/*
 * Defines an effect that points at another stat effect by its definition id and optionally carries
 * an integer regeneration multiplier. Null means the multiplier was not given.
 */
using VRage.Game;
using VRage.ObjectBuilders.Definitions;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_StatEffectAffectorEffectDefinition : MyObjectBuilder_EntityEffectDefinition
    {
        public SerializableDefinitionId AffectedStatEffect;

        public int? RegenMultiplier;
    }
}
