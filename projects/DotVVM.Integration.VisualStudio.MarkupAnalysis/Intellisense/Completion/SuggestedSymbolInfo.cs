using System.Collections.Immutable;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    /// <summary>
    /// A symbol that should be suggested to the user.
    /// </summary>
    public class SuggestedSymbolInfo
    {
        /// <summary>
        /// Name of the symbol.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Whether the proposed symbol allows to be extended by symbol access (e.g. dot) or subtree access (e.g. parentheses, brackets)
        /// and continue a binding expression.
        /// </summary>
        public bool AllowBinding { get; set; } = true;

        /// <summary>
        /// Overall priority for the symbol
        /// </summary>
        public int Priority { get; set; } = 1;

        /// <summary>
        /// Description of the symbol. Use the same value for overloads.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Kind of Roslyn symbol - class, field etc
        /// </summary>
        public SymbolKind SymbolKind { get; set; }

        /// <summary>
        /// Whether the symbol is a member of a DotVVM view model.
        /// </summary>
        public bool IsOnDotvvmViewModelType { get; set; }

        /// <summary>
        /// Whether the symbol is a DotVVM parameter (DotvvmParameter class).
        /// </summary>
        public bool IsDotvvmParameter { get; set; }

        /// <summary>
        /// Whether the symbol is a namespace alias
        /// </summary>
        public bool IsGlobal { get; set; }

        /// <summary>
        /// Whether the symbol is a resourceStrings property in a resource class
        /// </summary>
        public bool IsResourceStringProperty { get; set; }

        /// <summary>
        /// Whether the symbol is a resource class name
        /// </summary>
        public bool IsResourceClass { get; set; }

        /// <summary>
        /// Whether the symbol is an alias from an import directive
        /// </summary>
        public bool IsImportAlias { get; set; }

        /// <summary>
        /// Priority of matching this symbol
        /// </summary>
        public int MatchPriority { get; set; }

        /// <summary>
        /// Full name of the type containing this symbol - used only to sort the Intellisense
        /// </summary>
        public string ContainingTypeFullName { get; set; }

        /// <summary>
        /// Result type of the symbol: field type or the method return type
        /// </summary>
        public ITypeSymbol ResultType { get; set; }

        /// <summary>
        /// Symbol attributes
        /// </summary>
        public ImmutableArray<AttributeData> MemberAttributes { get; set; }

        public bool IsInjectedService { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            // Produces e.g. "Alias x (x alias)", which is handy in debugger views and test output.
            return $"{SymbolKind} {Name} ({Description})";
        }

        /// <summary>
        /// Import aliases get the description "&lt;name&gt; alias" and other aliases get
        /// "&lt;name&gt; keyword". Both are global, with priority 2, one above FromKeyword.
        /// </summary>
        public static SuggestedSymbolInfo FromAlias(AliasInfo aliasInfo) =>
            new SuggestedSymbolInfo() { Name = aliasInfo.Name, Description = aliasInfo.Name + " " + (aliasInfo.IsImport ? "alias" : "keyword"), SymbolKind = SymbolKind.Alias,
                IsImportAlias = aliasInfo.IsImport, IsGlobal = true, Priority = 2 };

        /// <summary>
        /// Keywords reuse the Alias symbol kind and are built as non-import global aliases.
        /// Priority 1 is what separates them from FromAlias results.
        /// </summary>
        public static SuggestedSymbolInfo FromKeyword(string keyword) =>
            new SuggestedSymbolInfo() { Name = keyword, Description = keyword + " keyword", SymbolKind = SymbolKind.Alias, IsImportAlias = false, IsGlobal = true, Priority = 1 };

    }
}
