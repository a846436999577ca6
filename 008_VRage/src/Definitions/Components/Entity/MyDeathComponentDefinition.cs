/*
 * Describes what follows an entity's death: respawn time and cost, the corpse and optional loot
 * definitions, box shape scale, centre of mass, shape translation, friction and a death event
 * name. Init copies these from the builder and turns the respawn cost stat names into string
 * hashes. The hashes are kept in a set that is exposed read-only.
 */
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.Utils;
using VRageMath;
using System.Collections.Generic;

namespace VRage.Definitions.Components.Entity
{
    [MyDefinitionType(typeof(MyObjectBuilder_DeathComponentDefinition))]
    public class MyDeathComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// The 5 here is only a default; Init replaces it with the builder's value.
        /// </summary>
        public float RespawnTime = 5f;
        public Vector3 BoxShapeScale;
        public Vector3 RelativeCenterOfMass;
        public Vector3 RelativeShapeTranslation;
        public float Friction;

        public MyDefinitionId CorpseId;
        public MyDefinitionId? LootId;

        public float RespawnCost { get; private set; }
        /// <summary>
        /// Exposes the internal set itself as a read-only view. Callers cannot add to it, but they
        /// see the changes a later Init makes.
        /// </summary>
        public IReadOnlyCollection<MyStringHash> RespawnCostStats { get { return m_respawnCostStats; } }
        public string DeathEvent { get; private set; }

        private HashSet<MyStringHash> m_respawnCostStats = new HashSet<MyStringHash>(MyStringHash.Comparer);

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var collisionBuilder = (MyObjectBuilder_DeathComponentDefinition)builder;

            CorpseId = collisionBuilder.CorpseId;
            LootId = collisionBuilder.LootId;
            RespawnTime = collisionBuilder.RespawnTime;

            BoxShapeScale = collisionBuilder.BoxShapeScale;
            RelativeCenterOfMass = collisionBuilder.RelativeCenterOfMass;
            RelativeShapeTranslation = collisionBuilder.RelativeShapeTranslation;

            Friction = collisionBuilder.Friction;

            // Reset first, so a builder with no cost yields 0 even when Init runs again on an
            // instance that already had a cost.
            RespawnCost = 0f;
            if (collisionBuilder.RespawnCost != null)
                RespawnCost = collisionBuilder.RespawnCost.Value;

            DeathEvent = collisionBuilder.DeathEvent;

            // Cleared so that a repeated Init replaces the stats instead of accumulating them.
            // Duplicate names in the builder collapse to one hash, so ["A","A"] gives a single
            // entry.
            m_respawnCostStats.Clear();
            if (collisionBuilder.RespawnCostStats != null)
                foreach (string statId in collisionBuilder.RespawnCostStats)
                    m_respawnCostStats.Add(MyStringHash.GetOrCompute(statId));
        }
    }
}
