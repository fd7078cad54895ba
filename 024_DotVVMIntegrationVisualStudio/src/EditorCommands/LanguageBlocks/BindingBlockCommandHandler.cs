/*
 * Drives the completion session inside dothtml binding blocks, using the base class's
 * StartSession, Filter, Complete and Cancel and its shared currentSession field. ProcessCommands
 * handles commands that commit, cancel or open a completion list. ProcessTyping opens or narrows
 * the list as identifier characters or backspaces arrive. UpdateInsertionText appends parentheses
 * to accepted completions flagged CompleteParentheses when the caret sits inside a binding.
 * GetSupportedCommands lists the VSStd2K commands the handler names.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using Microsoft.Html.Editor.Document;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.Web.Editor.Completion;

namespace DotVVM.Integration.VisualStudio.EditorCommands.LanguageBlocks
{
    public class BindingBlockCommandHandler : SimpleBlockCommandHandler
    {
        /// <summary>
        /// When one of these is typed, ProcessCommands calls Complete(false) and also offers the
        /// character to DoublesChar, whatever either call returns.
        /// </summary>
        private const string CommitChars = " :.()[]";
        /// <summary>
        /// Used in two roles: as the typed characters whose successful commit makes ProcessCommands
        /// return true, and as the text appended to completions flagged CompleteParentheses.
        /// </summary>
        private const string SuppressChars = "()";

        public BindingBlockCommandHandler(ITextView textView) : base(textView)
        {
        }

        protected override bool ProcessCommands(System.Guid groupId, int id, object inputArg, object outputArg)
        {
            bool ret = false;

            if (groupId == VSConstants.VSStd2K)
            {
                switch ((VSConstants.VSStd2KCmdID)id)
                {
                    case VSConstants.VSStd2KCmdID.TYPECHAR:
                        char ch = GetTypedChar(groupId, id, inputArg);
                        if (CommitChars.Contains(ch))
                            ret = DoublesChar(GetTypedChar(groupId, id, inputArg)) | (Complete(false) && SuppressChars.Contains(ch));
                        break;
                    case VSConstants.VSStd2KCmdID.CANCEL: ret = Cancel(); break;
                    // Tab passes true to Complete, while Return and the committing characters pass
                    // false.
                    case VSConstants.VSStd2KCmdID.TAB: ret = Complete(true); break;
                    case VSConstants.VSStd2KCmdID.RETURN: ret = Complete(false); break;
                    case VSConstants.VSStd2KCmdID.COMPLETEWORD:
                    case VSConstants.VSStd2KCmdID.SHOWMEMBERLIST:
                    // All three commands that explicitly ask for a list open a new session.
                    case VSConstants.VSStd2KCmdID.AUTOCOMPLETE: ret = StartSession(); break;
                }
            }

            return ret;
        }

        protected override bool ProcessTyping(System.Guid groupId, int id, char typedChar, object inputArg, object outputArg)
        {

            if (groupId == VSConstants.VSStd2K)
            {
                switch ((VSConstants.VSStd2KCmdID)id)
                {
                    case VSConstants.VSStd2KCmdID.TYPECHAR:
                        char ch = GetTypedChar(groupId, id, inputArg);
                        // Letters, underscore and dot start a session, and when StartSession
                        // reports none was started, the open list is narrowed instead. Digits and
                        // other characters do nothing here.
                        if ((char.IsLetter(ch) || ch == '_' || ch == '.') && !StartSession())
                            Filter();
                        break;
                    case VSConstants.VSStd2KCmdID.BACKSPACE:
                        // With no open session a backspace tries to reopen the list; otherwise the
                        // list is re-filtered against the shorter text.
                        if (currentSession == null)
                            StartSession();
                        else
                            Filter();
                        break;
                }
            }
            // Returns true for every command, including groups and ids this method does not
            // handle.
            return true;
        }

        protected override void UpdateInsertionText(Completion completion)
        {
            var dothtmlCompletion = completion.As<SimpleDothtmlCompletion>();

            // Only SimpleDothtmlCompletion items flagged CompleteParentheses are changed; any
            // other completion keeps its text.
            if (dothtmlCompletion == null || dothtmlCompletion.CompleteParentheses == false)
                return;

            var document = TextView.TextBuffer.GetDothtmlBuffer();
            int position = TextView.GetCursorPosition();

            // Uses the cached syntax tree of the current file and leaves the text unchanged when
            // the caret is not inside a binding.
            if (ProcessedFileCache.GetSyntaxTree(document.GetFileName()).GetCurrentBinding(position) == null)
                return;

            // Example: insertion text "Save" becomes "Save()" and the caret offset rises by one.
            dothtmlCompletion.InsertionText += SuppressChars;
            dothtmlCompletion.CaretOffsetUponInsertion += 1;
        }

        protected override IDictionary<System.Guid, ISet<int>> GetSupportedCommands()
        {
            // Unlike the directive handler's set, this one also includes SHOWMEMBERLIST.
            return new Dictionary<System.Guid, ISet<int>>
            {
                { VSConstants.VSStd2K, new SortedSet<int>
                {
                    (int)VSConstants.VSStd2KCmdID.AUTOCOMPLETE,
                    (int)VSConstants.VSStd2KCmdID.COMPLETEWORD,
                    (int)VSConstants.VSStd2KCmdID.RETURN,
                    (int)VSConstants.VSStd2KCmdID.TAB,
                    (int)VSConstants.VSStd2KCmdID.CANCEL,
                    (int)VSConstants.VSStd2KCmdID.TYPECHAR,
                    (int)VSConstants.VSStd2KCmdID.BACKSPACE,
                    (int)VSConstants.VSStd2KCmdID.SHOWMEMBERLIST
                }
            }
            };
        }

        /// <summary>
        /// Returns true only when an HTML editor document exists for the view and its tree reports
        /// the caret at an artifact end with the out value 0; without a document it returns false.
        /// </summary>
        private bool CheckLenghtTreshold()
        {
            var document = HtmlEditorDocument.TryFromTextView(TextView);
            if (document != null)
            {
                int i = TextView.Caret.Position.BufferPosition;
                int num1 = -1;

                return document.HtmlEditorTree.IsAtArtifactEnd(i, out num1) && num1 == 0;
            }

            return false;
        }
    }
}
