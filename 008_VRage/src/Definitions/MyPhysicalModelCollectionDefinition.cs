/*
 * Turns a builder's list of type ids, subtype ids and weights into a MyDiscreteSampler over
 * definition ids. The sampler is built from two parallel lists.
 */
namespace VRage.Definitions
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using VRage.Components;
    using VRage.Definitions.Engine;
    using VRage.Game;
    using VRage.Game.Definitions;
    using VRage.Logging;
    using VRage.ObjectBuilder;
    using VRage.ObjectBuilders.Definitions;
    using VRage.Utils;

    [MyDefinitionType(typeof(MyObjectBuilder_PhysicalModelCollectionDefinition), (Type) null)]
    public class MyPhysicalModelCollectionDefinition : MyDefinitionBase
    {
        public MyDiscreteSampler<MyDefinitionId> Items;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MyObjectBuilder_PhysicalModelCollectionDefinition definition = builder as MyObjectBuilder_PhysicalModelCollectionDefinition;
            List<MyDefinitionId> refWeight = new List<MyDefinitionId>();
            List<float> item = new List<float>();
            // Each item adds one entry to both lists at the same index, so id i stays paired with
            // weight i; duplicate ids are kept as separate entries.
            foreach (MyPhysicalModelItem item1 in definition.Items)
            {
                // The TypeId string is parsed to an object builder type before it is combined with
                // the subtype into a definition id.
                Type type = (Type) MyObjectBuilderType.Parse(item1.TypeId);
                MyDefinitionId definitionId = new MyDefinitionId((MyObjectBuilderType) type, item1.SubtypeId);
                refWeight.Add(definitionId);
                item.Add(item1.Weight);
            }
            this.Items = new MyDiscreteSampler<MyDefinitionId>(refWeight, item);
        }
    }
}
