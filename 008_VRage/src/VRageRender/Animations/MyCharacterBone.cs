using VRageMath;

namespace VRageRender.Animations
{
    /// <summary>
    /// A bone of a character's skeleton in its bind pose. Its transform is relative to the parent; the absolute
    /// transform (relative times the parent's absolute) is kept in slot index of the absolute storage, which the
    /// bones of one skeleton share.
    /// </summary>
    public class MyCharacterBone
    {
        private readonly Matrix[] m_absoluteStorage;
        private readonly int m_index;

        public string Name { get; private set; }
        public MyCharacterBone Parent { get; private set; }

        public Matrix AbsoluteTransform
        {
            get { return m_absoluteStorage[m_index]; }
        }

        public MyCharacterBone(int index, string name, MyCharacterBone parent, Matrix bindTransform, Matrix[] absoluteStorage)
        {
            m_index = index;
            Name = name;
            Parent = parent;
            m_absoluteStorage = absoluteStorage;
            m_absoluteStorage[index] = parent != null ? bindTransform * parent.AbsoluteTransform : bindTransform;
        }

        /// <summary>
        /// Also keeps the relative transform in slot index of the relative storage.
        /// </summary>
        public MyCharacterBone(string name, MyCharacterBone parent, Matrix bindTransform, int index, Matrix[] relativeStorage, Matrix[] absoluteStorage)
            : this(index, name, parent, bindTransform, absoluteStorage)
        {
            relativeStorage[index] = bindTransform;
        }
    }
}
