/*
 * Reports the state of IntelliSense completion in the active text view. It polls the completion
 * broker until the started session's list is no longer a placeholder. It then returns the display
 * texts of the selected completion set, whether a session exists, the selected item, and whether
 * that item is strongly selected.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [Export(typeof(ITestingServerMessageHandler))]
    public class GetCompletionSessionHandler : TestingServerMessageHandler<GetCompletionSessionMessage>
    {
        protected override async Task<object> ProcessMessageCoreAsync(GetCompletionSessionMessage message)
        {
            var textView = await GetTextViewAsync();
            var completionBroker = await GetMefExportAsync<ICompletionBroker>();
            var completionSession = await WaitForCompletionLoad(completionBroker, textView);
            return new GetCompletionSessionResponseMessage()
            {
                Entries = completionSession?.SelectedCompletionSet?.Completions.Select(c => c.DisplayText).ToList(),
                IsSessionActive = completionSession != null,
                SelectedItem = completionSession?.SelectedCompletionSet?.SelectionStatus?.Completion?.DisplayText,
                IsStronglySelected = completionSession?.SelectedCompletionSet?.SelectionStatus?.IsSelected == true,
            };
        }

        /// <summary>
        /// Polls every 200 ms with no timeout. It returns null at once when no started session
        /// exists. It keeps waiting only while the first entry of the selected set is the "Parsing
        /// document..." placeholder, so a session that stays in that state keeps the handler
        /// waiting.
        /// </summary>
        private async Task<ICompletionSession?> WaitForCompletionLoad(ICompletionBroker completionBroker, ITextView textView)
        {
            while (true)
            {
                var session = completionBroker.GetSessions(textView).FirstOrDefault(s => s.IsStarted);

                if (session?.SelectedCompletionSet?.Completions?.FirstOrDefault()?.DisplayText != "Parsing document...")
                    return session;
                await Task.Delay(200);
            }
        }
    }
}
