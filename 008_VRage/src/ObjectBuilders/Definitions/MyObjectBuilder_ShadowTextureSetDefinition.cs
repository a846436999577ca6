/*
 * Defines a set of shadow textures. Each <ShadowTexture> element carries a path and alpha as
 * attributes, with width and growth settings as child elements.
 */
using System.Xml.Serialization;
using VRage.Game;

namespace VRage.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ShadowTextureSetDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// Each &lt;ShadowTexture&gt; element adds one entry.
        /// </summary>
        [XmlElement("ShadowTexture")]
        public MyObjectBuilder_ShadowTexture[] ShadowTextures;
    }

    /// <summary>
    /// Growth factors and DefaultAlpha default to 1, and Path defaults to an empty string rather
    /// than null.
    /// </summary>
    public class MyObjectBuilder_ShadowTexture
    {
        /// <summary>
        /// Path and DefaultAlpha are attributes, while MinWidth and the growth factors are child
        /// elements.
        /// </summary>
        [XmlAttribute]
        public string Path = "";
        public float MinWidth;
        public float GrowFactorWidth = 1.0f;
        public float GrowFactorHeight = 1.0f;
        [XmlAttribute]
        public float DefaultAlpha = 1.0f;
    }
}
