/*
 * Suggests HTML element names as values for the wrapperTag directive. The HTML schema manager and
 * glyph service are set by MEF property imports before use. The top-level elements of the HTML
 * IntelliSense schema are read on each request, and every element name becomes a completion with
 * the XML item glyph.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Html.Editor.Schemas.Interfaces;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.Web.Editor.Completion;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [Export(typeof(IDothtmlCompletionProvider))]
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue, "wrapperTag")]
    public class WrapperTagDirectiveValueCompletionProvider : IDothtmlCompletionProvider
    {
        /// <summary>
        /// This reports DirectiveValue, matching the export metadata declared for
        /// wrapperTag.
        /// </summary>
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        [Import]
        public IHtmlSchemaManager HtmlSchemaManager { get; set; }

        [Import]
        public IGlyphService GlyphService { get; set; }

        public IEnumerable<SimpleDothtmlCompletion> GetEntries(DothtmlCompletionContext context)
        {
            // Only top-level elements of that schema are offered, and the names are used as they
            // are, with no filtering by typed text here.
            var elements =
                HtmlSchemaManager.GetSchema("http://schemas.microsoft.com/intellisense/html").GetTopLevelElements();

            var tagGlyph = GlyphService.GetGlyph(StandardGlyphGroup.GlyphXmlItem,
                StandardGlyphItem.GlyphItemPublic);

            // ToList builds the completions at once instead of returning a lazy query over the
            // schema.
            return elements.Select(
                n =>
                    new SimpleDothtmlCompletion(n.Name, n.Name, tagGlyph, context.CompletionSession, schemaSpecificCommit: false))
                .ToList();
        }


        public void OnWorkspaceChanged()
        {
        }
    }
}
