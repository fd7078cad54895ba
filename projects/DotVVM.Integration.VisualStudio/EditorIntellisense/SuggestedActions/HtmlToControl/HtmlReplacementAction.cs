/*
 * Light-bulb action that overwrites one HTML element in the editor buffer with the markup of a
 * DotVVM control described by an HtmlReplacementSuggestion. Invoking it first fetches the file
 * context and lets a derived class generate supporting C# code. It then renders the suggestion
 * with the stored prefix and writes the result over the element. The preview shows the old text in
 * red and the new markup in green. Helpers for derived actions resolve the data context type at
 * the caret and apply edited syntax roots back to the Roslyn workspace.
 */
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.Infrastructure;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Span = Microsoft.VisualStudio.Text.Span;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    public class HtmlReplacementAction : BaseHtmlSuggestedAction
    {
        protected readonly HtmlReplacementSuggestion suggestion;

        /// <summary>
        /// Prefix of newly created control
        /// </summary>
        private readonly string prefix;
        /// <summary>
        /// Supplies the DothtmlFileContext fetched when the action is invoked.
        /// </summary>
        private readonly IDothtmlCompletionContextProvider provider;

        public HtmlReplacementAction(SuggestedActionContext suggestedActionContext, string displayName, System.Guid actionId, HtmlReplacementSuggestion suggestion, string prefix, IDothtmlCompletionContextProvider provider)
            : base(suggestedActionContext, displayName, actionId)
        {
            this.suggestion = suggestion;
            this.prefix = prefix;
            this.provider = provider;
        }

        public override bool HasPreview => true;
        /// <summary>
        /// The preview renders the suggestion as it stands now. Attributes that GenerateCodeAsync
        /// adds during invocation therefore do not appear in it.
        /// </summary>
        public override Task<object> GetPreviewAsync(CancellationToken cancellationToken)
        {
            var preview = new TextBlock();

            // The removed text is read from the element's own start and length, not from
            // ReplacementSpan.
            var originalText = SuggestedActionContext.TextBuffer.CurrentSnapshot
                .GetText(suggestion.Element.Start, suggestion.Element.Length);

            preview.Padding = new Thickness(5);
            preview.Inlines.Add(new Run
            {
                Text = "-" + originalText + "\n",
                Foreground = new SolidColorBrush(Color.FromRgb(193, 44, 44))
            });
            preview.Inlines.Add(new Run
            {
                Text = "+" + suggestion.ToFullString(prefix),
                Foreground = new SolidColorBrush(Color.FromRgb(52, 175, 0))
            });

            return Task.FromResult((object)preview);
        }
        public override async Task InvokeAsync(CancellationToken cancellationToken)
        {
            var context = await provider.GetContextAsync(SuggestedActionContext.TextBuffer);
            // Code generation must run before the markup is rendered, because derived actions add
            // attributes to the suggestion that have to end up in the new element.
            await GenerateCodeAsync(context);
            var updatedText = suggestion.ToFullString(prefix);

            Replace(updatedText);
        }

        /// <summary>
        /// Extension point for derived actions; the default generates no code.
        /// </summary>
        protected virtual Task GenerateCodeAsync(DothtmlFileContext context)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces original element with suggested new one
        /// </summary>
        /// <param name="newElement">The new element.</param>
        protected virtual void Replace(string newElement)
        {
            Span replaceSpan;

            // A set ReplacementSpan wins. A suggestion that leaves it at its default zero-length
            // value falls back to the element's start-to-end bounds.
            if (!suggestion.ReplacementSpan.IsEmpty)
            {
                replaceSpan = suggestion.ReplacementSpan;
            }
            else
            {
                replaceSpan =
                    Span.FromBounds(suggestion.Element.Start, suggestion.Element.End);
            }


            SuggestedActionContext.TextBuffer.Replace(replaceSpan, newElement);
        }

        protected void SaveGeneratedChanges(DothtmlFileContext context, CompilationUnitSyntax oldRoot, CompilationUnitSyntax newRoot)
        {
            // The document is found through the old root's syntax tree, so oldRoot must belong to
            // a document of this project. That document gets the new root, and the resulting
            // solution is applied to the workspace.
            var documentId = context.RoslynProject.GetDocumentId(oldRoot.SyntaxTree);
            var document = context.RoslynProject.GetDocument(documentId);
            document = document.WithSyntaxRoot(newRoot);
            var r = context.RoslynWorkspace.TryApplyChanges(document.Project.Solution);
        }

        protected async Task<ITypeSymbol> GetDataContextTypeAsync(DothtmlFileContext context)
        {
            // A null at any step gives a null result: no context, no design-time tree, no control
            // at the position, or no resolved type.
            var designTimeTree = context?.DesignTimeTree;
            var root = designTimeTree == null ? null : await designTimeTree.GetRootAsync();
            // The control is looked up at the start of the editor selection. The data context is
            // therefore the one at the caret, not one derived from the suggestion's element.
            var dataContextType = root?.
                FindControl(SuggestedActionContext.TextView.Selection.Start.Position.Position)?.
                DataContextTypeStack.DataContextType;

            return context?.TypeFinder?.EnsureDesignTime(dataContextType)?.Symbol;
        }
    }
}
