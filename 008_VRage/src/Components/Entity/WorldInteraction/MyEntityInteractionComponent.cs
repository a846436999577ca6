/*
 * Holds the world-interaction definition ids from the component's definition, keyed by subtype
 * name. For a triggering position and shape key it returns a world position together with the
 * matching interaction definitions. Subclasses can narrow both; by default the position is the
 * centre of the entity's world bounding box and every configured id is offered. Ids the definition
 * manager cannot resolve are logged and skipped.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions.Components.WorldInteraction;
using VRage.Game.ModAPI;
using VRage.Logging;
using VRage.ObjectBuilders.Components.WorldInteraction;
using VRageMath;

namespace VRage.Components.Entity.WorldInteraction {
    [MyComponent(typeof(MyObjectBuilder_EntityInteractionComponent))]
    public abstract class MyEntityInteractionComponent : MyEntityComponent {
        public override void Init(MyEntityComponentDefinition definition) {
            base.Init(definition);
            MyEntityInteractionComponentDefinition interactionComponentDefinition = definition as MyEntityInteractionComponentDefinition;
            if (!(definition is MyEntityInteractionComponentDefinition)) {
                MyLog.Default.Error("Wrong component definition! Should be 'MyEntityInteractionComponentDefinition'");
            }
            foreach (MyDefinitionId worldInteractionDefinition in interactionComponentDefinition.WorldInteractionDefinitionIds) {
                // Keyed by subtype name, so two ids with the same subtype name make Dictionary.Add
                // throw ArgumentException.
                m_worldInteractionDefinitionIds.Add(worldInteractionDefinition.SubtypeName, worldInteractionDefinition);
            }
        }

        public MyWorldInteractionInfo GetInteractions(Vector3D position, uint shapeKey) {
            // InteractionDefinitions is a lazy iterator, so lookups and error logging happen when
            // the caller enumerates it, and again on every enumeration.
            return new MyWorldInteractionInfo {
                WorldPosition = GetInteractionEntityPosition(position, shapeKey),
                InteractionDefinitions = GetWorldInteractionDefinitions(position, shapeKey)
            };
        }

        private IEnumerable<MyWorldInteractionDefinition> GetWorldInteractionDefinitions(Vector3D position, uint shapeKey) {
            IEnumerable<MyDefinitionId> interactions = GetValidWorldInteractions(position, shapeKey);
            foreach (var interactionId in interactions) {
                // Lookup is by subtype id alone, and a miss is logged rather than thrown, so the
                // caller simply gets fewer definitions.
                if (!MyDefinitionManager.TryGet(interactionId.SubtypeId, out MyWorldInteractionDefinition definition)) {
                    MyLog.Default.Error("Definition: " + interactionId.SubtypeId + " for world interaction not found.");
                } else {
                    yield return definition;
                }
            }
        }

        protected virtual Vector3D GetInteractionEntityPosition(Vector3D triggeringPosition, uint shapeKey) => Entity.PositionComp.WorldAABB.Center;
        protected virtual IEnumerable<MyDefinitionId> GetValidWorldInteractions(Vector3D triggeringPosition, uint shapeKey) => m_worldInteractionDefinitionIds.Values;

        protected Dictionary<string, MyDefinitionId> m_worldInteractionDefinitionIds = new Dictionary<string, MyDefinitionId>();
    }
}
