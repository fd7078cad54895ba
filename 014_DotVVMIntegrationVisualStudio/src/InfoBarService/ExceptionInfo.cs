/*
 * Holds exception data as plain strings and renders class, message and stack trace, then a "<---"
 * line and the inner exception text.
 */
namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    public class ExceptionInfo
    {
        public string ClassName { get; set; }
        public string Message { get; set; }
        public string InnerException { get; set; }
        public string StackTraceString { get; set; }


        public override string ToString()
        {
            // A null InnerException renders as an empty line after the arrow.
            return $"{ClassName}: {Message}\n{StackTraceString}\n<---\n{InnerException?.ToString()}";
        }
    }
}
