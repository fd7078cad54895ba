/*
 * A reply carrying a text buffer's contents and selection, with a helper that cuts out the line
 * where the selection starts.
 */
namespace DotVVM.Integration.VisualStudio.UITestingHelper.Messages
{
    public class GetTextBufferStateResponseMessage
    {
        public string Text { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }

        /// <summary>
        /// Treats \r, \n and \r\n as breaks and returns the line that holds SelectionStart, with
        /// its break included. Past the last break it returns the rest of the text. For "ab\r\ncd",
        /// SelectionStart 1 gives "ab\r\n" and SelectionStart 4 gives "cd".
        /// </summary>
        public string GetCurrentLineText()
        {
            var prev = 0;
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] == '\r' || Text[i] == '\n')
                {
                    if (Text[i] == '\r' && i + 1 < Text.Length && Text[i + 1] == '\n') i++;
                    if (prev <= SelectionStart && SelectionStart <= i)
                        return Text.Substring(prev, i - prev + 1);
                    prev = i + 1;
                }
            }
            return Text.Substring(prev);
        }
    }
}
