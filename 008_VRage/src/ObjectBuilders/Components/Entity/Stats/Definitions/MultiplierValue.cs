/*
 * Holds a float paired with a style saying whether it is applied multiplicatively or additively.
 * Both are read from XML attributes.
 */
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    public class MultiplierValue
    {
        public enum MultiplierStyle
        {
            Multiplicative,
            Additive
        }

        [XmlAttribute]
        public MultiplierStyle Style;

        [XmlAttribute]
        public float Value;

        /// <summary>
        /// The parameterless constructor, used when deserializing, starts from a multiplicative 1.
        /// </summary>
        public MultiplierValue()
        {
            Style = MultiplierStyle.Multiplicative;
            Value = 1f;
        }

        public MultiplierValue(MultiplierStyle style, float value)
        {
            Style = style;
            Value = value;
        }

        /// <summary>
        /// The conversion drops Style, so an additive 5 and a multiplicative 5 both become 5f. A
        /// null instance throws NullReferenceException.
        /// </summary>
        public static implicit operator float(MultiplierValue statValue)
        {
            return statValue.Value;
        }
    }
}
