/*
 * Base for editor command handlers that drive an IntelliSense completion session inside the HTML
 * editor's command chain. The constructor fills the MEF imports and finds the view's
 * HtmlMainController and the base command target. Status enables commands from
 * GetSupportedCommands and defers the rest. Invoke refreshes currentSession, lets the subclass's
 * ProcessCommands try the command, and if it declines, runs the HTML target and then ProcessTyping
 * with the character from GetTypedChar. The protected helpers start, filter, complete and cancel
 * the shared currentSession.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Dotvvm;
using Microsoft.Html.Editor.Commands;
using Microsoft.Html.Editor.Completion;
using Microsoft.Html.Editor.Document;
using Microsoft.Html.Editor.Tree;
using Microsoft.Html.Editor.Tree.Markup;
using Microsoft.Html.Language.Classification;
using Microsoft.Html.Language.Tree;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.Web.Core.Text;
using Microsoft.Web.Editor;
using Microsoft.Web.Editor.Completion;
using Microsoft.Web.Editor.Controller.Command;
using Microsoft.Web.Editor.Host;
using Microsoft.Web.Editor.Services;

namespace DotVVM.Integration.VisualStudio.EditorCommands.LanguageBlocks
{
    public abstract class SimpleBlockCommandHandler : ViewCommand
    {
        /// <summary>
        /// Shared by all helpers; Invoke resets it to the first non-dismissed session, and the
        /// Dismissed handler added in StartSession sets it back to null.
        /// </summary>
        protected ICompletionSession currentSession = null;

        [Import]
        public ICompletionBroker CompletionBroker { get; set; }

        [Import]
        public IProcessedFilesCache ProcessedFileCache { get; set; }

        public HtmlMainController HtmlMainController { get; set; }

        public ICommandTarget NextCommand { get; set; }

        public SimpleBlockCommandHandler(ITextView textView) : base(textView, _commandIds, false)
        {
            // The [Import] properties are filled only by this explicit composition call; without
            // it CompletionBroker would be null when Invoke runs.
            AttributedModelServices.SatisfyImportsOnce(WebEditor.CompositionService, this);
            HtmlMainController = ServiceManager.GetService<HtmlMainController>(textView);
            NextCommand = HtmlMainController.GetBaseCommandTarget(textView);
        }

        #region Command

        public override CommandStatus Status(Guid group, int id)
        {
            // commands supported here have the highest priority
            var availableCommands = GetSupportedCommands();
            if (availableCommands.ContainsKey(group) && availableCommands[group].Contains(id))
            {
                return CommandStatus.SupportedAndEnabled;
            }
            // if the command is unsupported, let Html BCT know that
            else if (NextCommand != null)
            {
                return NextCommand.Status(group, id);
            }
            // the default state of a command-disabled
            return CommandStatus.NotSupported;
        }

        public override CommandResult Invoke(Guid group, int id, object inputArg, ref object outputArg)
        {
            // Re-reading the broker on every command keeps currentSession in step with sessions
            // opened or closed elsewhere.
            var activeSessions = CompletionBroker.GetSessions(TextView);
            currentSession = activeSessions.FirstOrDefault(s => !s.IsDismissed);
            
            var result = CommandResult.Executed;

            var handled = ProcessCommands(group, id, inputArg, outputArg);
            if (!handled)
            {
                // When the subclass declines, the HTML editor's target runs first, so
                // ProcessTyping sees the text after default handling.
                result =  HtmlMainController.GetBaseCommandTarget(TextView).Invoke(group, id, inputArg, ref outputArg);
            }
            // ProcessTyping's return value does not affect the result, and a command handled by
            // ProcessCommands always reports Executed.
            if (!handled)
                this.ProcessTyping(group, id, GetTypedChar(group, id, inputArg), inputArg, outputArg);

            return result;
            
        }

        protected abstract bool ProcessTyping(Guid groupId, int id, char typedChar, object inputArg, object outputArg);
        protected abstract bool ProcessCommands(Guid groupId, int id, object inputArg, object outputArg);

        #endregion

        #region Start Session

        protected virtual void UpdateInsertionText(Completion completion)
        {
            // called by implementors if necessary
        }

        /// <summary>
        /// With this default no command is claimed, so Status defers everything to NextCommand
        /// unless a subclass overrides it.
        /// </summary>
        protected virtual IDictionary<Guid, ISet<int>> GetSupportedCommands()
        {
            return new Dictionary<Guid, ISet<int>>();
        }
        
        protected virtual void Filter()
        {
            if (currentSession == null || currentSession.SelectedCompletionSet == null)
                return;
            // SelectBestMatch picks the entry closest to the typed text before Filter narrows the
            // visible list.
            currentSession.SelectedCompletionSet.SelectBestMatch();
            currentSession.SelectedCompletionSet.Filter();
        }

        protected virtual bool Cancel()
        {
            if (currentSession == null)
                return false;
            currentSession.Dismiss();
            return true;
        }

        /// <summary>
        /// Tells whether typing c repeats the last non-whitespace character of the selected
        /// insertion text, or c is whitespace and the text ends in whitespace. Example: text
        /// "{value: " with c ':' skips the trailing space, stops at index 6 on ':' and returns
        /// true. Because of i &gt; 0, a match at index 0 never counts, so "{" with c '{' returns
        /// false.
        /// </summary>
        protected virtual bool DoublesChar(char c)
        {
            if (currentSession == null || currentSession.SelectedCompletionSet == null)
                return false;

            var s = currentSession.SelectedCompletionSet.SelectionStatus.Completion.InsertionText;
            var whitespaceSpecial = char.IsWhiteSpace(c) && s.Any() && char.IsWhiteSpace(s.Last());
            if (whitespaceSpecial)
                return true;

            var i = s.Length - 1;
            for (; i >= 0 && char.IsWhiteSpace(s[i]); i--)
            {
            }
            
            return i > 0 && s[i] == c;
        }

        /// <summary>
        /// Commits the selected completion; with nothing selected and force false, it dismisses the
        /// session and returns false.
        /// </summary>
        protected virtual bool Complete(bool force)
        {
            if (currentSession == null || currentSession.SelectedCompletionSet == null)
                return false;

            if (currentSession.SelectedCompletionSet == null
                || !currentSession.SelectedCompletionSet.SelectionStatus.IsSelected && !force)
            {
                currentSession.Dismiss();
                return false;
            }

            var completion = currentSession.SelectedCompletionSet.SelectionStatus.Completion;
            // Hook for subclasses to adjust the text before it is committed.
            UpdateInsertionText(completion);
            currentSession.Commit(); // this might start a sub-completion session
            // Only a CompletionEntry can ask for the session to be retriggered.
            if (completion is CompletionEntry && ((CompletionEntry)completion).RetriggerIntellisense)
                StartSession();
            return true;
        }

        /// <summary>
        /// Returns false without changes while a live session exists. Otherwise it creates a
        /// session at the caret, or adopts the broker's first session if completion is already
        /// active, then hooks dismissal and starts it if needed.
        /// </summary>
        protected internal virtual bool StartSession()
        {
            if (currentSession != null && ! currentSession.IsDismissed)
                return false;

            var snapPos = TextView.Caret.Position.BufferPosition;
            var snap = snapPos.Snapshot;

            // Create and start an Editor IntelliSense session
            if (!CompletionBroker.IsCompletionActive(TextView))
            {
                // Positive tracking lets the trigger point move forward with text inserted exactly
                // at the caret.
                currentSession = CompletionBroker.CreateCompletionSession(TextView, snap.CreateTrackingPoint(snapPos, PointTrackingMode.Positive), true);
            }
            else
            {
                currentSession = CompletionBroker.GetSessions(TextView)[0];
            }

            // Clearing the field on dismissal lets the next StartSession create a fresh session.
            currentSession.Dismissed += (sender, args) => currentSession = null;
            if (!currentSession.IsStarted) currentSession.Start();
            return true;
        }
        
        #endregion

        #region Utilities

        /// <summary>
        /// Maps a command to the character it stands for: delete and backspace to '\b', Return to
        /// '\n', Tab to '\t', cancel and snippet commands to the escape character, TYPECHAR to the
        /// typed character, anything else to '\0'.
        /// </summary>
        protected static char GetTypedChar(Guid group, int commandId, object variantIn)
        {
            char c = '\0';
            if (group == VSConstants.GUID_VSStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)commandId)
                {
                    case VSConstants.VSStd97CmdID.Delete:
                        c = '\b';
                        break;
                    case VSConstants.VSStd97CmdID.InsertSnippet:
                    case VSConstants.VSStd97CmdID.SurroundWith:
                        c = '\x001b';
                        break;
                }
            }
            else if (group == VSConstants.VSStd2K)
            {
                switch ((VSConstants.VSStd2KCmdID)commandId)
                {
                    case VSConstants.VSStd2KCmdID.TYPECHAR:
                        // TYPECHAR may pass its character boxed as a char or as a ushort code, and
                        // each box is unboxed with its own type.
                        c = (variantIn is char)
                            ? (char)variantIn
                            : (char)(ushort)variantIn;
                        break;
                    case VSConstants.VSStd2KCmdID.BACKSPACE:
                        c = '\b';
                        break;
                    case VSConstants.VSStd2KCmdID.RETURN:
                        c = '\n';
                        break;
                    case VSConstants.VSStd2KCmdID.TAB:
                        c = '\t';
                        break;
                    case VSConstants.VSStd2KCmdID.DELETE:
                        c = '\b';
                        break;
                    case VSConstants.VSStd2KCmdID.SURROUNDWITH:
                    case VSConstants.VSStd2KCmdID.CANCEL:
                        c = '\x001b';
                        break;
                }
            }
            return c;
        }

        #endregion

        /// <summary>
        /// Passed to the ViewCommand base: member list, complete word, parameter info, quick info
        /// and Return.
        /// </summary>
        static CommandId[] _commandIds = new CommandId[] {
            new CommandId(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.SHOWMEMBERLIST),
            new CommandId(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.COMPLETEWORD),
            new CommandId(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.PARAMINFO),
            new CommandId(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.QUICKINFO),
            new CommandId(VSConstants.VSStd2K, (int)VSConstants.VSStd2KCmdID.RETURN)
        };
    }
}
