/*
 * Render state for characters. It is an empty subclass of the rigged render builder, which itself
 * adds nothing to the render base.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.ObjectBuilders.Components.Character;
using VRageMath;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_RenderComponentCharacter : MyObjectBuilder_RenderComponentRigged
    {
    }
}
