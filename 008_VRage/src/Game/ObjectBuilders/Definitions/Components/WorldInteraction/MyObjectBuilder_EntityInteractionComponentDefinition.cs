/*
 * An entity component definition that lists world interaction definition ids. Each id is read from
 * its own WorldInteractionDefId element placed directly under the definition, with no list element
 * around them.
 */
using ProtoBuf;
using System.Collections.Generic;
using VRage;
using VRage.ObjectBuilders;
using VRage.Serialization;
using System.Xml.Serialization;


namespace VRage.Game.ObjectBuilders.Definitions.Components.WorldInteraction
{
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_EntityInteractionComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        [XmlElement("WorldInteractionDefId")]
        public List<SerializableDefinitionId> WorldInteractionDefinitionIds;
    }
}
