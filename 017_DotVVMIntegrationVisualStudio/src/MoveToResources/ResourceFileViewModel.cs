/*
 * Describes one resource file for the picker: its path, its names and its designer class symbol,
 * which is null when that class was not found.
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
