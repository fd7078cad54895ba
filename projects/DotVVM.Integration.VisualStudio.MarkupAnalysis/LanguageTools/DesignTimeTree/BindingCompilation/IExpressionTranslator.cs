/*
 * Exposes a translator's shared state: an alias registry, a string-keyed map to binding parser
 * nodes, and a list of extra expressions. It also offers lookups between binding nodes, their
 * annotation strings and Roslyn syntax nodes.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Collections.Generic;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public interface IExpressionTranslator
    {
        IdentifierAliasRegistry Registry { get;  }
        Dictionary<string, BindingParserNode> AnotationMap { get;  }
        List<ExpressionSyntax> ExtraExpressions { get;  }

        string GetAnnotation(BindingParserNode node);
        BindingParserNode GetBindingParserNode(SyntaxNode node);
        bool IsDotvvmKeyword(BindingParserNode node);
    }
}
