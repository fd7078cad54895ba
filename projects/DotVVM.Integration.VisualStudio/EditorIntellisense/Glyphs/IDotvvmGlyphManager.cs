/*
 * Supplies WPF image sources for a Roslyn symbol, or for a type name and property pair.
 */
using System.Windows.Media;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs
{
    public interface IDotvvmGlyphManager
    {
        ImageSource GetGlyph(ISymbol symbol);

        ImageSource GetGlyph(string typeName, string property);
    }
}
