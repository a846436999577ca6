/*
 * Empty interaction state for cube grids, adding nothing to the entity interaction builder.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.WorldInteraction
{
    [MyObjectBuilderDefinition]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CubeGridInteractionComponent : MyObjectBuilder_EntityInteractionComponent
    {
    }
}
