/*
 * Mutable record of one completion suggestion, holding its name, description, symbol kind, result
 * type, flags for where the symbol comes from, and two ranking numbers.
 */
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion
{
    public class SuggestedSymbolInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public SymbolKind SymbolKind { get; set; }
        /// <summary>
        /// True when this symbol is a property or method of the DotVVM root viewModel.
        /// </summary>
        public bool IsOnDotvvmViewModelType { get; set; }
        public bool IsDotvvmParameter { get; set; }
        public bool IsGlobal { get; set; }
        public bool IsResourceStringProperty { get; set; }
        public bool IsResourceClass { get; set; }
        public bool IsImportAlias { get; set; }
        public int MatchPriority { get; set; }
        public ITypeSymbol ResultType { get; set; }

        /// <summary>
        /// Defaults to true, so a suggestion allows binding unless something sets this to false.
        /// </summary>
        public bool AllowBinding { get; set; } = true;

        public int Priority { get; set; } = 1;

        /// <summary>
        /// Formats as kind, name, then description in parentheses, for example "Property Name
        /// (text)".
        /// </summary>
        public override string ToString()
        {
            return $"{SymbolKind} {Name} ({Description})";
        }
    }
}
