/*
 * Turns the resolved identifiers of a binding expression host into classification spans such as
 * string, number, keyword and class name. The async entry point first requires a usable file
 * context and a loaded design-time tree. It then looks up the host at the node's start and accepts
 * it only when the host's container range equals that node. Each identifier is classified by an
 * iterator that may yield several spans for an interpolated string, or a null when nothing
 * applies. The nulls are dropped before the list is returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Framework.Compilation.Parser;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Classification
{
    [Export]
    public class ClassificationLogic
    {
        public async Task<IReadOnlyList<ClassificationInfo>> ClassifyExpresionHostAsync(DothtmlFileContext? context, DothtmlNode hostDothtmlNode)
        {
            // A null or unusable context, or a tree that cannot be obtained, yields an empty list
            // instead of an error.
            if (context is not { IsEverythingOk: true } || !(await context.TryGetTreeAsync()))
                return new List<ClassificationInfo>();
            var host = await GetValidHostAsync(context, hostDothtmlNode);
            if (host is null)
                return new List<ClassificationInfo>();

            // The null-forgiving operator is needed because the element type still admits nulls,
            // even though the Where filter has removed them.
            return host.ResolvedIdentifiers
                .SelectMany(id => ClassifyHostIdentifier(id))
                .Where(cs => cs != null)
                .ToList()!;
        }

        private static async Task<IDothtmlExpressionHost?> GetValidHostAsync(DothtmlFileContext context, DothtmlNode hostDothtmlNode)
        {
            // The lookup goes by position only, so the equality check below rejects a host that
            // starts there but belongs to a different range.
            var host = await context.DesignTimeTree.GetExpressionHostAsync(hostDothtmlNode.StartPosition);
            if (host is null || !object.Equals(host.ContainerRange, hostDothtmlNode))
                return null;
            return host;
        }

        private IEnumerable<ClassificationInfo?> ClassifyHostIdentifier(ResolvedExpressionNode resolvedIdentifier)
        {
            var defaultRange = resolvedIdentifier.GetAbsoluteRange();
            var aliases = IdentifierAliasRegistry.Default.AliasesList();
            string classificationType = "";
            // A literal whose type symbol is named String is a string; any other literal,
            // including one with no symbol, counts as a number.
            if (resolvedIdentifier.BindingParserNode is LiteralExpressionBindingParserNode)
                classificationType = resolvedIdentifier.Symbol?.As<ITypeSymbol>()?.Name == "String" ? "string" : "number";
            else if (resolvedIdentifier.BindingParserNode is InterpolatedStringBindingParserNode interpolatedBindingParserNode)
            {
                // Classify prefix ($")
                int documentOffset = resolvedIdentifier.ValueRange.StartPosition - resolvedIdentifier.RoslynSyntaxNode.Span.Start;
                // The offset maps Roslyn syntax positions to document positions. For example, with
                // a value start of 100, a syntax start of 0 and a binding start of 3, it becomes
                // 103.
                int bindingOffset = resolvedIdentifier.BindingParserNode.StartPosition;
                documentOffset += bindingOffset;

                TextRange range = new(resolvedIdentifier.ValueRange.StartPosition + bindingOffset, 2);
                yield return new(range, "string");

                // Walks the parser's interpolation arguments in step with the non-empty Roslyn
                // Interpolation children.
                int index = 0;
                foreach (var node in resolvedIdentifier.RoslynSyntaxNode.ChildNodes().Where(n => n.Span.Length > 0))
                {
                    if (node.IsKind(SyntaxKind.Interpolation))
                    {
                        // {SomeProperty}
                        var binding = interpolatedBindingParserNode.Arguments[index++];

                        // The expected span is the argument plus its two braces. For an argument
                        // of length 5 that is 7, so a Roslyn span of 9 lowers the offset by 2 for
                        // the later text nodes.
                        int length = binding.Length + 2;
                        int end = node.Span.Length;

                        if (binding.Tokens.First().Type == BindingTokenType.WhiteSpace)
                            documentOffset += binding.Tokens.First().Length;
                        if (length != end)
                            documentOffset -= end - length;
                    }
                    else if (node.IsKind(SyntaxKind.InterpolatedStringText))
                    {
                        // Classify text
                        TextRange textRange = new(node.Span.Start + documentOffset, node.Span.Length);
                        yield return new(textRange, "string");
                    }
                }

                // Classify suffix (")
                BindingToken token = resolvedIdentifier.BindingParserNode.Tokens.Last(t => t.Type != BindingTokenType.WhiteSpace);
                // The closing quote is the last character of the last non-whitespace token. With a
                // start of 100, a binding offset of 3 and a token length of 12, it sits at 114.
                TextRange range2 = new(resolvedIdentifier.ValueRange.StartPosition + bindingOffset + token.Length - 1, 1);
                yield return new(range2, "string");

            }
            else if (resolvedIdentifier.BindingParserNode is IdentifierNameBindingParserNode)
            {
                // Alias names are checked before keywords and types, so they take precedence.
                // Import aliases are shown as class names and the rest as keywords.
                var alias = aliases.FirstOrDefault(a => a.Name == resolvedIdentifier.BindingParserNode.CastTo<IdentifierNameBindingParserNode>().Name);
                if (alias != null)
                {
                    // that is alias, probably namespace
                    classificationType = alias.IsImport ? "class name" : "keyword";
                }
                else if (resolvedIdentifier.IsDotvvmKeyword)
                {
                    // keywords like "true"
                    classificationType = "keyword";
                }
                else if (resolvedIdentifier?.Symbol?.Kind == Microsoft.CodeAnalysis.SymbolKind.NamedType)
                {
                    classificationType = "class name";
                }
            }
            // Literals and identifiers get one span over the default range. When no type was
            // chosen, including after the interpolated-string branch, a null is yielded, which the
            // caller filters out.
            yield return classificationType == "" ? null : new(defaultRange, classificationType);
        }
    }
}
