/*
 * Base for interaction component state. The block, grid, environment, floating-object and voxel
 * interaction builders derive from it.
 */
using ProtoBuf;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.WorldInteraction
{
	[MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_EntityInteractionComponent : MyObjectBuilder_EntityComponent
    {
    }
}
