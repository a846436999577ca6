/*
 * Saves an entity's stats and active effects as two nullable lists. Each stat or effect builder is
 * wrapped in a SerializedStat or SerializedEffect. The wrapper copies the inner builder's
 * SubtypeName onto itself, and the inner builder is written through MyAbstractXmlSerializer.
 */
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Definitions;
using VRage.Serialization;
using VRage.Serialization.Xml;

using XmlElement = System.Xml.Serialization.XmlElementAttribute;
using XmlSerializerAssembly = System.Xml.Serialization.XmlSerializerAssemblyAttribute;

namespace VRage.ObjectBuilders.Components.Entity.Stats
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityStatComponent : MyObjectBuilder_EntityComponent
    {
        public class SerializedStat : MyObjectBuilder_Base
        {
            [XmlElement(Type = typeof(MyAbstractXmlSerializer<MyObjectBuilder_EntityStat>))]
            [Dynamic(false)]
            [Nullable]
            public MyObjectBuilder_EntityStat Stat;

            /// <summary>
            /// Used for deserialization. It leaves Stat null until the element is read.
            /// </summary>
            public SerializedStat()
            {
            }

            /// <summary>
            /// The stat must be non-null. Its SubtypeName is copied once, so a later change to the
            /// stat's subtype is not reflected in the wrapper.
            /// </summary>
            public SerializedStat(MyObjectBuilder_EntityStat stat)
            {
                SubtypeName = stat.SubtypeName;
                Stat = stat;
            }
        }

        public class SerializedEffect : MyObjectBuilder_Base
        {
            [XmlElement(Type = typeof(MyAbstractXmlSerializer<MyObjectBuilder_EntityEffect>))]
            [Dynamic(false)]
            [Nullable]
            public MyObjectBuilder_EntityEffect Effect;

            /// <summary>
            /// Used for deserialization. It leaves Effect null until the element is read.
            /// </summary>
            public SerializedEffect()
            {
            }

            /// <summary>
            /// The effect must be non-null. Its SubtypeName is copied once at construction, as in
            /// SerializedStat.
            /// </summary>
            public SerializedEffect(MyObjectBuilder_EntityEffect effect)
            {
                SubtypeName = effect.SubtypeName;
                Effect = effect;
            }
        }

        [Nullable]
        public List<SerializedStat> Stats;

        [Nullable]
        public List<SerializedEffect> Effects;
    }
}
