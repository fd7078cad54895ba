/*
 * Offers type names as values for the viewModel and baseType directives. The assembly-wide
 * suggestions are built once and kept in a cache until OnWorkspaceChanged clears it. Each request
 * then filters them by the typed text and, for baseType, narrows them to markup controls. Each
 * survivor becomes a completion whose priority is keyed by file and directive.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.Web.Editor.Completion;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [Export(typeof(IDothtmlCompletionProvider))]
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue)]
    public class TypeNameDirectiveCompletionProvider : IDothtmlCompletionProvider
    {
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        /// <summary>
        /// Shared by every call on this instance, so the first computed list is reused for later
        /// requests until the cache is cleared.
        /// </summary>
        private CachedValue<IEnumerable<DirectiveCompletionData>> typeNames = new CachedValue<IEnumerable<DirectiveCompletionData>>();

        public IEnumerable<SimpleDothtmlCompletion> GetEntries(DothtmlCompletionContext context)
        {
            var directiveName = context.GetCurrentDirective()?.Name ?? string.Empty;

            // The export metadata carries the '*' directive name, so the provider checks the
            // directive itself; with no current directive the name is empty and nothing is
            // returned.
            if (directiveName != "viewModel" && directiveName != "baseType")
            {
                return Enumerable.Empty<SimpleDothtmlCompletion>();
            }

            var compilationSuggestions = typeNames.GetOrRetrieve(() => DirectiveCompletionLogic.GetTypeNameAssemblySuggestions(context).ToList());

            compilationSuggestions = DirectiveCompletionLogic.FilterByTypedText(context, compilationSuggestions);
            
            if (directiveName == "baseType")
            {
                compilationSuggestions = DirectiveCompletionLogic.SelectMarkupControls(context, compilationSuggestions);
            }

            // The priority key joins file and directive; for example, Default.dothtml and baseType
            // give Default.dothtml/baseType.
            return compilationSuggestions.Select(
                cd =>
                    new SimpleDothtmlCompletion(cd.ToDescriptionString(), cd.ToDescriptionString(), cd.GetGlyph(context.GlyphService), context.CompletionSession, schemaSpecificCommit: false, priority: cd.GetPriority($"{context.FileName}/{directiveName}")));
        }

        public void OnWorkspaceChanged()
        {
            typeNames.ClearCachedValue();
        }
    }
}
