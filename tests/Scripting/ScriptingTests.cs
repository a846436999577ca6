using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using VRage.Library.Compiler;
using VRage.Scripting.MemorySafeTypes;
using VRage.Scripting.Rewriters;
using Xunit;

namespace VRage.Tests.Scripting
{
    public class ScriptingTests
    {
        private static CSharpCompilation Compile(params SyntaxTree[] trees)
        {
            var references = new[] { typeof(object), typeof(System.Uri), typeof(MemorySafeList<>) }
                .Select(t => MetadataReference.CreateFromFile(t.Assembly.Location));
            return CSharpCompilation.Create("Script", trees, references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        }

        [Fact]
        public void RewriterTurnsCollectionsIntoMemorySafeTypes()
        {
            var tree = CSharpSyntaxTree.ParseText(@"
using System.Collections.Generic;
class Script
{
    List<int> m_values = new List<int>();
    public Dictionary<string, List<int>> Run(bool flag)
    {
        var map = new Dictionary<string, List<int>>();
        if (flag) map[""a""] = m_values;
        return map;
    }
}");
            var rewritten = new TypeSafetyAndBlockRewriter(Compile(tree).GetSemanticModel(tree), tree, true).Rewrite();
            var text = rewritten.ToString();
            var flat = string.Concat(text.Where(c => !char.IsWhiteSpace(c)));

            Assert.Contains("VRage.Scripting.MemorySafeTypes.MemorySafeList<int>m_values=newVRage.Scripting.MemorySafeTypes.MemorySafeList<int>()", flat);
            Assert.Contains("newVRage.Scripting.MemorySafeTypes.MemorySafeDictionary<string,VRage.Scripting.MemorySafeTypes.MemorySafeList<int>>()", flat);
            Assert.Contains("if(flag){map", flat);
            Assert.Empty(Compile(CSharpSyntaxTree.ParseText(text)).GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));
        }

        [Fact]
        public void RewriterLeavesTypesAloneWhenMemorySafeTypesAreOff()
        {
            var tree = CSharpSyntaxTree.ParseText("class Script { System.Collections.Generic.List<int> m_values; }");
            var rewritten = new TypeSafetyAndBlockRewriter(Compile(tree).GetSemanticModel(tree), tree).Rewrite();
            Assert.DoesNotContain("MemorySafe", rewritten.ToString());
        }

        [Fact]
        public void MemorySafeCollectionsReportTheirGrowth()
        {
            long before = IlInjector.MemoryUsage;
            var list = new MemorySafeList<long>(10);
            Assert.Equal(24 + 8 * 10, IlInjector.MemoryUsage - before);

            before = IlInjector.MemoryUsage;
            list.Add(1);
            list.AddRange(new long[] { 2, 3 });
            Assert.Equal(3 * 8, IlInjector.MemoryUsage - before);

            before = IlInjector.MemoryUsage;
            var queue = new MemorySafeQueue();
            queue.Enqueue("x");
            Assert.Equal(24 + System.IntPtr.Size, IlInjector.MemoryUsage - before);
        }
    }
}
