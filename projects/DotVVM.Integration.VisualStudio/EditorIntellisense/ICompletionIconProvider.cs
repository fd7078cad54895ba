/*
 * Supplies completion-list icons for a Roslyn symbol kind, for binding and directive names, and
 * for a directive completion entry.
 */
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text.Adornments;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    public interface ICompletionIconProvider
    {
        ImageElement GetIcon(SymbolKind symbolKind);

        ImageElement GetBindingOrDirectiveNameIcon();

        ImageElement GetIcon(MarkupAnalysis.Intellisense.Completion.DirectiveCompletionData directiveCompletion);
    }
}
