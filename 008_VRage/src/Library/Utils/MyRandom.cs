using System;

namespace VRage.Library.Utils
{
    /// <summary>
    /// The shared random number generator.
    /// </summary>
    public class MyRandom
    {
        public static readonly MyRandom Instance = new MyRandom();

        private readonly Random m_random = new Random();

        public int Next()
        {
            return m_random.Next();
        }
    }
}
