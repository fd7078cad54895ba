/*
 * Returns the active view's full current buffer text, together with the selection as a start
 * offset and a length.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [Export(typeof(ITestingServerMessageHandler))]
    public class GetTextBufferStateHandler : TestingServerMessageHandler<GetTextBufferStateMessage>
    {
        protected override async Task<object> ProcessMessageCoreAsync(GetTextBufferStateMessage message)
        {
            var textView = await GetTextViewAsync();
            // The length is End minus Start in character offsets, so an empty selection, such as a
            // bare caret, gives 0.
            return new GetTextBufferStateResponseMessage
            {
                Text = textView.TextBuffer.CurrentSnapshot.GetText(),
                SelectionStart = textView.Selection.Start.Position.Position,
                SelectionLength = textView.Selection.End.Position.Position - textView.Selection.Start.Position.Position
            };
        }
    }
}
