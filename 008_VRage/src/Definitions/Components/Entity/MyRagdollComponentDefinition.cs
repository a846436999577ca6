/*
 * Ragdoll definition with no fields of its own, bound to its object builder type so that such
 * definitions can be loaded.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Models;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components.Entity;
using VRage.Utils;

namespace VRage.Definitions.Components.Entity
{
    [MyDefinitionType(typeof(MyObjectBuilder_RagdollComponentDefinition))]
    public class MyRagdollComponentDefinition : MyEntityComponentDefinition
    {
    }
}
