/*
 * Lists the directive names that may be offered at the cursor. It gathers the names of directives
 * already in the file, the page flag from the design-time tree, and the project's DotVVM version.
 * All three go to CommonCompletionLogic.GetValidDirectives. Each returned name becomes an item
 * that inserts a trailing space and reopens IntelliSense for the directive value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using DotVVM.Integration.VisualStudio.Resources;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text.Adornments;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveName)]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class MainDirectiveNameCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        private readonly IDotvvmVersionProvider dotvvmVersionProvider;
        private readonly ICompletionIconProvider completionIconProvider;

        [ImportingConstructor]
        public MainDirectiveNameCompletionProvider(IDotvvmVersionProvider dotvvmVersionProvider,
            ICompletionIconProvider completionIconProvider)
        {
            this.dotvvmVersionProvider = dotvvmVersionProvider;
            this.completionIconProvider = completionIconProvider;
        }

        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveName;

        public async Task<IEnumerable<CompletionItem>> GetEntriesAsync(DothtmlCompletionContext context, IAsyncCompletionSource completionSource)
        {
            // The directive containing the cursor is left out, so the name being typed is not
            // counted as already present. Duplicate names collapse into one set entry.
            var directivesInFile = context.SyntaxTree.Directives
                     .Where(d => !d.ContainsPositionIncludingContent(context.CursorPosition))
                     .Select(d => d.NameNode.NameToken.Text)
                     .ToHashSet();
            // The icon is fetched once and shared by every item.
            var icon = completionIconProvider.GetBindingOrDirectiveNameIcon();

            // When DesignTimeTree is null there is no root to await, so the root stays null.
            var designTimeTreeRoot = context.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null;
            // Unlike the binding-name provider, a missing tree leaves this flag null instead of
            // assuming a page. The null is passed on unchanged.
            var isInPage = designTimeTreeRoot?.IsFilePage();

            // The project's DotVVM version is handed to GetValidDirectives along with the file's
            // existing directive names and the page flag.
            var currentDotvvmVersion = await dotvvmVersionProvider.GetCurrentProjectDotvvmVersionAsync();

            return CommonCompletionLogic.GetValidDirectives(isInPage, directivesInFile, currentDotvvmVersion)
                .Select(d => CreateCompletion(completionSource, d, icon));
        }

        /// <summary>
        /// The item's display text is also its inserted text, followed by the " " suffix.
        /// </summary>
        private static CompletionItem CreateCompletion(IAsyncCompletionSource completionSource, string directiveName, ImageElement icon)
        {
            var completion = new CompletionItem(
                displayText: directiveName,
                source: completionSource,
                icon: icon,
                filters: ImmutableArray<CompletionFilter>.Empty,
                suffix: " ");

            // After the name is committed, IntelliSense is asked to reopen so the directive value
            // can be completed.
            CompletionProperties.AddProperty(completion, CompletionProperties.RetriggerIntellisenseProperty, true);

            return completion;
        }

        public void OnWorkspaceChanged()
        {
        }
    }
}
