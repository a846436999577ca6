/*
 * Stores the decal queue size and exposes the most recently initialized definition as the static
 * Default, which the handler's AfterLoad passes to the renderer. Every Init overwrites Default, so
 * the last one loaded wins; with none loaded, Default is a fresh instance holding the 2048 field
 * default.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;

namespace VRage.Definitions.Render
{
    [VRage.Game.Definitions.MyDefinitionType(typeof(MyObjectBuilder_DecalGlobalsDefinition), typeof(Handler))]
    public class MyDecalGlobalsDefinition : MyDefinitionBase
    {
        private class Handler : MyDefinitionHandler
        {
            public override void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions)
            {
                base.AfterLoad(set, definitions);

                VRageRender.MyRenderProxy.SetDecalGlobals(new VRageRender.MyDecalGlobals()
                {
                    DecalQueueSize = MyDecalGlobalsDefinition.Default.DecalQueueSize
                });
            }
        }
        public int DecalQueueSize = 2048;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_DecalGlobalsDefinition ob = (MyObjectBuilder_DecalGlobalsDefinition)builder;

            // A builder without DecalQueueSize keeps 2048.
            DecalQueueSize = ob.DecalQueueSize ?? 2048;

            Default = this;
        }

        public static MyDecalGlobalsDefinition Default = new MyDecalGlobalsDefinition();
    }
}
