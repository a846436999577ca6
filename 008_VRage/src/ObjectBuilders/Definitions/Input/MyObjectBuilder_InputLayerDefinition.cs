/*
 * Holds the serialized form of an input layer definition, which carries only an integer position.
 */
using System.Xml.Serialization;

using VRage;
using VRage.Game;
using VRage.Game.ObjectBuilders;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;

namespace VRage.ObjectBuilders.Definitions.Input
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_InputLayerDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// Plain int, so it is 0 when the XML omits it.
        /// </summary>
        public int Position;
    }
}
