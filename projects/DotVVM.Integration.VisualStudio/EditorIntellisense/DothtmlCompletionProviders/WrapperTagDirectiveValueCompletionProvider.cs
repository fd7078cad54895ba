/*
 * Offers the top-level element names of the editor's HTML schema as completions for the wrapperTag
 * directive value. The schema is fetched again on every request and nothing is cached. Each item
 * carries only the element name and its source, with no icon or description.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionProvidersBases.DothtmlCompletionType.DirectiveValue, "wrapperTag")]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class WrapperTagDirectiveValueCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        /// <summary>
        /// This reports DirectiveValue, as the attribute registers it for DirectiveValue.
        /// </summary>
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        [Import]
        public IHtmlSchemaManager HtmlSchemaManager { get; set; }

        [Import]
        public IGlyphService GlyphService { get; set; }

        public async Task<System.Collections.Generic.IEnumerable<CompletionItem>> GetEntriesAsync(DothtmlCompletionContext context, IAsyncCompletionSource completionSource)
        {
            var schema = HtmlSchemaManager.GetSchema("http://schemas.microsoft.com/intellisense/html");
            var infos = schema.GetTopLevelElements();
            // Awaiting an already finished task only satisfies the async signature, so the method
            // runs synchronously.
            await Task.CompletedTask;
            GlyphService.GetGlyph(StandardGlyphGroup.GlyphXmlItem, StandardGlyphItem.GlyphItemPublic);
            // Items are created lazily when the result is enumerated, one per top-level element.
            return infos.Select(n => new
                     CompletionItem(n.Name, completionSource));
        }

        /// <summary>
        /// Left empty because the provider keeps no workspace-dependent state.
        /// </summary>
        public void OnWorkspaceChanged()
        {

        }
    }
}
