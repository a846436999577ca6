/*
 * Describes in XML the particle effects that an entity component plays. Each entry names a bone or
 * dummy, the events that start and stop it, and an effect id with a position, up and forward
 * frame. The entries are held in a MyMergingList written as repeated Effect items.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilder.Merging;
using VRage.ObjectBuilders;
using VRage.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions.Components
{
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_EntityFXComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        public class FxEntryDef
        {
            [XmlAttribute]
            public string Bone;

            [XmlAttribute]
            public string Dummy;

            [XmlAttribute]
            public string StartEvent;

            [XmlAttribute]
            public string StopEvent;

            [XmlAttribute]
            public bool On;

            /// <summary>
            /// Overwrite and TrackParticle default to true when their attributes are missing from
            /// the XML, while On defaults to false.
            /// </summary>
            [XmlAttribute]
            public bool Overwrite = true;

            [XmlAttribute]
            public bool TrackParticle = true;

            public SerializableDefinitionId EffectId;

            public SerializableVector3 Position;

            public SerializableVector3 Up;

            public SerializableVector3 Forward;
        }

        [XmlArrayItem("Effect")]
        public MyMergingList<FxEntryDef> Effects;
    }


}
