/*
 * Gathers a model's vertex streams, bone hierarchy, dummies, mesh parts, Havok shapes and ragdoll
 * in one object. Assigning ModelBones also builds the matching character bones, which share two
 * transform arrays sized to the bone count.
 */
using Havok;
using System.Collections.Generic;
using VRageRender.Animations;
using VRageRender.Import;
using Matrix = VRageMath.Matrix;
using Vector3 = VRageMath.Vector3;
using VRageMath.PackedVector;

namespace ModelViewerPlugin.RenderView
{
    public class MyMwmDataCollection
    {
        public HalfVector4[] Vertices;
        public Byte4[] Normals;
        public Byte4[] Binormals;
        public Byte4[] Tangents;
        public HalfVector2[] TexCoords;

        private MyModelBone[] m_modelBones;
        public MyCharacterBone[] CharacterBones { get { return m_characterBones; } }
        private MyCharacterBone[] m_characterBones;
        private Matrix[] m_relativeTransformsStorage;
        private Matrix[] m_absoluteTransformsStorage;
        public MyModelBone[] ModelBones
        {
            get
            {
                return m_modelBones;
            }
            set
            {
                m_modelBones = value;
                if (m_modelBones != null)
                {
                    // Rebuilt on every assignment and filled in index order, so a bone's Parent
                    // must be a lower index, or the lookup below still finds null. For example,
                    // bone 2 with Parent 1 links to bone 1, which was created earlier.
                    m_characterBones = new MyCharacterBone[m_modelBones.Length];

                    // These hold one matrix per bone, and the same two arrays and the index i are
                    // passed to every bone.
                    m_relativeTransformsStorage = new Matrix[m_modelBones.Length];
                    m_absoluteTransformsStorage = new Matrix[m_modelBones.Length];

                    for (int i = 0; i < m_modelBones.Length; i++)
                    {
                        var modelBone = m_modelBones[i];
                        Matrix transform = modelBone.Transform;
                        MyCharacterBone parent = (modelBone.Parent != -1) ? m_characterBones[modelBone.Parent] : null;
                        m_characterBones[i] = new MyCharacterBone(modelBone.Name, parent, transform, i, m_relativeTransformsStorage, m_absoluteTransformsStorage);
                    }
                }
                else
                {
                    // Null clears the derived arrays too, so CharacterBones then returns null.
                    m_characterBones = null;
                    m_relativeTransformsStorage = null;
                    m_absoluteTransformsStorage = null;
                }
            }
        }

        /// <summary>
        /// These collections start empty rather than null.
        /// </summary>
        public Dictionary<string, MyModelDummy> Dummies = new Dictionary<string, MyModelDummy>();

        public List<MyMeshPartInfo> MeshParts = new List<MyMeshPartInfo>();

        public List<HkShape> ShapesList = new List<HkShape>();

        public HkRagdoll Ragdoll;
    }
}
