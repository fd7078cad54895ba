/*
 * Lets Format Document and Format Selection run the standard HTML formatter first, then rewrites
 * the casing of DotVVM elements in DotVVM views. Both commands take the same path: let the next
 * handler format, check with ShouldExecute that the view is DotVVM content with a ready HTML tree,
 * then block on the service's async casing fix. The two GetCommandState overloads use the same
 * check to claim the commands. The service and threading service come in through MEF and are
 * shared by every call.
 */
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.Services;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorCommands.FormatCommand
{
    /// <summary>
    /// The handler is ordered before the HTML format handler for HTMLXProjection content, so it
    /// sees the command first and can call that handler itself through nextCommandHandler.
    /// </summary>
    [Export(typeof(ICommandHandler))]
    [Name(nameof(DothtmlFormatCommandHandler))]
    [Order(Before = "HtmlFormatDocumentCommandHandler")]
    [ContentType("HTMLXProjection")]
    public class DothtmlFormatCommandHandler :
        IChainedCommandHandler<FormatDocumentCommandArgs>,
        IChainedCommandHandler<FormatSelectionCommandArgs>
    {
        private readonly DothtmlFormatCommandService service;
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public DothtmlFormatCommandHandler(DothtmlFormatCommandService service, IThreadingService threadingService)
        {
            this.service = service;
            this.threadingService = threadingService;
        }

        public string DisplayName => nameof(DothtmlFormatCommandHandler);

        public void ExecuteCommand(
            FormatDocumentCommandArgs args,
            Action nextCommandHandler,
            CommandExecutionContext executionContext)
        {
            // we need to execute the base command first so we can preserve the indentation formatting
            nextCommandHandler();

            // The check runs after formatting, so non-DotVVM views still get the normal HTML
            // formatting and only the casing step is skipped.
            if (!ShouldExecute(args.TextView))
            {
                return;
            }
            using (executionContext.OperationContext.AddScope(true, "Formating dothtml document..."))
            {
                // ExecuteCommand is synchronous, so the async fix is waited on here; the fix runs
                // inside the cancellable scope, and the whole document is processed even for a
                // selection.
                threadingService.RunBlocking(async () => await service.FixDothtmlElementCasingAsync(args.TextView));
            }
        }

        public void ExecuteCommand(
            FormatSelectionCommandArgs args,
            Action nextCommandHandler,
            CommandExecutionContext executionContext)
        {
            // we need to execute the base command first so we can preserve the indentation formatting
            nextCommandHandler();

            if (!ShouldExecute(args.TextView))
            {
                return;
            }

            using (executionContext.OperationContext.AddScope(true, "Formating dothtml selection..."))
            {
                threadingService.RunBlocking(async () => await service.FixDothtmlElementCasingAsync(args.TextView));
            }
        }

        public CommandState GetCommandState(
            FormatDocumentCommandArgs args,
            Func<CommandState> nextCommandHandler)
        {
            // Only DotVVM views with a ready tree are reported Available; otherwise the next
            // handler decides the state.
            return ShouldExecute(args.TextView) ? CommandState.Available : nextCommandHandler();
        }

        public CommandState GetCommandState(
            FormatSelectionCommandArgs args,
            Func<CommandState> nextCommandHandler)
        {
            return ShouldExecute(args.TextView) ? CommandState.Available : nextCommandHandler();
        }

        private bool ShouldExecute(Microsoft.VisualStudio.Text.Editor.ITextView textView)
        {
            // The content type is checked first, and && short-circuits, so EnsureHtmlTreeReady is
            // called only for DotVVM views.
            return textView.IsDotvvmContentType() &&
                   service.EnsureHtmlTreeReady(textView);
        }
    }
}
