/*
 * Helpers that bind translated binding expressions with Roslyn. GetParameters lists the implicit
 * binding variables such as _this, _parent and _root with their types, walking the data context
 * stack from the current context up to the root. ResolveIdentifiers turns annotated nodes of a
 * translated Roslyn tree into ResolvedExpressionNode entries, using the translator to map each
 * node back to its binding parser node. ResolveCompletionTarget finds the expression left of a dot
 * at the cursor for completion. GetSymbolOrOperationType supplies the symbol or type that both of
 * them use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public static class ExpressionResolverHelper
    {
        public static IEnumerable<KeyValuePair<string, ITypeSymbol>> GetParameters(this DesignTimeBinding binding, bool completionFilter = false)
        {
            // When the binding may not reference instance content, no variables are offered at
            // all.
            if (!RoslynSyntaxHelper.IsInstanceContentAllowed(binding))
            {
                return Enumerable.Empty<KeyValuePair<string, ITypeSymbol>>();
            }

            // A stack of any other type becomes null after the as-cast, which the other overload
            // turns into _this with a null type and nothing else.
            return GetParameters(binding.DataContextTypeStack as DesignTimeDataContextStack, completionFilter);
        }
        /// <summary>
        /// Lazy iterator. For a stack of current C, parent P and root R with completionFilter off,
        /// it yields _control, _this=C, _parent0=C, _parent=P, _parent1=P, _parent2=R and _root=R.
        /// With the filter on, _parent0 and _parent1 are left out, and _control is dropped when the
        /// root control is DotvvmView.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, ITypeSymbol>> GetParameters(this DesignTimeDataContextStack dataContext, bool completionFilter = false)
        {
            if (dataContext?.RootControlType != null)
                if (!completionFilter || dataContext.RootControlType.ToDisplayString() != typeof(Framework.Controls.Infrastructure.DotvvmView).FullName)
                    yield return new KeyValuePair<string, ITypeSymbol>("_control", dataContext.RootControlType);

            yield return new KeyValuePair<string, ITypeSymbol>("_this", dataContext?.DataContextTypeSymbol);

            int index = 0;
            while (dataContext != null)
            {
                if (index == 1)
                    yield return new KeyValuePair<string, ITypeSymbol>("_parent", dataContext.DataContextTypeSymbol);
                if (index > 1 || !completionFilter)
                    yield return new KeyValuePair<string, ITypeSymbol>($"_parent{index}", dataContext.DataContextTypeSymbol);
                // The last context in the chain is the root, so with a single context _this,
                // _parent0 and _root all carry the same type.
                if (dataContext.Parent == null)
                    yield return new KeyValuePair<string, ITypeSymbol>("_root", dataContext?.DataContextTypeSymbol);

                dataContext = dataContext.Parent;
                index++;
            }
        }

        /// <summary>
        /// Returns one entry for each annotated node that maps to an identifier, or also to a
        /// literal or interpolated string when resolveLiterals is set, in the order of the Roslyn tree.
        /// </summary>
        public static IReadOnlyList<ResolvedExpressionNode> ResolveIdentifiers(SemanticModel semanticModel, ITextRange valueRange, IExpressionTranslator translator, SyntaxNode roslynRootNode, bool resolveLiterals)
        {
            Func<SyntaxNode, bool> nodeMapPredicate = n =>
            {
                var bindingParserNode = translator.GetBindingParserNode(n);

                // Because && binds tighter than ||, identifier nodes always pass, while literal
                // and interpolated string nodes pass only when resolveLiterals is set.
                return resolveLiterals && (bindingParserNode.Is<LiteralExpressionBindingParserNode>() || bindingParserNode.Is<InterpolatedStringBindingParserNode>())
                       || bindingParserNode.Is<IdentifierNameBindingParserNode>();
            };

            return roslynRootNode.GetAnnotatedNodes(ExpressionTranslatorBase.AnnotationKind)
                .Where(nodeMapPredicate)
                .Select(n =>
                {
                    var bindingParserNode = translator.GetBindingParserNode(n);

                    return new ResolvedExpressionNode(
                        GetSymbolOrOperationType(semanticModel, n),
                        n, bindingParserNode,
                        valueRange,
                        translator.IsDotvvmKeyword(bindingParserNode));
                })
                .ToImmutableArray();
        }

        /// <summary>
        /// For a cursor on b in a.b or A.b, this returns the type or symbol of the left part and
        /// sets isMemberAccess. A cursor on the left part itself, or a simple name in any other
        /// parent, gives null. inStaticContext is true when the left part binds to a namespace or
        /// type, such as Math in Math.Abs.
        /// </summary>
        public static ISymbol ResolveCompletionTarget(Compilation compilation, SyntaxNode cursorRoslynSyntaxNode, IEnumerable<SyntaxTree> generatedTypeSyntaxTrees, out bool isMemberAccess, out bool inStaticContext)
        {
            SyntaxNode targetedExpression = null;
            isMemberAccess = false;
            inStaticContext = false;

            if (cursorRoslynSyntaxNode == null)
                return null;

            if (cursorRoslynSyntaxNode is SimpleNameSyntax)
            {
                var name = cursorRoslynSyntaxNode.CastTo<SimpleNameSyntax>();
                var nameParentNode = name.Parent;

                if (nameParentNode is MemberAccessExpressionSyntax)
                {
                    isMemberAccess = true;
                    targetedExpression = nameParentNode.CastTo<MemberAccessExpressionSyntax>().Expression;
                    if (targetedExpression == cursorRoslynSyntaxNode)
                    {
                        isMemberAccess = false;
                        return null;
                    }
                }
                else if (nameParentNode is QualifiedNameSyntax)
                {
                    isMemberAccess = true;
                    targetedExpression = nameParentNode.CastTo<QualifiedNameSyntax>().Left;
                    if (targetedExpression == cursorRoslynSyntaxNode)
                    {
                        isMemberAccess = false;
                        return null;
                    }
                }
            }

            if (targetedExpression == null)
                return null;

            // The cursor's tree and any generated type trees are added together, so the left part
            // can bind against those generated types. The cursor tree must not already be in the
            // compilation, because AddSyntaxTrees rejects a tree it already contains.
            var targetedTypeSemanticModel = compilation.AddSyntaxTrees(new[] { cursorRoslynSyntaxNode.SyntaxTree }.Concat(generatedTypeSyntaxTrees ?? Enumerable.Empty<SyntaxTree>())).GetSemanticModel(cursorRoslynSyntaxNode.SyntaxTree);
            var targetedTypeSymbol = targetedTypeSemanticModel?.GetSymbolInfo(targetedExpression).Symbol;
            inStaticContext = targetedTypeSymbol is INamespaceOrTypeSymbol;

            // A method target, as in GetItems().x, contributes its return type instead of the
            // method.
            if (targetedTypeSymbol is IMethodSymbol)
            {
                targetedTypeSymbol = ((IMethodSymbol)targetedTypeSymbol).ReturnType;
            }

            // A non-null operation type takes precedence over the symbol, so the result is a type
            // whenever that lookup finds one.
            var expressionOperation = targetedTypeSemanticModel?.GetOperationCore(targetedExpression)?.Type;
            return expressionOperation ?? targetedTypeSymbol;
        }

        public static ISymbol GetSymbolOrOperationType(Compilation compilation, SyntaxNode roslynNode)
        {
            // A new compilation containing the node's tree is built on every call, so the tree
            // must not already belong to the compilation.
            return GetSymbolOrOperationType(compilation.AddSyntaxTrees(roslynNode.SyntaxTree).GetSemanticModel(roslynNode.SyntaxTree), roslynNode);
        }

        public static ISymbol GetSymbolOrOperationType(SemanticModel roslynSemanticModel, SyntaxNode roslynNode)
        {
            // Symbol is null when Roslyn finds only candidates or nothing, as for an ambiguous
            // name or a literal. In that case the type from GetOperationCore is used, and the
            // result is null when that also fails.
            return roslynSemanticModel.GetSymbolInfo(roslynNode).Symbol
                   ?? roslynSemanticModel.GetOperationCore(roslynNode)?.Type;
        }
    }
}
