/*
 * A request carrying an integer line and column for the cursor.
 */
namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public class SetCursorPositionMessage
    {
        public int Line { get; set; }
        public int Column { get; set; }
    }
}
