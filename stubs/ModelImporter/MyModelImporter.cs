// Stand-in for the engine's model importer (VRageRender.Import.MyModelImporter), written from this project's
// callers (008 MyModel for 002's bone and clip lists; 004 reads more tags). It reads the .mwm format that the
// model builder stand-in writes (stubs/MwmBuilder/MyMwmWriter.cs describes it) into tag name -> data; tags
// it has no reader for are skipped by their length.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VRageMath;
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
                        if (tag == "Bones")
                            m_tagData[tag] = ReadBones(data);
                        else if (tag == "Animations")
                            m_tagData[tag] = ReadAnimations(data);
                    }
                }
            }
        }

        private static MyModelBone[] ReadBones(BinaryReader reader)
        {
            var bones = new MyModelBone[reader.ReadInt32()];
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i] = new MyModelBone { Name = reader.ReadString(), Parent = reader.ReadInt32() };
                var m = new float[16];
                for (int j = 0; j < 16; j++)
                    m[j] = reader.ReadSingle();
                bones[i].Transform = new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
            }
            return bones;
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
