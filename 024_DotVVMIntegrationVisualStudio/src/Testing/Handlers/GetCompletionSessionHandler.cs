/*
 * Reports the state of the completion list in the active editor view, so UI tests can check which
 * IntelliSense entries are offered and which one is selected.
 */
using System.Linq;
using DotVVM.Integration.VisualStudio.UITestingHelper;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [System.ComponentModel.Composition.Export(typeof(ITestingServerMessageHandler))]
    public class GetCompletionSessionHandler : TestingServerMessageHandler<GetCompletionSessionMessage>
    {
        protected override object ProcessMessageCore(GetCompletionSessionMessage message)
        {
            var view = GetTextView();
            // Only the first started session counts. When there is none, IsSessionActive is false
            // and Entries and SelectedItem stay null.
            var cs = Microsoft.Web.Editor.Host.WebEditor.ExportProvider.GetExport<Microsoft.VisualStudio.Language.Intellisense.ICompletionBroker>().Value.GetSessions(view)
                    .FirstOrDefault(s => s.IsStarted);
            // IsStronglySelected turns a missing selection status into false.
            return new GetCompletionSessionResponseMessage()
            {
                Entries = cs?.SelectedCompletionSet?.Completions.Select(c => c.DisplayText).ToList(),
                IsSessionActive = cs != null,
                SelectedItem = cs?.SelectedCompletionSet?.SelectionStatus?.Completion?.DisplayText,
                IsStronglySelected = cs?.SelectedCompletionSet?.SelectionStatus?.IsSelected == true ? true : false
            };
        }
    }
}
