/*
 * Base for controller component state, storing the controlling identity's id as a long. The AI and
 * character controller builders derive from it.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityControllerComponentBase : MyObjectBuilder_EntityComponent
    {
        public long ControllingIdentityId;
    }
}
