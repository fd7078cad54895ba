/*
 * Picks IntelliSense icons from IGlyphService, using public access for every listed case.
 * Directive completion data is shown as an interface, struct or class icon, and Roslyn symbol
 * kinds map to their matching glyph groups.
 */
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.PlatformUI;
using System.Windows.Media;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Glyphs;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods.Vs
{
	public static class GlyphServiceExtensions
	{
		public static ImageSource GetGlyph(this DirectiveCompletionData data, IGlyphService glyphService)
		{
			// Interface is tested first, so data flagged as both interface and struct gets the
			// interface icon; data with neither flag gets the class icon.
			if (data.IsInterface)
			{
				return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupInterface, StandardGlyphItem.GlyphItemPublic);
			}
			else if (data.IsStruct)
			{
				return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupStruct, StandardGlyphItem.GlyphItemPublic);
			}
			else
			{
				return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupClass, StandardGlyphItem.GlyphItemPublic);
			}
		}

		public static ImageSource GetGlyph(this IGlyphService glyphService, SymbolKind symbolKind)
		{
			switch (symbolKind)
			{
				case SymbolKind.Property:
					return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupProperty, StandardGlyphItem.GlyphItemPublic);
				case SymbolKind.Method:
					return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupMethod, StandardGlyphItem.GlyphItemPublic);
				case SymbolKind.Namespace:
					return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupNamespace, StandardGlyphItem.GlyphItemPublic);
				// All named types get the class icon here, including interfaces and structs.
				case SymbolKind.NamedType:
					return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupClass, StandardGlyphItem.GlyphItemPublic);
				case SymbolKind.Local:
					return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupVariable, StandardGlyphItem.GlyphItemPublic);
				case SymbolKind.Field:
					return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupField, StandardGlyphItem.GlyphItemPublic);
				// Aliases are shown with the keyword glyph.
				case SymbolKind.Alias:
					return glyphService.GetGlyph(StandardGlyphGroup.GlyphKeyword, StandardGlyphItem.GlyphItemPublic);
				// Unlisted kinds get the unknown group with TotalGlyphItems as the item instead of
				// the public item.
				default:
					return glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupUnknown, StandardGlyphItem.TotalGlyphItems);
			}
		}
	}
}
