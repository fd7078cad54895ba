/*
 * Offers the binding names for a DotHTML binding: three value kinds and three command kinds. Each
 * name gets a numeric priority that the completion session reads from the item's properties. The
 * flow checks whether the file is a page using the design-time tree root, and whether the binding
 * sits on a delegate-typed property using the current design-time binding. The matching group of
 * names is raised by 10, so the kinds that fit the property rank first. The control-specific kinds
 * rank higher outside pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.Resources;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text.Adornments;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [BindingCompletionProvider(DothtmlCompletionType.BindingName)]
    public class MainBindingNameCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        /// <summary>
        /// Supplies the icon shared by every item this provider creates.
        /// </summary>
        private readonly ICompletionIconProvider imageService;
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.BindingName;

        [ImportingConstructor]
        public MainBindingNameCompletionProvider(ICompletionIconProvider imageService)
        {
            this.imageService = imageService;
        }

        public async Task<IEnumerable<CompletionItem>> GetEntriesAsync(DothtmlCompletionContext context,
            IAsyncCompletionSource completionSource)
        {
            // The await operand becomes null when DesignTimeTree is null, and awaiting a null task
            // throws, so a missing tree is checked before awaiting.
            var designTimeTreeRoot = context.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null;
            // With no tree or root, the file counts as a page, so controlCommand and
            // controlProperty keep priority 0.
            var isInPage = designTimeTreeRoot?.IsFilePage() ?? true;

            // Any null link in this chain makes isCommandType false, so an unknown binding context
            // favours the value group.
            var currentBinding = await context.GetCurrentDesignTimeBinding();
            var isCommandType = currentBinding?.Parent
                ?.As<DesignTimePropertyBinding>()
                ?.Property?.PropertyType?.IsAssignableTo(typeof(Delegate)) ?? false;

            // Inside a page the priorities are command 3, staticCommand 1 and controlCommand 0.
            // Outside a page, controlCommand rises to 2.
            var commandBindingNames = new List<BindingName>
            {
                new BindingName {Name = "command", InsertText = "command: ", Priority = 3},
                new BindingName {Name = "staticCommand", InsertText = "staticCommand: ", Priority = 1},
                new BindingName {Name = "controlCommand", InsertText = "controlCommand: ", Priority = isInPage ? 0 : 2}
            };
            var valueBindingNames = new List<BindingName>
            {
                new BindingName {Name = "value", InsertText = "value: ", Priority = 3},
                new BindingName {Name = "resource", InsertText = "resource: ", Priority = 1},
                new BindingName {Name = "controlProperty", InsertText = "controlProperty: ", Priority = isInPage ? 0 : 2}
            };

            // Example in a page on a delegate property: command 13, staticCommand 11,
            // controlCommand 10, value 3, resource 1, controlProperty 0. Since the +10 shift is
            // larger than any base priority, every name in the boosted group outranks the other
            // group.
            if (isCommandType)
            {
                commandBindingNames.ForEach(n => n.Priority += 10);
            }
            else
            {
                valueBindingNames.ForEach(n => n.Priority += 10);
            }

            // The concatenation order does not express the ranking, because ranking travels in
            // each item's priority property.
            var allBindingNames = valueBindingNames.Concat(commandBindingNames);

            // Select is deferred, so each enumeration of the result builds new CompletionItem
            // objects.
            return allBindingNames
                .Select(b => CreateCompletionItem(b, completionSource));
        }


        /// <summary>
        /// Both the suffix and the insert text are built from the name plus ": ". Sorting and
        /// filtering use the bare name.
        /// </summary>
        private CompletionItem CreateCompletionItem(BindingName b, IAsyncCompletionSource completionSource)
        {
            var completion = new CompletionItem(
                displayText: b.Name,
                source: completionSource,
                icon: imageService.GetBindingOrDirectiveNameIcon(),
                filters: ImmutableArray<CompletionFilter>.Empty,
                suffix: ": ",
                insertText: b.Name + ": ",
                sortText: b.Name,
                filterText: b.Name,
                attributeIcons: ImmutableArray<ImageElement>.Empty);

            CompletionProperties.AddProperty(completion, CompletionProperties.PriorityProperty, b.Priority);
            // Once the binding name is committed, IntelliSense is asked to reopen so the binding
            // expression can be completed next.
            CompletionProperties.AddProperty(completion, CompletionProperties.RetriggerIntellisenseProperty, true);

            return completion;
        }

        private class BindingName
        {
            public int Priority { get; set; }
            public string Name { get; set; }
            public string InsertText { get; set; }
        }

        /// <summary>
        /// The provider keeps no per-workspace state, so a workspace change needs no action here.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }
    }
}
