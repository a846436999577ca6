using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Text;

namespace VRage.Scripting.Rewriters
{
    /// <summary>
    /// Takes a Roslyn syntax tree (aka script) and rewrites any statement so that it can be sandboxed.
    /// The script can for example be rewritten to limit running time, or to make it impossible for scripts
    /// to cause server to run out of memory.
    /// </summary>
    public abstract class ScriptRewriter : CSharpSyntaxRewriter
    {
        /// <summary>
        /// Prefix prepended to memory safe collections. For example List becomes MemorySafeList.
        /// </summary>
        protected const string MEMORY_SAFE_PREFIX = "MemorySafe";

        /// <summary>
        /// Prefix prepended to tracked collections. For example List becomes TrackedList.
        /// </summary>
        protected const string TRACKED_PREFIX = "Tracked";

        /// <summary>
        /// Namespace that contains memory safe collections that are used to rewrite unsafe collections.
        /// </summary>
        public const string MEMORY_SAFE_TYPES_NAMESPACE = "VRage.Scripting.MemorySafeTypes";

        /// <summary>
        /// Returns NameSyntax for annotated indentifier name.
        /// </summary>
        /// <param name="identifierName">Full name of identifier to annotate. Eg VRage.Scripting.MemorySafeTypes</param>
        /// <returns>NameSyntax</returns>
        protected static NameSyntax AnnotatedIdentifier(string identifierName)
        {
            // Splits at the last dot so the rightmost segment becomes the simple name. For example
            // "A.B.C" becomes QualifiedName(QualifiedName(A, B), C).
            int separator = identifierName.LastIndexOf('.');
            if (separator >= 0)
            {
                // The recursion annotates every prefix, so each nested QualifiedName and
                // IdentifierName carries the injected marker, not just the outermost node.
                var left = AnnotatedIdentifier(identifierName.Substring(0, separator));
                // The right side must be a SimpleNameSyntax for QualifiedName. The cast holds
                // because Annotated returns the same node type it receives.
                var right = (SimpleNameSyntax)Annotated(SyntaxFactory.IdentifierName(identifierName.Substring(separator + 1)));
                return Annotated(SyntaxFactory.QualifiedName(left, right));
            }
            else
            {
                // With no dot the whole string is one identifier. An empty string still produces
                // an IdentifierName here rather than throwing.
                return Annotated(SyntaxFactory.IdentifierName(identifierName));
            }
        }

        /// <summary>
        /// Wraps node into annotation. This makes it possible to check if syntax tokens were added by script rewriter
        /// instead of the original author of the script. In some cases sandboxing logic intentionally makes it impossible
        /// to use normal APIs and the scripter should have access to use these instead.
        /// </summary>
        /// <typeparam name="T">Roslyn syntax node</typeparam>
        /// <param name="node">Node to be annotated.</param>
        /// <returns>Annotated node.</returns>
        protected static T Annotated<T>(T node) where T : SyntaxNode => node.WithAdditionalAnnotations(Analyzers.WhitelistDiagnosticAnalyzer.INJECTED_ANNOTATION);

        /// <summary>
        /// Estimates are keyed by name text as written in the script, so each type appears under
        /// its full name, short name and C# keyword. The values are rough per-element sizes rather
        /// than exact managed layouts. Reference types such as string and object count only the
        /// pointer, so IntPtr.Size gives 8 in a 64-bit process and 4 in a 32-bit one.
        /// </summary>
        protected static System.Collections.Generic.Dictionary<string, int> TypesToMemorySizeEstimates() => new Dictionary<string, int>
        {
            { "System.Boolean",     1 }, { "Boolean",       1 }, { "bool",      1 },
            { "System.Byte",        1 }, { "Byte",          1 }, { "byte",      1 },
            { "System.SByte",       1 }, { "SByte",         1 }, { "sbyte",     1 },
            { "System.Char",        2 }, { "Char",          2 }, { "char",      2 },
            { "System.Int16",       2 }, { "Int16",         2 }, { "short",     2 },
            { "System.UInt16",      2 }, { "UInt16",        2 }, { "ushort",    2 },
            { "System.Int32",       4 }, { "Int32",         4 }, { "int",       4 },
            { "System.UInt32",      4 }, { "UInt32",        4 }, { "uint",      4 },
            { "System.Int64",       8 }, { "Int64",         8 }, { "long",      8 },
            { "System.UInt64",      8 }, { "UInt64",        8 }, { "ulong",     8 },
            { "System.Single",      4 }, { "Single",        4 }, { "float",     4 },
            { "System.Double",      8 }, { "Double",        8 }, { "double",    8 },
            { "System.Decimal",    16 }, { "Decimal",      16 }, { "decimal",  16 },
            { "System.DateTime",    8 }, { "DateTime",      8 },
            { "System.TimeSpan",    8 }, { "TimeSpan",      8 },
            { "System.Guid",       16 }, { "Guid",         16 },
            { "System.IntPtr",     IntPtr.Size }, { "IntPtr",   IntPtr.Size }, { "nint",    IntPtr.Size },
            { "System.UIntPtr",    IntPtr.Size }, { "UIntPtr",  IntPtr.Size }, { "nuint",   IntPtr.Size },
            { "System.String",     IntPtr.Size }, { "String",   IntPtr.Size }, { "string",  IntPtr.Size },
            { "System.Object",     IntPtr.Size }, { "Object",   IntPtr.Size }, { "object",  IntPtr.Size }
        };

        /// <summary>
        /// Construct new ScriptRewriter
        /// </summary>
        protected ScriptRewriter() : base(visitIntoStructuredTrivia: false)
        {
        }

        /// <summary>
        /// These names are bare, with no namespace or generic arity, unlike the System.Collections
        /// entries below. Any comparison against them has to use the short type name.
        /// </summary>
        protected static readonly System.Collections.Immutable.ImmutableArray<string> m_immutableCollectionTypes = System.Collections.Immutable.ImmutableArray.Create<string>("ImmutableArray", "ImmutableList", "ImmutableHashSet", "ImmutableDictionary");

        /// <summary>
        /// Names of conversion methods that produce ordinary mutable collections.
        /// </summary>
        protected static readonly System.Collections.Immutable.ImmutableArray<string> m_regularCollectionMethods = System.Collections.Immutable.ImmutableArray.Create<string>("ToList", "ToDictionary", "ToHashSet");

        /// <summary>
        /// Names of conversion methods that produce immutable collections. These match the type
        /// names in m_immutableCollectionTypes.
        /// </summary>
        protected static readonly System.Collections.Immutable.ImmutableArray<string> m_immutableCollectionMethods = System.Collections.Immutable.ImmutableArray.Create<string>("ToImmutableList", "ToImmutableArray", "ToImmutableHashSet", "ToImmutableDictionary");

        /// <summary>
        /// Names of methods on immutable collections that return a new, modified copy.
        /// </summary>
        protected static readonly System.Collections.Immutable.ImmutableArray<string> m_modificationMethods = System.Collections.Immutable.ImmutableArray.Create<string>("Replace", "Remove", "RemoveRange");

        /// <summary>
        /// List of generic collections that needs rewriting.
        /// </summary>
        protected static readonly System.Collections.Immutable.ImmutableArray<string> m_genericTypesRequiringMemorySafePrefix = System.Collections.Immutable.ImmutableArray.Create<string>(
            "System.Collections.Generic.List",
            "System.Collections.Generic.Queue",
            "System.Collections.Generic.Stack",
            "System.Collections.Generic.LinkedList",
            "System.Collections.Generic.Dictionary",
            "System.Collections.Generic.HashSet",
            "System.Collections.Generic.SortedList",
            "System.Collections.Generic.SortedSet",
            "System.Collections.Generic.SortedDictionary");

        /// <summary>
        /// List of non generic collections that needs rewriting.
        /// </summary>
        protected static readonly System.Collections.Immutable.ImmutableArray<string> m_nonGenericTypesRequiringMemorySafePrefix = System.Collections.Immutable.ImmutableArray.Create<string>(
            "System.Collections.ArrayList",
            "System.Collections.Queue",
            "System.Collections.Stack",
            "System.Collections.Hashtable",
            "System.Collections.SortedList",
            "System.Text.StringBuilder");

    }
}
