using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    /// <summary>
    /// What a directive resolver found for a directive value: the symbol the main name binds to,
    /// the identifiers of the value with their symbols, the errors, and for a property directive
    /// the symbols of its attribute types keyed by the attribute reference id.
    /// </summary>
    public class ResolvedInfo
    {
        public ResolvedInfo(SymbolInfo resultSymbol, IReadOnlyList<ResolvedExpressionNode> resolvedIdentifiers, IReadOnlyList<BindingError> errors,
            IReadOnlyDictionary<string, SymbolInfo> additionalTypes = null)
        {
            ResultSymbol = resultSymbol;
            ResolvedIdentifiers = resolvedIdentifiers;
            Errors = errors;
            AdditionalTypes = additionalTypes ?? new Dictionary<string, SymbolInfo>();
        }

        public SymbolInfo ResultSymbol { get; }

        public IReadOnlyList<ResolvedExpressionNode> ResolvedIdentifiers { get; }

        public IReadOnlyList<BindingError> Errors { get; }

        public IReadOnlyDictionary<string, SymbolInfo> AdditionalTypes { get; }
    }
}
