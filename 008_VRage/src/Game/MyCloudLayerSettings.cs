/*
 * Settings for one cloud layer: model, textures, altitude, rotation, scaling, and fade and fog
 * distances.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRageMath;

namespace VRage.Game
{
    public struct MyCloudLayerSettings
    {
        public string Model;
        /// <summary>
        /// Serialized as a list of Texture elements.
        /// </summary>
        [XmlArrayItem("Texture")]
        public List<MyObjectBuilder_DefinitionBase.ModdablePath> Textures;
        public float RelativeAltitude;
        /// <summary>
        /// Double-precision axis, unlike the float angular values.
        /// </summary>
        public Vector3D RotationAxis;
        public float AngularVelocity;
        public float InitialRotation;
        public bool ScalingEnabled;
        public float FadeOutRelativeAltitudeStart;
        public float FadeOutRelativeAltitudeEnd;
        public float ApplyFogRelativeDistance;
    }
}
