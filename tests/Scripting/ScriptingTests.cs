/*
 * Checks the script rewriter and the memory-safe collections. The rewriter gets a semantic model
 * from a small compilation. With its third argument true, it must swap generic collections for
 * their memory-safe counterparts and wrap single-statement if bodies in blocks, and the result
 * must still compile. Without that argument it must leave the types alone. The last test reads
 * IlInjector.MemoryUsage before and after each collection operation and compares the difference
 * with the expected byte count.
 */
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
            // References the core library, the assembly holding Uri, and the memory-safe types, so
            // the rewritten code's fully qualified names resolve.
            var references = new[] { typeof(object), typeof(System.Uri), typeof(MemorySafeList<>) }
                .Select(t => MetadataReference.CreateFromFile(t.Assembly.Location));
            return CSharpCompilation.Create("Script", trees, references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        }

        [Fact]
        public void RewriterTurnsCollectionsIntoMemorySafeTypes()
        {
            var tree = CSharpSyntaxTree.ParseText(@"
using System.Collections.Generic;
interface IScript { List<int> Get(); }
abstract class Base { public abstract List<int> Make(); }
class Script : Base, IScript
{
    public List<int> Get() { return new List<int>(); }
    public override List<int> Make() => new List<int>();
    List<int> m_values = new List<int>();
    public Dictionary<string, List<int>> Run(bool flag)
    {
        var map = new Dictionary<string, List<int>>();
        if (flag) map[""a""] = m_values;
        return map;
    }
}");
            // The true argument switches on memory-safe type replacement; the test at 178 omits
            // it.
            var rewritten = new TypeSafetyAndBlockRewriter(Compile(tree).GetSemanticModel(tree), tree, true).Rewrite();
            var text = rewritten.ToString();
            // Whitespace is stripped so the checks below don't depend on how the rewriter formats
            // its output.
            var flat = string.Concat(text.Where(c => !char.IsWhiteSpace(c)));

            Assert.Contains("VRage.Scripting.MemorySafeTypes.MemorySafeList<int>m_values=newVRage.Scripting.MemorySafeTypes.MemorySafeList<int>()", flat);
            Assert.Contains("newVRage.Scripting.MemorySafeTypes.MemorySafeDictionary<string,VRage.Scripting.MemorySafeTypes.MemorySafeList<int>>()", flat);
            // The single-statement if body now sits in braces.
            Assert.Contains("if(flag){map", flat);
            // Recompiling the rewritten text must give no errors, including for the interface
            // method, the override and the expression-bodied member that all return the replaced
            // type.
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
            // 24 plus 8 bytes per long of capacity: 24 + 80 = 104.
            Assert.Equal(24 + 8 * 10, IlInjector.MemoryUsage - before);

            before = IlInjector.MemoryUsage;
            list.Add(1);
            list.AddRange(new long[] { 2, 3 });
            // Three longs added within the existing capacity report 8 bytes each, 24 in all, with
            // no second 24-byte charge.
            Assert.Equal(3 * 8, IlInjector.MemoryUsage - before);

            before = IlInjector.MemoryUsage;
            var queue = new MemorySafeQueue();
            queue.Enqueue("x");
            // One reference element on top of the 24: 32 bytes where IntPtr.Size is 8.
            Assert.Equal(24 + System.IntPtr.Size, IlInjector.MemoryUsage - before);

            var arrayList = new MemorySafeArrayList();
            before = IlInjector.MemoryUsage;
            arrayList.InsertRange(0, new object[] { 1, 2, 3 });
            arrayList.AddRange(new object[] { 4, 5 });
            // Five references across InsertRange and AddRange: 40 bytes where IntPtr.Size is 8.
            Assert.Equal(5 * System.IntPtr.Size, IlInjector.MemoryUsage - before);

            var table = new MemorySafeHashtable();
            before = IlInjector.MemoryUsage;
            table["a"] = 1;
            long oneKey = IlInjector.MemoryUsage - before;
            table["a"] = 2;
            // Overwriting a key that already exists reports nothing more.
            Assert.Equal(oneKey, IlInjector.MemoryUsage - before);

            before = IlInjector.MemoryUsage;
            new MemorySafeSortedList<long, long>(10);
            // Per slot 8 for the key, 8 for the value and 4 more: 24 + 20 × 10 = 224.
            Assert.Equal(24 + (8 + 8 + 4) * 10, IlInjector.MemoryUsage - before);
        }
    }
}
