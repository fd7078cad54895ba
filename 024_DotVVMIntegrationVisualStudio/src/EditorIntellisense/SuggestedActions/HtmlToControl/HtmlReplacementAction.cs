/*
 * Action that replaces a single element with rendered control markup. The preview shows the old
 * element text and the new markup as red and green diff lines. Invoking first calls the
 * GenerateCode hook, which does nothing here, and then writes the markup to the buffer.
 * SaveGeneratedChanges and GetDataContextType are helpers for subclasses that generate code: the
 * first pushes a modified syntax root into the Roslyn workspace, the second resolves the data
 * context type at the selection.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.SuggestedActions;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    public class HtmlReplacementAction : BaseHtmlSuggestedAction
    {
        protected readonly HtmlReplacementSuggestion suggestion;
        private readonly string prefix;
        private readonly IDothtmlCompletionContextProvider provider;

        #region construction

        public HtmlReplacementAction(ITextView textView, ITextBuffer textBuffer, ElementNode element, AttributeNode attributesNode, int caretPosition, 
            string displayName, Guid actionId, 
            HtmlReplacementSuggestion suggestion, string prefix, IDothtmlCompletionContextProvider provider)
            : base(textView, textBuffer, element, attributesNode, caretPosition, displayName, actionId)
        {
            this.suggestion = suggestion;
            this.prefix = prefix;
            this.provider = provider;
        }

        #endregion construction

        /// <summary>
        /// Returning true makes the editor call GetPreviewAsync when the action is highlighted.
        /// </summary>
        public override bool HasPreview => true;

        public override Task<object> GetPreviewAsync(CancellationToken cancellationToken)
        {
            TextBlock textBlock = new TextBlock();

            // The old text is read from the element's Start and Length, not from ReplacementSpan.
            var oldElement = TextBuffer.CurrentSnapshot.GetText(suggestion.Element.Start, suggestion.Element.Length);

            textBlock.Padding = new Thickness(5);
            // The new line is rendered with the same prefix InvokeAsync uses, so the preview
            // matches what is inserted.
            textBlock.Inlines.Add(new Run() { Text = $"-{oldElement}\n", Foreground = new SolidColorBrush(Color.FromRgb(193, 44, 44)) });
            textBlock.Inlines.Add(new Run() { Text = $"+{suggestion.ToFullString(prefix)}", Foreground = new SolidColorBrush(Color.FromRgb(52, 175, 0)) });

            return Task.FromResult((object)textBlock);
        }

        public override Task InvokeAsync(CancellationToken cancellationToken)
        {
            // The file context is obtained from the provider before any text changes.
            GenerateCode(provider.GetContext(TextBuffer));
            var newElement = suggestion.ToFullString(prefix);
            Replace(newElement);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Override point for subclasses that emit code alongside the markup; the base returns a
        /// completed task.
        /// </summary>
        protected virtual Task GenerateCode(Integration.VisualStudio.MarkupAnalysis.Intellisense.DothtmlFileContext context)
        {
            return Task.CompletedTask;
        }

        protected virtual void Replace(string newElement)
        {
            Span spanToReplace;
            // A non-empty ReplacementSpan, such as a checkbox plus its inline label up to the line
            // end, takes precedence over the element range.
            if (!suggestion.ReplacementSpan.IsEmpty)
            {
                spanToReplace = suggestion.ReplacementSpan;
            }
            else
            {
                spanToReplace = Span.FromBounds( suggestion.Element.Start, suggestion.Element.End);
            }
            // TextBuffer.Replace creates and applies its own edit, so each invocation is one
            // buffer change.
            TextBuffer.Replace(spanToReplace, newElement);
        }

        protected void SaveGeneratedChanges(DothtmlFileContext context, CompilationUnitSyntax oldRoot, CompilationUnitSyntax newRoot)
        {
            // The document is found through the old root's syntax tree; the new root replaces its
            // root, and the resulting solution is handed to the workspace.
            var id = context.RoslynProject.GetDocumentId(oldRoot.SyntaxTree);
            var document = context.RoslynProject.GetDocument(id);
            document = document.WithSyntaxRoot(newRoot);
            context.RoslynWorkspace.TryApplyChanges(document.Project.Solution);
        }

        protected Microsoft.CodeAnalysis.ITypeSymbol GetDataContextType(Integration.VisualStudio.MarkupAnalysis.Intellisense.DothtmlFileContext context)
        {
            // The control is located at the start of the current selection; any missing link in
            // the chain yields null.
            var ctrl = context.DesignTimeTree?.Root?.FindControl(TextView.Selection.Start.Position.Position);
            var type = ctrl?.DataContextTypeStack.DataContextType;
            // The symbol is null whenever the control, its data context type or the resolver is
            // missing.
            return context?.ControlResolver?.EnsureDesignTime(type)?.Symbol;
        }
    }

}
