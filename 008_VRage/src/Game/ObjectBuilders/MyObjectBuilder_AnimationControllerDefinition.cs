using ProtoBuf;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders
{
    /// <summary>
    /// An animation controller: layers, each playing one of the state machines.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationControllerDefinition : MyObjectBuilder_DefinitionBase
    {
        [ProtoMember(1)]
        public string DisplayName;

        [ProtoMember(2)]
        [XmlArrayItem("StateMachine")]
        public MyObjectBuilder_AnimationSM[] StateMachines = new MyObjectBuilder_AnimationSM[0];

        [ProtoMember(3)]
        [XmlArrayItem("Layer")]
        public MyObjectBuilder_AnimationLayer[] Layers = new MyObjectBuilder_AnimationLayer[0];
    }

    /// <summary>
    /// One layer: the state machine it runs from its initial node, blended over the layers below
    /// it; BoneMask is a space-separated list of the bones it affects (null: all).
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationLayer : MyObjectBuilder_Base
    {
        public enum MyLayerMode
        {
            Replace,
            Add
        }

        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public MyLayerMode Mode;

        [ProtoMember(3)]
        public string StateMachine;

        [ProtoMember(4)]
        public string InitialSMNode;

        [ProtoMember(5)]
        public string BoneMask;
    }
}
