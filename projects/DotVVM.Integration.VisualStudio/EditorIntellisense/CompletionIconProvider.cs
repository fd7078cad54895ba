/*
 * Picks Visual Studio known-moniker images for completion items and exposes them through MEF as
 * the ICompletionIconProvider. Directive completions get an interface, struct or generic item
 * icon. Roslyn symbol kinds map to the matching public member icon, and any unmapped kind falls
 * back to the generic item. Each call creates a new ImageElement.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Core.Imaging;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Text.Adornments;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    [Export(typeof(ICompletionIconProvider))]
    public class CompletionIconProvider : ICompletionIconProvider
    {
        public ImageElement GetBindingOrDirectiveNameIcon()
        {
            return new ImageElement(KnownMonikers.IntellisenseKeyword.ToImageId());
        }

        public ImageElement GetIcon(DirectiveCompletionData directiveCompletion)
        {
            // The interface check comes first, so an entry flagged as both interface and struct
            // shows the interface icon.
            if (directiveCompletion.IsInterface)
            {
                return new ImageElement(KnownMonikers.InterfacePublic.ToImageId());
            }
            if (directiveCompletion.IsStruct)
            {
                return new ImageElement(KnownMonikers.StructurePublic.ToImageId());
            }

            return new ImageElement(KnownMonikers.Item.ToImageId());
        }

        public ImageElement GetIcon(SymbolKind symbolKind)
        {
            switch (symbolKind)
            {
                case SymbolKind.Property: return new ImageElement(KnownMonikers.PropertyPublic.ToImageId());
                case SymbolKind.Method: return new ImageElement(KnownMonikers.MethodPublic.ToImageId());
                case SymbolKind.Namespace: return new ImageElement(KnownMonikers.NamespacePublic.ToImageId());
                // Every named type, whether enum, delegate or class, shows the class icon here.
                case SymbolKind.NamedType: return new ImageElement(KnownMonikers.ClassPublic.ToImageId());
                case SymbolKind.Local: return new ImageElement(KnownMonikers.LocalVariable.ToImageId());
                case SymbolKind.Field: return new ImageElement(KnownMonikers.FieldPublic.ToImageId());
                // Aliases share the keyword icon that GetBindingOrDirectiveNameIcon returns.
                case SymbolKind.Alias: return new ImageElement(KnownMonikers.IntellisenseKeyword.ToImageId());
            default:       return new ImageElement(KnownMonikers.Item.ToImageId());
            }
        }
    }
}
