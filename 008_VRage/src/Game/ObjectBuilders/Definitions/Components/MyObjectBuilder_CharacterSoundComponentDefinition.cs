/*
 * A definition type for a character sound component; it adds no fields to the entity component
 * definition it extends.
 */
using ProtoBuf;
using VRage;
using VRage.ObjectBuilders;
using VRage.Serialization;
using System.Xml.Serialization;


namespace VRage.Game.ObjectBuilders.Definitions.Components
{
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CharacterSoundComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
    }
}
