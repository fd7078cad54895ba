using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging
{
    /// <summary>
    /// Represents error tag content.
    /// </summary>
    public class ErrorInfo
    {
        /// <summary>
        /// The text range to underline for this problem.
        /// </summary>
        public TextRange Range { get; }

        public string Message { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorInfo"/> class.
        /// </summary>
        public ErrorInfo(TextRange range, string message)
        {
            Range = range;
            Message = message;
        }

        /// <summary>
        /// Gives the range in display form followed by the message.
        /// </summary>
        public override string ToString()
        {
            return $"{Range.ToDisplayString()} {Message}";
        }
    }
}
