/*
 * Compiles the C# sources gathered in SourceTexts into one library with Roslyn. It references
 * every assembly registered with the static dependency collector. Compile must run before
 * GetDiagnosticMessage returns anything meaningful.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace VRage.Game.VisualScripting.ScriptBuilder
{
    /// <summary>
    /// Compiles the C# built from visual scripts into one assembly in memory, against the
    /// assemblies registered with the dependency collector. The diagnostic message lists the
    /// compiler's errors, and is empty after a successful compile.
    /// </summary>
    public class MyVSCompiler
    {
        public class MyDependencyCollector
        {
            public readonly List<Assembly> References = new List<Assembly>();

            public void RegisterAssembly(Assembly assembly)
            {
                // Duplicates are skipped, so each assembly is referenced once.
                if (!References.Contains(assembly))
                    References.Add(assembly);
            }
        }

        /// <summary>
        /// Static, so registrations are shared by every compiler instance and persist between
        /// compiles.
        /// </summary>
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
            // Each source text becomes its own syntax tree. Every reference is built from
            // Assembly.Location, so each registered assembly needs a file on disk.
            var compilation = CSharpCompilation.Create(m_assemblyName,
                SourceTexts.Select(text => CSharpSyntaxTree.ParseText(text)),
                DependencyCollector.References.Select(assembly => MetadataReference.CreateFromFile(assembly.Location)),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using (var stream = new MemoryStream())
            {
                var result = compilation.Emit(stream);
                // Only errors are kept, one per line, so warnings alone leave this empty. Until
                // Compile runs, the message is null.
                m_diagnostics = string.Join(Environment.NewLine, result.Diagnostics.Where(diagnostic => diagnostic.Severity == DiagnosticSeverity.Error));
                return result.Success;
            }
        }

        public string GetDiagnosticMessage()
        {
            return m_diagnostics;
        }
    }
}
