/*
 * Offers directive names for completion in a dothtml file. The directives already parsed from the
 * syntax tree are gathered by name. The shared directive logic then picks the valid names, given
 * that set and whether the file is a page. Each result becomes a keyword-glyph completion that
 * inserts the name followed by a space.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.Web.Editor.Completion;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [Export(typeof(IDothtmlCompletionProvider))]
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveName)]
    public class MainDirectiveNameCompletionProvider : IDothtmlCompletionProvider
    {
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveName;

        public IEnumerable<SimpleDothtmlCompletion> GetEntries(
            DothtmlCompletionContext context)
        {
            // The directive whose span, content included, holds the cursor is left out, so the one
            // being typed does not count as present; the hash set collapses repeated names.
            var parsedDirectives = context.SyntaxTree.Directives
                .Where(d => !d.ContainsPositionIncludingContent(context.CursorPosition))
                .Select(d => d.NameNode.NameToken.Text).ToHashSet();

            var glyph = context.GlyphService.GetGlyph(StandardGlyphGroup.GlyphKeyword,
                StandardGlyphItem.GlyphItemPublic);

            // IsFilePage is reached through null-conditional access, so the flag passed on is null
            // when the design-time tree or its root is missing.
            return CommonCompletionLogic.GetValidDirectives(context.DesignTimeTree?.Root?.IsFilePage(), parsedDirectives)
                .Select(d =>
                    new SimpleDothtmlCompletion(d, d + " ", glyph, context.CompletionSession));
        }

        public void OnWorkspaceChanged() { }
    }
}
