/*
 * Returns the active view's full text and its selection as an offset and a length, so tests can
 * compare buffer contents after edits.
 */
using DotVVM.Integration.VisualStudio.UITestingHelper;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [System.ComponentModel.Composition.Export(typeof(ITestingServerMessageHandler))]
    public class GetTextBufferStateHandler : TestingServerMessageHandler<GetTextBufferStateMessage>
    {
        protected override object ProcessMessageCore(GetTextBufferStateMessage message)
        {
            var view = GetTextView();
            // The length is end minus start: a selection from offset 10 to 14 gives 4, and an
            // empty selection gives 0.
            return new GetTextBufferStateResponseMessage()
            {
                Text = view.TextBuffer.CurrentSnapshot.GetText(),
                SelectionStart = view.Selection.Start.Position.Position,
                SelectionLength = view.Selection.End.Position.Position - view.Selection.Start.Position.Position
            };

        }
    }
}
