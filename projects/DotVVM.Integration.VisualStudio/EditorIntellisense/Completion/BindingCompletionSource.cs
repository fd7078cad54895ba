/*
 * Offers Visual Studio completion items for DotVVM bindings inside dothtml markup. The editor
 * first calls InitializeCompletion, which only participates when the caret sits in a binding and
 * asks the span categorizer for the text the items will replace. GetCompletionContextAsync then
 * rebuilds the markup context, asks the type categorizer what kind of completion applies, and
 * picks the injected providers whose BindingCompletionProviderAttribute fits that kind and the
 * binding's surrounding element or attribute. Their entries are merged and sorted by descending
 * priority, then display text. Description and priority are read back from properties stored on
 * each item.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completion
{
    /// <summary>
    /// Holds only the readonly dependencies passed in, so one instance can serve repeated
    /// completion sessions on the same buffer.
    /// </summary>
    public class BindingCompletionSource : IAsyncCompletionSource
    {
        private readonly ILicenseFacade licenseFacade;
        private readonly IDothtmlCompletionContextProvider dothtmlCompletionContextProvider;
        /// <summary>
        /// Every candidate provider; selection by attribute happens per request in
        /// GetBindingCompletionProviders.
        /// </summary>
        private readonly IAsyncDothtmlCompletionProvider[] completionProviders;
        /// <summary>
        /// Decides which span of the snapshot a completion replaces; used only when a session
        /// starts.
        /// </summary>
        private readonly BindingCompletionSnapshotSpanCategorizer snapshotSpanCompletionCategorizer;
        /// <summary>
        /// Decides which DothtmlCompletionType applies at the caret, which in turn drives provider
        /// selection.
        /// </summary>
        private readonly BindingCompletionTypeCategorizer typeCompletionCompletionCategorizer;


        public BindingCompletionSource(
            ILicenseFacade licenseFacade,
            IDothtmlCompletionContextProvider dothtmlCompletionContextProvider,
            IAsyncDothtmlCompletionProvider[] completionProviders,
            BindingCompletionSnapshotSpanCategorizer snapshotSpanCompletionCategorizer,
            BindingCompletionTypeCategorizer typeCompletionCompletionCategorizer)
        {
            this.licenseFacade = licenseFacade;
            this.dothtmlCompletionContextProvider = dothtmlCompletionContextProvider;
            this.completionProviders = completionProviders;
            this.snapshotSpanCompletionCategorizer = snapshotSpanCompletionCategorizer;
            this.typeCompletionCompletionCategorizer = typeCompletionCompletionCategorizer;
        }

        public async Task<CompletionContext> GetCompletionContextAsync(
            IAsyncCompletionSession session,
            CompletionTrigger trigger,
            SnapshotPoint triggerLocation,
            SnapshotSpan applicableToSpan,
            CancellationToken token)
        {
            // Items come back already sorted; an empty result is mapped to CompletionContext.Empty
            // instead of an empty context object.
            var items = await GetCompletionItemsAsync(triggerLocation);

            if (!items.Any())
            {
                return CompletionContext.Empty;
            }

            return new CompletionContext(items);
        }

        public Task<object> GetDescriptionAsync(IAsyncCompletionSession session, CompletionItem item, CancellationToken token)
        {
            // The description is whatever object the provider stored under DescriptionProperty
            // when it created the item.
            return Task.FromResult(item.GetProperty<object>(CompletionProperties.DescriptionProperty));
        }

        public int GetPriority(CompletionItem item)
        {
            // Also used by GetCompletionItemsAsync to order the merged list, so a provider
            // controls placement through PriorityProperty.
            return item.GetProperty<int>(CompletionProperties.PriorityProperty);
        }

        public CompletionStartData InitializeCompletion(
            CompletionTrigger trigger,
            SnapshotPoint triggerLocation,
            CancellationToken token)
        {
            // the main entry point for completion
            var syntexContext = dothtmlCompletionContextProvider.GetDotvvmSyntexContext(triggerLocation);
            // Without a binding at the caret this source steps aside and other completion sources
            // handle the position.
            if (syntexContext.Binding == null)
            {
                return CompletionStartData.DoesNotParticipateInCompletion;
            }

            var applicableTo = snapshotSpanCompletionCategorizer.Categorize(
                triggerLocation.Snapshot,
                syntexContext.Token,
                syntexContext.Binding,
                syntexContext.Position);
            // Claims the session exclusively, so items from sources that only participate are not
            // mixed into binding completion.
            return new CompletionStartData(
                CompletionParticipation.ExclusivelyProvidesItems,
                applicableTo);
        }

        private async Task<ImmutableArray<CompletionItem>> GetCompletionItemsAsync(SnapshotPoint triggerLocation)
        {
            var context = await dothtmlCompletionContextProvider.GetContextAsync(triggerLocation);

            // Any parse problem, missing token list or caret outside every token yields an empty
            // list rather than a partial guess.
            if (!context.IsEverythingOk || context.Tokens == null || context.CurrentTokenIndex < 0)
            {
                return ImmutableArray.Create<CompletionItem>();
            }

            var binding = context.GetCurrentBinding();
            if (binding == null)
            {
                return ImmutableArray.Create<CompletionItem>();
            }

            // The categorized type must match a provider's attribute exactly, so a wrong category
            // here means no provider is chosen.
            var completionType = typeCompletionCompletionCategorizer.Categorize(
                triggerLocation.Snapshot, context.CurrentToken, binding, context.CursorPosition);

            var completionList = new List<CompletionItem>();

            var completionProvidersList = GetBindingCompletionProviders(completionType, binding);
            // Providers are awaited one after another, and their entries are appended in the order
            // the filtered sequence yields them.
            foreach (var completionProvider in completionProvidersList)
            {
                var entries = await completionProvider.GetEntriesAsync(context, this);
                completionList.AddRange(entries);
            }

            // Negating the priority sorts highest first; items with priorities 10, 5 and 5 come
            // out as the 10 item, then the two 5 items ordered by DisplayText.
            return completionList
                .OrderBy(v => -GetPriority(v))
                .ThenBy(v => v.DisplayText)
                .ToList()
                .ToImmutableArray();
        }

        /// <summary>
        /// Lazily yields only providers whose BindingCompletionProviderAttribute fits the
        /// completion type, binding name and the binding's location; providers without that
        /// attribute are never yielded.
        /// </summary>
        private IEnumerable<IAsyncDothtmlCompletionProvider> GetBindingCompletionProviders(
            DothtmlCompletionType completionType,
            DothtmlBindingNode bindingNode)
        {
            // Completion of binding values needs a license; other completion types still go
            // through the normal provider matching.
            if (completionType == DothtmlCompletionType.BindingValue && !licenseFacade.IsLicensed)
            {
                yield break;
            }

            foreach (var completionProvider in completionProviders)
            {
                // SingleOrDefault throws if a provider type carries more than one
                // BindingCompletionProviderAttribute, including inherited ones.
                var attribute =
                    completionProvider
                    .GetType()
                    .GetCustomAttributes(true)
                    .SingleOrDefault(attr => attr is BindingCompletionProviderAttribute)
                    as BindingCompletionProviderAttribute;

                if (attribute != null)
                {
                    // check whether the binding types match
                    bool elementsMatch =
                        attribute.CompletionType == completionType &&
                        (attribute.BindingNames.Length == 0 || attribute.BindingNames.Any(name => string.Equals(name, bindingNode.Name, StringComparison.InvariantCulture)));


                    // check for the correct elements - but only if there is no surrounding error that prevents us from detecting the correct binding type
                    if (bindingNode.ParentNode is DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlValueBindingNode)
                    {
                        // For a binding written as an attribute value the chain is binding, value
                        // binding node, attribute node, element node, so both attribute and
                        // element filters apply.
                        var attributeNode = ((DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlValueBindingNode)bindingNode.ParentNode).ParentNode as DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlAttributeNode;
                        var elementNode = attributeNode.ParentNode as DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlElementNode;

                        // Each filter is either "*" or a case-insensitive match, so ElementName
                        // "Button" accepts a tag written as "button".
                        if (
                            elementsMatch &&
                            (attribute.ElementName == "*" || attribute.ElementName.Equals(elementNode.TagName, StringComparison.InvariantCultureIgnoreCase)) &&
                            (attribute.ElementPrefix == "*" || attribute.ElementPrefix.Equals(elementNode.TagPrefix, StringComparison.InvariantCultureIgnoreCase)) &&
                            (attribute.AttributeName == "*" || attribute.AttributeName.Equals(attributeNode.AttributeName, StringComparison.InvariantCultureIgnoreCase)) &&
                            (attribute.AttributePrefix == "*" || attribute.AttributePrefix.Equals(attributeNode.AttributePrefix, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            yield return completionProvider;
                        }
                    }
                    else if (bindingNode.ParentNode is DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlElementNode)
                    {
                        // A binding placed directly in element content has no attribute, so only
                        // the element name and prefix filters are checked here.
                        var elementNode = bindingNode.ParentNode as DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlElementNode;

                        if (
                            elementsMatch &&
                            (attribute.ElementName == "*" || attribute.ElementName.Equals(elementNode.TagName, StringComparison.InvariantCultureIgnoreCase)) &&
                            (attribute.ElementPrefix == "*" || attribute.ElementPrefix.Equals(elementNode.TagPrefix, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            yield return completionProvider;
                        }
                    }
                    else if (bindingNode.ParentNode is DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlRootNode)
                    {
                        // this only happens when we are in dothtml's global metacommand as there isn't any element around it and thus no parent element
                        if (elementsMatch)
                        {
                            // At the root there is neither element nor attribute to compare, so
                            // only completion type and binding name decide.
                            yield return completionProvider;
                        }
                    }
                    else
                    {
                        // should not happen
                        throw new Exception("Completion internal error: Unexpected binding location: " + string.Join("", bindingNode.ParentNode.Tokens.Select(token => token.Text)));
                    }
                }
            }
        }
    }
}
