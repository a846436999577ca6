/*
 * Loads input layer definitions and, once all are loaded, arranges them into a list indexed by
 * each layer's Position and passes it to the game input focus manager. Init and GetObjectBuilder
 * copy Position to and from Index.
 */
using System.Collections.Generic;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Input;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Utils;
using VRage.ObjectBuilders.Definitions.Input;

namespace VRage.Definitions.Input
{
    [MyDefinitionType(typeof(MyObjectBuilder_InputLayerDefinition), typeof(Handler))]
    public class MyInputLayerDefinition : MyVisualDefinitionBase
    {
        public int Index;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_InputLayerDefinition layer = (MyObjectBuilder_InputLayerDefinition)builder;
            Index = layer.Position;
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            MyObjectBuilder_InputLayerDefinition lod = (MyObjectBuilder_InputLayerDefinition)base.GetObjectBuilder();
            lod.Position = Index;
            return lod;
        }

        private class Handler : MyDefinitionHandler
        {
            public override void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions)
            {
                // Slot i of this list holds the layer whose Index is i, and gaps stay null.
                List<MyInputLayerDefinition> resultLayers = PoolManager.Get<List<MyInputLayerDefinition>>();

                foreach (MyInputLayerDefinition definition in definitions)
                {
                    // When Index is at or past the end, the list is padded with null up to Index
                    // and the layer is appended; with Count 1 and Index 3, slots 1 and 2 become
                    // null and the layer lands in slot 3.
                    if (resultLayers.Count <= definition.Index)
                    {
                        while (resultLayers.Count < definition.Index)
                            resultLayers.Add(null);
                        resultLayers.Add(definition);
                    }
                    else
                    {
                        // The first layer to claim a slot keeps it, and a later one is logged and
                        // left out of the list.
                        if (resultLayers[definition.Index] != null)
                        {
                            MyLog.Default.Error("Input layer {0} is set for index {1}, but that position is already occupied by layer {2}", definition.Id, definition.Index, resultLayers[definition.Index].Id);
                        }
                        else
                        {
                            resultLayers[definition.Index] = definition;
                        }
                    }
                }

                // Gaps are only reported; they stay in the list as null when it is passed to
                // InitLayers.
                for (int i = 0; i < resultLayers.Count; i++)
                {
                    if (resultLayers[i] == null)
                    {
                        MyLog.Default.Warning("Layer {0} is not set. We advise that layer indices be continuous.", i);
                    }
                }

                MyGameInput.Static.FocusManager.InitLayers(resultLayers);
            }

        }
    }
}
