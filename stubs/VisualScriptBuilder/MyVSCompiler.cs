// Stand-in for the script compiler, written from this project's callers: it collects the
// assemblies compiled scripts reference and their sources. No compiler is attached yet, so
// Compile reports that as its diagnostic.
using System.Collections.Generic;
using System.Reflection;

namespace VRage.Game.VisualScripting.ScriptBuilder
{
    public class MyVSCompiler
    {
        public class MyDependencyCollector
        {
            public readonly List<Assembly> References = new List<Assembly>();

            public void RegisterAssembly(Assembly assembly)
            {
                if (!References.Contains(assembly))
                    References.Add(assembly);
            }
        }

        public static readonly MyDependencyCollector DependencyCollector = new MyDependencyCollector();

        public readonly List<string> SourceTexts = new List<string>();
        private readonly string m_assemblyName;
        private string m_diagnostics;

        public MyVSCompiler(string assemblyName)
        {
            m_assemblyName = assemblyName;
        }

        public bool Compile()
        {
            m_diagnostics = m_assemblyName + ": no compiler is available for " + SourceTexts.Count + " source(s).";
            return false;
        }

        public string GetDiagnosticMessage()
        {
            return m_diagnostics;
        }
    }
}
