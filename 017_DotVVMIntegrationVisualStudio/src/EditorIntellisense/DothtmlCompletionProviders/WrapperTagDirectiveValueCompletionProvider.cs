/*
 * Suggests HTML element names for the wrapperTag directive value, taken from the top-level
 * elements of the editor's HTML IntelliSense schema. The schema manager and glyph service arrive
 * as MEF property imports. The list is built synchronously and returned as an already completed
 * task.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue, "wrapperTag")]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class WrapperTagDirectiveValueCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        /// <summary>
        /// Reports DirectiveValue, as it is registered for DirectiveValue in the attribute
        /// above.
        /// </summary>
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        /// <summary>
        /// Property injection means MEF sets this while composing the part, so it is set before any
        /// completion request is served.
        /// </summary>
        [Import]
        public IHtmlSchemaManager HtmlSchemaManager { get; set; }

        [Import]
        public IGlyphService GlyphService { get; set; }

        public Task<IEnumerable<SimpleDothtmlCompletion>> GetEntriesAsync(DothtmlCompletionContext context)
        {
            // The schema is looked up again on each request; nothing is kept between calls.
            var schema = HtmlSchemaManager.GetSchema("http://schemas.microsoft.com/intellisense/html");
            var tags = schema.GetTopLevelElements();

            var tagGlyph = GlyphService.GetGlyph(StandardGlyphGroup.GlyphXmlItem, StandardGlyphItem.GlyphItemPublic);

            // Both the display text and the inserted text are the bare element name, with no
            // trailing space added.
            return Task.FromResult(tags.Select(n => new SimpleDothtmlCompletion(n.Name, n.Name, tagGlyph, context.CompletionSession, 0, false)));
        }

        public void OnWorkspaceChanged()
        {
        }
    }
}
