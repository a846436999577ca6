/*
 * Holds global decal settings, which here are only an optional queue size.
 */
using System;
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_DecalGlobalsDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// Null when the XML does not set it.
        /// </summary>
        public Nullable<int> DecalQueueSize;
    }
}
