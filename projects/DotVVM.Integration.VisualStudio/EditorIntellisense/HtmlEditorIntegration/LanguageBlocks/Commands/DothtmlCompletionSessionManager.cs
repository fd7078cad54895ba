/*
 * Drives the editor's async completion sessions for dothtml language blocks, called from typing
 * and command handlers. Every entry point goes through the injected completion broker:
 * EnsureCompletion reuses the view's current session or triggers a new one, and then opens or
 * updates it at the caret. Complete commits the selected item and returns it. The autocomplete
 * methods wrap that result in a CompletedItemData, which reports whether completion should be
 * reopened and whether the typed character should be held back. Only one session per text view is
 * involved, and it is always looked up fresh from the broker.
 */
using System;
using System.Linq;
using System.Threading;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlEditorIntegration.LanguageBlocks.Commands
{
    /// <summary>
    /// Result of an autocomplete attempt, telling the command handler whether to reopen completion
    /// afterwards and whether to hold back the character the user typed.
    /// </summary>
    public class CompletedItemData
    {
        public CompletedItemData(bool retriggerCompletionSession, bool supressWriting)
        {
            RetriggerCompletionSession = retriggerCompletionSession;
            SupressWriting = supressWriting;
        }

        public bool RetriggerCompletionSession { get; }

        public bool SupressWriting { get; }
    }

    [System.ComponentModel.Composition.Export]
    public class DothtmlCompletionSessionManager
    {
        private readonly IAsyncCompletionBroker completionBroker;

        public string DisplayName => "Dothtml language block typing";

        /// <summary>
        /// Characters that commit the selected item when typed while a session is open;
        /// AutocompleteOnCharacter ignores any other character.
        /// </summary>
        protected string AutoCompleteCharacters { get; set; } = ":.()[]=<>, ";

        protected string RetriggerCharacter { get; set; } = ":. ";

        [System.ComponentModel.Composition.ImportingConstructor]
        public DothtmlCompletionSessionManager(IAsyncCompletionBroker completionBroker)
        {
            this.completionBroker = completionBroker;
        }

        /// <summary>
        /// Opens or reuses a session with InvokeAndCommitIfUnique and commits it only when a single
        /// item matches; returns false when no session could be obtained.
        /// </summary>
        internal bool CompleteWord(ITextView textView, CancellationToken cancellationToken)
        {
            return EnsureCompletion(textView, CompletionTriggerReason.InvokeAndCommitIfUnique, cancellationToken)?.CommitIfUnique(cancellationToken) ?? false;
        }

        /// <summary>
        /// True when a session exists or was created at the caret.
        /// </summary>
        internal bool ShowCompletionList(ITextView textView, CancellationToken cancellationToken)
        {
            return EnsureCompletion(textView, CompletionTriggerReason.Invoke, cancellationToken) != null;
        }

        internal IAsyncCompletionSession? GetCurrentSession(ITextView textView)
        {
            return completionBroker.GetSession(textView);
        }

        public bool Cancel(ITextView textView)
        {
            // Dismisses the view's session; returns false when none is open, so the caller can let
            // the key pass on.
            var session = GetCurrentSession(textView);
            if (session == null) {
                return false;
            }

            session.Dismiss();
            return true;
        }

        /// <summary>
        /// Tells whether the committed insert text already ends with the typed character, so
        /// writing it again would double it. A typed whitespace matches any trailing whitespace;
        /// otherwise trailing whitespace is skipped and the last remaining character is compared.
        /// Example: insert text "Text=" and typed '=' gives end 4, '=' matches, true. The match
        /// must sit past index 0, so a one-character insert text yields false.
        /// </summary>
        public bool DoublesCompletedCharacter(ITextView textView, CompletionItem? completionItem, char typedCharacter)
        {
            if (completionItem == null) return false;
            var autocompleteWith = completionItem.InsertText;
            if (char.IsWhiteSpace(typedCharacter) && autocompleteWith.Any() && char.IsWhiteSpace(autocompleteWith.Last()))
                return true;
            var end = autocompleteWith.Length - 1;
            while (end >= 0 && char.IsWhiteSpace(autocompleteWith[end])) end--;
            return end > 0 && autocompleteWith[end] == typedCharacter;
        }
        
        /// <summary>
        /// Returns the selected item even when the commit is cancelled; with force false a
        /// cancelled commit also dismisses the session.
        /// </summary>
        public CompletionItem? Complete(ITextView textView, bool force, CancellationToken cancellationToken, char typedChar = '\0')
        {
            var session = GetCurrentSession(textView);
            if (session == null)
            {
                return null;
            }
            // Read before Commit, because committing can close the session and its computed items.
            var selectedCompletion = session.GetComputedItems(cancellationToken)?.SelectedItem;
            if (session.Commit(typedChar, cancellationToken) == CommitBehavior.CancelCommit && !force)
                session.Dismiss();
            return selectedCompletion;
        }

        /// <summary>
        /// Dismisses first, so EnsureCompletion opens a new session with the Backspace reason
        /// instead of updating the old one.
        /// </summary>
        internal void Backspace(ITextView textView, CancellationToken cancellationToken)
        {
            Cancel(textView);
            EnsureCompletion(textView, CompletionTriggerReason.Backspace, cancellationToken);
        }

        /// <summary>
        /// Only letters, '_' and '.' start completion; other characters leave the view's session as
        /// it is.
        /// </summary>
        public void AutoStartCharacterTyped(TypeCharCommandArgs arg, CancellationToken cencellationToken)
        {
            if (IsIdentifierStartCharacter(arg.TypedChar) || arg.TypedChar == '.')
            {
                EnsureCompletion(arg.TextView, CompletionTriggerReason.Insertion, cencellationToken);
            }
        }

        /// <summary>
        /// Commits with no typed character; the typed character is held back whenever an item was
        /// selected, and a retrigger is asked for when that item carries the retrigger property.
        /// </summary>
        public CompletedItemData AutocompleteOnWhitespace(ITextView textView, CancellationToken cencellationToken)
        {
            var selectedCompletion = Complete(textView, false, cencellationToken, '\0');
            
            return new CompletedItemData(selectedCompletion?.GetProperty<bool>(CompletionProperties.RetriggerIntellisenseProperty) ?? false, selectedCompletion is not null);
        }

        public CompletedItemData AutocompleteOnCharacter(TypeCharCommandArgs arg, CancellationToken cencellationToken)
        {
            // Only commit characters reach Complete; for any other character the result asks for
            // nothing.
            if (!AutoCompleteCharacters.Contains(arg.TypedChar))
                return new CompletedItemData(false, false);
            
            var selectedCompletion = Complete(arg.TextView, false, cencellationToken, arg.TypedChar);
            
            // The typed character is held back only when the committed text already ends with it.
            var doubles = DoublesCompletedCharacter(arg.TextView, selectedCompletion, arg.TypedChar);
            return new CompletedItemData(selectedCompletion?.GetProperty<bool>(CompletionProperties.RetriggerIntellisenseProperty) ?? false, doubles);
        }

        /// <summary>
        /// Dismissing before EnsureCompletion forces a fresh session to be triggered rather than
        /// the existing one being reused.
        /// </summary>
        public void Retrigger(ITextView textView, CancellationToken cencellationToken)
        {
            GetCurrentSession(textView)?.Dismiss();
            EnsureCompletion(textView, CompletionTriggerReason.Invoke, cencellationToken);
        }

        protected virtual void UpdateInsertionText(CompletionItem completion)
        {
        }
        
        public bool IsIdentifierStartCharacter(char character)
        {
            return char.IsLetter(character) || character == '_';
        }
        
        /// <summary>
        /// Returns null when cancellation is already requested or the broker triggers no session;
        /// an existing session is updated with the new trigger and caret location rather than being
        /// replaced.
        /// </summary>
        private IAsyncCompletionSession? EnsureCompletion(ITextView textView, CompletionTriggerReason reason, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            var trigger = new CompletionTrigger(reason, textView.TextSnapshot);
            var triggerLocation = textView.Caret.Position.BufferPosition;
            var session = completionBroker.GetSession(textView) ?? completionBroker.TriggerCompletion(textView, trigger, triggerLocation, cancellationToken);

            session?.OpenOrUpdate(trigger, triggerLocation, cancellationToken);
            return session;
        }
    }
}
