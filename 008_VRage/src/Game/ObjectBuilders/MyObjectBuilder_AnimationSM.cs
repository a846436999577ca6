/*
 * Serialized form of an animation state machine as nested builders. The machine holds nodes and
 * transitions; a transition holds conjunctions that are alternatives, and each conjunction holds
 * conditions. ProtoMember numbers give each field its binary tag, and XmlArrayItem names the
 * element written for each array item. The ToString overrides turn conditions into readable text,
 * such as "speed > 2 and grounded == 1".
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Animation;
using VRage.ObjectBuilders;
using VRageRender.Animations;

namespace VRage.Game.ObjectBuilders
{
    /// <summary>
    /// A state machine: its nodes and the transitions between them, addressed by node name (a path
    /// such as "Sub/Inner" leads into the machine a node embeds).
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationSM : MyObjectBuilder_Base
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        [XmlArrayItem("Node")]
        public MyObjectBuilder_AnimationSMNode[] Nodes;

        [ProtoMember(3)]
        [XmlArrayItem("Transition")]
        public MyObjectBuilder_AnimationSMTransition[] Transitions;
    }

    /// <summary>
    /// A state with its animation tree, or, with StateMachineName set, a node embedding that machine.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationSMNode : MyObjectBuilder_Base
    {
        public enum MySMNodeType
        {
            State,
            State_Pass,
            State_Any,
            State_AnyButTgt
        }

        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string StateMachineName;

        [ProtoMember(3)]
        public MyObjectBuilder_AnimationTree AnimationTree;

        /// <summary>
        /// Nullable, so a node can have no stored position.
        /// </summary>
        [ProtoMember(4)]
        public SerializableVector2I? EdPos;

        /// <summary>
        /// As with Enabled in the definition base, DefaultValue lets XmlSerializer skip the common
        /// case, and the initializer restores it on read.
        /// </summary>
        [ProtoMember(5), DefaultValue(MySMNodeType.State)]
        public MySMNodeType Type = MySMNodeType.State;

        /// <summary>
        /// Starts empty rather than null, so a node read without variables has an empty list.
        /// </summary>
        [ProtoMember(6)]
        [XmlArrayItem("Variable")]
        public List<MyObjectBuilder_AnimationSMVariable> Variables = new List<MyObjectBuilder_AnimationSMVariable>();
    }

    /// <summary>
    /// A transition, taken when any one of its condition conjunctions holds.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationSMTransition : MyObjectBuilder_Base
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string From;

        [ProtoMember(3)]
        public string To;

        [ProtoMember(4)]
        public double TimeInSec;

        [ProtoMember(5)]
        public MyAnimationTransitionSyncType Sync;

        [ProtoMember(6)]
        public MyAnimationTransitionCurve Curve;

        /// <summary>
        /// Nullable, so "no priority" stays distinct from 0.
        /// </summary>
        [ProtoMember(7)]
        public int? Priority;

        [ProtoMember(8)]
        [XmlArrayItem("Conjunction")]
        public MyObjectBuilder_AnimationSMConditionsConjunction[] Conditions;
    }

    /// <summary>
    /// Conditions that must all hold.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationSMConditionsConjunction : MyObjectBuilder_Base
    {
        [ProtoMember(1)]
        [XmlArrayItem("Condition")]
        public MyObjectBuilder_AnimationSMCondition[] Conditions;

        public override string ToString()
        {
            // Null and empty both print "<empty>". Otherwise the conditions are joined with " and
            // ".
            if (Conditions == null || Conditions.Length == 0)
                return "<empty>";
            return string.Join(" and ", Conditions.Select(x => x.ToString()));
        }
    }

    /// <summary>
    /// Compares two operands, each a variable name or a number.
    /// </summary>
    [ProtoContract]
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_AnimationSMCondition : MyObjectBuilder_Base
    {
        public enum MyOperationType
        {
            Equal,
            NotEqual,
            Less,
            LessOrEqual,
            Greater,
            GreaterOrEqual
        }

        /// <summary>
        /// Indexed by (int)Operation, so the order must match MyOperationType: LessOrEqual is 3 and
        /// maps to "&lt;=". A value outside 0 to 5 makes ToString throw IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] m_operationSymbols = { "==", "!=", "<", "<=", ">", ">=" };

        [ProtoMember(1), XmlAttribute]
        public string ValueLeft;

        [ProtoMember(2), XmlAttribute]
        public MyOperationType Operation;

        [ProtoMember(3), XmlAttribute]
        public string ValueRight;

        public override string ToString()
        {
            // A null operand prints as nothing, for example "speed < " when ValueRight is null.
            return ValueLeft + " " + m_operationSymbols[(int)Operation] + " " + ValueRight;
        }
    }
}
