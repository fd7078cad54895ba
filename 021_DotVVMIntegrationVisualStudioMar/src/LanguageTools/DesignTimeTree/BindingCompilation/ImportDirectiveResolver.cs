/*
 * Checks the Roslyn symbol bound to an @import directive's value and records the result on the
 * directive. Ambiguity, a missing name, a symbol that is not a namespace or type, and a type
 * imported without an alias each add an error. The imported symbol and the resolved identifiers
 * are then stored. It is the import-specific hook that PopulateDirective in the base resolver
 * calls after it has bound the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public sealed class ImportDirectiveResolver : NamespaceOrTypeDirectiveResolver
    {
        public ImportDirectiveResolver(Compilation compilation, ISyntaxGenerator syntaxGenerator) : base(compilation, syntaxGenerator)
        {
        }

        protected override void FillResolvedInfo(DesignTimeQualifiedNameDirective directive, DothtmlToken nameToken, DothtmlToken valueToken, SymbolInfo symbolInfo, IReadOnlyList<ResolvedExpressionNode> resolvedIdentifiers)
        {
            // The directive must be an import directive; for any other kind As returns null and
            // the method throws before it changes the directive.
            var importDirective = directive.As<DesignTimeImportDirective>();

            if (importDirective == null)
                throw new ArgumentException(nameof(directive),
                    "Probably unsuitable resolver was used to resolve this directive.");

            // Roslyn fills CandidateSymbols when binding did not settle on one symbol, so two
            // candidates A.Foo and B.Foo produce "Ambigous reference between: A.Foo, B.Foo",
            // spanning the whole value from offset 0 over valueToken.Length.
            if (symbolInfo.CandidateSymbols.Count() > 0)
            {
                directive.AddError(
                    $"Ambigous reference between: {string.Join(", ", symbolInfo.CandidateSymbols.Select(s => s.ToDisplayString()))}",
                    0, valueToken.Length);
            }

            if (symbolInfo.CandidateSymbols.Count() == 0 && symbolInfo.Symbol == null)
            {
                directive.AddError(
                    "Specified type or namespace name was not found in the solution.", 0,
                    valueToken.Length);
            }

            if (symbolInfo.Symbol.IsNot<INamespaceOrTypeSymbol>())
            {
                // The offset is the name token's start measured from the value token's start,
                // which is the same origin the other errors use with offset 0.
                directive.AddError("Namespace or type name expected in the @import directive.",
                    nameToken.StartPosition - valueToken.StartPosition, nameToken.Length);
            }

            // The checks above only add errors and do not return, so the symbol and identifiers
            // are stored even when errors were reported.
            importDirective.ImportedSymbol = symbolInfo.Symbol.As<INamespaceOrTypeSymbol>();
            importDirective.ResolvedIdentifiers = resolvedIdentifiers;

            // A namespace may be imported plainly, but a type is accepted only in the alias form.
            if (importDirective.ImportedSymbol.Is<ITypeSymbol>() && !importDirective.HasAlias)
            {
                directive.AddError(
                    "Types cannot be imported globaly. Use <alias> = <type name> syntax to create a type alias.",
                    nameToken.StartPosition - valueToken.StartPosition, nameToken.Length);
            }
        }
    }
}
