/*
 * A session component definition for a coordinate system. It holds static and dynamic angle
 * tolerances of 0.0001 by default, static and dynamic integer position decimal tolerances of 3 by
 * default, and a size of 1000 by default.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage;
using VRage.ObjectBuilders;
using VRage.Serialization;

namespace VRage.Game.ObjectBuilders.Definitions.SessionComponents
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CoordinateSystemDefinition : MyObjectBuilder_SessionComponentDefinition
    {
        public double AngleToleranceStatic = 0.0001, AngleToleranceDynamic = 0.0001;
        public int PositionDecimalToleranceStatic = 3, PositionDecimalToleranceDynamic = 3;
        public int CoordSystemSize = 1000;
    }
}
