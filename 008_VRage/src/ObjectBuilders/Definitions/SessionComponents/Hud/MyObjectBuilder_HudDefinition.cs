/*
 * Defines the HUD session component, which points at one crosshair definition by id.
 */
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Definitions;

namespace VRage.ObjectBuilders.Definitions.SessionComponents.Hud
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_HudDefinition : MyObjectBuilder_SessionComponentDefinition
    {
        /// <summary>
        /// Not nullable: when omitted it keeps the default value of its struct type.
        /// </summary>
        public SerializableDefinitionId CrosshairDefinitionId;
    }
}
