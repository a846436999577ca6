/*
 * Rewrites a script's syntax tree in two ways: it wraps every single-statement body of if, else,
 * do, while, for and foreach in braces, and, when enabled, replaces type names found by the
 * semantic model with qualified names under VRage.Scripting.MemorySafeTypes. Each Visit override
 * first lets the base visitor rewrite the children, then passes the updated type node and its
 * untouched original to TransformTypeIfNeeded. The original is needed because only nodes of the
 * analysed tree can be bound by the semantic model. Rewrite is the entry point and returns a new
 * tree; the rewriter itself keeps no state between nodes.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using static Microsoft.CodeAnalysis.CSharp.SyntaxFactory;

namespace VRage.Scripting.Rewriters;

internal class TypeSafetyAndBlockRewriter : ScriptRewriter
{
    /// <summary>
    /// The tree that Rewrite walks; m_semanticModel must have been built from this same tree, or
    /// symbol lookups on its nodes fail.
    /// </summary>
    private readonly SyntaxTree m_syntaxTree;
    private readonly SemanticModel m_semanticModel;
    /// <summary>
    /// When false, TransformTypeIfNeeded returns every type unchanged and only the brace wrapping
    /// takes effect.
    /// </summary>
    private readonly bool m_useMemorySafeTypes;

    public TypeSafetyAndBlockRewriter(SemanticModel semanticModel, SyntaxTree syntaxTree, bool useMemorySafeTypes = false)
    {
        m_semanticModel = semanticModel;
        m_syntaxTree = syntaxTree;
        m_useMemorySafeTypes = useMemorySafeTypes;
    }

    /// <summary>
    /// Visits the whole root once and wraps the result in a new tree with the original parse
    /// options, so later parsing-dependent steps see the same language settings.
    /// </summary>
    public SyntaxTree Rewrite()
    {
        var root = (CSharpSyntaxNode)m_syntaxTree.GetRoot();
        var newRoot = (CSharpSyntaxNode)Visit(root)!;

        return m_syntaxTree.WithRootAndOptions(newRoot, m_syntaxTree.Options);
    }

    public override SyntaxNode? VisitTypeOfExpression(TypeOfExpressionSyntax node)
    {
        var updatedNode = (TypeOfExpressionSyntax)base.VisitTypeOfExpression(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        // Returning the same instance when nothing changed avoids allocating new nodes for the
        // common case where no type is replaced.
        return ReferenceEquals(newType, updatedNode.Type) ? updatedNode : updatedNode.WithType(newType);
    }

    public override SyntaxNode? VisitArrayCreationExpression(ArrayCreationExpressionSyntax node)
    {
        var updatedNode = (ArrayCreationExpressionSyntax)base.VisitArrayCreationExpression(node)!;
        // Only the element type is transformed; the rank specifiers and initializer of the array
        // creation are kept as visited.
        var newType = TransformTypeIfNeeded(updatedNode.Type.ElementType, node.Type.ElementType);
        return ReferenceEquals(newType, updatedNode.Type.ElementType) ? updatedNode : updatedNode.WithType(updatedNode.Type.WithElementType(newType));
    }

    public override SyntaxNode? VisitDefaultExpression(DefaultExpressionSyntax node)
    {
        var updatedNode = (DefaultExpressionSyntax)base.VisitDefaultExpression(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        return ReferenceEquals(newType, updatedNode.Type) ? updatedNode : updatedNode.WithType(newType);
    }

    public override SyntaxNode? VisitBaseList(BaseListSyntax node)
    {
        var updatedNode = (BaseListSyntax)base.VisitBaseList(node)!;
        // Each base type is paired by index with the same entry in the original list, which the
        // semantic model can resolve.
        var transformedTypes = new List<BaseTypeSyntax>();
        for (var i = 0; i < updatedNode.Types.Count; i++)
        {
            var baseType = updatedNode.Types[i];
            var newType = TransformTypeIfNeeded(baseType.Type, node.Types[i].Type);
            transformedTypes.Add(newType == baseType.Type ? baseType : baseType.WithType(newType));
        }

        // The original separators are reused so commas and their trivia stay in place; the list is
        // replaced only when some entry is a different node.
        var newSeparatedList = SeparatedList(transformedTypes, updatedNode.Types.GetSeparators());
        return newSeparatedList.SequenceEqual(updatedNode.Types) ? updatedNode : updatedNode.WithTypes(newSeparatedList);
    }
    public override SyntaxNode? VisitFieldDeclaration(FieldDeclarationSyntax node)
    {
        // The declaration inside a field is also visited by VisitVariableDeclaration during the
        // base visit, so the type seen here may already be transformed and is passed through
        // TransformTypeIfNeeded a second time.
        var updatedNode = (FieldDeclarationSyntax)base.VisitFieldDeclaration(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Declaration.Type, node.Declaration.Type);
        return ReferenceEquals(newType, updatedNode.Declaration.Type) ? updatedNode : updatedNode.WithDeclaration(updatedNode.Declaration.WithType(newType));
    }

    public override SyntaxNode? VisitVariableDeclaration(VariableDeclarationSyntax node)
    {
        var updatedNode = (VariableDeclarationSyntax)base.VisitVariableDeclaration(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        return ReferenceEquals(newType, updatedNode.Type) ? updatedNode : updatedNode.WithType(newType);
    }

    public override SyntaxNode? VisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
    {
        var updatedNode = (ObjectCreationExpressionSyntax)base.VisitObjectCreationExpression(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        return ReferenceEquals(newType, updatedNode.Type) ? updatedNode : updatedNode.WithType(newType);
    }

    /// <summary>
    /// After the base visit, a body that is not a block becomes a one-statement block, which keeps
    /// its meaning, for example if (a) x(); becomes if (a) { x(); }.
    /// </summary>
    public override SyntaxNode? VisitIfStatement(IfStatementSyntax node)
    {
        node = (IfStatementSyntax)base.VisitIfStatement(node)!;
        if (node.Statement is BlockSyntax)
            return node;
        var block = Block(node.Statement);
        node = node.WithStatement(block);
        return node;
    }

    /// <summary>
    /// An else whose statement is another if is wrapped as well: else if (b) y(); becomes else { if
    /// (b) { y(); } }, since the inner if is also visited.
    /// </summary>
    public override SyntaxNode? VisitElseClause(ElseClauseSyntax node)
    {
        node = (ElseClauseSyntax)base.VisitElseClause(node)!;
        if (node.Statement is BlockSyntax)
            return node;
        var block = Block(node.Statement);
        node = node.WithStatement(block);
        return node;
    }

    public override SyntaxNode? VisitDoStatement(DoStatementSyntax node)
    {
        node = (DoStatementSyntax)base.VisitDoStatement(node)!;
        if (node.Statement is BlockSyntax)
            return node;
        var block = Block(node.Statement);
        node = node.WithStatement(block);
        return node;
    }

    public override SyntaxNode? VisitWhileStatement(WhileStatementSyntax node)
    {
        node = (WhileStatementSyntax)base.VisitWhileStatement(node)!;
        if (node.Statement is BlockSyntax)
            return node;
        var block = Block(node.Statement);
        node = node.WithStatement(block);
        return node;
    }

    public override SyntaxNode? VisitForEachStatement(ForEachStatementSyntax node)
    {
        // Foreach is the only loop that both transforms a type, the iteration variable's declared
        // type, and wraps its body; the type change is applied before the block check so both
        // edits survive.
        var updatedNode = (ForEachStatementSyntax)base.VisitForEachStatement(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        updatedNode = (newType != updatedNode.Type) 
            ? updatedNode.WithType(newType) : updatedNode;
        if (updatedNode.Statement is BlockSyntax)
            return updatedNode;
        var block = Block(updatedNode.Statement);
        updatedNode = updatedNode.WithStatement(block);
        return updatedNode;
    }

    public override SyntaxNode? VisitForStatement(ForStatementSyntax node)
    {
        node = (ForStatementSyntax)base.VisitForStatement(node)!;
        if (node.Statement is BlockSyntax)
            return node;
        var block = Block(node.Statement);
        node = node.WithStatement(block);
        return node;
    }

    public override SyntaxNode? VisitPropertyDeclaration(PropertyDeclarationSyntax node)
    {
        // Properties keep their accessors and initializer as visited; only the declared type can
        // be replaced.
        var updatedNode = (PropertyDeclarationSyntax)base.VisitPropertyDeclaration(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        var newNode = (newType != updatedNode.Type)
            ? updatedNode.WithType(newType) : updatedNode;

        return newNode;
    }

    public override SyntaxNode? VisitMethodDeclaration(MethodDeclarationSyntax node)
    {
        // Extern methods take the default visit and their return type is not transformed.
        if (node.Body == null && node.ExpressionBody == null && node.Modifiers.Any(SyntaxKind.ExternKeyword))
            return base.VisitMethodDeclaration(node);

        var updatedNode = (MethodDeclarationSyntax)base.VisitMethodDeclaration(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.ReturnType, node.ReturnType);
        return ReferenceEquals(newType, updatedNode.ReturnType) ? updatedNode : updatedNode.WithReturnType(newType);
    }

    /// <summary>
    /// Parameters without a written type, such as implicitly typed lambda parameters, have a null
    /// Type and are returned unchanged.
    /// </summary>
    public override SyntaxNode? VisitParameter(ParameterSyntax node)
    {
        var updatedNode = (ParameterSyntax)base.VisitParameter(node)!;
        if (updatedNode.Type == null || node.Type == null)
            return updatedNode;

        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        return ReferenceEquals(newType, updatedNode.Type) ? updatedNode : updatedNode.WithType(newType);
    }

    public override SyntaxNode? VisitDelegateDeclaration(DelegateDeclarationSyntax node)
    {
        var updatedNode = (DelegateDeclarationSyntax)base.VisitDelegateDeclaration(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.ReturnType, node.ReturnType);
        return ReferenceEquals(newType, updatedNode.ReturnType) ? updatedNode : updatedNode.WithReturnType(newType);
    }

    public override SyntaxNode? VisitIndexerDeclaration(IndexerDeclarationSyntax node)
    {
        var updatedNode = (IndexerDeclarationSyntax)base.VisitIndexerDeclaration(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        return ReferenceEquals(newType, updatedNode.Type) ? updatedNode : updatedNode.WithType(newType);
    }

    /// <summary>
    /// Handles explicit generic method calls, either obj.Method&lt;T&gt;() or Method&lt;T&gt;(), by
    /// transforming each type argument against the argument at the same index in the original call.
    /// The casts on node.Expression rely on the base visit keeping the expression's kind.
    /// </summary>
    public override SyntaxNode? VisitInvocationExpression(InvocationExpressionSyntax node)
    {
        var updatedNode = (InvocationExpressionSyntax)base.VisitInvocationExpression(node)!;
        if (updatedNode.Expression is MemberAccessExpressionSyntax expression && expression.Name is GenericNameSyntax genericName)
        {
            var changed = false;
            var transformedArguments = new List<TypeSyntax>();
            for (var i = 0; i < genericName.TypeArgumentList.Arguments.Count; i++)
            {
                var type = genericName.TypeArgumentList.Arguments[i];
                var originalType = ((GenericNameSyntax)((MemberAccessExpressionSyntax)node.Expression).Name).TypeArgumentList.Arguments[i];
                var newType = TransformTypeIfNeeded(type, originalType);
                transformedArguments.Add(newType);
                if (!ReferenceEquals(newType, type))
                {
                    changed = true;
                }
            }
            if (!changed)
            {
                return updatedNode;
            }

            // The original separators are kept so the rewritten argument list prints with its
            // commas and trivia in place.
            var typeArgumentList = TypeArgumentList(SeparatedList(transformedArguments, genericName.TypeArgumentList.Arguments.GetSeparators()));
            var newGenericName = genericName.WithTypeArgumentList(typeArgumentList);
            var newExpression = expression.WithName(newGenericName);
            return updatedNode.WithExpression(newExpression);
        }

        if (updatedNode.Expression is GenericNameSyntax genericExpression)
        {
            var changed = false;
            var transformedArguments = new List<TypeSyntax>();
            for (var i = 0; i < genericExpression.TypeArgumentList.Arguments.Count; i++)
            {
                var type = genericExpression.TypeArgumentList.Arguments[i];
                var originalType = ((GenericNameSyntax)node.Expression).TypeArgumentList.Arguments[i];
                var newType = TransformTypeIfNeeded(type, originalType);
                transformedArguments.Add(newType);
                if (!ReferenceEquals(newType, type))
                {
                    changed = true;
                }
            }
            if (!changed)
            {
                return updatedNode;
            }

            var typeArgumentList = TypeArgumentList(SeparatedList(transformedArguments, genericExpression.TypeArgumentList.Arguments.GetSeparators()));
            var newGenericExpression = genericExpression.WithTypeArgumentList(typeArgumentList);
            return updatedNode.WithExpression(newGenericExpression);
        }

        return updatedNode;
    }

    public override SyntaxNode? VisitTypeConstraint(TypeConstraintSyntax node)
    {
        var updatedNode = (TypeConstraintSyntax)base.VisitTypeConstraint(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        return ReferenceEquals(newType, updatedNode.Type) ? updatedNode : updatedNode.WithType(newType);
    }

    public override SyntaxNode? VisitEventDeclaration(EventDeclarationSyntax node)
    {
        var updatedNode = (EventDeclarationSyntax)base.VisitEventDeclaration(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        return ReferenceEquals(newType, updatedNode.Type) ? updatedNode : updatedNode.WithType(newType);
    }

    public override SyntaxNode? VisitEventFieldDeclaration(EventFieldDeclarationSyntax node)
    {
        var updatedNode = (EventFieldDeclarationSyntax)base.VisitEventFieldDeclaration(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Declaration.Type, node.Declaration.Type);
        return ReferenceEquals(newType, updatedNode.Declaration.Type) ? updatedNode : updatedNode.WithDeclaration(updatedNode.Declaration.WithType(newType));
    }

    public override SyntaxNode? VisitTypeParameterConstraintClause(TypeParameterConstraintClauseSyntax node)
    {
        // Each type constraint may already have been rewritten by VisitTypeConstraint during the
        // base visit; other constraint kinds such as class, struct or new() are copied as they
        // are.
        var updatedNode = (TypeParameterConstraintClauseSyntax)base.VisitTypeParameterConstraintClause(node)!;
        var transformedConstraints = new List<TypeParameterConstraintSyntax>();
        for (var i = 0; i < updatedNode.Constraints.Count; i++)
        {
            var constraint = updatedNode.Constraints[i];
            if (constraint is not TypeConstraintSyntax typeConstraint)
            {
                transformedConstraints.Add(constraint);
                continue;
            }
            // The original constraint at the same index is matched by kind; if it is not a type
            // constraint, null is passed and the symbol lookup is skipped.
            var newType = TransformTypeIfNeeded(typeConstraint.Type, (node.Constraints[i] as TypeConstraintSyntax)?.Type);
            transformedConstraints.Add(ReferenceEquals(newType, typeConstraint.Type) ? constraint : typeConstraint.WithType(newType));
        }

        var newSeparatedList = SeparatedList(transformedConstraints, updatedNode.Constraints.GetSeparators());
        return newSeparatedList.SequenceEqual(updatedNode.Constraints) ? updatedNode : updatedNode.WithConstraints(newSeparatedList);
    }

    public override SyntaxNode VisitCastExpression(CastExpressionSyntax node)
    {
        var updatedNode = (CastExpressionSyntax)base.VisitCastExpression(node)!;
        var newType = TransformTypeIfNeeded(updatedNode.Type, node.Type);
        return ReferenceEquals(newType, updatedNode.Type) ? updatedNode : updatedNode.WithType(newType);
    }

    public override SyntaxNode VisitIsPatternExpression(IsPatternExpressionSyntax node)
    {
        var updatedNode = (IsPatternExpressionSyntax)base.VisitIsPatternExpression(node)!;
        // Only declaration patterns such as x is T t carry a type handled here; other pattern
        // kinds are left as visited.
        if (updatedNode.Pattern is not DeclarationPatternSyntax declarationPattern)
            return updatedNode;
        var newType = TransformTypeIfNeeded(declarationPattern.Type, (node.Pattern as DeclarationPatternSyntax)?.Type);
        if (ReferenceEquals(newType, declarationPattern.Type))
            return updatedNode;
        var updatedDeclarationPattern = declarationPattern.WithType(newType);
        return updatedNode.WithPattern(updatedDeclarationPattern);
    }

    /// <summary>
    /// Returns either the input node itself or a replacement, so callers can use reference equality
    /// to detect a change. Type arguments are rewritten first, recursively, then the outer name is
    /// checked against the prefix tables. For a generic X&lt;int&gt; whose symbol lies in namespace
    /// N, the key looked up is "N.X"; if it is listed, the result is
    /// VRage.Scripting.MemorySafeTypes followed by MEMORY_SAFE_PREFIX plus X, carrying the already
    /// transformed &lt;int&gt;.
    /// </summary>
    private TypeSyntax TransformTypeIfNeeded(TypeSyntax transformedType, TypeSyntax originalType)
    {
        // A qualified name whose left side starts with MEMORY_SAFE_TYPES_NAMESPACE is returned
        // untouched, so a type passed through twice, as happens with field and constraint
        // declarations, is not prefixed again.
        if (!m_useMemorySafeTypes || transformedType == null || (transformedType is QualifiedNameSyntax { Left: { } left } && left.ToFullString().StartsWith(MEMORY_SAFE_TYPES_NAMESPACE)))
            return transformedType;

        if (transformedType is GenericNameSyntax syntax)
        {
            var changed = false;
            var arguments = new List<TypeSyntax>();
            for (var i = 0; i < syntax.TypeArgumentList.Arguments.Count; i++)
            {
                var type = syntax.TypeArgumentList.Arguments[i];
                // When the original is not generic there is no matching argument to bind, so null
                // is passed and the nested check falls back to the bare type name.
                var originalName = originalType is GenericNameSyntax genericName ? genericName.TypeArgumentList.Arguments[i] : null;
                var newType = TransformTypeIfNeeded(type, originalName);
                arguments.Add(newType);
                if (!ReferenceEquals(newType, type))
                {
                    changed = true;
                }
            }
            if (changed)
            {
                // The rebuilt list uses default comma separators rather than the original ones.
                var typeArgumentList = TypeArgumentList(SeparatedList(arguments));
                transformedType = syntax.WithTypeArgumentList(typeArgumentList);
            }
        }
        else if (transformedType is QualifiedNameSyntax qualifiedNameSyntax && qualifiedNameSyntax.Right is GenericNameSyntax genericNameSyntax)
        {
            // For a qualified generic such as A.B<C>, only the right part's type arguments are
            // transformed here; the left part is kept.
            var newType = TransformTypeIfNeeded(genericNameSyntax, (originalType as QualifiedNameSyntax)?.Right as GenericNameSyntax);
            if (!ReferenceEquals(newType, genericNameSyntax))
                transformedType = qualifiedNameSyntax.WithRight((SimpleNameSyntax)newType);
        }

        // Name and generic flag come from the possibly updated node, while the symbol check uses
        // the original, so nested argument changes cannot affect how the outer type is resolved.
        var (typeName, isGeneric, genericArguments) = GetTypeInfo(transformedType);
        if (string.IsNullOrEmpty(typeName) || !ShouldApplyMemorySafePrefix(originalType, typeName, isGeneric))
            return transformedType;

        var memorySafeTypeName = MEMORY_SAFE_PREFIX + typeName;
        return CreateQualifiedType($"VRage.Scripting.MemorySafeTypes.{memorySafeTypeName}", isGeneric, genericArguments);
    }

    /// <summary>
    /// Array, predefined, nullable, tuple and other type shapes fall to the last arm and yield a
    /// null name, which makes TransformTypeIfNeeded return them unchanged.
    /// </summary>
    private static (string Name, bool IsGeneric, TypeArgumentListSyntax GenericArguments) GetTypeInfo(TypeSyntax type)
    {
        return type switch
        {
            GenericNameSyntax generic => (generic.Identifier.Text, true, generic.TypeArgumentList),
            IdentifierNameSyntax identifier => (identifier.Identifier.Text, false, null),
            QualifiedNameSyntax qualified when qualified.Right is GenericNameSyntax generic => (generic.Identifier.Text, true, generic.TypeArgumentList),
            QualifiedNameSyntax qualified when qualified.Right is IdentifierNameSyntax identifier => (identifier.Identifier.Text, false, null),
            _ => (null, false, null)
        };
    }

    /// <summary>
    /// Decides by lookup key: a generic type is keyed by its containing namespace plus its simple
    /// name, and a non-generic one by the symbol's full display string, such as
    /// System.Text.StringBuilder. If the original node is null or does not resolve, the bare name
    /// is looked up instead.
    /// </summary>
    private bool ShouldApplyMemorySafePrefix(TypeSyntax typeSyntax, string typeName, bool isGeneric)
    {
        if (typeSyntax is IdentifierNameSyntax identifierNameSyntax)
        {
            // The contextual keyword var in an implicitly typed declaration names no type to
            // replace, so it is excluded before any symbol lookup.
            if (identifierNameSyntax.Identifier.ValueText == "var")
                return false;
        }

        if (typeSyntax != null)
        {
            // Try to resolve the symbol
            var symbolInfo = m_semanticModel.GetSymbolInfo(typeSyntax).Symbol;
            if (symbolInfo != null)
            {
                // Generic types use the simple name rather than the symbol's display string
                // because that string would include type arguments, for example List<int> instead
                // of the plain name.
                typeName = isGeneric ? symbolInfo.ContainingNamespace + "." + typeName : symbolInfo.ToString();
            }
        }

        return isGeneric ? m_genericTypesRequiringMemorySafePrefix.Contains(typeName) : m_nonGenericTypesRequiringMemorySafePrefix.Contains(typeName);
    }

    /// <summary>
    /// Splits the full name at its last dot: for "VRage.Scripting.MemorySafeTypes.Z", the namespace
    /// part is everything before the dot and Z is the type part.
    /// </summary>
    private static NameSyntax CreateQualifiedType(string fullTypeName, bool isGeneric, TypeArgumentListSyntax genericArguments)
    {
        var lastDotIndex = fullTypeName.LastIndexOf('.');
        var namespacePart = fullTypeName.Substring(0, lastDotIndex);
        var typePart = fullTypeName.Substring(lastDotIndex + 1);

        var namespaceSyntax = AnnotatedIdentifier(namespacePart);
        var typeSyntax = AnnotatedIdentifier(typePart);

        NameSyntax baseTypeSyntax;
        if (isGeneric && genericArguments != null)
        {
            // The generic case reuses the identifier token of the type part and attaches the type
            // argument list produced by TransformTypeIfNeeded, so nested replacements are kept.
            baseTypeSyntax = QualifiedName(namespaceSyntax, GenericName(((IdentifierNameSyntax)typeSyntax).Identifier, genericArguments));
        }
        else
        {
            baseTypeSyntax = QualifiedName(namespaceSyntax, (SimpleNameSyntax)typeSyntax);
        }

        return Annotated(baseTypeSyntax);
    }

}
