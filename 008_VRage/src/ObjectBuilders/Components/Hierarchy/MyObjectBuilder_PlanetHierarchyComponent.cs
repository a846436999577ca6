/*
 * Empty component state for a planet hierarchy. It carries no serializer attributes.
 */
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRageMath;

namespace VRage.ObjectBuilders.Components.Hierarchy
{
    public class MyObjectBuilder_PlanetHierarchyComponent : MyObjectBuilder_EntityComponent
    {
    }
}
