/*
 * Holds a crosshair's content path, its pixel size, and a tint color.
 */
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions.SessionComponents.Hud
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_CrosshairDefinition : MyObjectBuilder_DefinitionBase
    {
        public string ContentPath;

        /// <summary>
        /// Two integers in a serializable vector.
        /// </summary>
        public SerializableVector2I Size;

        /// <summary>
        /// Defaults to all four channels at 255, which is opaque white, when no color is given.
        /// </summary>
        public ColorDefinitionRGBA Color = new ColorDefinitionRGBA((byte)255, (byte)255, (byte)255, (byte)255);
    }
}
