using ProtoBuf;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Animation
{
    /// <summary>
    /// A controller variable set when a state machine node is entered. Properties, so a collection
    /// editor can edit them.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationSMVariable : MyObjectBuilder_Base
    {
        [ProtoMember(1), XmlAttribute]
        public string Name { get; set; }

        [ProtoMember(2), XmlAttribute]
        public float Value { get; set; }

        public override string ToString()
        {
            return Name + " = " + Value;
        }
    }
}
