/*
 * Maps between DotVVM binding parser nodes and Roslyn syntax, exposing an identifier alias
 * registry, a string-keyed map of parser nodes and a list of extra expressions.
 */
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public interface IExpressionTranslator
    {
        IdentifierAliasRegistry Registry { get; }
        Dictionary<string, BindingParserNode> AnotationMap { get; }
        List<ExpressionSyntax> ExtraExpressions { get; }

        /// <summary>
        /// Returns a string for a binding node, the same key type that AnotationMap is indexed by.
        /// </summary>
        string GetAnnotation(BindingParserNode node);
        BindingParserNode GetBindingParserNode(SyntaxNode node);
        bool IsDotvvmKeyword(BindingParserNode node); 
    }
}
