/*
 * Pairs a from-string and a to-string as a key, equal only when both strings match.
 */
using System;

namespace AnimationControllerPlugin.Utils
{
    public struct MyPairFromTo : IEquatable<MyPairFromTo>
    {
        private readonly string m_from;
        private readonly string m_to;

        public MyPairFromTo(string from, string to)
        {
            this.m_from = from;
            this.m_to = to;
        }

        public bool Equals(MyPairFromTo other)
        {
            return other.m_from == this.m_from && other.m_to == this.m_to;
        }

        /// <summary>
        /// The hash is the sum of both strings' hashes, so (A, B) and (B, A) hash alike while still
        /// comparing unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return this.m_from.GetHashCode() + this.m_to.GetHashCode();
        }
    }
}
