/*
 * An animation definition that, after the base visual definition setup, copies the builder's chat
 * command, animation trigger and emote message strings into properties that are read-only from
 * outside.
 */
using VRage.Game.Definitions.Animation;

namespace VRage.Game.Definitions.Animation
{
    [MyDefinitionType(typeof(MyObjectBuilder_AnimationDefinition))]
    public class MyAnimationDefinition : MyVisualDefinitionBase
    {
        public string ChatCommand { get; private set; }
        public string AnimationTrigger { get; private set; }
        public string EmoteMessage { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = builder as MyObjectBuilder_AnimationDefinition;
            this.ChatCommand = ob.ChatCommand;
            this.AnimationTrigger = ob.AnimationTrigger;
            this.EmoteMessage = ob.EmoteMessage;
        }
    }
}
