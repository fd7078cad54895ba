/*
 * Picks Visual Studio glyph images for completion entries. Directive type entries get the
 * interface, struct or class glyph from their flags, and Roslyn symbol kinds are mapped to the
 * matching standard glyph groups. Every glyph except the fallback uses the public item variant.
 */
using System.Windows.Media;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods.Vs
{
    /// <summary>
    /// Provides a number of translations between various CSharp (Rosyln) intellisense tokens and Visual Studio glyphs
    /// </summary>
    public static class GlyphServiceExtensions
    {
        /// <summary>
        /// Interface is tested first, so an entry with both flags set shows the interface glyph;
        /// one with neither flag set gets the class glyph.
        /// </summary>
        public static ImageSource GetGlyph(this DirectiveCompletionData data, IGlyphService glyphService)
        {
            if (data.IsInterface)
                return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupInterface,
                    StandardGlyphItem.GlyphItemPublic);
            if (data.IsStruct)
                return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupStruct,
                    StandardGlyphItem.GlyphItemPublic);
            return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupClass,
                StandardGlyphItem.GlyphItemPublic);
        }

        /// <summary>
        /// Returns an image associated with the CS kind.
        /// </summary>
        public static ImageSource GetGlyph(this IGlyphService glyphService, SymbolKind symbolKind)
        {
            switch (symbolKind)
            {
                case SymbolKind.Namespace:
                    return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupNamespace, StandardGlyphItem.GlyphItemPublic);
                // Every named type, whatever its type kind, gets the class glyph.
                case SymbolKind.NamedType:
                    return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupClass, StandardGlyphItem.GlyphItemPublic);
                case SymbolKind.Field:
                    return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupField, StandardGlyphItem.GlyphItemPublic);
                case SymbolKind.Local:
                    return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupVariable, StandardGlyphItem.GlyphItemPublic);
                case SymbolKind.Property:
                    return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupProperty, StandardGlyphItem.GlyphItemPublic);
                case SymbolKind.Method:
                    return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupMethod, StandardGlyphItem.GlyphItemPublic);
                // Aliases are shown with the keyword glyph.
                case SymbolKind.Alias:
                    return glyphService.GetGlyph(StandardGlyphGroup.GlyphKeyword, StandardGlyphItem.GlyphItemPublic);
                default:
                    // Unlisted kinds, e.g. Parameter or Event, use the unknown group with
                    // TotalGlyphItems as the item value.
                    return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupUnknown, StandardGlyphItem.TotalGlyphItems);
            }
        }
    }
}
