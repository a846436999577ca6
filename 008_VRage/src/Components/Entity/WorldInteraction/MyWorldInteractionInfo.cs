using System.Collections.Generic;
using VRage.Entity;
using VRage.Entity.EntityComponents;
using VRage.Game.Definitions.Components.WorldInteraction;
using VRageMath;

namespace VRage.Components.Entity.WorldInteraction
{
    /// <summary>
    /// Defines the world interaction on the entity example of such are: the player holding the entity, 
    /// where the player can sit in the cockpit, where the player can jump from ladders, etc.
    /// One entity can have moltiple world interaction definition
    /// </summary>
    public struct MyWorldInteractionInfo
    {
        /// <summary>
        /// World-space point where the interaction takes place.
        /// </summary>
        public Vector3D WorldPosition;
        /// <summary>
        /// The list of interactions that can happen with this entity.
        /// If null, the entity's world interaction component definition is used.
        /// </summary>
        public IEnumerable<MyWorldInteractionDefinition> InteractionDefinitions;
    }
}
