using System.Threading;
using Xunit;

// Tests that create windows or set process-wide state run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace VRage.Tests
{
    static class TestSetup
    {
        /// <summary>
        /// The tools' background work (requests, analyses, test runs) shares one process's thread pool; work a test
        /// leaves blocked must not starve the next test's, so the pool starts with threads to spare.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            ThreadPool.SetMinThreads(64, 64);
        }
    }
}
