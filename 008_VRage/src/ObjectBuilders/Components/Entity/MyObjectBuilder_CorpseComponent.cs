/*
 * Saved corpse component state, holding a single EntityId field named OriginalEntityId that refers
 * to an entity.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Scene;

namespace VRage.ObjectBuilders.Components.Entity
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_CorpseComponent : MyObjectBuilder_EntityComponent
    {
        public EntityId OriginalEntityId;
    }
}
