/*
 * Describes one RESX file in the dialog, together with the generated resource class found for it.
 */
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    public class ResourceFileViewModel
    {
        public string FullPath { get; set; }
        public string FileName { get; set; }
        public string DisplayName { get; set; }
        public ITypeSymbol TypeSymbol { get; set; }
    }
}
