/*
 * Two empty extension methods, one for an entity and one for a physics constraint group, are
 * declared as reliable, broadcast, blocking network events; their bodies do nothing.
 */
using VRage.Game.Entity;
using VRage.Network;
using VRage.Components.Physics;

namespace VRage.Components.Entity.CubeGrid
{
    [StaticEventOwner]
    public static class MyEntityMultiplayerBarrier
    {
		[Event, Reliable, Broadcast, Blocking]
        public static void Multiplayer_Barrier(this MyEntity entity)
        {
        }

		[Event, Reliable, Broadcast, Blocking]
        public static void Multiplayer_Barrier_Group(this MyPhysicsConstraintGroup group)
        {
        }
    }
}
