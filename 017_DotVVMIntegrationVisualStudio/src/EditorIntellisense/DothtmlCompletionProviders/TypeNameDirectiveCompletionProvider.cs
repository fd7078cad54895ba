/*
 * Completes type names for the viewModel and baseType directive values and returns nothing for any
 * other directive. Assembly type suggestions are built once into a cache, then filtered on each
 * request by the text already typed. For baseType, DirectiveCompletionLogic.SelectMarkupControls
 * narrows them further. OnWorkspaceChanged clears the cache, so the next request rebuilds the
 * list.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.ProjectSystem;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue)]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class TypeNameDirectiveCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        private readonly IThreadingService threadingService;

        /// <summary>
        /// Shared across all files: the context that first triggers the build supplies the list,
        /// which is reused until the workspace changes.
        /// </summary>
        private AsyncCache<IEnumerable<DirectiveCompletionData>> typeNames = new AsyncCache<IEnumerable<DirectiveCompletionData>>();

        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        [ImportingConstructor]
        public TypeNameDirectiveCompletionProvider(IThreadingService threadingService)
        {
            this.threadingService = threadingService;
        }

        public async Task<IEnumerable<SimpleDothtmlCompletion>> GetEntriesAsync(DothtmlCompletionContext context)
        {
            // A missing directive becomes an empty name and so takes the early empty return.
            var directiveName = context.GetCurrentDirective()?.Name ?? string.Empty;
            if (directiveName != "viewModel" && directiveName != "baseType")
                return Enumerable.Empty<SimpleDothtmlCompletion>();

            // ToList stores a finished list in the cache rather than a lazy query that would run
            // again on each use.
            var allCompletions = await typeNames.GetOrCreateAsync(async () =>
                (await DirectiveCompletionLogic.GetTypeNameAssemblySuggestionsAsync(context)).ToList()
            );

            // filter by already typed text
            var filteredSuggestions = DirectiveCompletionLogic.FilterByTypedText(context, allCompletions);

            if (directiveName == "baseType")
                filteredSuggestions = DirectiveCompletionLogic.SelectMarkupControls(context, filteredSuggestions);

            return CreateCompletions(context, directiveName, filteredSuggestions);
        }


        /// <summary>
        /// The display text and the inserted text are both the description string. The priority key
        /// joins the file name and the directive, for example "Default.dothtml/viewModel", so
        /// GetPriority receives a key specific to that file and directive.
        /// </summary>
        private IEnumerable<SimpleDothtmlCompletion> CreateCompletions(DothtmlCompletionContext context, string directiveName, IEnumerable<DirectiveCompletionData> types)
            => types.Select(cd =>
                new SimpleDothtmlCompletion(cd.ToDescriptionString(), cd.ToDescriptionString(), cd.GetGlyph(context.GlyphService), context.CompletionSession, 0, false,
                    DirectiveCompletionLogic.GetPriority(cd, context.FileName + "/" + directiveName))
            );


        public void OnWorkspaceChanged()
        {
            // This method is synchronous, so clearing the cache is handed to the threading service
            // rather than awaited.
            threadingService.RunNonBlocking(typeNames.ClearAsync);
        }
    }
}
