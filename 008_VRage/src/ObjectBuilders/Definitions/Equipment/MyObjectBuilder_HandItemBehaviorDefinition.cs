/*
 * Holds the serialized settings shared by hand-held item behaviors: a sound name reported on hit
 * and a toolhead material name, both plain strings.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Equipment;

namespace VRage.ObjectBuilders.Definitions.Equipment
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_HandItemBehaviorDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// Both strings stay null when their elements are absent.
        /// </summary>
        public string HitReportingSound;
        public string ToolheadMaterial;
    }
}
