using DotVVM.Integration.VisualStudio.FindResults;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class GlyphExtensions
    {
        /// <summary>
        /// Index into the shell's standard glyph image list: six images per glyph group, the
        /// public item first.
        /// </summary>
        public static ushort GetGlyphIndex(this Glyph glyph)
        {
            return (ushort)((int)glyph * 6 + (int)StandardGlyphItem.GlyphItemPublic);
        }
    }
}
