/*
 * Routes editor keystroke and completion commands in Dothtml binding and directive buffers to one
 * shared completion controller. Escape, explicit completion invocation and Backspace are plain
 * handlers that act directly. Tab, Return and typed characters are chained handlers: the
 * controller may consume the key, and if it does not, the key is passed on to the next handler in
 * the chain. For each chained key, the retrigger decision is read before the key is applied and
 * acted on after it. Every command reports itself as available, whatever the state of the session.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.RemoteRoslyn;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Diagnostics;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;
using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Diagnostics;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlEditorIntegration.LanguageBlocks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlEditorIntegration.LanguageBlocks.Commands.BindingSignatureHelper;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlEditorIntegration.LanguageBlocks.Commands
{
    /// <summary>
    /// The MEF export is ordered ahead of the handler named HtmlCompletionCommandHandler, so these
    /// keys reach this class before that one, and only in editable views of the two listed content
    /// types.
    /// </summary>
    [Export(typeof(ICommandHandler))]
    [Order(Before = "HtmlCompletionCommandHandler")]
    [Name("DothtmlCompletionCommandHandler")]
    [ContentType("DothtmlBinding")]
    [ContentType("DothtmlDirective")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    public class DothtmlCompletionCommandHandler : IChainedCommandHandler<TypeCharCommandArgs>, IChainedCommandHandler<TabKeyCommandArgs>,
        IChainedCommandHandler<ReturnKeyCommandArgs>, ICommandHandler<InvokeCompletionListCommandArgs>, ICommandHandler<EscapeKeyCommandArgs>,
        ICommandHandler<BackspaceKeyCommandArgs>
    {
        public string DisplayName =>
                "Dothtml completion command handler";
        public DotvvmCompletionController DotvvmCompletionController { get; }

        [ImportingConstructor]
        public DothtmlCompletionCommandHandler(DotvvmCompletionController dotvvmCompletionController)
        {
            DotvvmCompletionController = dotvvmCompletionController;
        }
        /// <summary>
        /// A true result marks Escape as handled, so handlers later in the chain do not receive it.
        /// </summary>
        public bool ExecuteCommand(EscapeKeyCommandArgs args, CommandExecutionContext executionContext)
        {
            return DotvvmCompletionController.Cancel(args.TextView);
        }

        public bool ExecuteCommand(InvokeCompletionListCommandArgs args, CommandExecutionContext executionContext)
        {
            return DotvvmCompletionController.StartSession(args.TextView);
        }

        /// <summary>
        /// The retrigger check runs before Complete, so it reflects the session as it was before
        /// Tab was applied. When Complete returns false, the tab is inserted by the rest of the
        /// chain.
        /// </summary>
        public void ExecuteCommand(TabKeyCommandArgs args, Action nextCommandHandler, CommandExecutionContext executionContext)
        {
            var retrigger = DotvvmCompletionController.ShouldRetrigger(args.TextView);

            if (!DotvvmCompletionController.Complete(args.TextView, '\t', updated: true))
                nextCommandHandler();

            if (retrigger)
                DotvvmCompletionController.Retrigger(args.TextView);
        }

        /// <summary>
        /// This matches the Tab path, except that it commits with '\n' and updated set to false. If
        /// nothing is committed, the newline reaches the next handler.
        /// </summary>
        public void ExecuteCommand(ReturnKeyCommandArgs args, Action nextCommandHandler, CommandExecutionContext executionContext)
        {
            var retrigger = DotvvmCompletionController.ShouldRetrigger(args.TextView);

            if (!DotvvmCompletionController.Complete(args.TextView, '\n', updated: false))
                nextCommandHandler();

            if (retrigger)
                DotvvmCompletionController.Retrigger(args.TextView);
        }

        /// <summary>
        /// With no active session, Backspace opens one; otherwise it refilters the existing
        /// session. Returning false leaves the deletion itself to the handlers that run after this
        /// one.
        /// </summary>
        public bool ExecuteCommand(BackspaceKeyCommandArgs args, CommandExecutionContext executionContext)
        {
            if (DotvvmCompletionController.GetCurrentSession(args.TextView) is null)
            {
                DotvvmCompletionController.StartSession(args.TextView);
            }
            else
            {
                DotvvmCompletionController.Filter(args.TextView);
            }
            return false;
        }

        /// <summary>
        /// AutoCompleteCharacterTyped may commit and swallow the character. When it does not, the
        /// next handler inserts it. AutoStartCharacterTyped runs last, after the character has been
        /// handled or inserted.
        /// </summary>
        public void ExecuteCommand(TypeCharCommandArgs args, Action nextCommandHandler, CommandExecutionContext executionContext)
        {
            var retrigger = DotvvmCompletionController.ShouldRetrigger(args.TextView);

            if (!DotvvmCompletionController.AutoCompleteCharacterTyped(args))
                nextCommandHandler();
            if (retrigger)
                DotvvmCompletionController.Retrigger(args.TextView);
            DotvvmCompletionController.AutoStartCharacterTyped(args);
        }

        public CommandState GetCommandState(EscapeKeyCommandArgs args)
        {
            return CommandState.Available;
        }

        public CommandState GetCommandState(InvokeCompletionListCommandArgs args)
        {
            return CommandState.Available;
        }

        /// <summary>
        /// The chained variants report Available without consulting nextCommandHandler.
        /// </summary>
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
    }
}
