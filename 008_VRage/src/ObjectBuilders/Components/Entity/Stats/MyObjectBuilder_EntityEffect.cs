using System.Xml.Serialization;
using VRage.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Components.Entity.Stats
{
    /// <summary>
    /// An effect that is consumed by the <see cref="MyEntityStatComponent"/>.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityEffect : MyObjectBuilder_Base
    {
        /// <summary>
        /// The game time at which this effect was activated.
        /// </summary>
        public long? ActivationTime;

        /// <summary>
        /// Gets the ID of the entity the effect was applied to.
        /// </summary>
        public long ApplicantEntityId;
    }

    /// <summary>
    /// A base for stats.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityStat : MyObjectBuilder_Base
    {
        /// <summary>
        /// The only value a saved stat carries in this base type.
        /// </summary>
        public float CurrentValue;
    }

    /// <summary>
    /// Adds no fields. Its saved state is just the activation time and applicant id from the base.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_MovementSpeedEffect : MyObjectBuilder_EntityEffect
    {
    }

    /// <summary>
    /// Adds no fields beyond the base activation time and applicant id.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_FOVEffect : MyObjectBuilder_EntityEffect
    {
    }

    /// <summary>
    /// Adds no fields beyond the base activation time and applicant id.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ToolEfficiencyEffect : MyObjectBuilder_EntityEffect
    {
    }

    /// <summary>
    /// Adds no fields beyond the base activation time and applicant id.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityStatEffect : MyObjectBuilder_EntityEffect
    {
    }

    /// <summary>
    /// Adds no fields beyond the base activation time and applicant id.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_StatEffectAffectorEffect : MyObjectBuilder_EntityEffect
    {
    }
}
