/*
 * Routes editor commands in editable dothtml views to the completion session manager, placed ahead
 * of the HTML completion handler so it sees keystrokes first. Tab, Return and typed characters are
 * chained: the manager autocompletes against the buffer before the key is written, the rest of the
 * chain runs only when the result does not suppress writing, and a retrigger follows afterwards so
 * it sees the updated text. Escape, invoking the list, committing a unique item and Backspace are
 * not chained. They return a bool that tells the command system whether the command was consumed.
 * Every command state is reported as Available.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlEditorIntegration.LanguageBlocks.Commands
{
    /// <summary>
    /// Exported through MEF as a command handler for the dothtml content type. The Order attribute
    /// puts it before the HTML completion handler in the chain.
    /// </summary>
    [Export(typeof(ICommandHandler))]
    [Name("DothtmlCompletionCommandHandler")]
    [ContentType("dothtml")]
    [Microsoft.VisualStudio.Text.Editor.TextViewRole(Microsoft.VisualStudio.Text.Editor.PredefinedTextViewRoles.Editable)]
    [Order(Before = "HtmlCompletionCommandHandler")]
    public class DothtmlCompletionCommandHandler :
        IChainedCommandHandler<TypeCharCommandArgs>, IChainedCommandHandler<TabKeyCommandArgs>,
        IChainedCommandHandler<ReturnKeyCommandArgs>, ICommandHandler<InvokeCompletionListCommandArgs>,
        ICommandHandler<CommitUniqueCompletionListItemCommandArgs>, ICommandHandler<EscapeKeyCommandArgs>,
        ICommandHandler<BackspaceKeyCommandArgs>
    {
        public string DisplayName => "Dothtml completion command handler";
        public DothtmlCompletionSessionManager DothtmlCompletionSessionManager { get; }

        [ImportingConstructor]
        public DothtmlCompletionCommandHandler(DothtmlCompletionSessionManager dotvvmCompletionController)
        {
            DothtmlCompletionSessionManager = dotvvmCompletionController;
        }

        /// <summary>
        /// Returns the manager's result, so Escape is consumed only when Cancel reports true; on
        /// false it falls through to later handlers.
        /// </summary>
        public bool ExecuteCommand(EscapeKeyCommandArgs args, CommandExecutionContext executionContext) =>
            DothtmlCompletionSessionManager.Cancel(args.TextView);

        public bool ExecuteCommand(InvokeCompletionListCommandArgs args, CommandExecutionContext executionContext) =>
            DothtmlCompletionSessionManager.ShowCompletionList(args.TextView,
                executionContext.OperationContext.UserCancellationToken);

        public bool ExecuteCommand(CommitUniqueCompletionListItemCommandArgs args,
            CommandExecutionContext executionContext) =>
            DothtmlCompletionSessionManager.CompleteWord(args.TextView,
                executionContext.OperationContext.UserCancellationToken);

        /// <summary>
        /// Autocompletion runs before nextCommandHandler, so the manager sees the buffer as it was
        /// before the Tab is written. When SupressWriting is set, the Tab never reaches the rest of
        /// the chain.
        /// </summary>
        public void ExecuteCommand(TabKeyCommandArgs args,
            Action nextCommandHandler,
            CommandExecutionContext executionContext)
        {
            CancellationToken cancellationToken = executionContext.OperationContext.UserCancellationToken;
            var autocompleteResult =
                DothtmlCompletionSessionManager.AutocompleteOnWhitespace(args.TextView, cancellationToken);
            if (!autocompleteResult.SupressWriting) nextCommandHandler();
            // Retrigger runs after the key has (or has not) been written, so a new completion
            // session starts from the text as it now stands.
            if (autocompleteResult.RetriggerCompletionSession)
                DothtmlCompletionSessionManager.Retrigger(args.TextView, cancellationToken);
        }

        /// <summary>
        /// Does the same as the Tab handler, including the order of the steps, but for Return.
        /// </summary>
        public void ExecuteCommand(ReturnKeyCommandArgs args,
            Action nextCommandHandler,
            CommandExecutionContext executionContext)
        {
            CancellationToken cancellationToken = executionContext.OperationContext.UserCancellationToken;
            var autocompleteResult =
                DothtmlCompletionSessionManager.AutocompleteOnWhitespace(args.TextView, cancellationToken);
            if (!autocompleteResult.SupressWriting) nextCommandHandler();
            if (autocompleteResult.RetriggerCompletionSession)
                DothtmlCompletionSessionManager.Retrigger(args.TextView, cancellationToken);
        }

        public bool
            ExecuteCommand(BackspaceKeyCommandArgs args, CommandExecutionContext executionContext)
        {
            DothtmlCompletionSessionManager.Backspace(args.TextView,
                executionContext.OperationContext.UserCancellationToken);
            // Returning false leaves Backspace unhandled, so the normal deletion still runs after
            // the manager has reacted to it.
            return false;
        }

        public void ExecuteCommand(TypeCharCommandArgs args, Action nextCommandHandler,
            CommandExecutionContext executionContext)
        {
            CancellationToken cancellationToken = executionContext.OperationContext.UserCancellationToken;
            var autocompleteResult =
                DothtmlCompletionSessionManager.AutocompleteOnCharacter(args, cancellationToken);
            if (!autocompleteResult.SupressWriting) nextCommandHandler();
            if (autocompleteResult.RetriggerCompletionSession)
                DothtmlCompletionSessionManager.Retrigger(args.TextView, cancellationToken);
            // Runs last, after the character has been written (unless suppressed) and after any
            // retrigger. It decides whether the typed character should open a completion session.
            DothtmlCompletionSessionManager.AutoStartCharacterTyped(args, cancellationToken);
        }

        #region State handling

        /// <summary>
        /// All states are Available regardless of the arguments. The chained overloads never
        /// consult nextCommandHandler.
        /// </summary>
        public CommandState GetCommandState(EscapeKeyCommandArgs args)
        {
            return CommandState.Available;
        }

        public CommandState GetCommandState(TabKeyCommandArgs args, Func<CommandState> nextCommandHandler)
        {
            return CommandState.Available;
        }

        public CommandState GetCommandState(ReturnKeyCommandArgs args, Func<CommandState> nextCommandHandler)
        {
            return CommandState.Available;
        }

        public CommandState GetCommandState(BackspaceKeyCommandArgs args)
        {
            return CommandState.Available;
        }

        public CommandState GetCommandState(TypeCharCommandArgs args, Func<CommandState> nextCommandHandler)
        {
            return CommandState.Available;
        }

        public CommandState GetCommandState(InvokeCompletionListCommandArgs args)
        {
            return CommandState.Available;
        }

        public CommandState GetCommandState(CommitUniqueCompletionListItemCommandArgs args)
        {
            return CommandState.Available;
        }

        #endregion
    }
}
