/*
 * Packs an 8-bit RGBA colour into one uint and converts it to and from float vectors and HSV.
 * Every constructor clamps: integers to 0..255, floats to 0..1 before rounding to a byte.
 * Out-of-range input therefore saturates instead of wrapping into a neighbouring channel. Each
 * channel property reads or replaces only its own byte through a mask. Equality and hashing use
 * only the packed value, and ColorExtensions adds HSV and sRGB-to-linear conversions.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace VRageMath
{
    /// <summary>8-bit RGBA, packed R in the low byte up to A in the high byte.</summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        /// <summary>
        /// The only state. R sits in bits 0-7, G in 8-15, B in 16-23 and A in 24-31.
        /// </summary>
        uint m_packed;

        /// <summary>
        /// Left out of XML, so the value there is carried by the public R, G, B and A properties.
        /// </summary>
        [XmlIgnore]
        public uint PackedValue { get => m_packed; set => m_packed = value; }
        /// <summary>
        /// The mask clears just this byte before the new value is ORed in, so the other channels
        /// keep their bits.
        /// </summary>
        public byte R { get => (byte)m_packed; set => m_packed = (m_packed & 0xFFFFFF00) | value; }
        public byte G { get => (byte)(m_packed >> 8); set => m_packed = (m_packed & 0xFFFF00FF) | (uint)value << 8; }
        public byte B { get => (byte)(m_packed >> 16); set => m_packed = (m_packed & 0xFF00FFFF) | (uint)value << 16; }
        public byte A { get => (byte)(m_packed >> 24); set => m_packed = (m_packed & 0x00FFFFFF) | (uint)value << 24; }

        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { m_packed = Pack(r, g, b, a); }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        /// <summary>
        /// Each float goes through ToByte. For example, 0.5 scales to 127.5, which Math.Round's
        /// default even rounding makes 128.
        /// </summary>
        public Color(float r, float g, float b, float a) { m_packed = Pack(ToByte(r), ToByte(g), ToByte(b), ToByte(a)); }
        public Color(Vector3 rgb) : this(rgb.X, rgb.Y, rgb.Z, 1f) { }
        public Color(Vector4 rgba) : this(rgba.X, rgba.Y, rgba.Z, rgba.W) { }
        /// <summary>
        /// Keeps the colour bits of rgb and replaces only the alpha byte.
        /// </summary>
        public Color(Color rgb, float alpha) { m_packed = (rgb.m_packed & 0x00FFFFFF) | (uint)ToByte(alpha) << 24; }

        static int ToByte(float v) => (int)Math.Round(MathHelper.Clamp(v, 0f, 1f) * 255f);
        static uint Pack(int r, int g, int b, int a)
        {
            // Each value is clamped before shifting, so 300 becomes 255 and -1 becomes 0 instead
            // of spilling into other bytes.
            return (uint)MathHelper.Clamp(r, 0, 255) | (uint)MathHelper.Clamp(g, 0, 255) << 8 | (uint)MathHelper.Clamp(b, 0, 255) << 16 | (uint)MathHelper.Clamp(a, 0, 255) << 24;
        }

        /// <summary>
        /// Dividing by 255 maps the byte range back to 0..1, so 255 becomes exactly 1.
        /// </summary>
        public Vector3 ToVector3() => new Vector3(R / 255f, G / 255f, B / 255f);
        public Vector4 ToVector4() => new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);

        public static implicit operator Vector4(Color c) => c.ToVector4();
        /// <summary>
        /// Goes through the float constructor, so components outside 0..1 are clamped.
        /// </summary>
        public static implicit operator Color(Vector4 v) => new Color(v);
        public static implicit operator Color(Vector3 v) => new Color(v);
        public static bool operator ==(Color a, Color b) => a.m_packed == b.m_packed;
        public static bool operator !=(Color a, Color b) => a.m_packed != b.m_packed;

        public bool Equals(Color other) => m_packed == other.m_packed;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => m_packed.GetHashCode();
        public override string ToString() => string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);

        // Named colours are static properties: the script editor lists them by reflection.
        public static Color AliceBlue => new Color(240, 248, 255);
        public static Color AntiqueWhite => new Color(250, 235, 215);
        public static Color Beige => new Color(245, 245, 220);
        public static Color Blue => new Color(0, 0, 255);
        public static Color DarkGray => new Color(169, 169, 169);
        public static Color ForestGreen => new Color(34, 139, 34);
        public static Color Green => new Color(0, 128, 0);
        public static Color HotPink => new Color(255, 105, 180);
        public static Color IndianRed => new Color(205, 92, 92);
        public static Color LightGray => new Color(211, 211, 211);
        public static Color LightGreen => new Color(144, 238, 144);
        public static Color Navy => new Color(0, 0, 128);
        public static Color Orange => new Color(255, 165, 0);
        public static Color Pink => new Color(255, 192, 203);
        public static Color Red => new Color(255, 0, 0);
        public static Color SkyBlue => new Color(135, 206, 235);
        public static Color White => new Color(255, 255, 255);
        public static Color Yellow => new Color(255, 255, 0);
    }

    public static class ColorExtensions
    {
        /// <summary>Hue, saturation and value, each in [0, 1], to an opaque colour.</summary>
        public static Color HSVtoColor(this Vector3 hsv)
        {
            // Only the fractional part of the hue is kept, times six, so negative hues wrap.
            // Example: -0.25 becomes 0.75, then h 4.5, which is sector 4.
            float h = (hsv.X - (float)Math.Floor(hsv.X)) * 6f, s = hsv.Y, v = hsv.Z;
            // % 6 sends h back to sector 0 if float rounding lets it reach 6.
            int sector = (int)h % 6;
            // f is the position within the sector. p, q and t are the lowest, falling and rising
            // channel values for that sector.
            float f = h - (float)Math.Floor(h), p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            switch (sector)
            {
                // Example: hue 0 with s = v = 1 gives f 0, so t and p are both 0, and the result
                // is pure red.
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }

        /// <summary>sRGB-encoded components to linear intensity.</summary>
        public static Vector3 ToLinearRGB(this Vector3 srgb) => new Vector3(ToLinear(srgb.X), ToLinear(srgb.Y), ToLinear(srgb.Z));
        /// <summary>
        /// Values up to 0.04045 use the linear segment and larger ones the 2.4 power curve of the
        /// sRGB standard. For example, 0.5 gives about 0.214.
        /// </summary>
        static float ToLinear(float c) => c <= 0.04045f ? c / 12.92f : (float)Math.Pow((c + 0.055f) / 1.055f, 2.4);
    }
}
