using Microsoft.CodeAnalysis;

namespace VRage.Scripting.Analyzers
{
    public class WhitelistDiagnosticAnalyzer
    {
        /// <summary>
        /// Marks syntax that the script rewriters inject, as opposed to what the script's author wrote.
        /// </summary>
        public static readonly SyntaxAnnotation INJECTED_ANNOTATION = new SyntaxAnnotation("Injected");
    }
}
