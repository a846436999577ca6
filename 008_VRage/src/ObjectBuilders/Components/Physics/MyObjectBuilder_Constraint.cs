/*
 * Abstract, empty base for constraint builders, derived directly from MyObjectBuilder_Base.
 */
using System.Xml.Serialization;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Components.Physics
{
    [MyXmlSerializable]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public abstract class MyObjectBuilder_Constraint : MyObjectBuilder_Base
    {
    }
}
