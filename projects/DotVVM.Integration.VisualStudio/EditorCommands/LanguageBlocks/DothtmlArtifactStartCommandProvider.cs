/*
 * On Enter in an editable dothtml view, commits the selected completion when the caret is at the
 * start of a binding or directive artifact. The provider attaches a single command target to each
 * view. That target reads the HTML editor tree at the caret position and, for those two artifact
 * kinds, commits the first completion session through the provider's completion broker. In every
 * other case ExecuteAsync returns false.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ContentTypes;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.Document;
using Microsoft.WebTools.Languages.Html.Editor.Tree.Extensions;

namespace DotVVM.Integration.VisualStudio.EditorCommands.LanguageBlocks
{
    [Export(typeof(IVsTextViewCreationListener))]
    [Name("Dotvvm Artifact Start Command Provider")]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    public class DothtmlArtifactStartCommandProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        /// <summary>
        /// GetOrCreateSingletonProperty stores at most one command target per view.
        /// </summary>
        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            textView.Properties.GetOrCreateSingletonProperty(() => new DothtmlArtifactStartCommand(textViewAdapter, textView, this));
        }
    }

    public class DothtmlArtifactStartCommand : BaseCommandTarget
    {
        private readonly DothtmlArtifactStartCommandProvider provider;

        public DothtmlArtifactStartCommand(IVsTextView textViewAdapter, ITextView textView, DothtmlArtifactStartCommandProvider provider)
            : base(textViewAdapter, textView, provider)
        {
            this.provider = provider;
        }

        /// <summary>
        /// The target listens in the standard editor command set, and only for RETURN.
        /// </summary>
        public override Guid CommandGroupId => VSConstants.VSStd2K;

        public override uint[] CommandIds => new[] { (uint)VSConstants.VSStd2KCmdID.RETURN };

        protected override Task<bool> ExecuteAsync(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            if (nCmdId == (uint)VSConstants.VSStd2KCmdID.RETURN)
            {
                var document = HtmlEditorDocument.TryFromTextView(TextView);
                if (document != null)
                {
                    // The caret's buffer position is converted to an absolute character offset in
                    // the buffer; a negative value returns false before the tree is queried.
                    var position = (int)TextView.Caret.Position.BufferPosition;
                    if (position < 0) return Task.FromResult(false);
                    // The artifact is tested along with the start flag, and only binding or
                    // directive artifacts trigger a commit; other artifacts such as comments leave
                    // Enter unhandled.
                    var isAtStartOfArtifact = TreePositions.IsAtStartOfArtifact(document.HtmlEditorTree, position, out var absLocation, out var artifact);
                    if (artifact != null && isAtStartOfArtifact)
                    {
                        if (artifact is BindingArtifact || artifact is DirectiveArtifact)
                            return Task.FromResult(TryComplete());
                    }
                }
            }

            return Task.FromResult(false);
        }

        protected virtual bool TryComplete()
        {
            // Only the first session of the view is considered. A session with no selected item
            // returns false, so Enter is not taken over.
            var session = provider.CompletionBroker.GetSessions(TextView).FirstOrDefault();
            if (session == null || !session.SelectedCompletionSet.SelectionStatus.IsSelected) return false;
            var completion = session.SelectedCompletionSet.SelectionStatus.Completion;
            // Commit inserts the selected completion, and true reports that this Enter press was
            // handled by the commit.
            session.Commit();
            return true;
        }
    }
}
