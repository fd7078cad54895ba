/*
 * Maps DotVVM completion items to Visual Studio image elements built from known image monikers,
 * and is exported through MEF as the ICompletionIconProvider. Each call builds a new ImageElement.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using Microsoft;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Core.Imaging;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Text.Adornments;
using System.Windows;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    [Export(typeof(ICompletionIconProvider))]
    public class CompletionIconProvider : ICompletionIconProvider
    {
        public ImageElement GetBindingOrDirectiveNameIcon()
        {
            return new ImageElement(KnownMonikers.IntellisenseKeyword.ToImageId());
        }

        /// <summary>
        /// Interface is tested before struct, so an item flagged as both gets the interface icon;
        /// an item that is neither gets the generic Item icon.
        /// </summary>
        public ImageElement GetIcon(DirectiveCompletionData directiveCompletion)
        {
            if (directiveCompletion.IsInterface)
            {
                return new ImageElement(KnownMonikers.InterfacePublic.ToImageId());
            } 
            else if (directiveCompletion.IsStruct)
            {
                return new ImageElement(KnownMonikers.StructurePublic.ToImageId());
            }
            else
            {
                return new ImageElement(KnownMonikers.Item.ToImageId());
            }
        }


        /// <summary>
        /// Roslyn symbol kinds get public-visibility icons whatever the symbol's real
        /// accessibility, and NamedType always shows the class icon, even for structs or
        /// interfaces. Kinds not listed here, such as Event or Parameter, fall back to Item.
        /// </summary>
        public ImageElement GetIcon(SymbolKind symbolKind)
        {
            switch (symbolKind)
            {
                case SymbolKind.Property:
                    return new ImageElement(KnownMonikers.PropertyPublic.ToImageId());
                case SymbolKind.Method:
                    return new ImageElement(KnownMonikers.MethodPublic.ToImageId());
                case SymbolKind.Namespace:
                    return new ImageElement(KnownMonikers.NamespacePublic.ToImageId());
                case SymbolKind.NamedType:
                    return new ImageElement(KnownMonikers.ClassPublic.ToImageId());
                case SymbolKind.Local:
                    return new ImageElement(KnownMonikers.LocalVariable.ToImageId());
                case SymbolKind.Field:
                    return new ImageElement(KnownMonikers.FieldPublic.ToImageId());
                // Aliases share the keyword icon used for binding and directive names.
                case SymbolKind.Alias:
                    return new ImageElement(KnownMonikers.IntellisenseKeyword.ToImageId());
                default:
                    return new ImageElement(KnownMonikers.Item.ToImageId());
            }
        }
    }
}
