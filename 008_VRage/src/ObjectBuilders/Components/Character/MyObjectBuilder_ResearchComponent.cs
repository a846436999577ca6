/*
 * Saved research state as two lists of definition ids, Research and Recent. Each item is written
 * as an Entry element inside a wrapper named after its list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ResearchComponent : MyObjectBuilder_EntityComponent
    {
        [XmlArrayItem("Entry")]
        public List<SerializableDefinitionId> Research;

        [XmlArrayItem("Entry")]
        public List<SerializableDefinitionId> Recent;
    }
}
