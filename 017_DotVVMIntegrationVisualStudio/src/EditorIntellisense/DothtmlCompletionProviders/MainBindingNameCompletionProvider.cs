/*
 * Offers the binding names that can start a dothtml binding and weights them so the kind that fits
 * the edited property ranks higher. It reads from the design-time tree whether the file is a page,
 * and checks whether the binding's property has a delegate type. It sets priorities from both and
 * turns every name into a completion that inserts the name followed by a colon and a space. It is
 * exported through its BindingCompletionProvider attribute, which gives only the completion type,
 * so every other metadata field is "*".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Reflection;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [BindingCompletionProvider(DothtmlCompletionType.BindingName)]
    public class MainBindingNameCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.BindingName;


        public async Task<IEnumerable<SimpleDothtmlCompletion>> GetEntriesAsync(DothtmlCompletionContext context)
        {
            // Without a design-time tree, both this and isInPage stay null, and the "?? true"
            // below then treats the file as a page.
            var designTimeTree = context.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null;
            var isInPage = designTimeTree?.IsFilePage();

            // attribute value should be command or value
            // the order matters
            var controlBindings = new List<BindingName>
            {
                new BindingName { Name = "command", Priority = 3 },
                new BindingName { Name = "staticCommand", Priority = 1 },
                new BindingName { Name = "controlCommand", Priority = isInPage ?? true ? 0 : 2 },
            };
            // In a page, or when that is unknown, controlCommand and controlProperty get 0;
            // otherwise they get 2, which ranks them above staticCommand and resource at 1.
            var dataContextBindings = new List<BindingName>
            {
                new BindingName { Name = "value", Priority = 3 },
                new BindingName { Name = "resource", Priority = 1 },
                new BindingName { Name = "controlProperty", Priority = isInPage ?? true ? 0 : 2 },
            };

            var declaringData = await context.GetCurrentDesignTimeBinding();
            // A null anywhere along this chain, such as when no property binding encloses the
            // cursor, yields false, so the data-context names get the boost.
            var associatedPropertyIsDelegate = declaringData?.Parent?.As<DesignTimePropertyBinding>()?.Property?.PropertyType?.IsAssignableTo(typeof(Delegate)) ?? false;

            // Adding 10 lifts one group above the other. For a delegate property outside a page,
            // command becomes 13, staticCommand 11 and controlCommand 12, while value stays 3,
            // resource 1 and controlProperty 2.
            if (associatedPropertyIsDelegate)
            {
                controlBindings.ForEach(n => n.Priority += 10);
            }
            else
            {
                dataContextBindings.ForEach(n => n.Priority += 10);
            }

            var glyph = context.GlyphService.GetGlyph(StandardGlyphGroup.GlyphKeyword, StandardGlyphItem.GlyphItemPublic);
            // Data-context names always come before control names in the output, whichever group
            // was boosted.
            return dataContextBindings
                .Concat(controlBindings)
                .Select(b => new SimpleDothtmlCompletion(b.Name, b.Name + ": ", glyph, context.CompletionSession, priority: b.Priority));
        }

        /// <summary>
        /// Nothing is cached here, so a workspace change needs no work.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }

        private class BindingName
        {
            public int Priority { get; set; }
            public string Name { get; set; }
        }
    }
}
