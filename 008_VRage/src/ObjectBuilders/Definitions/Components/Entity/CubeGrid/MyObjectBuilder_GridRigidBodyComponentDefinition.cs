/*
 * Definition for a grid rigid body component, derived from the physics component definition base.
 * AllowDynamic starts as true when the XML leaves it out.
 */
using VRage.Game;
using VRage.Game.ObjectBuilders.Definitions;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Definitions.Components.Entity.CubeGrid
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridRigidBodyComponentDefinition : MyObjectBuilder_PhysicsComponentDefinitionBase
    {
        public bool AllowDynamic = true;
    }
}
