/*
 * Storage forms of the VRageMath vectors, of a position with orientation, and of a colour, laid
 * out so that protobuf and XmlSerializer can write them. Each type has public fields numbered for
 * protobuf and written as XML attributes. Implicit conversions go both ways for the vector types,
 * copying each component, so a Vector3 can be assigned where a SerializableVector3 is expected and
 * back. The colour converts only towards Color.
 */
using System.Xml.Serialization;
using ProtoBuf;
using VRageMath;

namespace VRage
{
    [ProtoContract]
    public struct SerializableVector2
    {
        /// <summary>
        /// ProtoMember numbers fix each field's place in the protobuf form, so they must stay the
        /// same once data is saved; XmlAttribute writes each value as an attribute, e.g. X="1"
        /// Y="2".
        /// </summary>
        [ProtoMember(1), XmlAttribute] public float X;
        [ProtoMember(2), XmlAttribute] public float Y;

        public SerializableVector2(float x, float y) { X = x; Y = y; }

        public static implicit operator Vector2(SerializableVector2 v) { return new Vector2(v.X, v.Y); }
        public static implicit operator SerializableVector2(Vector2 v) { return new SerializableVector2(v.X, v.Y); }
    }

    [ProtoContract]
    public struct SerializableVector2I
    {
        [ProtoMember(1), XmlAttribute] public int X;
        [ProtoMember(2), XmlAttribute] public int Y;

        public SerializableVector2I(int x, int y) { X = x; Y = y; }

        public static implicit operator Vector2I(SerializableVector2I v) { return new Vector2I(v.X, v.Y); }
        public static implicit operator SerializableVector2I(Vector2I v) { return new SerializableVector2I(v.X, v.Y); }
    }

    [ProtoContract]
    public struct SerializableVector3
    {
        [ProtoMember(1), XmlAttribute] public float X;
        [ProtoMember(2), XmlAttribute] public float Y;
        [ProtoMember(3), XmlAttribute] public float Z;

        public SerializableVector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static implicit operator Vector3(SerializableVector3 v) { return new Vector3(v.X, v.Y, v.Z); }
        public static implicit operator SerializableVector3(Vector3 v) { return new SerializableVector3(v.X, v.Y, v.Z); }
    }

    [ProtoContract]
    public struct SerializableVector3I
    {
        [ProtoMember(1), XmlAttribute] public int X;
        [ProtoMember(2), XmlAttribute] public int Y;
        [ProtoMember(3), XmlAttribute] public int Z;

        public SerializableVector3I(int x, int y, int z) { X = x; Y = y; Z = z; }

        public static implicit operator Vector3I(SerializableVector3I v) { return new Vector3I(v.X, v.Y, v.Z); }
        public static implicit operator SerializableVector3I(Vector3I v) { return new SerializableVector3I(v.X, v.Y, v.Z); }
    }

    [ProtoContract]
    public struct SerializableVector3D
    {
        [ProtoMember(1), XmlAttribute] public double X;
        [ProtoMember(2), XmlAttribute] public double Y;
        [ProtoMember(3), XmlAttribute] public double Z;

        public SerializableVector3D(double x, double y, double z) { X = x; Y = y; Z = z; }

        /// <summary>
        /// These fields are doubles and keep full precision, unlike SerializableVector3, which
        /// stores floats.
        /// </summary>
        public static implicit operator Vector3D(SerializableVector3D v) { return new Vector3D(v.X, v.Y, v.Z); }
        public static implicit operator SerializableVector3D(Vector3D v) { return new SerializableVector3D(v.X, v.Y, v.Z); }
    }

    [ProtoContract]
    public struct MyPositionAndOrientation
    {
        /// <summary>
        /// Position keeps double precision, while the two direction vectors are stored as floats.
        /// </summary>
        [ProtoMember(1)] public SerializableVector3D Position;
        [ProtoMember(2)] public SerializableVector3 Forward;
        [ProtoMember(3)] public SerializableVector3 Up;

        /// <summary>
        /// Each argument is turned into its serializable form by the implicit conversions above.
        /// </summary>
        public MyPositionAndOrientation(Vector3D position, Vector3 forward, Vector3 up)
        {
            Position = position;
            Forward = forward;
            Up = up;
        }
    }

    [ProtoContract]
    public struct ColorDefinitionRGBA
    {
        /// <summary>
        /// One byte per channel, so each channel ranges from 0 to 255.
        /// </summary>
        [ProtoMember(1), XmlAttribute] public byte R;
        [ProtoMember(2), XmlAttribute] public byte G;
        [ProtoMember(3), XmlAttribute] public byte B;
        [ProtoMember(4), XmlAttribute] public byte A;

        public ColorDefinitionRGBA(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }

        /// <summary>
        /// Only this direction is defined; a Color cannot be assigned to this type implicitly.
        /// </summary>
        public static implicit operator Color(ColorDefinitionRGBA c) { return new Color(c.R, c.G, c.B, c.A); }
    }
}
