/*
 * Supplies editor glyph images, either for a Roslyn symbol or for a type name and property.
 */
using Microsoft.CodeAnalysis;
using System.Windows.Media;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs
{
    public interface IDotvvmGlyphManager
    {
        ImageSource GetGlyph(ISymbol symbol);

        ImageSource GetGlyph(string typeName, string property);
    }
}
