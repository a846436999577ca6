/*
 * Defines XML-serializable pieces for stat-driven actions. A cost names a stat and an amount to
 * consume from it. A weapon effect lists effect operations and filters when they apply by who is
 * affected, the contact type and the hit region. All three filter enums are flags combined with
 * bitwise OR.
 */
using System;
using System.ComponentModel;
using VRage.ObjectBuilders.Definitions;
using XmlAttribute = System.Xml.Serialization.XmlAttributeAttribute;
using XmlElement = System.Xml.Serialization.XmlElementAttribute;
using VRage.Utils;

namespace VRage.ObjectBuilders.Components.Entity.Stats.Definitions
{
    public class SerializableActionCost
    {
        [XmlAttribute]
        [Description("Stat to consume from.")]
        public string Stat;

        [XmlAttribute]
        [Description("Amount to consume.")]
        public float Cost;
    }

    public class SerializableWeaponEffect
    {
        [Flags]
        public enum ContactTypes
        {
            Hit = 1 << 0,
            Miss = 1 << 1,
            Blocked = 1 << 2,
            /// <summary>
            /// Connect reuses the Hit bit and adds Blocked, so Connect is 5 and Avoided (Miss plus
            /// Blocked) is 6. A test for the Hit bit alone therefore also matches Connect.
            /// </summary>
            Connect = 1 << 0 | Blocked,
            Avoided = 1 << 1 | Blocked
        }

        [Flags]
        public enum HitRegions
        {
            None = 0,
            Bottom = 1,
            Back = 2,
            Right = 4,
            Left = 8,
            Front = 16,
            Head = 32,
            Body = Back | Right | Left | Front,
            /// <summary>
            /// Any refers to All, declared just below, and both equal 63 (1+2+4+8+16+32), so they
            /// are the same mask.
            /// </summary>
            Any = All,
            All = Bottom | Body | Head
        }

        [Flags]
        public enum AffecteeSetting
        {
            Self = 1,
            Target = 2,
            Both = Self | Target
        }

        [XmlElement("Effect")]
        public SerializableEffectOperation[] Effects;

        /// <summary>
        /// The initializers give the defaults when an attribute is absent: target only, on a hit,
        /// in any region.
        /// </summary>
        [XmlAttribute]
        public AffecteeSetting Affectee = AffecteeSetting.Target;

        [XmlAttribute]
        public ContactTypes ContactType = ContactTypes.Hit;

        [XmlAttribute]
        public HitRegions HitRegion = HitRegions.Any;
    }
}
