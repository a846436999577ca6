/*
 * Definition for grid data holding a single float Size, which is zero when the XML omits it.
 */
using VRage.Game;
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Definitions.Components.Entity.CubeGrid
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_GridDataComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        public float Size;
    }
}
