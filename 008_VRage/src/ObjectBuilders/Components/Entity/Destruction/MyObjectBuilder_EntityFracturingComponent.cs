/*
 * Persists an entity's fracturing state as the model it had before any fracturing plus the indices
 * of fractures removed since. Both fields are marked Nullable, so either may be absent from saved
 * data.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders.Definitions;
using VRage.Serialization;

namespace VRage.ObjectBuilders.Components.Entity.Destruction
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityFracturingComponent : MyObjectBuilder_EntityComponent
    {
        /// <summary>
        /// The model that was in the entity before any fracturing.
        /// </summary>
        [Nullable]
        public string OriginalModel;

        /// <summary>
        /// Each removed fracture index is written as an Index element inside a RemovedFractures
        /// element. A null list is not written.
        /// </summary>
        [Nullable]
        [XmlArrayItem("Index")]
        public List<uint> RemovedFractures;
    }
}
