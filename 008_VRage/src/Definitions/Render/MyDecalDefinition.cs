/*
 * Holds one decal's material and placement settings read from its builder, and on load hands all
 * decal definitions to the renderer. The handler's AfterLoad empties the global decal material
 * table and adds one MyDecalMaterial per definition. It groups each definition's material
 * description under that material's StringId and registers the grouped descriptions with
 * MyRenderProxy in one call.
 */
using System.Collections.Generic;
using VRage;
using VRage.Game;
using VRage.Definitions.Render;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace VRage.Definitions.Render
{
    [MyDefinitionType(typeof(MyObjectBuilder_DecalDefinition), typeof(Handler))]
    public class MyDecalDefinition : MyDefinitionBase
    {
        private class Handler : MyDefinitionHandler
        {
            public override void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions)
            {
                Dictionary<string, List<MyDecalMaterialDesc>> materialDescs = new Dictionary<string, List<MyDecalMaterialDesc>>();

                // Clearing first means the table holds only the definitions in this load, not
                // entries left from an earlier one.
                MyDecalMaterials.ClearMaterials();

                foreach (MyDecalDefinition definition in definitions)
                {
                    MyDecalMaterial material = new MyDecalMaterial(definition.Material, false, definition.Target, definition.Source,
                        definition.MinSize, definition.MaxSize, definition.Depth, definition.Rotation);

                    List<MyDecalMaterialDesc> matList;
                    // Definitions whose materials share a StringId end up in one list, in load
                    // order.
                    if (!materialDescs.TryGetValue(material.StringId, out matList))
                    {
                        matList = new List<MyDecalMaterialDesc>();
                        materialDescs[material.StringId] = matList;
                    }
                    matList.Add(definition.Material);

                    MyDecalMaterials.AddDecalMaterial(material);
                }

                MyRenderProxy.RegisterDecals(materialDescs);
            }
        }
        public MyDecalMaterialDesc Material;
        public MyStringHash Target;
        public MyStringHash Source;
        public float MinSize;
        public float MaxSize;
        public float Depth;
        public float Rotation;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_DecalDefinition ob = (MyObjectBuilder_DecalDefinition)builder;
            Material = ob.Material ?? default(MyDecalMaterialDesc);
            // A missing Target or Source is hashed as an empty string rather than left null.
            Target = MyStringHash.GetOrCompute(ob.Target ?? "");
            Source = MyStringHash.GetOrCompute(ob.Source ?? "");
            MinSize = ob.MinSize ?? 1f;
            MaxSize = ob.MaxSize ?? 2f;
            // Keeps the range ordered: MinSize 3 with no MaxSize gives MaxSize 2, which is raised
            // to 3.
            if(MaxSize < MinSize)
                MaxSize = MinSize;
            Depth = ob.Depth ?? 0.2f;
            Rotation = ob.Rotation ?? float.PositiveInfinity;
        }
    }
}
