/*
 * Holds an error message together with the text range it applies to, where the range is built
 * either from a start position and length or by converting an existing ITextRange through
 * ToTextRange.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation
{
    public class BindingError
    {
        public string Message { get; }
        
        public TextRange Range { get; }

        public BindingError(string message, int position, int length)
        {
            Message = message;
            Range = new TextRange(position, length);
        }
        
        public BindingError(string message, ITextRange range)
        {
            Message = message;
            Range = range.ToTextRange();
        }
    }
}
