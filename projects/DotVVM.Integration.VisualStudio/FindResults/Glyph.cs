using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.FindResults
{
    /// <summary>
    /// Glyphs of the result list entries, each one of the standard glyph groups.
    /// </summary>
    public enum Glyph
    {
        Intrinsic = StandardGlyphGroup.GlyphGroupIntrinsic
    }
}
