using System.Xml.Serialization;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders.Definitions;
using VRage.Serialization;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Components.Entity.Stats
{
    /// <summary>
    /// A composite effect type which combines child effects.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CompositeEntityEffect : MyObjectBuilder_EntityEffect
    {
        /// <summary>
        /// Each child is written through the abstract serializer, so its concrete effect type
        /// survives a save and load. The list starts empty, so a new composite has no children
        /// rather than a null list.
        /// </summary>
        [XmlElement(typeof(MyAbstractXmlSerializer<MyObjectBuilder_EntityEffect>))]
        [DynamicItem(false)]
        [Nullable]
        public MySerializableList<MyObjectBuilder_EntityEffect> Children =
              new MySerializableList<MyObjectBuilder_EntityEffect>();
    }

    /// <summary>
    /// An effect that does damage over time.
    /// </summary>
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_DamageOverTimeEffect : MyObjectBuilder_EntityEffect
    {
        /// <summary>
        /// The accumulated damage.
        /// </summary>
        public float Accumulator;
    }
}
