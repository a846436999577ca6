// Stand-in for the engine's model importer (VRageRender.Import.MyModelImporter), written from this project's
// callers (008 MyModel for 002's bone and clip lists; 004's LoadModel reads the rest). It reads the .mwm format
// that the model builder stand-in writes (stubs/MwmBuilder/MyMwmWriter.cs describes it) into tag name -> data;
// tags it has no reader for are skipped by their length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VRageMath;
using VRageMath.PackedVector;
using VRageRender.Animations;

namespace VRageRender.Import
{
    public class MyModelImporter
    {
        private readonly Dictionary<string, object> m_tagData = new Dictionary<string, object>();

        public Dictionary<string, object> GetTagData()
        {
            return m_tagData;
        }

        /// <summary>
        /// Reads the given tags (all when null) of the file; throws when it is missing or not an .mwm.
        /// </summary>
        public void ImportData(string assetFileName, string[] tags = null)
        {
            m_tagData.Clear();
            using (var reader = new BinaryReader(File.OpenRead(assetFileName)))
            {
                if (reader.ReadString() != "MwmStandIn")
                    throw new InvalidDataException("Not a model file: " + assetFileName);
                reader.ReadInt32();
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    string tag = reader.ReadString();
                    byte[] payload = reader.ReadBytes(reader.ReadInt32());
                    if (tags != null && !tags.Contains(tag))
                        continue;
                    using (var data = new BinaryReader(new MemoryStream(payload)))
                    {
                        // Only the tags named below are kept. The Debug and LODs tags that this
                        // format also holds are skipped by their length and never reach the tag
                        // data, while the engine's importer returns them too.
                        switch (tag)
                        {
                            case "Dummies": m_tagData[tag] = ReadDummies(data); break;
                            case "Vertices": m_tagData[tag] = ReadArray(data, () => VF_Packer.PackPosition(ReadVector3(data))); break;
                            case "Normals":
                            case "Binormals":
                            case "Tangents": m_tagData[tag] = ReadArray(data, () => VF_Packer.PackNormal(ReadVector3(data))); break;
                            case "TexCoords0": m_tagData[tag] = ReadArray(data, () => VF_Packer.PackTexcoord(new Vector2(data.ReadSingle(), data.ReadSingle()))); break;
                            case "MeshParts": m_tagData[tag] = ReadMeshParts(data); break;
                            case "Bones": m_tagData[tag] = ReadArray(data, () => new MyModelBone { Name = data.ReadString(), Parent = data.ReadInt32(), Transform = ReadMatrix(data) }); break;
                            case "Animations": m_tagData[tag] = ReadAnimations(data); break;
                            case "BoundingBox": m_tagData[tag] = new BoundingBox(ReadVector3(data), ReadVector3(data)); break;
                            case "HavokCollisionGeometry": m_tagData[tag] = data.ReadBytes(data.ReadInt32()); break;
                        }
                    }
                }
            }
        }

        private static T[] ReadArray<T>(BinaryReader reader, Func<T> readItem)
        {
            var items = new T[reader.ReadInt32()];
            for (int i = 0; i < items.Length; i++)
                items[i] = readItem();
            return items;
        }

        private static Vector3 ReadVector3(BinaryReader reader)
        {
            return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        private static Matrix ReadMatrix(BinaryReader reader)
        {
            var m = new float[16];
            for (int j = 0; j < 16; j++)
                m[j] = reader.ReadSingle();
            return new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
        }

        private static KeyValuePair<string, string>[] ReadPairs(BinaryReader reader)
        {
            return ReadArray(reader, () => new KeyValuePair<string, string>(reader.ReadString(), reader.ReadString()));
        }

        /// <summary>
        /// The dummies' custom data is read past; no caller uses it.
        /// </summary>
        private static Dictionary<string, MyModelDummy> ReadDummies(BinaryReader reader)
        {
            var dummies = new Dictionary<string, MyModelDummy>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                dummies[reader.ReadString()] = new MyModelDummy { Matrix = ReadMatrix(reader) };
                ReadPairs(reader);
            }
            return dummies;
        }

        /// <summary>
        /// A part written with an empty material name has no material descriptor. Of the material parameters,
        /// Technique, GlassCW, GlassCCW and GlassSmoothNormals fill the descriptor's members of that name, names
        /// ending in "Texture" go to Textures and the rest to UserData.
        /// </summary>
        private static List<MyMeshPartInfo> ReadMeshParts(BinaryReader reader)
        {
            var parts = new List<MyMeshPartInfo>();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = reader.ReadString();
                var material = name.Length > 0 ? new MyMaterialDescriptor(name) : null;
                foreach (var parameter in ReadPairs(reader))
                {
                    if (material == null)
                        continue;
                    if (parameter.Key == "Technique")
                        material.Technique = parameter.Value;
                    else if (parameter.Key == "GlassCW")
                        material.GlassCW = parameter.Value;
                    else if (parameter.Key == "GlassCCW")
                        material.GlassCCW = parameter.Value;
                    else if (parameter.Key == "GlassSmoothNormals")
                        material.GlassSmoothNormals = bool.TryParse(parameter.Value, out bool smooth) ? smooth : parameter.Value == "1";
                    else if (parameter.Key.EndsWith("Texture"))
                        material.Textures[parameter.Key] = parameter.Value;
                    else
                        material.UserData[parameter.Key] = parameter.Value;
                }
                parts.Add(new MyMeshPartInfo { m_MaterialDesc = material, m_indices = ReadArray(reader, reader.ReadInt32).ToList() });
            }
            return parts;
        }

        private static ModelAnimations ReadAnimations(BinaryReader reader)
        {
            var animations = new ModelAnimations();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                animations.Clips.Add(new MyAnimationClip { Name = reader.ReadString(), Duration = reader.ReadDouble() });
            return animations;
        }
    }

    public class MyModelBone
    {
        public string Name;
        /// <summary>
        /// Index of the parent bone, -1 for a root.
        /// </summary>
        public int Parent;
        public Matrix Transform;
    }

    /// <summary>
    /// This stub's dummy keeps only its matrix. The engine's dummy also carries its custom data,
    /// which ReadDummies reads past here.
    /// </summary>
    public class MyModelDummy
    {
        public Matrix Matrix;
    }

    public class MyMeshPartInfo
    {
        /// <summary>
        /// Triangle list: each three indices into the model's vertices are one triangle.
        /// </summary>
        public List<int> m_indices = new List<int>();
        public MyMaterialDescriptor m_MaterialDesc;
    }

    public class MyMaterialDescriptor
    {
        public MyMaterialDescriptor(string materialName)
        {
            MaterialName = materialName;
        }

        public string MaterialName { get; private set; }
        public string Technique { get; set; }
        public string GlassCW { get; set; }
        public string GlassCCW { get; set; }
        public bool GlassSmoothNormals { get; set; }
        public Dictionary<string, string> Textures = new Dictionary<string, string>();
        public Dictionary<string, string> UserData = new Dictionary<string, string>();
    }

    /// <summary>
    /// Only MESH and GLASS are defined in this stub. The engine's enum has further draw techniques
    /// besides these two.
    /// </summary>
    public enum MyMeshDrawTechnique
    {
        MESH,
        GLASS
    }

    /// <summary>
    /// Vertex packing: positions as four 16-bit floats (w = 1), normals as four bytes mapping [-1, 1] to
    /// [0, 255] (w unused), texture coordinates as two 16-bit floats.
    /// </summary>
    public static class VF_Packer
    {
        public static HalfVector4 PackPosition(Vector3 position)
        {
            return new HalfVector4 { PackedValue = ToHalf(position.X) | (ulong)ToHalf(position.Y) << 16 | (ulong)ToHalf(position.Z) << 32 | (ulong)ToHalf(1) << 48 };
        }

        public static Vector3 UnpackPosition(HalfVector4 position)
        {
            return new Vector3(FromHalf((ushort)position.PackedValue), FromHalf((ushort)(position.PackedValue >> 16)), FromHalf((ushort)(position.PackedValue >> 32)));
        }

        public static Byte4 PackNormal(Vector3 normal)
        {
            return new Byte4 { PackedValue = ToByte(normal.X) | ToByte(normal.Y) << 8 | ToByte(normal.Z) << 16 };
        }

        public static Vector3 UnpackNormal(Byte4 normal)
        {
            return new Vector3(FromByte(normal.PackedValue), FromByte(normal.PackedValue >> 8), FromByte(normal.PackedValue >> 16));
        }

        public static HalfVector2 PackTexcoord(Vector2 texcoord)
        {
            return new HalfVector2 { PackedValue = ToHalf(texcoord.X) | (uint)ToHalf(texcoord.Y) << 16 };
        }

        private static uint ToByte(float value)
        {
            return (uint)Math.Round((MathHelper.Clamp(value, -1, 1) + 1) * 127.5f);
        }

        private static float FromByte(uint value)
        {
            return (value & 0xFF) / 127.5f - 1;
        }

        /// <summary>
        /// Rounds to the nearest 16-bit float; too small values become zero, too large ones infinity.
        /// </summary>
        private static ushort ToHalf(float value)
        {
            uint bits = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
            uint sign = (bits >> 16) & 0x8000;
            int exponent = (int)((bits >> 23) & 0xFF) - 127 + 15;
            if (exponent <= 0)
                return (ushort)sign;
            if (exponent >= 31)
                return (ushort)(sign | 0x7C00);
            return (ushort)(sign | (((uint)exponent << 10) + (((bits & 0x7FFFFF) + 0x1000) >> 13)));
        }

        private static float FromHalf(ushort half)
        {
            int exponent = (half >> 10) & 0x1F, mantissa = half & 0x3FF;
            float value = exponent == 0 ? mantissa / 16777216f : exponent == 31 ? float.PositiveInfinity : (1 + mantissa / 1024f) * (float)Math.Pow(2, exponent - 15);
            return (half & 0x8000) != 0 ? -value : value;
        }
    }
}

namespace VRageRender.Animations
{
    public class ModelAnimations
    {
        public List<MyAnimationClip> Clips = new List<MyAnimationClip>();
    }

    /// <summary>
    /// A clip; the format stores no keyframes, so Bones stays empty.
    /// </summary>
    public class MyAnimationClip
    {
        public string Name;
        public double Duration;
        public List<Bone> Bones = new List<Bone>();

        public class Bone
        {
            public string Name;
            public List<Keyframe> Keyframes = new List<Keyframe>();
        }

        public class Keyframe
        {
            public double Time;
        }
    }
}
