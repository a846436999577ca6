/*
 * Holds a decal definition's material, target and source strings, and optional size, depth and
 * rotation. Every value type is nullable, so it stays null when omitted.
 */
using System;
using System.Xml.Serialization;
using VRage.Game;
using VRageMath;
using VRageRender;

namespace VRage.ObjectBuilders.Definitions
{
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_DecalDefinition : MyObjectBuilder_DefinitionBase
    {
        /// <summary>
        /// Nullable struct: absent from the XML means no material was given, not a zeroed one.
        /// </summary>
        public Nullable<MyDecalMaterialDesc> Material;
        public string Target;
        public string Source;
        public Nullable<float> MinSize;
        public Nullable<float> MaxSize;
        public Nullable<float> Depth;
        public Nullable<float> Rotation;
    }
}
