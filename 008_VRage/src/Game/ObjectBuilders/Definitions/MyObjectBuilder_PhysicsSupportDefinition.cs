/*
 * A physics support definition that holds a maximum support angle and a flag for whether speed
 * changes with that angle. The flag is false unless set.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage;
using VRage.ObjectBuilders;
using VRage.Serialization;


namespace VRage.Game.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_PhysicsSupportDefinition : MyObjectBuilder_DefinitionBase
    {
        public float MaxSupportAngle;
        public bool ChangeSpeedWithAngle = false;
    }
}
