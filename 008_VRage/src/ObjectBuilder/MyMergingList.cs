using System.Collections.Generic;

namespace VRage.ObjectBuilder.Merging
{
    /// <summary>
    /// A list of definition entries; the comparer tells which entries of two definitions are the same one.
    /// </summary>
    public class MyMergingList<T> : List<T>
    {
        public readonly IEqualityComparer<T> Comparer;

        public MyMergingList()
            : this(EqualityComparer<T>.Default)
        {
        }

        public MyMergingList(IEqualityComparer<T> comparer)
        {
            Comparer = comparer;
        }
    }
}
