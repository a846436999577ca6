using System;

namespace VRage.Library.Compiler
{
    /// <summary>
    /// Counts the memory that rewritten script code and the memory-safe collections allocate on this thread.
    /// </summary>
    public static class IlInjector
    {
        [ThreadStatic]
        private static long m_memoryUsage;

        public static long MemoryUsage => m_memoryUsage;

        public static void AddMemoryUsage(long bytes)
        {
            m_memoryUsage += bytes;
        }
    }
}
