/*
 * Auto-closes binding braces in editable dothtml views. ExecuteCommand reacts only to a typed '{':
 * PreTypeChar checks the content type at the caret and the current binding, the next handler then
 * inserts the '{', and PostTypeChar may add a matching '}'. The decision is made before the
 * character reaches the buffer, and the insertion happens after it does. Any other keystroke goes
 * straight to the next handler.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Commanding;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor.Commanding.Commands;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Shared.Editor.Services;
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorIntellisense;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorFeatures.BindingBraceCompletion
{
    [Export(typeof(ICommandHandler))]
    [Name("DothtmlBindingBracesCompletionCommandHandler")]
    [ContentTypeAttribute("dothtml")]
    [TextViewRole(Microsoft.VisualStudio.Text.Editor.PredefinedTextViewRoles.Editable)]
    public class DothtmlBindingBracesCompletionCommandHandler
        : IChainedCommandHandler<TypeCharCommandArgs>
    {
        public string DisplayName => nameof(DothtmlBindingBracesCompletionCommandHandler);

        /// <summary>
        /// The completion context supplies the binding at the caret, and the threading service runs
        /// that async lookup synchronously.
        /// </summary>
        readonly IDothtmlCompletionContextProvider contextProvider;
        readonly IThreadingService threadingService;
        readonly ICompletionBroker completionBroker;

        [ImportingConstructor]
        public DothtmlBindingBracesCompletionCommandHandler(
            IDothtmlCompletionContextProvider contextProvider,
            IThreadingService threadingService,
            ICompletionBroker completionBroker)
        {
            this.contextProvider = contextProvider;
            this.threadingService = threadingService;
            this.completionBroker = completionBroker;
        }

        /// <summary>
        /// Reversing these steps would examine or edit the text on the wrong side of the typed
        /// brace.
        /// </summary>
        public void ExecuteCommand(TypeCharCommandArgs args, Action nextCommandHandler, CommandExecutionContext executionContext)
        {
            if (Enabled(args))
            {
                var typedOpeningBraces = PreTypeChar(args);
                nextCommandHandler();
                if (typedOpeningBraces)
                {
                    PostTypeChar(args);
                    return;
                }
            }
            else
            {
                nextCommandHandler();
            }
        }

        private bool Enabled(TypeCharCommandArgs args)
        {
            return args.TypedChar == '{' && args.TextView.IsDotvvmContentType();
        }

        private void PostTypeChar(TypeCharCommandArgs args)
        {
            // After the next handler has run, the caret sits just past the new '{'.
            var buffer = args.SubjectBuffer.GetDothtmlBuffer();

            var position = args.TextView.GetCursorPosition();

            var nextCharacter = GetNextCharacter(buffer, position, 0);
            var nextNextCharacter = GetNextCharacter(buffer, position, 1);

            // Offset 0 is the character after the caret, 1 the one after that, and -2 the one
            // before the typed brace. For example, "x|}" typed as "x{|}" is left alone, while
            // "{|}" typed as "{{|}" at buffer end becomes "{{|}}", because the preceding "{"
            // overrides the following '}'.
            if (!(GetNextCharacter(buffer, position, -2) == "{" && nextNextCharacter != "}")
                && nextCharacter?.Contains("}") == true)
                return;

            buffer.Insert(position, "}");
            
            // Puts the caret back between the two braces.
            args.TextView.MoveCaretTo(position);

            // A completion session is only restarted when one is already open; none is started
            // otherwise.
            if (completionBroker.IsCompletionActive(args.TextView))
            {
                // close intellisense
                completionBroker.DismissAllSessions(args.TextView);
                // reopen intellisense
                completionBroker.TriggerCompletion(args.TextView);
            }
        }

        private bool PreTypeChar(TypeCharCommandArgs args)
        {
            var contentTypeHandler = ServiceManager.GetService<Microsoft.WebTools.Languages.Html.Editor.ContentType.Def.IContentTypeHandler>(args.SubjectBuffer);
            if (contentTypeHandler == null)
            {
                // Without a content-type handler the brace is typed normally.
                return false;
            }

            var position = args.TextView.GetCursorPosition();

            var contentType = contentTypeHandler.GetContentTypeOfLocation(position);
            // A null content type still allows completion; any other type, such as script or CSS,
            // blocks it.
            if (contentType != null && !(contentType.Is("dothtml") || contentType.Is("HTML") || contentType.Is("DothtmlBinding")))
            {
                return false;
            }

            bool isCompletion = false;
            // The command path waits here for the async context; isCompletion is written inside
            // the lambda and read after it.
            threadingService.RunBlocking(async () =>
            {
                var context = await contextProvider.GetContextAsync(args.TextView);
                var binding = context.GetCurrentBinding();
                // True when the caret is in no binding or in one with both name and value empty.
                isCompletion = binding == null || (string.IsNullOrEmpty(binding.Name) && string.IsNullOrEmpty(binding.Value));
            });

            return isCompletion;
        }

        private string GetNextCharacter(ITextBuffer textBuffer, int position, int relativePosition)
        {
            // Positions outside the buffer give an empty string; e.g. position 0 with relative -2.
            if (position + relativePosition >= textBuffer.CurrentSnapshot.Length || position + relativePosition < 0)
            {
                return string.Empty;
            }

            return textBuffer.GetCurrentText(new Span(position + relativePosition, 1));
        }

        public CommandState GetCommandState(TypeCharCommandArgs args, Func<CommandState> nextCommandHandler)
        {
            // Command state is passed through unchanged.
            return nextCommandHandler();
        }

    }
}
