/*
 * Moves the caret in the active view to a one-based line and column.
 */
using System.Linq;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [System.ComponentModel.Composition.Export(typeof(ITestingServerMessageHandler))]
    public class SetCursorPositionHandler : TestingServerMessageHandler<SetCursorPositionMessage>
    {
        protected override object ProcessMessageCore(SetCursorPositionMessage message)
        {
            var view = GetTextView();

            var charIndex = view.TextSnapshot.Lines.ElementAt(message.Line - 1).Start.Position + message.Column - 1;
            view.Caret.MoveTo(new Microsoft.VisualStudio.Text.SnapshotPoint(view.TextSnapshot, charIndex));
            return null;
        }
    }
}
