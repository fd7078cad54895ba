/*
 * Offers Visual Studio completion items for DotVVM directives, following the same sequence as
 * binding completion: InitializeCompletion only participates when the caret is in a directive and
 * sets the applicable span, then GetCompletionContextAsync classifies the request, chooses
 * providers and merges their sorted entries. Providers arrive as lazy MEF exports with directive
 * metadata, so matching reads the metadata and only matching providers are instantiated. Directive
 * names are compared exactly, and no license check is applied here.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completion
{
    [ContentType("DothtmlDirective")]
    public class DirectiveCompletionSource : IAsyncCompletionSource
    {
        private readonly IDothtmlCompletionContextProvider contextProvider;
        private readonly DirectiveCompletionSnapshotSpanCategorizer completionSnapshotSpanCategorizer;
        private readonly DirectiveCompletionTypeCategorizer completionTypeCategorizer;
        /// <summary>
        /// Each entry pairs a not yet created provider with its metadata, keeping unused providers
        /// from being constructed.
        /// </summary>
        private readonly Lazy<IAsyncDothtmlCompletionProvider, IDirectiveCompletionProviderAttribute>[] completionProviders;
        
        public DirectiveCompletionSource(
            IDothtmlCompletionContextProvider contextProvider,
            Lazy<IAsyncDothtmlCompletionProvider, IDirectiveCompletionProviderAttribute>[] completionProviders,
            DirectiveCompletionSnapshotSpanCategorizer completionSnapshotSpanCategorizer,
            DirectiveCompletionTypeCategorizer completionTypeCategorizer)
        {
            this.contextProvider = contextProvider;
            this.completionSnapshotSpanCategorizer = completionSnapshotSpanCategorizer;
            this.completionTypeCategorizer = completionTypeCategorizer;
            this.completionProviders = completionProviders;
        }

        public IEnumerable<IAsyncDothtmlCompletionProvider> GetDirectiveCompletionProviders(
            DothtmlCompletionType completionType,
            DothtmlDirectiveNode directiveNode)
        {
            foreach (var completionProvider in completionProviders)
            {
                var attribute = completionProvider.Metadata;

                // Exports without metadata are skipped rather than treated as wildcards.
                if (attribute != null)
                {
                    if (attribute.CompletionType == completionType)
                    {
                        // "*" accepts every directive; otherwise the match is exact and
                        // case-sensitive, so "viewModel" does not match "ViewModel".
                        if (attribute.DirectiveName == "*" || attribute.DirectiveName == directiveNode.Name)
                        {
                            // Reading Value creates the provider on first use and returns the same
                            // instance afterwards.
                            yield return completionProvider.Value;
                        }
                    }
                }
            }
        }

        public async Task<CompletionContext> GetCompletionContextAsync(
            IAsyncCompletionSession session,
            CompletionTrigger trigger,
            SnapshotPoint triggerLocation,
            SnapshotSpan applicableToSpan,
            CancellationToken token)
        {
            var items = await GetDirectiveCompletionsAsync(triggerLocation);

            if (!items.Any())
            {
                return CompletionContext.Empty;
            }

            return new CompletionContext(items);
        }

        public Task<object> GetDescriptionAsync(
            IAsyncCompletionSession session,
            CompletionItem item,
            CancellationToken token)
        {
            return Task.FromResult(item.GetProperty<object>(CompletionProperties.DescriptionProperty));
        }

        public CompletionStartData InitializeCompletion(CompletionTrigger trigger, SnapshotPoint triggerLocation,
            CancellationToken token)
        {
            // the main entry point for completion
            var syntexContext = contextProvider.GetDotvvmSyntexContext(triggerLocation);
            // No directive at the caret means this source stays out of the session.
            if (syntexContext.Directive == null)
            {
                return CompletionStartData.DoesNotParticipateInCompletion;
            }

            var applicableTo = completionSnapshotSpanCategorizer.Categorize(
                triggerLocation.Snapshot,
                syntexContext.Token,
                syntexContext.Directive,
                syntexContext.Position);
            // Claims the session exclusively, so sources that only participate do not add items
            // inside a directive.
            return new CompletionStartData(
                CompletionParticipation.ExclusivelyProvidesItems,
                applicableTo);
        }

        private async Task<ImmutableArray<CompletionItem>> GetDirectiveCompletionsAsync(SnapshotPoint triggerLocation)
        {
            var context = await contextProvider.GetContextAsync(triggerLocation);

            // A failed parse, missing token list or caret outside every token gives an empty list.
            if (!context.IsEverythingOk || context.Tokens == null || context.CurrentTokenIndex < 0)
            {
                return ImmutableArray.Create<CompletionItem>();
            }

            var directive = context.GetCurrentDirective();
            if (directive == null)
            {
                return ImmutableArray.Create<CompletionItem>();
            }

            var completionType = completionTypeCategorizer.Categorize(
                triggerLocation.Snapshot, context.CurrentToken, directive, context.CursorPosition);

            // Filtering is lazy, so providers are matched and instantiated while the loop below
            // runs.
            var completionProvidersList = GetDirectiveCompletionProviders(completionType, directive);

            var completionList = new List<CompletionItem>();
            foreach (var completionProvider in completionProvidersList)
            {
                // Providers are awaited sequentially, keeping their entries in provider order
                // before sorting.
                var entries = await completionProvider.GetEntriesAsync(context, this);
                completionList.AddRange(entries);
            }

            // Sorts by descending PriorityProperty, then DisplayText; priorities 3, 7 and 3 yield
            // the 7 item first, then the two 3 items alphabetically.
            return completionList
                .OrderBy(v => -v.GetProperty<int>(CompletionProperties.PriorityProperty))
                .ThenBy(v => v.DisplayText)
                .ToImmutableArray();
        }
    }
}
