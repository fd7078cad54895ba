/*
 * Handles Enter in dothtml views by committing a pending IntelliSense selection when the caret
 * sits at the start of a binding or directive artifact. Execute fetches the HTML editor document
 * and asks its tree whether the caret offset starts an artifact. Only BindingArtifact and
 * DirectiveArtifact go on to TryComplete. TryComplete commits the view's first completion session
 * if it has a selected item. In every other case Execute returns false, reporting the command as
 * not handled.
 */
using System;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completion;
using DotVVM.Integration.VisualStudio.ContentTypes;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completion.DefaultPack.Providers;
using Microsoft.Html.Editor.Document;
using Microsoft.Html.Editor.Tree.Extensions;
using Microsoft.Html.Language.Classification;
using Microsoft.Html.Language.Tree;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.Web.Editor.Controller.Command;
using System.ComponentModel.Composition;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorCommands.LanguageBlocks
{
    public class DothtmlArtifactStartCommand : BaseCommandTarget
    {
        private readonly DothtmlArtifactStartCommandProvider provider;

        public DothtmlArtifactStartCommand(IVsTextView textViewAdapter, ITextView textView, DothtmlArtifactStartCommandProvider provider)
            : base(textViewAdapter, textView, provider)
        {
            this.provider = provider;
        }

        public override Guid CommandGroupId => VSConstants.VSStd2K;

        /// <summary>
        /// A new array is built on each access, holding only RETURN.
        /// </summary>
        public override uint[] CommandIds => new uint[] { (uint)VSConstants.VSStd2KCmdID.RETURN };

        protected override bool Execute(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            if (nCmdId == (uint)VSConstants.VSStd2KCmdID.RETURN)
            {
                var textDoc = HtmlEditorDocument.TryFromTextView(TextView);
                // Views without an HTML editor document are left to other handlers.
                if (textDoc != null)
                {
                    int currentPos = TextView.Caret.Position.BufferPosition.Position;
                    if (textDoc.HtmlEditorTree.IsAtStartOfArtifact(currentPos, out int unupdatedIndex, out var artifact))
                    {
                        // Other artifact kinds fall through to the final false.
                        if (artifact is BindingArtifact || artifact is DirectiveArtifact )
                            return TryComplete();
                    }
                }
            }
            return false;
        }


        protected virtual bool TryComplete()
        {
            // Only the first session from the broker is considered; a missing session or one with
            // nothing selected leaves Enter unhandled.
            var completionSession = provider.CompletionBroker.GetSessions(TextView).FirstOrDefault();
            if (completionSession == null || !completionSession.SelectedCompletionSet.SelectionStatus.IsSelected)
                return false;
            var completion = completionSession.SelectedCompletionSet.SelectionStatus.Completion;
            // Committing inserts the selected entry; returning true tells Execute the Enter was
            // consumed.
            completionSession.Commit();
            return true;
        }
    }
}
