/*
 * Manages the editor's completion session for a text view. It starts a session on identifier-start
 * characters or '.', filters and cancels it, commits the selected entry when an auto-complete
 * character is typed, and restarts it. Every operation begins by finding the view's first
 * non-dismissed session through the imported ICompletionBroker, and StartSession creates a new
 * session only when no live one exists. AutoCompleteCharacterTyped checks whether the typed
 * character repeats the end of the selected entry before it commits, because the session can no
 * longer be reached afterwards. Subclasses can rewrite the entry in UpdateInsertionText just
 * before the commit.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.WebTools.Languages.Shared.Editor.Completion;
using Microsoft.WebTools.Languages.Shared.Editor.Hints;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlEditorIntegration.LanguageBlocks.Commands
{
    public class CompletedItemData
    {
        public bool RetriggerCompletionSession { get; set; }
        public bool SupressWriting { get; set; }
    }

    /// <summary>
    /// Exported through MEF under its own type, so importers receive an instance built by the
    /// importing constructor with the broker injected.
    /// </summary>
    [Export]
    public class DotvvmCompletionController
    {
        [ImportingConstructor]
        public DotvvmCompletionController(ICompletionBroker completionBroker)
        {
            CompletionBroker = completionBroker;
        }

        public string DisplayName => "Dothtml language block typing";
        protected ICompletionBroker CompletionBroker { get; }
        /// <summary>
        /// The space is included, so typing a space also commits the selected entry.
        /// </summary>
        protected string AutoCompleteCharacters { get; set; } = ":.()[] ";
        protected string RetriggerCharacter { get; set; } = ":. ";

        internal ICompletionSession GetCurrentSession(ITextView textView)
        {
            // Sessions that have been dismissed are skipped, so each caller here sees either a
            // live session or null.
            return CompletionBroker.GetSessions(textView).FirstOrDefault(s => !s.IsDismissed);
        }

        internal bool ShouldRetrigger(ITextView textView)
        {
            // need to trigger completion when the completion is empty, so a hint can appear 
            return GetSelectedCompletion(GetCurrentSession(textView))?.RetriggerIntellisense ?? false;
        }

        public void Filter(ITextView textView)
        {
            // A null session and a session without a selected completion set are treated the same
            // and do nothing.
            var completionSet = GetCurrentSession(textView)?.SelectedCompletionSet;
            if (completionSet == null) return;
            // The best match is chosen before filtering, so the selection is made from the full
            // list and filtering then narrows what is shown.
            completionSet.SelectBestMatch();
            completionSet.Filter();
        }

        public bool Cancel(ITextView textView)
        {
            var session = GetCurrentSession(textView);
            // Returns false when there is no live session, which tells the caller that nothing was
            // cancelled.
            if (session == null) return false;
            session.Dismiss();
            return true;
        }

        /// <summary>
        /// Reports whether the typed character is already the last non-whitespace character of the
        /// selected entry's insertion text. For example, with insertion text "Text: " and ':'
        /// typed, the trailing space is skipped, i stops at index 4 on ':' and the method returns
        /// true.
        /// </summary>
        public bool DoublesCompletedCharacter(ITextView textView, char character)
        {
            var session = GetCurrentSession(textView)?.SelectedCompletionSet;
            if (session == null) return false;

            var insertText = session.SelectionStatus?.Completion?.InsertionText;
            if (insertText == null) return false;
            // multiple whitespaces

            if (char.IsWhiteSpace(character) && insertText.Any() && char.IsWhiteSpace(insertText.Last()))
            {
                return true;
            }

            var i = insertText.Length - 1;
            while (i >= 0 && char.IsWhiteSpace(insertText[i]))
                --i;
            return i > 0 && insertText[i] == character;
        }

        public bool Complete(ITextView textView, char typedCharacter, bool force = false)
        {
            var session = GetCurrentSession(textView);
            // Without force, the entry is committed only if the set reports an explicit selection.
            // Otherwise any open session is dismissed and false is returned.
            if ((session == null || session.SelectedCompletionSet?.SelectionStatus?.IsSelected != true) && !force)
            {
                // no session or nothing is selected
                session?.Dismiss();
            }
            else
            {
                // With force and no session, this gets null and the method returns false without
                // committing.
                var currentCompletion = GetSelectedCompletion(session);
                if (currentCompletion != null)
                {
                    // The hook runs before Commit, so changes it makes to the entry's insertion
                    // text are what gets inserted.
                    UpdateInsertionText(currentCompletion);
                    session.Commit();
                    return true;
                }
            }
            return false;
        }

        private static CompletionEntry GetSelectedCompletion(ICompletionSession currentSession)
        {
            // Only entries of type CompletionEntry are returned. Any other completion type gives
            // null, which Complete and ShouldRetrigger treat as having no selection.
            return (currentSession?.SelectedCompletionSet?.SelectionStatus?.Completion) as CompletionEntry;
        }

        public bool StartSession(ITextView textView)
        {
            var session = GetCurrentSession(textView);
            // An already live session is left alone, and false tells the caller that nothing was
            // started.
            if (session != null && !session.IsDismissed) return false;

            var caret = textView.Caret.Position.BufferPosition;
            var snapshot = caret.Snapshot;

            // the completion session is created manually as automatic triggers are unreliable and wont trigger again after at least 2 sessions fail to trigger
            if (!CompletionBroker.IsCompletionActive(textView))
            {
                // A Positive tracking point moves forward when text is inserted exactly at the
                // caret, so the session's anchor follows what the user types. The final true asks
                // the broker to track the caret.
                session = CompletionBroker.CreateCompletionSession(textView, snapshot.CreateTrackingPoint(caret, PointTrackingMode.Positive), true);
            }
            else
            {
                // When the broker reports completion as active, its first session is reused rather
                // than creating a second one.
                session = CompletionBroker.GetSessions(textView)[0];
            }
            // A reused session may already be started. Starting it again is avoided.
            if (!session.IsStarted) session.Start();

            return true;
        }

        public void AutoStartCharacterTyped(TypeCharCommandArgs arg)
        {
            // Letters, '_' and '.' open completion. StartSession ignores the call if a session is
            // already live, so typing further characters does not restart it.
            if (IsIdentifierStartCharacter(arg.TypedChar) || arg.TypedChar == '.')
            {
                StartSession(arg.TextView);
            }
        }

        public bool AutoCompleteCharacterTyped(TypeCharCommandArgs arg)
        {
            // Characters outside AutoCompleteCharacters leave the session alone and report no
            // doubling.
            if (!AutoCompleteCharacters.Contains(arg.TypedChar))
            {
                return false;
            }

            // This must be computed before Complete, because committing or dismissing ends the
            // session and GetCurrentSession would then return null.
            var doubleChar = DoublesCompletedCharacter(arg.TextView, arg.TypedChar);
            Complete(arg.TextView, arg.TypedChar);
            return doubleChar;
        }

        public void Retrigger(ITextView textView)
        {
            // The live session is dismissed first. Otherwise StartSession would find it and return
            // without starting anything.
            GetCurrentSession(textView)?.Dismiss();
            StartSession(textView);
        }

        /// <summary>
        /// The base implementation leaves the entry unchanged.
        /// </summary>
        protected virtual void UpdateInsertionText(Completion completion)
        {
        }

        public bool IsIdentifierStartCharacter(char character)
        {
            return char.IsLetter(character) || character == '_';
        }
    }
}
