/*
 * Physics body state that adds an IsStatic flag to the inherited linear and angular velocities.
 */
using System.Xml.Serialization;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Components.Physics
{
    [MyXmlSerializable]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_PhysicsBodyComponent : MyObjectBuilder_PhysicsComponentBase
    {
        public bool IsStatic;
    }
}
