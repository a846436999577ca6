/*
 * Extends the hand item behavior builder with tool settings. There are three action slots, each a
 * nested ActionData holding animation names, a swing sound and two timings. It also has optional
 * efficiency and targeting distance, and a list of stat costs read from repeated Cost elements.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.ObjectBuilders.Definitions.Equipment;

namespace VRage.ObjectBuilders.Definitions.Equipment
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ToolBehaviorDefinition : MyObjectBuilder_HandItemBehaviorDefinition
    {
        /// <summary>
        /// The explicit XML type name keeps this nested class distinct from other classes named
        /// ActionData in the same serializer assembly.
        /// </summary>
        [XmlType("MyObjectBuilder_ToolBehaviorDefinition_ActionData")]
        public class ActionData
        {
            [Description("Animation to play when doing the action with the main hand.")]
            public string Animation;

            [Description("Animation (event) to play when trying to perform the action and having no valid target.")]
            public string PrepareAnimation;

            [Description("Interruption animation event for the preparing animation. If unspecified in sbc, it is generated as follows: stop_{PrepareAnimation}, e.g.: stop_prepare_axe.")]
            public string StopPrepareAnimation;

            [Description("What sound to play when the action happens.")]
            public string SwingSound;

            [Description("The hit time in the animation.")]
            public float HitTime;

            [Description("Total time the animation takes to finish, if this is set incorrectly the aniamtion may get cut or reset.")]
            public float AnimationTime;
        }

        /// <summary>
        /// Both are nullable, so a definition that omits them deserializes to null rather than
        /// zero.
        /// </summary>
        public float? Efficiency;
        public float? TargetingDistance;
        /// <summary>
        /// Each slot is its own element holding one ActionData; an absent slot stays null.
        /// </summary>
        public ActionData PrimaryEffect, SecondaryEffect, TertiaryEffect;

        /// <summary>
        /// Each &lt;Cost&gt; element becomes one array entry.
        /// </summary>
        [XmlElement("Cost")]
        public SerializableActionCost[] StatCosts;
    }
}
