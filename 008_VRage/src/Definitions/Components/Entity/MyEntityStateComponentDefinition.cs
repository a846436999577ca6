/*
 * Builds a state machine description from the builder. Each state name is hashed and mapped to the
 * array of states it may move to, and the initial state name is hashed as well. The resulting map
 * is exposed read-only.
 */
using System.Collections.Generic;
using VRage.Utils;
using VRage.Game;
using VRage.Game.Definitions;

using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;


namespace VRage.Definitions.Components.Entity
{
    [MyDefinitionType(typeof(MyObjectBuilder_EntityStateComponentDefinition))]
    public class MyEntityStateComponentDefinition : MyEntityComponentDefinition
    {
        private Dictionary<MyStringHash, MyStringHash[]> m_stateTransitions = new Dictionary<MyStringHash, MyStringHash[]>();

        public IReadOnlyDictionary<MyStringHash, MyStringHash[]> StateTransitions
        {
            get { return m_stateTransitions; }
        }

        public MyStringHash InitialState { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            // Cleared before loading, so a repeated Init drops any states left from the previous
            // builder.
            m_stateTransitions.Clear();

            var obj = (MyObjectBuilder_EntityStateComponentDefinition)builder;
            InitialState = MyStringHash.GetOrCompute(obj.InitialState);

            foreach (var state in obj.States)
            {
                // Because this assigns through the indexer, a state name listed twice keeps only
                // its last transitions array.
                m_stateTransitions[MyStringHash.GetOrCompute(state.Name)] = state.Transitions.ToStringHash();
            }
        }
    }
}
