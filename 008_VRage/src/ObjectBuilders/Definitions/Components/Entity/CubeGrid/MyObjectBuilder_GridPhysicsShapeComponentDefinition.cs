/*
 * Definition for a grid physics shape. GridCellSize defaults to 8 when the XML omits it.
 */
using VRage.Game;
using System.Xml.Serialization;


namespace VRage.ObjectBuilders.Definitions.Components.Entity.CubeGrid
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridPhysicsShapeComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        public int GridCellSize = 8;
    }
}
