/*
 * Moves the caret of the active text view to a one-based line and column taken from the message.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [Export(typeof(ITestingServerMessageHandler))]
    public class SetCursorPositionHandler : TestingServerMessageHandler<SetCursorPositionMessage>
    {
        protected override async Task<object> ProcessMessageCoreAsync(SetCursorPositionMessage message)
        {
            var textView = await GetTextViewAsync();
            var pos = textView.TextSnapshot.Lines.ElementAt(message.Line - 1).Start.Position + message.Column - 1;
            textView.Caret.MoveTo(new SnapshotPoint(textView.TextSnapshot, pos));
            return null;
        }
    }
}
